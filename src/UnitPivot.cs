/*
 * A serializable pairing of a pivot type and its transform, searched by UnitView.GetPivot.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitPivot
{
    public UnitPivotType type;
    public Transform position;
}
