using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A character to pick on the creation screen; the selected one shows its particles.
/// </summary>
public class CharacterSkinButton : MonoBehaviour
{
    /// <summary>
    /// The character's id in the characters table, sent as characterId.
    /// </summary>
    public int id;
    public Button button;
    public GameObject particles;

    public bool Selected
    {
        set { particles.SetActive(value); }
    }

    public bool Interactable
    {
        set { button.interactable = value; }
    }
}
