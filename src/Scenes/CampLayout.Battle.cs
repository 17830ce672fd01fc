using UnityEngine;

/// <summary>The camp's battle entry: the in-battle panel, which searches (or, in the tutorial and mirror fights, skips the search) and loads the battle,
/// opened by the portal menu's search button.</summary>
public partial class CampLayout
{
    partial void LayoutBattleEntry(UIManagerCamp ui)
    {
        var panel = Child<InBattlePanel>(ui.transform);
        // the portal menu's search button opens it; it is the tutorial's findEnemy target
        Bind(ui.magicMirror.searchButton, panel.Show, TutorialStep.findEnemy);
    }
}
