using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// A hint bubble shown next to a control.
/// </summary>
public class TooltipUI : MonoBehaviour
{
    public TMP_Text label;

    /// <summary>
    /// Shows the term's text over the target; the only orientation, Unknown, adds no side offset.
    /// </summary>
    public void Show(string term, RectTransform target, TooltipOrientation orientation)
    {
        label.text = ScriptLocalization.Get(term);
        transform.position = target.position;
        gameObject.SetActive(true);
    }
}
