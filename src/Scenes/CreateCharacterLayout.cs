using UnityEngine;

/// <summary>The CreateCharacter scene's layout: the two skin buttons' character ids.</summary>
public class CreateCharacterLayout : MonoBehaviour
{
    void Awake()
    {
        var scene = FindObjectOfType<CreateCharacterScene>();
        scene.characterManButton.id = 0;
        scene.characterWomanButton.id = AvatarImage.FemaleCharacterId;
    }
}
