/*
 * Shows the audio settings and an info line with the player id and the client and server versions.
 * The mixer's decibel levels become linear slider values when the panel opens. The sliders write
 * back through SetMusicVolume and SetSfxVolume, and the linear values are saved to PlayerPrefs
 * when the panel hides.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class OptionsPanel : BasePanel
{
    public AudioMixer audioMixer;
    public Slider musicSlider;
    public Slider sfxSlider;
    public TMP_Text versionLabel;

    public GameObject btnLinkAccount;

    protected override void OnShow()
    {
        base.OnShow();

        // The link-account button is hidden while a tutorial is active.
        btnLinkAccount.SetActive(!TutorialManager.Instance.IsTutorialActive());

        float musicVolume;
        audioMixer.GetFloat("MusicVolume", out musicVolume);
        musicSlider.value = GameHelper.ConverDecibelsToLinear(musicVolume);

        float sfxVolume;
        audioMixer.GetFloat("SfxVolume", out sfxVolume);
        sfxSlider.value = GameHelper.ConverDecibelsToLinear(sfxVolume);

        versionLabel.text = string.Format("{0} {1}-{2}\nclient v{3} b{4}, server v{5} b{6}", ScriptLocalization.Get("playerIdInfo"),
            PlayerProfile.Instance.ProfileId,
            PlayerProfile.Instance.CharacterSysId,
            BuildConfig.Instance.GetVersion(),
            NetworkManager.Instance.ResourcesVersionClient,
            NetworkManager.Instance.ApiVersion,
            NetworkManager.Instance.ResourcesVersionServer);
    }

    protected override void OnHide()
    {
        base.OnHide();

        // The linear slider values are stored, not decibels.
        PlayerPrefs.SetFloat("MusicVolume", musicSlider.value);
        PlayerPrefs.SetFloat("SfxVolume", sfxSlider.value);

        PlayerPrefs.Save();
    }

    public void SetMusicVolume (float linearValue)
    {
        float volume = GameHelper.ConverLinearToDecibels(linearValue);

        audioMixer.SetFloat("MusicVolume", volume);
    }

    public void SetSfxVolume (float linearValue)
    {
        float volume = GameHelper.ConverLinearToDecibels(linearValue);

        audioMixer.SetFloat("SfxVolume", volume);
    }
}
