using UnityEngine;

// Тип поля audioManager в DialogueManager; ничего его не вызывает
public class BgMusicScript : MonoBehaviour
{
}
