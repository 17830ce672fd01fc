/*
 * This panel shows leaderboard tabs and requests each tab's data from the Leaderboards singleton.
 * Results arrive through the static OnGetLeaderboard event, which the panel subscribes to only
 * while shown. Responses for a tab other than the active one are dropped. A full load replaces the
 * list's data source, while an update appends entries between BeginUpdate and EndUpdate. Scrolling
 * to the bottom requests more data for the active tab.
 */
using System.Collections.Generic;
using Spine;
using UI.Leaderboards;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using UIWidgets;

public class LeaderboardsPanel : BasePanel
{
    public TabsControl tabsControl;
    public LeaderboardListView listView;
    public TMP_Text getDataLabel;
    public GameObject tabFriendsActive;
    public GameObject tabFriendsNotActive;
    
    private LeaderboardType _activeTab;


    /// <summary>
    /// Scroll inertia is stopped and the list cleared before the request, so rows from the previous
    /// tab are not shown under the new one.
    /// </summary>
    private void OnTabSelected(int index)
    {
        _activeTab = (LeaderboardType)index;
        listView.ScrollRect.StopMovement();
        listView.Clear();
        getDataLabel.gameObject.SetActive(true);
        Leaderboards.Instance.GetLeaderboard(_activeTab);
    }
    
    protected override void InitDialog()
    {
        base.InitDialog();
        getDataLabel.gameObject.SetActive(false);
        tabFriendsActive.SetActive(false);
        tabFriendsNotActive.SetActive(false);
    }

    protected override void OnShow()
    {
        base.OnShow();
        
        Leaderboards.OnGetLeaderboard += OnGetLeaderboard;
        
        tabsControl.SelectTab(0);
    }
    
    protected override void OnHide()
    {
        base.OnHide();
        Leaderboards.OnGetLeaderboard -= OnGetLeaderboard;
    }

    private void OnGetLeaderboard(LeaderboardType type, List<LeaderboardEntry> data, bool isUpdate)
    {
        // This drops a late response for a tab the player has already left.
        if (_activeTab != type)
        {
            return;
        }
        
        getDataLabel.gameObject.SetActive(false);

        // Null data hides the loading label but leaves the list as it was.
        if (data == null)
        {
            return;
        }

        if (isUpdate)
        {
            listView.ScrollRect.StopMovement();
            
            listView.DataSource.BeginUpdate();
            foreach (var entry in data)
            {
                listView.DataSource.Add(entry);
            }
            listView.DataSource.EndUpdate();
        }
        else
        {
            listView.DataSource = data.ToObservableList();
        }
    }

    public void OnScrollrectValueChanged(Vector2 vec)
    {
        // A normalized y of 0 is the bottom of the scroll area, so only changes at or past the
        // bottom request an update, once per value change.
        if (vec.y > 0)
        {
            return;
        }

        getDataLabel.gameObject.SetActive(true);
        Leaderboards.Instance.UpdateLeaderBoard(_activeTab);
    }
}
