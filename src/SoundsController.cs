using UnityEngine;

/// <summary>
/// Plays the game's interface sounds once each through its own AudioSource; clips come from
/// Resources/Sounds.
/// </summary>
public class SoundsController : Singleton<SoundsController>
{
    private AudioSource audioSource;

    public void PlaySpendGold()
    {
        Play("spendGold");
    }

    public void PlaySpendSapphires()
    {
        Play("spendSapphires");
    }

    public void PlayItemSound(SoundInventory sound)
    {
        Play("item" + sound);
    }

    public void PlayRuneSound(SoundInventory sound)
    {
        Play("rune" + sound);
    }

    public void PlayButtonSound(SoundButton sound)
    {
        Play(sound.ToString());
    }

    private void Play(string clip)
    {
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + clip));
    }
}
