/*
 * Shows up to two character portraits in left and right slots, spawning them on demand and
 * evicting the earliest spawned when a third character speaks. activePortraits maps names to
 * spawned objects and portraitOrder keeps spawn order; SetCharacterEmotion and ClearAllPortraits
 * keep the two in step. Each call sets the sprite from the character's emotion list, resizes it,
 * and tints the speaker white and the others gray. DialogueManager calls SetCharacterEmotion for
 * tagged lines and ClearAllPortraits when dialogue ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DialoguePortraitManager : MonoBehaviour
{
    [Header("Portrait Settings")]
    [SerializeField]
    private Transform rightPortraitPos;
    [SerializeField]
    private Transform leftPortraitPos;
    /// <summary>
    /// The prefab needs a RectTransform and an Image, which are fetched without null checks.
    /// </summary>
    [SerializeField]
    private GameObject characterPrefabPortraits;
    [SerializeField]
    private CharacterData[] characterDatabase;



    [Header("Gender Scale Settings")]
    [SerializeField]
    private float maleScale = 1.2f;  // Масштаб для мужчины
    [SerializeField]
    private float femaleScale = 0.8f;  // Масштаб для женщины

    // Словарь для хранения активных спрайтов
    private Dictionary<string, GameObject> activePortraits =
        new Dictionary<string, GameObject>();

    // Список порядка спавна портретов
    private List<string> portraitOrder = new List<string>();

    /// <summary>
    /// Spawns the character if not on screen, then looks up the emotion sprite and applies it; the
    /// speaker is highlighted only when the emotion is found.
    /// </summary>
    public void SetCharacterEmotion(string characterName, string emotionName)
    {
        // Определяем позицию спавна
        Transform position = null;

        // Если портрет еще не отображается, спавним его
        if (!activePortraits.ContainsKey(characterName))
        {
            // First portrait takes the left slot, second the right.
            if (activePortraits.Count == 0)
            {
                position = leftPortraitPos;
            }
            else if (activePortraits.Count == 1)
            {
                position = rightPortraitPos;
            }
            else
            {
                // Удаляем старый портрет
                string oldestPortraitName = portraitOrder[0];
                // With two on screen the earliest spawned is destroyed and the new one takes
                // whichever slot is now free. Example: A left, B right, C speaks: A is removed, B
                // stays right, so C goes left.
                Destroy(activePortraits[oldestPortraitName]);

                // Удаляем из словаря и списка
                activePortraits.Remove(oldestPortraitName);
                portraitOrder.RemoveAt(0);

                // Определяем позицию для нового
                position = activePortraits.Values.Any(p => p.transform.parent == leftPortraitPos) ? rightPortraitPos : leftPortraitPos;
            }

            // Инстанциируем новый портрет
            CharacterData characterData = GetCharacterData(characterName);
            // An unknown name spawns nothing and the method returns without setting an emotion.
            if (characterData == null) return;

            SpawnPortrait(characterName, position, characterData);
            portraitOrder.Add(characterName);
        }

        // Устанавливаем эмоцию
        if (!activePortraits.ContainsKey(characterName))
            return;

        Image portraitImage = activePortraits[characterName].GetComponent<Image>();

        CharacterData charData = GetCharacterData(characterName);
        if (charData == null) return;

        foreach (EmotionSprite emotionSprite in charData.emotions)
        {
            // Exact, case-sensitive name match; the first matching entry is used.
            if (emotionSprite.emotionName == emotionName)
            {
                portraitImage.sprite = emotionSprite.sprite;

                AspectRatioFitter fitter = portraitImage.GetComponent<AspectRatioFitter>();
                if (fitter != null && portraitImage.sprite != null)
                {
                    // Keeps the fitter's ratio in step with the new sprite, e.g. a 512 by 1024
                    // rect gives 0.5.
                    float spriteWidth = portraitImage.sprite.rect.width;
                    float spriteHeight = portraitImage.sprite.rect.height;

                    if (spriteHeight > 0f)
                    {
                        fitter.aspectRatio = spriteWidth / spriteHeight; // 🔥 Обновляем текущий portraitImage
                    }
                }


                // Size is reset to the sprite's pixel size; the spawn scale lives on localScale
                // and is kept.
                portraitImage.SetNativeSize(); // Устанавливаем размер по оригинальному изображению
                HighlightSpeaker(characterName);
                return;
            }
        }

        Debug.LogWarning($"Эмоция '{emotionName}' не найдена для '{characterName}'");
    }


    /// <summary>
    /// Returns null when no entry matches; characterDatabase itself must be assigned.
    /// </summary>
    private CharacterData GetCharacterData(string characterName)
    {
        return characterDatabase.FirstOrDefault(c => c.characterName == characterName);
    }


    /// <summary>
    /// Parents the prefab to the slot, centers it, applies a scale and registers it in
    /// activePortraits; the caller adds the name to portraitOrder.
    /// </summary>
    private GameObject SpawnPortrait(string characterName, Transform position, CharacterData characterData)
    {
        // Создаем портрет
        GameObject portrait = Instantiate(characterPrefabPortraits, position);
        RectTransform rectTransform = portrait.GetComponent<RectTransform>();

        // Устанавливаем позицию
        rectTransform.localPosition = Vector3.zero;
        rectTransform.anchoredPosition = Vector2.zero;


        // УСТАНАВЛИВАЕМ ИНДИВИДУАЛЬНЫЙ МАСШТАБ
        float scale = 1f;  // Значение по умолчанию
        // A per-character value other than 1 wins, e.g. 1.1 gives 1.1; at 1 a Female character
        // gets femaleScale, 0.8 by default, and any other gender maleScale.
        if (characterData.portraitScale != 1f)
        {
            scale = characterData.portraitScale;
        }
        else
        {
            // Если индивидуальный масштаб не задан, используем по полу
            scale = characterData.gender == CharacterGender.Male ? maleScale : femaleScale;
        }

        // Применяем масштаб
        rectTransform.localScale = new Vector3(scale, scale, 1f);

        // Устанавливаем серый цвет по умолчанию для всех портретов
        Image portraitImage = portrait.GetComponent<Image>();
        // New portraits start gray until HighlightSpeaker fades the speaker to white.
        portraitImage.color = Color.gray;

        portrait.transform.SetAsLastSibling();

        // Сохраняем в словарь
        activePortraits[characterName] = portrait;

        return portrait;
    }

    /// <summary>
    /// Starts a 0.25 s fade on every active portrait per call; the speaker goes to white and is
    /// moved last among its slot's children.
    /// </summary>
    private void HighlightSpeaker(string speakerName)
    {
        foreach (var portraitPair in activePortraits)
        {
            GameObject portrait = portraitPair.Value;
            Image portraitImage = portrait.GetComponent<Image>();

            if (portraitPair.Key == speakerName)
            {
                portrait.transform.SetAsLastSibling();
                StartCoroutine(FadeImageColor(portraitImage, Color.white, 0.25f));

            }
            else
            {
                // Размер остаётся постоянным
                StartCoroutine(FadeImageColor(portraitImage, Color.gray, 0.25f));
            }
        }
    }
    /// <summary>
    /// Lerps from the current color; e.g. 0.1 s into a 0.25 s fade the color is 40% of the way.
    /// Lerp clamps, and the final assignment also covers a duration of zero or less, where the loop
    /// never runs.
    /// </summary>
    private System.Collections.IEnumerator FadeImageColor(Image image, Color target, float duration)
    {
        Color start = image.color;
        float t = 0f;

        while (t < duration)
        {
            t += Time.deltaTime;
            image.color = Color.Lerp(start, target, t / duration);
            yield return null;
        }

        image.color = target;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame; both collections are cleared so the next
    /// speaker takes the left slot.
    /// </summary>
    public void ClearAllPortraits()
    {
        foreach (GameObject portrait in activePortraits.Values)
        {
            Destroy(portrait);
        }

        activePortraits.Clear();
        portraitOrder.Clear();
    }
}
