[System.Serializable]
public class CharacterData
{
    public string characterName;
    public CharacterGender gender;
    /// <summary>
    /// 1 means "not set": DialoguePortraitManager then scales the portrait by gender.
    /// </summary>
    public float portraitScale = 1f;
    public EmotionSprite[] emotions;
}
