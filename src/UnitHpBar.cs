/*
 * Health bar that, after the base update, sets the fill sprite from the health fraction: green
 * above 0.75, yellow from 0.35 to 0.75, and red below that.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitHpBar : ProgressBar
{
    public Image fillImage;

    public Sprite spriteGreen;
    public Sprite spriteYellow;
    public Sprite spriteRed;

    override protected void OnUpdateProgress(float maxValue, float value)
    {
        base.OnUpdateProgress(maxValue, value);

        // For example, 30 of 100 gives 0.3, which is red. A maxValue of 0 gives infinity (green)
        // for positive health and NaN (red) for zero health, because NaN fails both comparisons.
        float progress = value / maxValue;

        Sprite sprite = null;
        if (progress > 0.75f)
        {
            sprite = spriteGreen;
        }
        else if (progress <= 0.75f && progress >= 0.35f)
        {
            sprite = spriteYellow;
        }
        else
        {
            sprite = spriteRed;
        }

        if (sprite != null)
        {
            fillImage.overrideSprite = sprite;
        }
    }
}
