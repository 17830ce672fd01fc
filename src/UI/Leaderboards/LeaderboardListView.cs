/*
 * The list view binds leaderboard entries to row items by passing each entry to the item's
 * SetData. Its coloring hooks are empty, so rows keep the background that SetData gives them.
 */
using UnityEngine;
using UIWidgets;

namespace UI.Leaderboards
{
    public class LeaderboardListView : ListViewCustom<LeaderboardListItem, LeaderboardEntry>
    {
        override protected void SetData(LeaderboardListItem component, LeaderboardEntry data)
        {
            component.SetData(data);
        }

        override protected void DefaultColoring(LeaderboardListItem component)
        {
        }

        override protected void SelectColoring(LeaderboardListItem component)
        {
        }

        override protected void HighlightColoring(LeaderboardListItem component)
        {
        }
    }
}
