using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The equipment positions tool's scene (an editor scene): the EquipmentParser with its dropdowns' options (the unit
/// prefabs, the weapon and shield sprites, the armour skins) and the item dropdowns calling OnItemChanged. The unit's
/// dropdown has no handler: SpawnUnit reads it.
/// </summary>
public class EquipmentToolLayout : MonoBehaviour
{
    void Awake()
    {
        var tool = new GameObject("EquipmentParser").AddComponent<Tools.EquipmentParser>();
        Options(tool.charactersList, "hero_male", "hero_female");
        Options(tool.weaponsList, "sword_01", "dagger_01");
        Options(tool.shieldsList, "shield_01");
        Options(tool.armorsList, "robe_01");
        foreach (var list in new[] { tool.weaponsList, tool.shieldsList, tool.armorsList })
            list.onValueChanged.AddListener(_ => tool.OnItemChanged(list));
    }

    static void Options(Dropdown list, params string[] names)
    {
        foreach (var name in names) list.options.Add(new Dropdown.OptionData(name));
    }
}
