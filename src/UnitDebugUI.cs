using TMPro;
using UnityEngine;

/// <summary>
/// Debug overlay over a unit view (shown when GameConfig.ShowUnitDebugUI is on): the unit's id,
/// hp and mana as numbers.
/// </summary>
public class UnitDebugUI : MonoBehaviour
{
    public TMP_Text idText;
    public TMP_Text hpText;
    public TMP_Text manaText;

    private UnitModel model;

    public void AttachModel(UnitModel unitModel)
    {
        model = unitModel;
        idText.text = string.Format("{0} #{1} slot {2}", model.animationName, model.instanceId, model.slotId);
        UpdateHp(model.hp, Unit.GetHpMax(model));
        UpdateMana(model.mp, Unit.GetMpMax(model));
    }

    public void UpdateHp(double value, double maxValue)
    {
        hpText.text = string.Format("HP {0}/{1}", value, maxValue);
    }

    public void UpdateMana(double value, double maxValue)
    {
        manaText.text = string.Format("MP {0}/{1}", value, maxValue);
    }
}
