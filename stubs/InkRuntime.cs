// Stand-in for inkle's ink runtime (Ink.Runtime), which NuGet does not serve: an adapter with the
// C# calls that src/ makes. The story itself runs in inkjs (npm, embedded as ink.js) inside a Jint
// JavaScript engine; nothing here interprets ink.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Jint;

namespace Ink.Runtime
{
    public class Story
    {
        static readonly Prepared<Acornima.Ast.Script> inkjs = Engine.PrepareScript(
            new StreamReader(typeof(Story).Assembly.GetManifestResourceStream("ink.js")).ReadToEnd());

        readonly Engine engine = new Engine();

        public Story(string json)
        {
            engine.Execute(inkjs).SetValue("json", json).Execute("var story = new inkjs.Story(json);");
            variablesState = new VariablesState(engine);
        }

        public bool canContinue => engine.Evaluate("story.canContinue").AsBoolean();
        public string currentText => engine.Evaluate("story.currentText").AsString();
        public List<string> currentTags => JsonList(engine, "story.currentTags");
        public List<Choice> currentChoices => JsonList(engine, "story.currentChoices.map(c => c.text)").ConvertAll(text => new Choice { text = text });
        public VariablesState variablesState { get; }

        public string Continue() => engine.Evaluate("story.Continue()").AsString();
        public void ChooseChoiceIndex(int choiceIdx) => engine.SetValue("index", choiceIdx).Execute("story.ChooseChoiceIndex(index);");

        public void BindExternalFunction(string funcName, Action<string> func) =>
            engine.SetValue("name", funcName).SetValue("func", func).Execute("story.BindExternalFunction(name, func);");

        internal static List<string> JsonList(Engine engine, string expression) =>
            JsonSerializer.Deserialize<List<string>>(engine.Evaluate("JSON.stringify(" + expression + ")").AsString());
    }

    public class Choice
    {
        public string text;
    }

    /// <summary>The story's global variables, listed by name as in ink's C# runtime.</summary>
    public class VariablesState : IEnumerable<string>
    {
        readonly Engine engine;
        internal VariablesState(Engine engine) => this.engine = engine;

        public object this[string variableName]
        {
            get => engine.SetValue("name", variableName).Evaluate("story.variablesState.$(name)").ToObject();
            set => engine.SetValue("name", variableName).SetValue("value", value).Execute("story.variablesState.$(name, value);");
        }

        public IEnumerator<string> GetEnumerator() => Story.JsonList(engine, "Object.keys(story.variablesState)").GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
