using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

// Пример: делает работу Unity — строит сцену, крутит кадры и превращает ввод в клики
SceneManager.buildSettings.Add(() => DialogueScene.Build());
LocalizationSettings.SelectedLocale = Locale.CreateLocale("ru");
SceneManager.LoadScene(0);
DialogueScene.Run(1f);
Console.WriteLine(DialogueScene.Current.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    DialogueScene.Type(line.Trim());
    Console.WriteLine(DialogueScene.Current.Screen());
}

DialogueScene.Run(5f);
Console.WriteLine(DialogueScene.Current.Screen());
