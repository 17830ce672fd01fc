using System.Linq;
using Gameplay.Camp.Buildings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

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
        // the dialogs the camp's buttons open that no manager field holds
        var options = Child<OptionsPanel>(ui.transform);
        options.musicSlider.onValueChanged.AddListener(options.SetMusicVolume);
        options.sfxSlider.onValueChanged.AddListener(options.SetSfxVolume);
        Child<LinkAccountPanel>(ui.transform);
        var cheats = Child<CheatsPanel>(ui.transform);
        var addBot = Child<CheatsPanelAddBot>(ui.transform);
        addBot.cheatsPanel = cheats;
        addBot.equipmentBox = Children<UIWidgets.Combobox>(addBot, 3);
        addBot.equipmentLevelInputs = Children<TMPro.TMP_InputField>(addBot, 3);
        addBot.runesBox = Children<UIWidgets.Combobox>(addBot, 3);
        addBot.cardBox = Children<UIWidgets.Combobox>(addBot, 6);
        addBot.cardLevelInputs = Children<TMPro.TMP_InputField>(addBot, 6);
        // the buildings, each with its AudioSource and a position per level (the level tables hold three)
        var buildings = new GameObject("buildings");
        buildings.SetActive(false);
        buildings.transform.SetParent(transform, false);
        // the gold mine and the portal are tutorial targets (a tap on the building)
        Building<GoldMine>(buildings, TutorialStep.upgradeGoldMine).flagPositions = new Vector3[3];
        Building<GoldSilo>(buildings).sparcePositions = new Vector3[3]; // its flag shows from level 8
        Building<MasterCardBuilding>(buildings).flagPositions = new Vector3[3];
        var workshop = Building<WorkshopBuilding>(buildings);
        workshop.smokePositions = new Vector3[3];
        workshop.firePositions = new Vector3[3];
        workshop.glowPositions = new Vector3[3];
        Building<Gameplay.Camp.PortalBuilding>(buildings, TutorialStep.openPortal).dialog = ui.magicMirror;
        LayoutShopAndCards(ui);
        LayoutClans(ui);
        LayoutItems(ui);
        LayoutBattleEntry(ui);
        // the scene keeps every dialog inactive until shown
        foreach (var dialog in root.GetComponentsInChildren<BasePanel>(true).Concat(buildings.GetComponentsInChildren<BasePanel>(true)))
            dialog.gameObject.SetActive(false);
        buildings.SetActive(true);
        root.SetActive(true);
    }

    /// <summary>A UI object under the parent (a rect, as under the camp's canvas).</summary>
    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Makes the object the target of these tutorial steps.</summary>
    static T Target<T>(GameObject go, params TutorialStep[] steps) where T : TutorialStepBase
    {
        var target = go.AddComponent<T>();
        target.steps = steps.Select(s => new TutorialStepObject { tutorialStep = s, arrowType = TutorialHintArrow.BotCenter }).ToArray();
        return target;
    }

    /// <summary>A button whose tap completes its tutorial steps, if any, and runs its handler.</summary>
    static void Bind(Button button, UnityAction onClick, params TutorialStep[] steps)
    {
        if (steps.Length > 0)
            button.onClick.AddListener(Target<TutorialStepUI>(button.gameObject, steps).MarkAsCompleted);
        button.onClick.AddListener(onClick);
    }

    /// <summary>A button for each handler, under the parent and named after its handler.</summary>
    static void Buttons(Transform parent, params UnityAction[] handlers)
    {
        foreach (var handler in handlers)
            Bind(Child(parent, handler.Method.Name).AddComponent<Button>(), handler);
    }

    /// <summary>A tab row's tabs: each tab's selected and not-selected copy.</summary>
    static void Tabs(TabsControl tabs, int count)
    {
        for (int i = 0; i < count; i++)
            foreach (var list in new[] { tabs.tabsActive, tabs.tabsNotActive })
                list.Add(Child(tabs.transform, "tab" + i).AddComponent<TabItemControl>());
    }

    static T Child<T>(Transform parent) where T : Component => Child(parent, typeof(T).Name).AddComponent<T>();

    static T[] Children<T>(Component parent, int count) where T : Component =>
        Enumerable.Range(0, count).Select(i => Child<T>(parent.transform)).ToArray();

    static T Building<T>(GameObject parent, params TutorialStep[] steps) where T : CampBuilding
    {
        var go = new GameObject(typeof(T).Name, typeof(AudioSource), typeof(BoxCollider2D));
        go.transform.SetParent(parent.transform, false);
        if (steps.Length > 0)
            Target<TutorialStepScene>(go, steps);
        return go.AddComponent<T>();
    }
}
