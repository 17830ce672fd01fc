/*
 * Builds one shared SpritesConfig on the first read of Instance, and its field initialisers then
 * load every grouped sprite once from Resources paths under Sprites/. The Get methods instead
 * build a path from their argument and load the sprite again on every call; a path with no asset
 * yields null. GetProperColorForItemName turns a quality number into an itemNameColors entry.
 */
using UnityEngine;

/// <summary>
/// The game's shared sprites, loaded from Resources/Sprites (blank placeholders in this build), and
/// the item name colour of each quality.
/// </summary>
public class SpritesConfig
{
    /// <summary>
    /// Each group loads its sprites in its own field initialisers, so every new instance of a group
    /// loads them again.
    /// </summary>
    public class CardsBorders { public Sprite common = Load("Cards/border_common"), rare = Load("Cards/border_rare"), epic = Load("Cards/border_epic"); }
    public class UIButtons { public Sprite green = Load("UI/button_green"), gray = Load("UI/button_gray"); }
    public class DeckButtons { public Sprite selected = Load("UI/deck_selected"), deselected = Load("UI/deck_deselected"); }
    public class Ratings { public Sprite markUp = Load("Ratings/mark_up"), markDown = Load("Ratings/mark_down"), markNone = Load("Ratings/mark_none"), playerBackground = Load("Ratings/player_background"); }
    public class CharacterAvatars { public Sprite male = Load("Avatars/male"), female = Load("Avatars/female"); }

    private static SpritesConfig instance;

    public static SpritesConfig Instance
    {
        get { return instance ?? (instance = new SpritesConfig()); }
    }

    public CardsBorders cardsBorders = new CardsBorders();
    public UIButtons uiButtons = new UIButtons();
    public DeckButtons masterCardDeckButtons = new DeckButtons();
    public Ratings ratings = new Ratings();
    public CharacterAvatars characterAvatars = new CharacterAvatars();

    /// <summary>
    /// Indexed by ItemQuality: Undefined, Common, Rare, Epic.
    /// </summary>
    public Color[] itemNameColors = { Color.white, Color.white, new Color(0.25f, 0.6f, 1f), new Color(0.7f, 0.3f, 1f) };

    public Sprite GetBlazonIcon(int index)
    {
        return Load("Blazons/blazon_" + index);
    }

    public Sprite GetChestIcon(ChestInfo chest)
    {
        // The path ends in chest.chestType as text; a null chest throws NullReferenceException
        // before anything is loaded.
        return Load("Chests/" + chest.chestType);
    }

    public Sprite GetShopItemSlotBorder(int quality)
    {
        return Load("Borders/shop_slot_" + quality);
    }

    public Sprite GetSlotBorder(int quality)
    {
        return Load("Borders/slot_" + quality);
    }

    public Color GetProperColorForItemName(int quality)
    {
        // Out-of-range qualities are clamped: 7 gives index 3, the last colour, and -2 gives index
        // 0, white.
        return itemNameColors[Mathf.Clamp(quality, 0, itemNameColors.Length - 1)];
    }

    private static Sprite Load(string name)
    {
        return Resources.Load<Sprite>("Sprites/" + name);
    }
}
