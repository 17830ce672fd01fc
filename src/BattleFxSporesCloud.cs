/*
 * Once cloudTarget is set, this moves the effect onto the "line_5" layer and tweens it to the
 * target's center pivot over 1.5 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class BattleFxSporesCloud : BattleFX
{
    public UnitView cloudTarget;

    public void MoveToTarget()
    {
        if (cloudTarget != null)
        {
            SetRenderLayer("line_5");
            transform.DOMove(cloudTarget.GetPivot(UnitPivotType.Center).position, 1.5f);
        }
    }
}
