using UnityEngine;

/// <summary>The camp's battle entry: the in-battle panel, which searches (or, in the tutorial and mirror fights, skips the search) and loads the battle.</summary>
public partial class CampLayout
{
    partial void LayoutBattleEntry(UIManagerCamp ui)
    {
        var inBattle = new GameObject("inBattlePanel");
        inBattle.transform.SetParent(ui.transform, false);
        inBattle.AddComponent<InBattlePanel>();
    }
}
