using System;
using System.Reflection;
using BattleJournalView;
using TMPro;
using UI.Clans;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The clans' part of the Camp: the camp buttons of the clans, the leaderboards and the battle journal
/// (dialogs no UIManagerCamp field holds; the journal's shows the unseen battles), the clans panel's tabs,
/// rows, fields and buttons, the clan forms, the blazons to pick from, and the rows of the leaderboards
/// and the journal.
/// </summary>
public partial class CampLayout
{
    /// <summary>A list row's controls bound as in the row prefab, on every copy (the stand-in's Instantiate copies no listeners).</summary>
    class RowButtons : MonoBehaviour
    {
        public Action<GameObject> bind;

        void Awake() => bind(gameObject);
    }

    partial void LayoutClans(UIManagerCamp ui)
    {
        // the serialized fields the scene fills, by name as the scene file holds them
        FieldInfo Field(Component owner, string name) => owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        T Get<T>(Component owner, string name) => (T)Field(owner, name).GetValue(owner);
        // count objects under the owner, or under parent(i)
        void Objects(Component owner, string name, int count, Func<int, Transform> parent = null)
        {
            var field = Field(owner, name);
            var type = field.FieldType.GetElementType();
            var objects = Array.CreateInstance(type, count);
            for (int i = 0; i < count; i++)
            {
                var go = Child(parent?.Invoke(i) ?? owner.transform, name + i);
                objects.SetValue(type == typeof(GameObject) ? go : (object)go.AddComponent(type), i);
            }
            field.SetValue(owner, objects);
        }
        // a list view's item prefab, which its rows are copies of; bind binds a copy's controls
        TItem Row<TItem, TEntry>(ListViewCustom<TItem, TEntry> view, Action<TItem> bind) where TItem : ListViewItem
        {
            var row = Child(view.transform, typeof(TItem).Name);
            row.SetActive(false);
            row.AddComponent<RowButtons>().bind = go => bind(go.GetComponent<TItem>());
            return view.DefaultItem = row.AddComponent<TItem>();
        }
        Button Tap(GameObject go) => go.GetComponent<Button>();

        // the clans panel: ranking, clan info and members, chat
        var clans = ui.clansPanel;
        Bind(Child(ui.transform, "clansButton").AddComponent<Button>(), clans.Show);
        Objects(clans, "_tabsPanels", 3);
        // each tab's objects under its panel, as OnTabSelected shows them: 0 the ranking, search and create; 1 the player's
        // clan and its members; 2 the chat and the card request; the tab row under the tabs, which show only in a clan
        var tabParts = new[]
        {
            new[] { "_raitingPanel", "_clansListView", "_searchClanName", "_findButton", "_resetButton", "_craeteButton" },
            new[] { "_nameText", "_cup", "_ovHonor", "_population", "_typeText", "_minHonor", "_description", "_blazonImage",
                "_presidentPanel", "_soldierPanel", "_clanDissolvedText", "_membersListView" },
            new[] { "_chatListView", "_chatScrollRect", "_messageInputField", "_sendButton", "_requestButton", "_requestCardsList", "_timerLabel" },
        };
        for (int i = 0; i < tabParts.Length; i++)
            foreach (var name in tabParts[i])
                (Get<object>(clans, name) as GameObject ?? Get<Component>(clans, name).gameObject).transform
                    .SetParent(Get<GameObject[]>(clans, "_tabsPanels")[i].transform, false);
        Get<TabsControl>(clans, "_tabsControl").transform.SetParent(Get<GameObject>(clans, "_tabs").transform, false);
        Tabs(Get<TabsControl>(clans, "_tabsControl"), 3);
        // the ranking: a row opens its clan, the bottom of the list loads the next page; the search by name
        var clanList = Get<ClansListView>(clans, "_clansListView");
        Row(clanList, row => Tap(row.gameObject).onClick.AddListener(row.OnClick)).gameObject.AddComponent<Button>();
        clanList.ScrollRect.onValueChanged.AddListener(clans.OnScrollClansRectValueChanged);
        Get<InputField>(clans, "_searchClanName").onValueChanged.AddListener(clans.OnValueSearchChanged);
        Bind(Get<Button>(clans, "_findButton"), clans.SearchClan);
        Bind(Get<GameObject>(clans, "_craeteButton").AddComponent<Button>(), () => clans.CreateClan(ui.createClanPanel));
        // the president modifies and dissolves the clan, the others leave it
        Buttons(Get<GameObject>(clans, "_presidentPanel").transform, clans.ModifyClan, clans.DissolveClan);
        Buttons(Get<GameObject>(clans, "_soldierPanel").transform, clans.LeaveClan);
        // they and the dissolved note show once the player's clan is known (a player with no clan could modify, leave or dissolve none)
        foreach (var name in new[] { "_presidentPanel", "_soldierPanel", "_clanDissolvedText" })
            Get<GameObject>(clans, name).SetActive(false);
        // a member row's buttons for the president: accept or decline a prospect; kick, promote or demote a member
        // (each named after its handler)
        void ByName(GameObject group, params UnityAction[] handlers)
        {
            foreach (var handler in handlers)
                Tap(group.transform.Find(handler.Method.Name).gameObject).onClick.AddListener(handler);
        }
        var memberRow = Row(Get<MembersListView>(clans, "_membersListView"), row =>
        {
            ByName(row.prospectButtons, row.OnAccept, row.OnDecline);
            ByName(row.memberButtons, row.OnKick, row.OnPromote, row.OnDemote);
        });
        foreach (var name in new[] { "OnAccept", "OnDecline" })
            Child(memberRow.prospectButtons.transform, name).AddComponent<Button>();
        foreach (var name in new[] { "OnKick", "OnPromote", "OnDemote" })
            Child(memberRow.memberButtons.transform, name).AddComponent<Button>();
        // a chat row: one view per ChatMessageType, each holding its texts; the alm and regular views for
        // others' entries and for the player's own; an alm's give button
        var chatRow = Row(Get<ChatListView>(clans, "_chatListView"), row =>
        {
            foreach (var send in Get<GameObject[]>(row, "_sendButton"))
                Tap(send).onClick.AddListener(row.OnClick);
        });
        Objects(chatRow, "_messages", Enum.GetValues(typeof(ChatMessageType)).Length);
        Transform View(ChatMessageType type) => Get<GameObject[]>(chatRow, "_messages")[(int)type].transform;
        foreach (var name in new[] { "_regularName", "_regularRank", "_regularTime", "_regularMessage" })
            Objects(chatRow, name, 2, i => View(i == 0 ? ChatMessageType.Regular : ChatMessageType.MyRegular));
        foreach (var name in new[] { "_littleCardControl", "_progressBar", "_almTime", "_almName", "_almRank", "_sendButton" })
            Objects(chatRow, name, 2, i => View(i == 0 ? ChatMessageType.Alm : ChatMessageType.MyAlm));
        foreach (var name in new[] { "_systemTime", "_systemMessage", "_systemName" })
            Get<TMP_Text>(chatRow, name).transform.SetParent(View(ChatMessageType.System), false);
        foreach (var send in Get<GameObject[]>(chatRow, "_sendButton"))
            send.AddComponent<Button>();
        Get<InputField>(clans, "_messageInputField").onValueChanged.AddListener(clans.OnValueChatChaged);
        Bind(Get<Button>(clans, "_sendButton"), clans.SendChatMessage);
        Get<ScrollRect>(clans, "_chatScrollRect").onValueChanged.AddListener(clans.OnScrollAlmsRectValueChanged);
        // the request button lists the player's cards; the one picked is asked for
        Get<Button>(clans, "_requestButton").onClick.AddListener(clans.RequestCards);
        var requestCards = Get<ListView>(clans, "_requestCardsList");
        requestCards.OnSelectString.AddListener(clans.OnRequestCardSelected);
        requestCards.gameObject.SetActive(false);

        // another clan's info: join or apply
        Bind(Get<Button>(ui.clanInfoPanel, "_joinButton"), ui.clanInfoPanel.Join);

        // the blazons a new clan picks from, in a grid: a blazon's sibling index is its number
        var blazonsPanel = Child<BlazonsPanel>(ui.transform);
        var blazons = Child(blazonsPanel.transform, "blazons");
        for (int i = 0; i < 3; i++)
        {
            var blazon = Child(blazons.transform, "blazon" + i);
            blazon.AddComponent<Image>();
            Bind(blazon.AddComponent<Button>(), () => blazonsPanel.SetBlazon(blazon.transform));
        }
        // the new clan's form: its fields, its type (a tap switches it), its blazon (a tap opens the blazons), create
        var create = ui.createClanPanel;
        Get<InputField>(create, "_name").onValueChanged.AddListener(create.OnValueNameChanged);
        Get<InputField>(create, "_description").onValueChanged.AddListener(create.OnValueDescriptinoChanged);
        Get<TMP_InputField>(create, "_minimalHonor").onValueChanged.AddListener(create.OnValueHonorChange);
        Bind(Get<TMP_Text>(create, "_clanType").gameObject.AddComponent<Button>(), create.ChangeClanType);
        Bind(Get<Image>(create, "_blazonImage").gameObject.AddComponent<Button>(), blazonsPanel.Show);
        Bind(Get<UIButton>(create, "_createButton").button, create.CreateClan);
        // the president's form: the type (a tap switches it), save
        var modify = ui.modifyClanPanel;
        Bind(modify.clanType.gameObject.AddComponent<Button>(), modify.ChangeClanType);
        Buttons(modify.transform, modify.Save);

        // the leaderboards (all, friends): a row opens the player's profile, its blazon the clan; a row's
        // name label under the group without and with a clan, the clan's blazon and name under the latter;
        // the bottom of the list loads the next page
        var leaderboards = Child<LeaderboardsPanel>(ui.transform);
        Bind(Child(ui.transform, "leaderboardsButton").AddComponent<Button>(), leaderboards.Show);
        Tabs(leaderboards.tabsControl, 2);
        var leaderRow = Row(leaderboards.listView, row =>
        {
            Tap(row.gameObject).onClick.AddListener(row.OnClick);
            Tap(row._clanImage.gameObject).onClick.AddListener(row.OnClanClick);
        });
        Objects(leaderRow, "characterName", 2, i => (i == 0 ? leaderRow._nameWithOutClan : leaderRow._nameWithClan).transform);
        Under(leaderRow._nameWithClan, leaderRow._clanImage, leaderRow._clanName);
        leaderRow.gameObject.AddComponent<Button>();
        leaderRow._clanImage.gameObject.AddComponent<Button>();
        leaderboards.listView.ScrollRect.onValueChanged.AddListener(leaderboards.OnScrollrectValueChanged);
        // a player's profile: the clan opens its info
        Bind(ui.playerPublicProfilePanel.clanGroup.AddComponent<Button>(), ui.playerPublicProfilePanel.OnClanClick);

        // the battle journal (attacks, defences): its button shows the unseen battles; a row shows both sides'
        // six cards, each side's clan opens its info
        var journal = Child<BattleJournalPanel>(ui.transform);
        var journalButton = Child(ui.transform, "journalButton");
        Bind(journalButton.AddComponent<Button>(), journal.Show);
        ui.unseenBattlesLabel.transform.SetParent(journalButton.transform, false);
        Tabs(journal.tabsControl, 2);
        var journalRow = Row(journal.listView, row =>
        {
            Tap(row.leftClanPanel).onClick.AddListener(() => row.OnClanClick(false));
            Tap(row.rightClanPanel).onClick.AddListener(() => row.OnClanClick(true));
        });
        Objects(journalRow, "leftCards", 6);
        Objects(journalRow, "rightCards", 6);
        journalRow.leftClanPanel.AddComponent<Button>();
        journalRow.rightClanPanel.AddComponent<Button>();
        // each side's clan blazon and name under its clan panel, which shows only for a side in a clan
        Under(journalRow.leftClanPanel, journalRow.leftClanImage, journalRow.leftClanName);
        Under(journalRow.rightClanPanel, journalRow.rightClanImage, journalRow.rightClanName);

        // each of these dialogs closes by its close button
        foreach (var dialog in new BasePanel[] { clans, ui.clanInfoPanel, create, modify, blazonsPanel, leaderboards, ui.playerPublicProfilePanel, journal })
            Buttons(dialog.transform, dialog.Hide);
    }
}
