/*
 * When it starts, makes this object's camera render only to the stereo eye chosen in
 * RenderOnlyToEye.
 */
using UnityEngine;

public class SingleEyeCamera : MonoBehaviour
{
    public enum Eye { Left, Right };
    public Eye RenderOnlyToEye;

    private void Start() {
        Camera cam = GetComponent<Camera>();

        cam.stereoTargetEye = (RenderOnlyToEye == Eye.Left ? StereoTargetEyeMask.Left : StereoTargetEyeMask.Right);
    }
}
