// Stands in for UnityEngine.XR. There is no headset here: everything answers "no device" until the host
// sets otherwise (XRSettings.enabled / loadedDeviceName, XRDevice.isPresent / model / refreshRate, and
// InputTracking.nodeStates for the tracked controllers).
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker
    }

    public struct XRNodeState
    {
        Vector3 positionValue;
        Quaternion rotationValue;
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
        public Vector3 position { set { positionValue = value; } }
        public Quaternion rotation { set { rotationValue = value; } }
        /// <summary>
        /// In this stub TryGetPosition and TryGetRotation return the tracked flag; in Unity they
        /// return whether position or rotation data is available, which tracked does not decide.
        /// </summary>
        public bool TryGetPosition(out Vector3 position) { position = positionValue; return tracked; }
        public bool TryGetRotation(out Quaternion rotation) { rotation = rotationValue; return tracked; }
    }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive { get { return enabled && XRDevice.isPresent; } }
        public static string loadedDeviceName { get; set; } = "";
        public static string[] supportedDevices { get; set; } = new string[0];

        public static void LoadDeviceByName(string deviceName)
        {
            loadedDeviceName = deviceName;
        }
    }

    public static class XRDevice
    {
        public static bool isPresent { get; set; }
        public static string model { get; set; } = "";
        public static float refreshRate { get; set; }
    }

    public static class InputTracking
    {
        public static List<XRNodeState> nodeStates { get; } = new List<XRNodeState>();

        public static void GetNodeStates(List<XRNodeState> states)
        {
            states.Clear();
            states.AddRange(nodeStates);
        }
    }
}
