using UnityEngine;
using UnityEngine.UI;

/// <summary>The camp's battle entry: the in-battle panel, which searches (or, in the tutorial and mirror fights, skips the search) and loads the battle,
/// opened by the portal menu's search button; the portal menu's close button.</summary>
public partial class CampLayout
{
    partial void LayoutBattleEntry(UIManagerCamp ui)
    {
        var panel = Child<InBattlePanel>(ui.transform);
        // its close button shows when no battle can be had
        panel.closeButton.AddComponent<Button>().onClick.AddListener(panel.Hide);
        // the portal menu's search button throws away any stashed chest, as OnBtnSearch does, and opens it;
        // it is the tutorial's findEnemy target
        ui.magicMirror.searchButton.onClick.AddListener(MasterCard.Instance.ClearStash);
        Bind(ui.magicMirror.searchButton, panel.Show, TutorialStep.findEnemy);
        ui.magicMirror.portalCloseButton.onClick.AddListener(ui.magicMirror.OnCloseBtn);
    }
}
