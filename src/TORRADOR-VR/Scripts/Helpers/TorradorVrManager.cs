/*
 * Detects which VR platform is loaded, sets the frame-rate target and turns trigger axes into
 * per-frame press states. It also decides from hand tracking whether each controller is in use.
 * Awake identifies the platform, then Update runs tracking (except on Cardboard and NONE) followed
 * by input polling. Changes in controller use show or hide the remote models and re-parent the
 * Staredown object to a controller or the camera. GetInput combines the Fire1 release with the
 * platform's trigger release.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.XR;

public class TorradorVrManager : MonoBehaviour
{
	/// register new button as needed.
	public enum UnifiedInput
	{
		FIRE,
		BACK,
		ANY
	}

	public enum VrPlatform
	{
		OCULUS,
		MIXED_REALITY,
		VIVE,
		DAYDREAM,
		CARDBOARD,
		NONE
	}

	public VrPlatform CurrentVrPlatform => _vrPlatform;
	/// <summary>
	/// Stays NONE until IdentifyVrPlatform finds an enabled XR device it recognises.
	/// </summary>
	private VrPlatform _vrPlatform = VrPlatform.NONE;

	[SerializeField] private TextMeshProUGUI _debugText;

	/// <summary>
	/// Last accepted controller pose; it changes only when movement passes the threshold in
	/// UpdateTrackingInfo.
	/// </summary>
	private Pose leftHandPose = Pose.identity;
	private Pose rightHandPose = Pose.identity;
	private bool usingLeftController = false;
	private bool usingRightController = false;
	[SerializeField] private GameObject LeftRemote;
	[SerializeField] private GameObject RightRemote;
	/// <summary>
	/// Set by ShowControllers; a remote is active only when this and that side's in-use flag are
	/// both true.
	/// </summary>
	private bool controllersShouldBeVisible;

	/// <summary>
	/// Each trigger uses a three-field state: Down is true for one frame on press, then the held
	/// flag while held, then Up for one frame on release.
	/// </summary>
	private bool _oculusTriggerLeft;
	private bool _oculusTriggerLeftDown;
	private bool _oculusTriggerLeftUp;
	private bool _oculusTriggerRight;
	private bool _oculusTriggerRightDown;
	private bool _oculusTriggerRightUp;

	private bool _mixedRealityTriggerLeft;
	private bool _mixedRealityTriggerLeftDown;
	private bool _mixedRealityTriggerLeftUp;
	private bool _mixedRealityTriggerRight;
	private bool _mixedRealityTriggerRightDown;
	private bool _mixedRealityTriggerRightUp;

	private bool _viveTriggerLeft;
	private bool _viveTriggerLeftDown;
	private bool _viveTriggerLeftUp;
	private bool _viveTriggerRight;
	private bool _viveTriggerRightDown;
	private bool _viveTriggerRightUp;

	private bool leftHandMoved;
	private bool rightHandMoved;
	/// <summary>
	/// Seconds without movement before a controller counts as absent; zero or less disables the
	/// timeout.
	/// </summary>
	[SerializeField] private float controllerFadeOutSeconds;
	private float leftHandTimer;
	private float rightHandTimer;

	private static bool isDaydream;

	private bool leftControllerPresent;
	private bool rightControllerPresent;
	private float framesPerSecond;

	private void Awake()
	{
		IdentifyVrPlatform();
		Debug.Log($"VrPlatform = {_vrPlatform}");

		// set app refreshRate
		float refreshRate = 0;
		// Refresh-rate source order is headset, then screen, then a fixed 90.
		if (XRDevice.isPresent)
		{
			refreshRate = XRDevice.refreshRate;
			Debug.Log($"using refreshrate from VR Headset: {refreshRate}");
		}

		if (refreshRate <= 0)
		{
			refreshRate = Screen.currentResolution.refreshRate;
			Debug.Log($"using refreshrate from Screen: {refreshRate}");
		}

		if (refreshRate <= 0)
		{
			refreshRate = 90;
			Debug.Log($"using fallback refreshrate from VR Headset: {refreshRate}");
		}

		// The target is three times the refresh rate, e.g. 90 Hz gives 270.
		Application.targetFrameRate = (int) (refreshRate * 3);
		Debug.Log("setting targetFPS to " + Application.targetFrameRate);

		// Runs after platform detection because the gaze parent depends on whether the platform is
		// NONE.
		UpdateGazeOrigin();
	}

	private IEnumerator TryLoadingVr()
	{
		XRSettings.LoadDeviceByName("OpenVR");
		// A device loaded by name takes effect at the end of the frame, so XR is enabled only
		// after yielding one frame.
		yield return null;
		XRSettings.enabled = true;
		Debug.Log("After TryLoadingVr");
		IdentifyVrPlatform();
		Debug.Log($"VrPlatform = {_vrPlatform}");

		UpdateGazeOrigin();
	}

	private void IdentifyVrPlatform()
	{
		Debug.Log($"IdentifyVrPlatform");
		if (!XRSettings.enabled)
		{
			_vrPlatform = VrPlatform.NONE;
			return;
		}

		Debug.Log($"XRSettings.isDeviceActive: {XRSettings.isDeviceActive}");
		Debug.Log("XRSettings.supportedDevices: ");
		foreach (string device in XRSettings.supportedDevices)
		{
			Debug.Log(device);
		}

		// Case-insensitive substring checks, first match wins; a name matching none of them leaves
		// the previous platform in place.
		string loadedXrDevice = XRSettings.loadedDeviceName.ToLowerInvariant();
		Debug.Log($"loadedXrDevice: {loadedXrDevice}");
		if (loadedXrDevice.Contains("cardboard"))
		{
			_vrPlatform = VrPlatform.CARDBOARD;
		}
		else if (loadedXrDevice.Contains("daydream"))
		{
			_vrPlatform = VrPlatform.DAYDREAM;
		}
		else if (loadedXrDevice.Contains("oculus"))
		{
			_vrPlatform = VrPlatform.OCULUS;
		}
		else if (loadedXrDevice.Contains("none"))
		{
			_vrPlatform = VrPlatform.NONE;
			// A device named "none" also switches XR off.
			XRSettings.enabled = false;
		}
		else if (loadedXrDevice.Contains("openvr"))
		{
			// Under OpenVR the headset model decides: "oculus" or "vive" in the name, and any
			// other model counts as MIXED_REALITY.
			string loadedXrDeviceName = XRDevice.model.ToLowerInvariant();
			Debug.Log($"loadedXrDeviceName: {loadedXrDeviceName}");
			if (loadedXrDeviceName.Contains("oculus"))
			{
				_vrPlatform = VrPlatform.OCULUS;
			}
			else if (loadedXrDeviceName.Contains("vive"))
			{
				_vrPlatform = VrPlatform.VIVE;
			}
			else
			{
				_vrPlatform = VrPlatform.MIXED_REALITY;
			}
		}
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	private void InputTrackingOnNodeAdded(XRNodeState nodeState)
	{
		// Only LeftHand and RightHand nodes change controller use; other node types are ignored.
		switch (nodeState.nodeType)
		{
			case XRNode.LeftHand:
				Debug.Log("InputTrackingOnNodeAdded (leftHand)");
				SetLeftControllerUsed(true);
				break;
			case XRNode.RightHand:
				Debug.Log("InputTrackingOnNodeAdded (rightHand)");
				SetRightControllerUsed(true);
				break;
		}
	}

	private void InputTrackingOnNodeRemoved(XRNodeState nodeState)
	{
		switch (nodeState.nodeType)
		{
			case XRNode.LeftHand:
				Debug.Log("InputTrackingOnNodeRemoved (leftHand)");

				SetLeftControllerUsed(false);
				break;
			case XRNode.RightHand:
				Debug.Log("InputTrackingOnNodeRemoved (rightHand)");
				SetRightControllerUsed(false);
				break;
		}
	}

	private void InputTrackingOnTrackingAcquired(XRNodeState nodeState)
	{
		switch (nodeState.nodeType)
		{
			case XRNode.LeftHand:
				Debug.Log("InputTrackingOnTrackingAcquired (leftHand)");
				SetLeftControllerUsed(true);
				break;
			case XRNode.RightHand:
				Debug.Log("InputTrackingOnTrackingAcquired (rightHand)");
				SetRightControllerUsed(true);
				break;
		}
	}

	private void InputTrackingOnTrackingLost(XRNodeState nodeState)
	{
		switch (nodeState.nodeType)
		{
			case XRNode.LeftHand:
				Debug.Log("InputTrackingOnTrackingLost (leftHand)");
				SetLeftControllerUsed(false);
				break;
			case XRNode.RightHand:
				Debug.Log("InputTrackingOnTrackingLost (rightHand)");
				SetRightControllerUsed(false);
				break;
		}
	}

	private void Update()
	{
		if (_vrPlatform != VrPlatform.CARDBOARD && _vrPlatform != VrPlatform.NONE)
		{
			UpdateTrackingInfo();
		}

		// Input is polled on every platform; UpdateInput itself does nothing for Daydream,
		// Cardboard and NONE.
		UpdateInput();

		// From unscaled frame time, e.g. 0.011 s gives about 90.9.
		framesPerSecond = CalcFps();
	}

	private void UpdateInput()
	{
		switch (_vrPlatform)
		{
			case VrPlatform.OCULUS:
				// The current fields are passed in as the previous state, and the out arguments
				// overwrite them with the new one.
				UpdateAxisButton("Oculus_TriggerLeft", 0.9f, 0.25f, _oculusTriggerLeft, _oculusTriggerLeftDown,
					_oculusTriggerLeftUp,
					out _oculusTriggerLeft, out _oculusTriggerLeftDown, out _oculusTriggerLeftUp);
				UpdateAxisButton("Oculus_TriggerRight", 0.9f, 0.25f, _oculusTriggerRight,
					_oculusTriggerRightDown, _oculusTriggerRightUp,
					out _oculusTriggerRight, out _oculusTriggerRightDown, out _oculusTriggerRightUp);
				break;
			case VrPlatform.MIXED_REALITY:
				UpdateAxisButton("MixedReality_TriggerLeft", 0.9f, 0.25f, _mixedRealityTriggerLeft,
					_mixedRealityTriggerLeftDown, _mixedRealityTriggerLeftUp,
					out _mixedRealityTriggerLeft, out _mixedRealityTriggerLeftDown, out _mixedRealityTriggerLeftUp);
				UpdateAxisButton("MixedReality_TriggerRight", 0.9f, 0.25f, _mixedRealityTriggerRight,
					_mixedRealityTriggerRightDown, _mixedRealityTriggerRightUp,
					out _mixedRealityTriggerRight, out _mixedRealityTriggerRightDown, out _mixedRealityTriggerRightUp);
				break;
			case VrPlatform.VIVE:
				UpdateAxisButton("Oculus_TriggerLeft", 0.9f, 0.25f, _viveTriggerLeft, _viveTriggerLeftDown,
					_viveTriggerLeftUp,
					out _viveTriggerLeft, out _viveTriggerLeftDown, out _viveTriggerLeftUp);
				UpdateAxisButton("Oculus_TriggerRight", 0.9f, 0.25f, _viveTriggerRight,
					_viveTriggerRightDown, _viveTriggerRightUp,
					out _viveTriggerRight, out _viveTriggerRightDown, out _viveTriggerRightUp);
				break;
			case VrPlatform.DAYDREAM:
			case VrPlatform.CARDBOARD:
			case VrPlatform.NONE:
			default:
				break;
		}
	}

	/// <summary>
	/// Hysteresis: a press needs the axis above pressThreshold and a release needs it below
	/// unpressThreshold, so values in between keep the state. With 0.9/0.25 from idle, 0.95 sets
	/// Down; next frame 0.5 moves to held; 0.1 sets Up; another 0.1 clears everything.
	/// </summary>
	private void UpdateAxisButton(string axisName, float pressThreshold, float unpressThreshold, bool buttonPressed,
		bool buttonDown, bool buttonUp,
		out bool newButtonPressed, out bool newButtonDown, out bool newButtonUp)
	{
		bool axisPressed = Input.GetAxis(axisName) > pressThreshold;
		bool axisUnpressed = Input.GetAxis(axisName) < unpressThreshold;

		if (axisPressed && !buttonDown && !buttonPressed)
		{
			newButtonDown = true;
			newButtonPressed = false;
			newButtonUp = false;
		}
		else if (!axisUnpressed && buttonDown)
		{
			newButtonDown = false;
			newButtonPressed = true;
			newButtonUp = false;
		}
		else if (axisUnpressed && (buttonDown || buttonPressed))
		{
			newButtonDown = false;
			newButtonPressed = false;
			newButtonUp = true;
		}
		else
		{
			// No transition: the held state carries over, and Down and Up last only one frame.
			newButtonPressed = buttonPressed;
			newButtonDown = false;
			newButtonUp = false;
		}
	}

	private void UpdateTrackingInfo()
	{
		// Reads every tracked node each frame.
		List<XRNodeState> nodeStates = new List<XRNodeState>();
		InputTracking.GetNodeStates(nodeStates);
		// Cleared each frame so moved means moved this frame only.
		rightHandMoved = leftHandMoved = false;
		foreach (XRNodeState nodeState in nodeStates)
		{
			if (nodeState.nodeType == XRNode.LeftHand)
			{
				if (nodeState.tracked
				    && nodeState.TryGetPosition(out Vector3 position)
				    && nodeState.TryGetRotation(out Quaternion rotation))
				{
					// Small changes are ignored, e.g. a 0.05-unit shift with no rotation change
					// leaves the pose and moved flag untouched.
					if (Vector3.Distance(position, leftHandPose.position) > 0.1f
					    || Vector3.Distance(rotation.eulerAngles, leftHandPose.rotation.eulerAngles) > 0.1f)
					{
						// handle as movement only if the change is above a certain threshold.
						leftHandPose.position = position;
						leftHandPose.rotation = rotation;
						leftHandMoved = true;
						// Movement alone marks a controller present; only the timeout below clears
						// it.
						leftControllerPresent = true;
					}
				}
			}
			else if (nodeState.nodeType == XRNode.RightHand)
			{
				if (nodeState.tracked
				    && nodeState.TryGetPosition(out Vector3 position)
				    && nodeState.TryGetRotation(out Quaternion rotation))
				{
					if (Vector3.Distance(position, rightHandPose.position) > 0.1f
					    || Vector3.Distance(rotation.eulerAngles, rightHandPose.rotation.eulerAngles) > 0.1f)
					{
						rightHandPose.position = position;
						rightHandPose.rotation = rotation;
						rightHandMoved = true;
						rightControllerPresent = true;
					}
				}
			}
		}

		// The idle timer runs only while the controller is in use: movement resets it, and after
		// controllerFadeOutSeconds of stillness the controller is marked absent.
		if (controllerFadeOutSeconds > 0)
		{
			if (usingLeftController)
			{
				if (leftHandMoved)
				{
					leftHandTimer = 0;
				}
				else
				{
					leftHandTimer += Time.deltaTime;
					if (leftHandTimer > controllerFadeOutSeconds)
					{
						leftControllerPresent = false;
					}
				}
			}

			if (usingRightController)
			{
				if (rightHandMoved)
				{
					rightHandTimer = 0;
				}
				else
				{
					rightHandTimer += Time.deltaTime;
					if (rightHandTimer > controllerFadeOutSeconds)
					{
						rightControllerPresent = false;
					}
				}
			}
		}

		// Use is changed only on a mismatch with presence, e.g. after 5 s timeout and 5.1 s idle
		// the left side is disabled, its remote hidden and the gaze pointer moved.
		if (usingLeftController && leftControllerPresent == false)
		{
			Debug.Log("usingLeftController && !leftControllerPresent");
			SetLeftControllerUsed(false);
		}
		else if (usingLeftController == false && leftControllerPresent)
		{
			Debug.Log("!usingLeftController && leftControllerPresent");
			SetLeftControllerUsed(true);
		}

		if (usingRightController && rightControllerPresent == false)
		{
			Debug.Log("usingRightController && !rightControllerPresent");
			SetRightControllerUsed(false);
		}
		else if (usingRightController == false && rightControllerPresent)
		{
			Debug.Log("!usingRightController && rightControllerPresent");
			SetRightControllerUsed(true);
		}
	}

	private void SetLeftControllerUsed(bool newValue)
	{
		Debug.Log("SetLeftControllerUsed: " + newValue);
		usingLeftController = newValue;

		// first: the pointer may be a child of the remote, and a hidden pointer is not found
		UpdateGazeOrigin();

		// The remote shows only while it is in use and ShowControllers allows it.
		LeftRemote.SetActive(usingLeftController && controllersShouldBeVisible);
	}


	private void SetRightControllerUsed(bool newValue)
	{
		Debug.Log("SetRightControllerUsed: " + newValue);
		usingRightController = newValue;

		// first: the pointer may be a child of the remote, and a hidden pointer is not found
		UpdateGazeOrigin();

		RightRemote.SetActive(usingRightController && controllersShouldBeVisible);
	}

	private float CalcFps()
	{
		return (1f / Time.unscaledDeltaTime);
	}

	public bool GetInput(UnifiedInput input)
	{
		switch (input)
		{
			case UnifiedInput.FIRE:
				return getFireInput();
			default:
				return false;
		}
	}

	private bool getFireInput()
	{
		// Release-based, so it matches the one-frame Up states of the triggers.
		bool defaultFire = Input.GetButtonUp("Fire1");

		bool otherInput = false;
		switch (_vrPlatform)
		{
			case VrPlatform.OCULUS:
				otherInput = _oculusTriggerLeftUp || _oculusTriggerRightUp;
				if (defaultFire || otherInput)
				{
					// Only the Oculus path logs the inputs that fired.
					Debug.Log($"getFireInput: defaultFire{defaultFire}; " +
					          $"oculusTriggerLeftUp{_oculusTriggerLeftUp}; " +
					          $"_oculusTriggerRightUp{_oculusTriggerRightUp}");
				}

				break;
			case VrPlatform.MIXED_REALITY:
				otherInput = _mixedRealityTriggerLeftUp || _mixedRealityTriggerRightUp;
				break;
			case VrPlatform.VIVE:
				otherInput = _viveTriggerLeftUp || _viveTriggerRightUp;
				break;
			case VrPlatform.DAYDREAM:
				// Daydream reads its touchpad button directly; it has no polled trigger state.
				otherInput = Input.GetButtonUp("Daydream_TpPress");
				break;
			case VrPlatform.CARDBOARD:
				break;
			case VrPlatform.NONE:
				break;
			default:
				break;
		}

		return defaultFire || otherInput;
	}

	public void ShowControllers(bool newValue)
	{
		// Cardboard and NONE never show controllers, whatever is requested.
		controllersShouldBeVisible = newValue &&
		                             _vrPlatform != VrPlatform.CARDBOARD &&
		                             _vrPlatform != VrPlatform.NONE;
		LeftRemote.SetActive(usingLeftController && controllersShouldBeVisible);
		RightRemote.SetActive(usingRightController && controllersShouldBeVisible);
	}

	/// <summary>
	/// No controller in use puts the Staredown object on the main camera in VR, or unparents it
	/// without VR. Left alone uses the left remote. Whenever the right controller is in use, the
	/// right remote takes precedence.
	/// </summary>
	public void UpdateGazeOrigin()
	{
		Debug.Log("UpdateGazeOrigin...");
		Staredown gazePointer = FindObjectOfType<Staredown>();
		if (gazePointer == null)
		{
			return;
		}

		if (!usingLeftController && !usingRightController)
		{
			if (_vrPlatform != VrPlatform.NONE)
			{
				gazePointer.SetNewParent(Camera.main.transform, false);
			}
			else
			{
				gazePointer.SetNewParent(null, false);
			}
		}
		else if (usingLeftController && !usingRightController)
		{
			gazePointer.SetNewParent(LeftRemote.transform, true);
		}
		else if (usingRightController)
		{
			gazePointer.SetNewParent(RightRemote.transform, true);
		}
	}

	public void UpdateVrPlatform()
	{
		// Repeats Awake's detection and gaze setup, e.g. after the XR device changes at runtime.
		IdentifyVrPlatform();
		UpdateGazeOrigin();
	}
}
