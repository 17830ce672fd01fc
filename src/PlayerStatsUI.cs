/*
 * Shows player stats in UI widgets: health and mana on progress bars, and regen, level, honor and
 * name as text, with avatar calls passed to the avatar component. For the bars, callers pass
 * initial to choose the bar's init path over its update path.
 */
using TMPro;
using UnityEngine;

public class PlayerStatsUI : MonoBehaviour
{
    public AvatarImage avatar;
    
    public TextMeshProUGUI level;
    public TextMeshProUGUI rating;

    public TextMeshProUGUI manaRegen;
    public TextMeshProUGUI characterName;
    public ProgressBar hpBar;
    public ProgressBar manaBar;

    public RectTransform rtHonorBack;
    public Animator manaRegenAnima;

    public void UpdateMana(double value, double maxValue, bool initial)
    {
        if (initial)
        {
            manaBar.InitValues(maxValue, value);
        }
        else
        {
            manaBar.UpdateValues(maxValue, value);
        }
    }

    public void UpdateHp(double value, double maxValue, bool initial)
    {
        if (initial)
        {
            hpBar.InitValues(maxValue, value);
        }
        else
        {
            hpBar.UpdateValues(maxValue, value);
        }
    }

    public void UpdateManaRegen(double value, double change)
    {
        // Only positive values get a plus sign, e.g. 2.5 shows "+2.5" and -1 shows "-1".
        manaRegen.text = (value > 0 ? "+" : string.Empty) + value.ToString();
        // The sign of change, not of value, picks the trigger; zero gives idle.
        if (change > 0)
        {
            manaRegenAnima.SetTrigger("good");
        }
        else if (change < 0)
        {
            manaRegenAnima.SetTrigger("bad");
        }
        else
        {
            manaRegenAnima.SetTrigger("idle");
        }
    }

    public void UpdateLevel(int lvl)
    {
        level.text = lvl.ToString();
    }

    public void UpdateHonor(int value)
    {
        rating.text = value.ToString();
        // Rebuilds the mesh now so renderedWidth measures the new text.
        rating.ForceMeshUpdate();
        // Background width is text width plus 78 padding, with height unchanged; text 40 wide
        // gives 118.
        Vector2 sizeDelta = new Vector2
        {
            x = rating.renderedWidth + 78f,
            y = rtHonorBack.sizeDelta.y
        };
        rtHonorBack.sizeDelta = sizeDelta;
    }

    public void LoadPhoto(string url)
    {
        avatar.LoadPhoto(url);
    }

    public void SetDefaultAvatar(int charId)
    {
        avatar.SetDefaultAvatar(charId);
    }

    public void UpdateCharacterName(string name)
    {
        characterName.text = name;
    }
}
