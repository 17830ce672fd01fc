using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A row of tabs: tabsActive[i] shows while tab i is selected, tabsNotActive[i] otherwise.
/// SelectTab tells the owner through OnTabSelected(int), looked up by name on this object and its
/// parents as Unity's SendMessageUpwards does, so a private handler is reached too.
/// </summary>
public class TabsControl : MonoBehaviour
{
    public List<TabItemControl> tabsActive = new List<TabItemControl>();
    public List<TabItemControl> tabsNotActive = new List<TabItemControl>();

    private int selectedTab = -1;

    /// <summary>
    /// A hidden tab row forgets its selection, so the owner's SelectTab on the next show runs.
    /// </summary>
    private void OnDisable()
    {
        selectedTab = -1;
    }

    /// <summary>
    /// Redraws the tabs; with clearSelection no tab is selected, so the next SelectTab always runs.
    /// </summary>
    public void Reset(bool clearSelection)
    {
        UpdateTabs(clearSelection ? -1 : selectedTab);
    }

    /// <summary>
    /// Selecting the selected tab again does nothing unless forced.
    /// </summary>
    public void SelectTab(int index, bool force = false)
    {
        if (index == selectedTab && !force)
            return;

        UpdateTabs(index);
        var args = new object[] { index };
        foreach (var behaviour in GetComponentsInParent<MonoBehaviour>())
        {
            var handler = behaviour.GetType().GetMethod("OnTabSelected", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
            if (handler != null)
                handler.Invoke(behaviour, args);
        }
    }

    /// <summary>
    /// Shows tab index as selected without telling the owner.
    /// </summary>
    public void UpdateTabs(int index)
    {
        selectedTab = index;
        for (int i = 0; i < tabsActive.Count; i++)
            tabsActive[i].gameObject.SetActive(i == index);
        for (int i = 0; i < tabsNotActive.Count; i++)
            tabsNotActive[i].gameObject.SetActive(i != index);
    }
}
