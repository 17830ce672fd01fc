using TMPro;
using UnityEngine;

/// <summary>
/// One tab of a TabsControl (a selected or a not-selected copy). OnClick is the button handler of
/// a not-selected tab.
/// </summary>
public class TabItemControl : MonoBehaviour
{
    public TMP_Text label;
    public GameObject icon;
    public RectTransform tabRectTransform;

    public void SetText(string text)
    {
        label.text = text;
    }

    public void SetMode(TabItemControlMode mode)
    {
        icon.SetActive(mode == TabItemControlMode.withIcon);
    }

    public void OnClick()
    {
        foreach (var tabs in FindObjectsOfType<TabsControl>())
        {
            int index = tabs.tabsNotActive.IndexOf(this);
            if (index >= 0)
                tabs.SelectTab(index);
        }
    }
}
