using UnityEngine;

/// <summary>The CreateCharacter scene's layout.</summary>
public class CreateCharacterLayout : MonoBehaviour
{
}
