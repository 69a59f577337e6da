/*
 * Pairs an emotion name with the sprite shown for it.
 */
using UnityEngine;

[System.Serializable]
public class EmotionSprite
{
    public string emotionName;
    public Sprite sprite;
}
