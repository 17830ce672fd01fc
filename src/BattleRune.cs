using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An equipped rune shown beside a character in battle. It plays its "Use" animation each time the
/// rules report that its side's character used a rune of its kind.
/// </summary>
public class BattleRune : MonoBehaviour
{
    public Image icon;
    public Animator anim;

    private PlayerSide side;
    private ItemSpecialType runeType;

    public void Init(int itemId, PlayerSide runeSide, ItemSpecialType type)
    {
        side = runeSide;
        runeType = type;
        ItemData data = ItemsDataStorage.Instance.GetById(itemId);
        if (data != null)
            icon.overrideSprite = Resources.Load<Sprite>(GameConfig.ItemIconsPath + data.icon);
    }

    private void OnEnable()
    {
        SharedGameController.OnRuneUsed += OnRuneUsed;
    }

    private void OnDisable()
    {
        SharedGameController.OnRuneUsed -= OnRuneUsed;
    }

    private void OnRuneUsed(BattleModel model, UnitModel unit, ItemSpecialType type)
    {
        if (unit.side == side && type == runeType)
            anim.Play("Use");
    }
}
