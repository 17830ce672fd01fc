/*
 * Drives the character creation screen. Start preselects the male or female skin button from the
 * social profile's sex, prefills the name from the profile's first and last names, and loads the
 * profile photo. Skin buttons call OnSelectCharacter. The start button calls OnButtonStartGame,
 * which checks the name length, locks the controls and posts the chosen character id and name as
 * JSON. A 403 reply shows the name warning and unlocks the controls. While enabled, the scene
 * listens for dialogs so it can hide the selected skin's particles.
 */
using SimpleJson;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateCharacterScene : MonoBehaviour 
{
	public CharacterSkinButton characterManButton;

	public CharacterSkinButton characterWomanButton;

	public Button startButton;
	public TMP_InputField nameField;
	public AvatarImage photo;
	public TMP_Text nameWarningLabel;
    public TooltipUI tooltip;

    public int maxNameChars = 25;
    public int minNameCharacters = 2;

	/// <summary>
	/// The one skin button shown as selected. Start sets it, and OnSelectCharacter and
	/// OnUIdialogShow read it without a null check, so they rely on Start having run first.
	/// </summary>
	CharacterSkinButton activeCharacter;

    /// <summary>
    /// Handle of the pending HideTooltip coroutine, or null. It is kept so that a repeated click
    /// restarts the three-second timer instead of stacking several timers.
    /// </summary>
    Coroutine _tooltipAnimation;

	
	void Awake()
	{
		nameWarningLabel.gameObject.SetActive(false);
	}


	void Start()
	{
        SocialProfile socialPlayer = SocialInterface.Instance.playerProfile;

        // Any sex other than Female, including an unset one, falls back to the male button.
        activeCharacter = (socialPlayer.sex == UserSex.Female) ? characterWomanButton : characterManButton;
        activeCharacter.Selected = true;

        nameField.characterLimit = maxNameChars;

        // Appends the last name after a single space only when it exists. For example, "Ann" and
        // "Lee" give "Ann Lee", and "Ann" with an empty last name gives "Ann".
        StringBuilder nameBldr = new StringBuilder();
        if (!string.IsNullOrEmpty(socialPlayer.firstName))
        {
            nameBldr.Append(socialPlayer.firstName);
        }
        if (!string.IsNullOrEmpty(socialPlayer.lastName))
        {
            nameBldr.Append(" ");
            nameBldr.Append(socialPlayer.lastName);
        }
        string playerName = nameBldr.ToString();
        // When both names are empty the field is left as it was.
        if (playerName.Length > 0)
        {
            nameField.text = playerName;
            nameField.ForceLabelUpdate();
        }

        photo.LoadPhoto(socialPlayer.photo);
	}


	void OnEnable()
	{
		BasePanel.OnDialogShow += OnUIdialogShow;
	}


	void OnDisable()
	{
		BasePanel.OnDialogShow -= OnUIdialogShow;
	}


	public void OnSelectCharacter(CharacterSkinButton btn)
	{
        // Clicking the already selected button does nothing, not even the click sound.
        if (activeCharacter == btn) return;

        activeCharacter.Selected = false;
        activeCharacter = btn;
        activeCharacter.Selected = true;
	
		Singleton<SoundsController>.Instance.PlayButtonSound(SoundButton.ButtonClick1);

        var spritesCfg = SpritesConfig.Instance;
        // The avatar is swapped only while the photo still shows one of the two default character
        // sprites, so a loaded profile photo stays in place.
        if (photo.photo.overrideSprite == spritesCfg.characterAvatars.male || photo.photo.overrideSprite == spritesCfg.characterAvatars.female)
        {
            photo.SetDefaultAvatar(btn.id);
        }
	}

    IEnumerator HideTooltip()
    {
        yield return new WaitForSeconds(3);
        tooltip.gameObject.SetActive(false);
        _tooltipAnimation = null;
    }

	public void OnButtonStartGame()
	{
        // Names shorter than minNameCharacters (2 by default) show a hint near the field and stop
        // here. The old timer is stopped first so it cannot hide the fresh tooltip early.
        if (nameField.text.Length < minNameCharacters)
        {
            tooltip.Show("startGameHint", nameField.GetComponent<RectTransform>(), TooltipOrientation.Unknown);
            if (_tooltipAnimation != null)
            {
                StopCoroutine(_tooltipAnimation);
            }
            _tooltipAnimation = StartCoroutine(HideTooltip());
            return;
        }

        if (tooltip.gameObject.activeSelf)
        {
            tooltip.gameObject.SetActive(false);
        }

		nameWarningLabel.gameObject.SetActive(false);
        string characterName = nameField.text;
        // Second guard on length beside the field's characterLimit set in Start, cutting the name
        // to maxNameChars characters.
        if (characterName.Length > maxNameChars)
        {
            characterName = characterName.Substring(0, maxNameChars);
        }

        // Controls stay locked while the request is pending; only the 403 branch below unlocks
        // them.
        SetControlsInteractable(false);

		Singleton<SoundsController>.Instance.PlayButtonSound(SoundButton.ButtonClick1);
		
        JsonObject postParams = new JsonObject();
        postParams.Add("characterId", activeCharacter.id);
        postParams.Add("characterName", characterName);

		// The error callback returns true when it has handled the code itself and false for every
		// other code.
		NetworkManager.Instance.AddCharacter(postParams.ToString(), SceneLoader.OnCharacter, (string data, int code) =>
		{
			//name not available
			if(code == 403)
			{
				nameWarningLabel.gameObject.SetActive(true);
				SetControlsInteractable(true);
				return true;
			}
			return false;
		});
	}

	void SetControlsInteractable(bool value)
	{
		startButton.interactable = value;
		nameField.interactable = value;
		characterManButton.Interactable = value;
		characterWomanButton.Interactable = value;
	}

	void OnUIdialogShow(BasePanel dialog)
	{
		activeCharacter.particles.SetActive(false);
	}

	private void OnApplicationPause(bool pauseStatus) {
		IronSource.Agent.onApplicationPause(pauseStatus);
	}
}
