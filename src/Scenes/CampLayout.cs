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
        Bind(Child(ui.transform, "friendsButton").AddComponent<Button>(), () => friendsPanel.SetActive(true)); // the HUD's friends button shows it
        // the runes icon's two sprites: active, expired
        ui.runesSprites = new[] { Resources.Load<Sprite>("Sprites/runesActive"), Resources.Load<Sprite>("Sprites/runesExpired") };
        // the wait overlay shows only while a request asks for it
        ui.waitPanel.SetActive(false);
        // the price labels' colours: enough currency, not enough
        ui.buyEnoughCurrencyColor = Color.white;
        ui.buyNotEnoughCurrencyColor = Color.red;
        // every alert's OK (its own button) and Cancel
        foreach (var alert in new GameAlert[] { ui.alertPanel, ui.magicMirror.chestAlert })
        {
            Buttons(alert.transform, alert.OnButtonOk);
            Bind(alert.buttonCancel.AddComponent<Button>(), alert.OnButtonCancel);
        }
        Buttons(ui.rateGamePanel.transform, ui.rateGamePanel.OnButtonRate, ui.rateGamePanel.OnButtonLater, ui.rateGamePanel.OnButtonNever);
        Buttons(ui.sharingPanel.transform, ui.sharingPanel.OnButtonShare);
        Bind(ui.levelUpPanel.buttonClose, ui.levelUpPanel.CloseDialog);
        Bind(Child(ui.transform, "videoButton").AddComponent<Button>(), ui.videoPanel.Show);
        Bind(ui.videoPanel.GetComponentInChildren<Button>(true), ui.videoPanel.ShowRewardedVideo);
        // the dialogs the camp's buttons open that no manager field holds, with their controls
        var options = Child<OptionsPanel>(ui.transform);
        options.audioMixer = Resources.Load<UnityEngine.Audio.AudioMixer>("AudioMixer"); // the game's one mixer asset, kept across scenes
        Bind(Child(ui.transform, "optionsButton").AddComponent<Button>(), options.Show);
        options.musicSlider.onValueChanged.AddListener(options.SetMusicVolume);
        options.sfxSlider.onValueChanged.AddListener(options.SetSfxVolume);
        var link = Child<LinkAccountPanel>(ui.transform);
        Bind(options.btnLinkAccount.AddComponent<Button>(), link.Show);
        Buttons(link.transform, link.Hide);
        // each view's parts under the group SetViewMode shows for it
        Under(link.groupChoseDevice, link.labelDeviceType);
        Under(link.groupViewCode, link.viewCodeLabel, link.viewCodeTimerLabel);
        Under(link.groupEnterCode, link.enterCodeLabel, link.btnLinkCode);
        Buttons(link.groupChoseLinkType.transform, link.GenerateLinkCode, link.DisplayEnterCode, link.OnBtnOldDevice);
        Bind(link.labelDeviceType.gameObject.AddComponent<Button>(), link.OnBtnLinkTypedDevice); // the label is the button's
        link.enterCodeLabel.onValueChanged.AddListener(link.CheckEnterCode);
        Bind(link.btnLinkCode, link.OnBtnEnterCode);
        // the cheats (their HUD buttons stay hidden, as UpdateDebugStats has it); the add-bot panel opens from the bots' buttons
        var cheats = Child<CheatsPanel>(ui.transform);
        Bind(ui.cheatsButtonWeb.AddComponent<Button>(), cheats.Show);
        ui.mirrorFightButtonWeb.AddComponent<UIWidgets.Switch>().OnValueChanged.AddListener(cheats.OnSwitchMirrorFight);
        cheats.combobox.OnSelect.AddListener(cheats.ComboboxOnSelect);
        Buttons(cheats.transform, cheats.AddDust, cheats.AddGold, cheats.AddSapphires, cheats.AddCards, cheats.ResetProfile,
            cheats.DropAndroidProfile, cheats.LogoutAndroid, cheats.UnlinkDevice);
        Bind(cheats.labelTutorButton.gameObject.AddComponent<Button>(), cheats.OnSwitchTutorialState); // the label is the button's
        Buttons(cheats.botsButtonsGroup.transform, cheats.DeactivateAllBots, cheats.AddBotsFromFiles, cheats.DeactivateBots);
        var addBot = Child<CheatsPanelAddBot>(ui.transform);
        Bind(Child(cheats.botsButtonsGroup.transform, "addBotButton").AddComponent<Button>(), addBot.Show);
        Destroy(addBot.cheatsPanel.gameObject); // the one the engine made up: the panel logs to the camp's
        addBot.cheatsPanel = cheats;
        // its switch shows the equipment page or the deck page, each holding its boxes and levels; the switch starts off, so the deck page starts hidden
        addBot.equipmentBox = Children<UIWidgets.Combobox>(addBot.equipment.transform, 3);
        addBot.equipmentLevelInputs = Children<TMPro.TMP_InputField>(addBot.equipment.transform, 3);
        addBot.runesBox = Children<UIWidgets.Combobox>(addBot.equipment.transform, 3);
        addBot.cardBox = Children<UIWidgets.Combobox>(addBot.deck.transform, 6);
        addBot.cardLevelInputs = Children<TMPro.TMP_InputField>(addBot.deck.transform, 6);
        addBot.deck.SetActive(false);
        foreach (var box in addBot.runesBox.Concat(addBot.cardBox))
            box.gameObject.AddComponent<InputField>(); // the box's field, which the panel reads the pick from (also while its page is hidden)
        addBot.equipmentBox[0].OnSelect.AddListener(addBot.OnWeaponSelect);
        addBot.equipmentBox[1].OnSelect.AddListener(addBot.OnShieldSelect);
        addBot.equipmentBox[2].OnSelect.AddListener(addBot.OnArmorSelect);
        foreach (var box in addBot.runesBox)
            box.OnSelect.AddListener(addBot.OnRuneSelect);
        foreach (var box in addBot.cardBox)
            box.OnSelect.AddListener(addBot.OnCardSelect);
        foreach (var input in addBot.equipmentLevelInputs)
            input.onEndEdit.AddListener(addBot.OnUpdateEquipLevelInputField);
        foreach (var input in addBot.cardLevelInputs)
            input.onEndEdit.AddListener(addBot.OnUpdateCardLeveInputField);
        addBot.howMuchBotsInput.onEndEdit.AddListener(addBot.OnUpdateHowMuchField);
        foreach (var input in new[] { addBot.workshopLevelInput, addBot.mastercardLevelInput, addBot.goldMineLevelInput, addBot.goldSiloLevelInput })
            input.onEndEdit.AddListener(addBot.OnUpdateCampBuildingLevelField);
        foreach (var input in new[] { addBot.levelInput, addBot.charIdInput, addBot.winsCountInput, addBot.honorInput, addBot.battlesCountInput })
            input.onEndEdit.AddListener(addBot.OnUpdateInputFields);
        Buttons(addBot.transform, addBot.DumpBotInfo, addBot.AddBot);
        // the buildings, each with its AudioSource and a position per level (the mine's and silo's tables hold ten, the workshop's three)
        var buildings = new GameObject("buildings");
        buildings.SetActive(false);
        buildings.transform.SetParent(transform, false);
        // the gold mine and the portal are tutorial targets (a tap on the building)
        Building<GoldMine>(buildings, TutorialStep.upgradeGoldMine).flagPositions = new Vector3[10];
        var silo = Building<GoldSilo>(buildings);
        silo.sparcePositions = new Vector3[10];
        silo.flagPositions = new Vector3[3]; // its flag shows from level 8
        Building<MasterCardBuilding>(buildings).flagPositions = new Vector3[4]; // its flag shows for levels 1 to 4
        var workshop = Building<WorkshopBuilding>(buildings);
        workshop.smokePositions = new Vector3[3];
        workshop.firePositions = new Vector3[3];
        workshop.glowPositions = new Vector3[3];
        Building<Gameplay.Camp.PortalBuilding>(buildings, TutorialStep.openPortal).dialog = ui.magicMirror;
        // each building's dialog: its action and close buttons; the silo-full text shows only when the mine's gold finds the silo full
        foreach (var dialog in buildings.GetComponentsInChildren<CampBuildingPanel>(true))
        {
            Bind(dialog.button.button, dialog.OnButtonClick);
            Buttons(dialog.transform, dialog.Hide);
            dialog.goldsiloFullText.gameObject.SetActive(false);
        }
        LayoutShopAndCards(ui);
        LayoutClans(ui);
        LayoutItems(ui);
        LayoutBattleEntry(ui);
        // a close button on each of these dialogs
        foreach (var dialog in new BasePanel[] { options, addBot, ui.videoPanel, ui.sharingPanel, ui.shopPanel, ui.masterCardPanel, ui.cardInfoPanel })
            Buttons(dialog.transform, dialog.Hide);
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

    /// <summary>A tab row's tabs: each tab's selected and not-selected copy; a tab not selected is a button, as the shop's.</summary>
    static void Tabs(TabsControl tabs, int count)
    {
        for (int i = 0; i < count; i++)
            foreach (var list in new[] { tabs.tabsActive, tabs.tabsNotActive })
                list.Add(Child(tabs.transform, "tab" + i).AddComponent<TabItemControl>());
        foreach (var tab in tabs.tabsNotActive)
            Bind(tab.gameObject.AddComponent<Button>(), tab.OnClick);
    }

    /// <summary>Puts the parts under the group that the panel's code shows and hides with them.</summary>
    static void Under(GameObject group, params Component[] parts)
    {
        foreach (var part in parts)
            part.transform.SetParent(group.transform, false);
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
