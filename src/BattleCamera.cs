/*
 * Sizes the main orthographic camera on Awake, in edit mode too, as cameraHeight times the
 * screen's height over its width.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BattleCamera : MonoBehaviour
{
    public float cameraHeight;

    private void Awake()
    {
        AdjustCameraSize();
    }

    private void AdjustCameraSize()
    {
        Camera.main.orthographicSize = cameraHeight / (float)Screen.width * (float)Screen.height;
    }
}
