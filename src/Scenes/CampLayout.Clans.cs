using System;
using System.Reflection;
using BattleJournalView;
using UI.Clans;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clans' part of the Camp: the clans panel's tabs, chat rows and card request, the blazons to
/// pick from, the leaderboards and the battle journal (dialogs no UIManagerCamp field holds).
/// </summary>
public partial class CampLayout
{
    partial void LayoutClans(UIManagerCamp ui)
    {
        // the serialized fields the scene fills, by name as the scene file holds them
        FieldInfo Field(Component owner, string name) => owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        T Get<T>(Component owner, string name) => (T)Field(owner, name).GetValue(owner);
        void Objects(Component owner, string name, int count)
        {
            var field = Field(owner, name);
            var type = field.FieldType.GetElementType();
            var objects = Array.CreateInstance(type, count);
            for (int i = 0; i < count; i++)
            {
                var go = Child(owner.transform, name + i);
                objects.SetValue(type == typeof(GameObject) ? go : (object)go.AddComponent(type), i);
            }
            field.SetValue(owner, objects);
        }
        // a list view's item prefab, which its rows are copies of
        TItem Row<TItem, TEntry>(ListViewCustom<TItem, TEntry> view) where TItem : ListViewItem
        {
            var row = Child(view.transform, typeof(TItem).Name);
            row.SetActive(false);
            return view.DefaultItem = row.AddComponent<TItem>();
        }

        // the clans panel: ranking, clan info and members, chat
        var clans = ui.clansPanel;
        Objects(clans, "_tabsPanels", 3);
        Tabs(Get<TabsControl>(clans, "_tabsControl"), 3);
        // a chat row: one view per ChatMessageType; the alm and regular views for others' entries and for the player's own
        var chatRow = Row(Get<ChatListView>(clans, "_chatListView"));
        Objects(chatRow, "_messages", Enum.GetValues(typeof(ChatMessageType)).Length);
        foreach (var name in new[] { "_regularName", "_regularRank", "_regularTime", "_regularMessage", "_littleCardControl", "_progressBar", "_almTime", "_almName", "_almRank", "_sendButton" })
            Objects(chatRow, name, 2);
        // the request button lists the player's cards; the one picked is asked for
        Get<Button>(clans, "_requestButton").onClick.AddListener(clans.RequestCards);
        var requestCards = Get<ListView>(clans, "_requestCardsList");
        requestCards.OnSelectString.AddListener(clans.OnRequestCardSelected);
        requestCards.gameObject.SetActive(false);

        // the blazons a new clan picks from, in a grid: a blazon's sibling index is its number
        var blazons = Child(Child<BlazonsPanel>(ui.transform).transform, "blazons");
        for (int i = 0; i < 3; i++)
            Child(blazons.transform, "blazon" + i).AddComponent<Image>();

        // the leaderboards (all, friends): a row's name label without and with a clan
        var leaderboards = Child<LeaderboardsPanel>(ui.transform);
        Tabs(leaderboards.tabsControl, 2);
        Objects(Row(leaderboards.listView), "characterName", 2);

        // the battle journal (attacks, defences): a row shows both sides' six cards
        var journal = Child<BattleJournalPanel>(ui.transform);
        Tabs(journal.tabsControl, 2);
        var journalRow = Row(journal.listView);
        Objects(journalRow, "leftCards", 6);
        Objects(journalRow, "rightCards", 6);
    }
}
