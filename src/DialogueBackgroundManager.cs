using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the background named by an Ink "background:" tag; it must sit on the same GameObject as
/// DialogueManager.
/// </summary>
public class DialogueBackgroundManager : MonoBehaviour
{
    [Header("Background Settings")]
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private Sprite[] backgrounds;

    public void SetBackground(string backgroundName)
    {
        foreach (Sprite background in backgrounds)
        {
            if (background.name == backgroundName)
            {
                backgroundImage.sprite = background;
                return;
            }
        }

        // Неизвестный фон: оставляем прежний
        Debug.LogWarning($"Фон '{backgroundName}' не найден");
    }
}
