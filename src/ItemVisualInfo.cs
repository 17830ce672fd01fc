/*
 * A plain holder for a local position, Euler rotation and scale.
 */
using UnityEngine;

public class ItemVisualInfo
{
    public Vector3 localPosition;
    public Vector3 localEuler;
    public Vector3 localScale;
}
