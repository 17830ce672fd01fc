using UnityEngine;

/// <summary>
/// The Camp scene's layout: UIManagerCamp with what the scene and its prefabs hold that the code reads.
/// Each part of the camp lays out its own objects (the partial methods, one file each); the dialogs stay
/// inactive until shown.
/// </summary>
public partial class CampLayout : MonoBehaviour
{
    partial void LayoutShopAndCards(UIManagerCamp ui);
    partial void LayoutClans(UIManagerCamp ui);
    partial void LayoutItems(UIManagerCamp ui);
    partial void LayoutBattleEntry(UIManagerCamp ui);

    void Awake()
    {
        var root = new GameObject("UIManagerCamp");
        root.SetActive(false);
        var ui = root.AddComponent<UIManagerCamp>();
        // the friends list sits in its own panel, which UIManagerCamp hides on Awake
        var friendsPanel = new GameObject("friendsPanel");
        friendsPanel.transform.SetParent(root.transform, false);
        ui.friendList.transform.SetParent(friendsPanel.transform, false);
        // the runes icon's two sprites: active, expired
        ui.runesSprites = new[] { Resources.Load<Sprite>("Sprites/runesActive"), Resources.Load<Sprite>("Sprites/runesExpired") };
        LayoutShopAndCards(ui);
        LayoutClans(ui);
        LayoutItems(ui);
        LayoutBattleEntry(ui);
        root.SetActive(true);
    }
}
