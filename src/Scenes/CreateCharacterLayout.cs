using UnityEngine;

/// <summary>The CreateCharacter scene's layout: the two skin buttons' character ids, the buttons' handlers, the photo's default avatar, and the starting states.</summary>
public class CreateCharacterLayout : MonoBehaviour
{
    void Awake()
    {
        var scene = FindObjectOfType<CreateCharacterScene>();
        scene.characterManButton.id = 0;
        scene.characterWomanButton.id = AvatarImage.FemaleCharacterId;
        scene.startButton.onClick.AddListener(scene.OnButtonStartGame);
        foreach (var skin in new[] { scene.characterManButton, scene.characterWomanButton })
            skin.button.onClick.AddListener(() => scene.OnSelectCharacter(skin));
        // the photo shows the avatar of the profile's sex until a social photo loads, so a skin's choice can swap it
        scene.photo.SetDefaultAvatar(SocialInterface.Instance.playerProfile.sex == UserSex.Female ? scene.characterWomanButton.id : scene.characterManButton.id);
        // a skin's particles show once it is picked (Start picks the profile's), the name hint once asked for; the name-taken warning has its text
        scene.characterManButton.particles.SetActive(false);
        scene.characterWomanButton.particles.SetActive(false);
        scene.tooltip.gameObject.SetActive(false);
        scene.nameWarningLabel.text = I2.Loc.ScriptLocalization.Get("characterNameTaken");
    }
}
