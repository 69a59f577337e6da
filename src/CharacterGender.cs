/// <summary>
/// Character gender; portrait spawning uses it to pick a default scale.
/// </summary>
[System.Serializable]
public enum CharacterGender
{
    Male = 0,
    Female = 1,
}
