using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A bar whose fill rect spans Value / MaxValue of its width (anchorMax.x), with a "value/max"
/// label where one is set. With animateProgress on, changes slide there over animationTime;
/// InitValues always snaps. Subclasses restyle the bar in OnUpdateProgress.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    public RectTransform fillRect;
    public TMP_Text label;
    public bool animateProgress = true;
    public float animationTime = 0.3f;

    public double Value { get; private set; }
    public double MaxValue { get; private set; }

    private double shownValue;
    private Coroutine animationTask;

    public void InitValues(double maxValue, double value)
    {
        StopAnimation();
        MaxValue = maxValue;
        Value = shownValue = value;
        OnUpdateProgress((float)maxValue, (float)value);
    }

    public void UpdateValue(double value)
    {
        UpdateValues(MaxValue, value);
    }

    public void UpdateMaxValue(double maxValue)
    {
        UpdateValues(maxValue, Value);
    }

    public void UpdateValues(double maxValue, double value)
    {
        StopAnimation();
        MaxValue = maxValue;
        Value = value;
        // A coroutine cannot run on an inactive object, so a hidden bar snaps.
        if (animateProgress && gameObject.activeInHierarchy)
        {
            animationTask = StartCoroutine(Animate());
            return;
        }
        shownValue = value;
        OnUpdateProgress((float)maxValue, (float)value);
    }

    private IEnumerator Animate()
    {
        double from = shownValue;
        for (float t = 0f; t < animationTime; t += Time.deltaTime)
        {
            shownValue = from + (Value - from) * (t / animationTime);
            OnUpdateProgress((float)MaxValue, (float)shownValue);
            yield return null;
        }
        animationTask = null;
        shownValue = Value;
        OnUpdateProgress((float)MaxValue, (float)Value);
    }

    private void StopAnimation()
    {
        if (animationTask != null)
        {
            StopCoroutine(animationTask);
            animationTask = null;
        }
    }

    protected virtual void OnUpdateProgress(float maxValue, float value)
    {
        float progress = maxValue > 0f ? Mathf.Clamp01(value / maxValue) : 0f;
        fillRect.anchorMax = new Vector2(progress, fillRect.anchorMax.y);
        if (label != null)
            label.text = string.Format("{0:F0}/{1:F0}", value, maxValue);
    }
}
