/*
 * Points a ray from this object's transform through the CurvedUI raycaster and takes the first hit
 * carrying an iVrGui as the current target. It calls OnGazeEnter and OnGazeLeft as targets change,
 * and Activate on a click or after GazeToActivateTime seconds of steady gaze. Mouse mode queries
 * the raycaster at the mouse position and hides the gaze pointer. Optional keyboard control moves
 * the selection to the nearest iVrGui in the pressed direction. Both paths share
 * currentVrGuiObject, and lastSelectionThroughCursorNavigation keeps a keyboard selection alive
 * when the ray hits nothing. _vrManager must be assigned, since Start and every click query use
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.XR;

public class Staredown : MonoBehaviour,iSettingsDependency
{
    public Transform Pointer;
    public Transform Laser;
    /// <summary>
    /// Seconds of unbroken gaze before a gaze-activatable target fires; also the divisor that turns
    /// the remaining time into gazeProgress.
    /// </summary>
    public float GazeToActivateTime = 2;
    /// <summary>
    /// Distance added along the hit normal when placing the pointer; the default -0.01 moves it
    /// 0.01 units opposite to the surface normal.
    /// </summary>
    public float InFrontModifier = -0.01f;    

    /// <summary>
    /// Its material's _Cutoff is driven from gazeProgress by UpdateGazeProgressVisuals.
    /// </summary>
    [SerializeField] private Renderer gazeProgressRenderer;
    public float MaxDistance;
    public LayerMask LayerMask;
    /// <summary>
    /// Counts down from GazeToActivateTime while the same target stays under the ray; activation
    /// fires once it drops below zero.
    /// </summary>
    private float currentGazeTimeLeft;
    /// <summary>
    /// Rises from 0 toward 1 as the countdown runs out and can pass 1 in the frame that crosses
    /// zero; reset to 0 when the target is cleared or clicked.
    /// </summary>
    public float gazeProgress;
    private iVrGui currentVrGuiObject;
    /// <summary>
    /// Set once the current target has been activated, so the gaze countdown doesn't fire it again
    /// until the target is cleared.
    /// </summary>
    private bool currentVrObjectAlreadyActivated;
    public bool UseGazing = true;
    public CurvedUI.CurvedUIRaycaster CuiRaycaster;
    /// <summary>
    /// Seconds after an activation during which further activations are ignored.
    /// </summary>
    private float coolDownTime = 0.25f;


    [SerializeField]
    private bool _debugUseMouse = false;
    [SerializeField]
    private bool useExperimentalKeyboardControl = false;
    /// <summary>
    /// Switching mouse mode also hides or shows the gaze pointer and recomputes UseGazing, which is
    /// forced false while the mouse is used.
    /// </summary>
    public bool DebugUseMouse
    {
        get { return _debugUseMouse; }
        set
        {
            _debugUseMouse = value;
            // dirty hack: assume, that gazing is deactivated in mouse mode, reload after
            UpdateGazingPointerVisibility(!_debugUseMouse);
            // Outside mouse mode the stored gaze preference wins, falling back to the current
            // UseGazing when none is saved; any stored value above 0 enables gazing.
            this.UseGazing = !_debugUseMouse && PlayerPrefs.GetInt(SettingsUiManager.gazeButtonsPrefString, (this.UseGazing) ? 1 : 0) > 0;
        }
    }

    /**
     * define what this script should aim at
     * */
    private Transform customParent;
    /// <summary>
    /// A null parent switches to mouse mode and reattaches to the object tagged Player when one
    /// exists; with no such object the transform is parented to null, the scene root.
    /// </summary>
    public void SetNewParent(Transform customParent, bool showLaser)
    {
        this.customParent = customParent;

        DebugUseMouse = (customParent == null);

        if (DebugUseMouse)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                // Only the parameter is replaced here; the field keeps null, so a Start that runs
                // afterwards still moves this object under the main camera.
                customParent = player.transform;
            }
        }

        // Zeroing the local pose makes the ray start at the parent's origin and follow its forward
        // axis.
        this.transform.parent = customParent;
        this.transform.localPosition = Vector3.zero;
        this.transform.localEulerAngles = Vector3.zero;


        this._showLaser = showLaser;
    }

    // Use this for initialization
    void Start()
    {
        ///to avoid errors with missing assignments, activate debug, if no parent is given
        if (customParent == null)
        {
            // Without a parent from SetNewParent, fall back to mouse mode under the main camera;
            // Camera.main must exist at this point.
            this.DebugUseMouse = true;
            var cam = Camera.main;
            this.transform.parent = cam.transform;
            this.transform.localPosition = Vector3.zero;
            this.transform.localEulerAngles = Vector3.zero;
        }

        _vrManager.UpdateGazeOrigin();

        // Runs after DebugUseMouse has been set, so the stored gaze preference overrides the false
        // that mouse mode put into UseGazing.
        ReloadPlayerSettings();
    }

    [SerializeField]
    private TorradorVrManager _vrManager;

    private bool _showLaser;

    void Update()
    {
        // The cooldown ticks every frame, before any early return, so it keeps expiring even while
        // no raycaster is found.
        if (coolDownTimer > 0)
        {
            coolDownTimer -= Time.deltaTime;
        }

        // Keyboard handling ends the frame only when it activated something; moves return false so
        // raycasting still runs this frame.
        if (useExperimentalKeyboardControl && HandleKeyboardControls())
        {
            return;
        }

        // Until an enabled raycaster is found, the current target is neither updated nor cleared.
        if (CuiRaycaster == null || !CuiRaycaster.enabled)
        {
            SearchForCuiRaycaster();
            return;
        }

        // work around the limitation that CUI seams to have issues if we change current setting while we actually use the VR setup
        if (XRDevice.isPresent && XRSettings.enabled && DebugUseMouse)
        {
            this.DebugUseMouse = false;
        }

        HandleRaycastingInput();
    }

    private void HandleRaycastingInput()
    {
        Ray ray = new Ray(transform.position, transform.forward); 
 
        Debug.DrawRay(this.transform.position, this.transform.forward * 10);

        bool lClickInput = GetClickInput();
        
        iVrGui lFoundVrGuiObject = null;
        List<GameObject> raycastResults = null;
        if (DebugUseMouse)
        {
            // Mouse mode skips the physics raycast, so the pointer and laser keep their last pose.
            raycastResults = CuiRaycaster.GetObjectsUnderScreenPos(Input.mousePosition);
        }
        else
        {
            raycastResults = CuiRaycaster.GetObjectsHitByRay(ray);

            RaycastHit hit;
            // The physics raycast only positions the pointer and laser; target selection comes
            // from the CurvedUI results.
            if (Physics.Raycast(ray, out hit, MaxDistance, LayerMask))
            {
                Pointer.position = hit.point + hit.normal * InFrontModifier;
                // Turns the pointer's -Z axis onto the hit normal, so its forward axis points into
                // the surface.
                Pointer.rotation = Quaternion.FromToRotation(Vector3.back, hit.normal);

                if (_showLaser)
                {
                    if (!Laser.gameObject.activeInHierarchy)
                    {
                        Laser.gameObject.SetActive(true);
                    }
                    Laser.position = Pointer.position;
                }
                else if (Laser.gameObject.activeInHierarchy)
                {
                    Laser.gameObject.SetActive(false);
                }
            }
            else
            {
                // On a miss the pointer sits MaxDistance units ahead along this transform's
                // forward axis, unrotated.
                Pointer.localPosition = new Vector3(0, 0, MaxDistance);
                Pointer.localRotation = Quaternion.identity;
                if (Laser.gameObject.activeInHierarchy)
                {
                    Laser.gameObject.SetActive(false);
                }
            }
        }

        // The first result with an iVrGui component wins, in the order the raycaster returns them.
        foreach (var raycastResult in raycastResults)
        {
            lFoundVrGuiObject = raycastResult.GetComponent<iVrGui>();
            if (lFoundVrGuiObject != null)
            {
                break;
            }
        }

        if (lFoundVrGuiObject != null)
        {
            if (lFoundVrGuiObject == currentVrGuiObject)
            {
                // Example: with GazeToActivateTime 2, after 1.5 s of gaze the time left is 0.5 and
                // gazeProgress 0.75; activation happens on the first frame the time left goes
                // below 0. If the cooldown blocks it, the flag stays false and it retries every
                // frame.
                if (UseGazing && currentVrGuiObject.IsGazeActivatable() && !currentVrObjectAlreadyActivated)
                {
                    currentGazeTimeLeft -= Time.deltaTime;
                    gazeProgress = 1f - currentGazeTimeLeft / GazeToActivateTime;
                    UpdateGazeProgressVisuals();
                    if (currentGazeTimeLeft < 0)
                    {
                        ActivateCurrentVrGuiObject();
                    }
                }

                // A click activates regardless of UseGazing or whether the target is
                // gaze-activatable.
                if (lClickInput)
                {
                    ActivateCurrentVrGuiObject();
                    gazeProgress = 0f;
                }
            }
            else
            {
                // A different target: the old one gets OnGazeLeft and its state is reset before
                // the new one gets OnGazeEnter.
                if (currentVrGuiObject != null)
                {
                    clearCurrentGuiObject();
                }
                // Pointing at something takes over from a keyboard selection.
                lastSelectionThroughCursorNavigation = false;
                currentVrGuiObject = lFoundVrGuiObject;
                currentVrGuiObject.OnGazeEnter();

                // The countdown is only restarted for gaze-activatable targets while gazing is on.
                if (UseGazing && currentVrGuiObject.IsGazeActivatable())
                {
                    currentGazeTimeLeft = GazeToActivateTime;
                }
            }
        }
        else if(!lastSelectionThroughCursorNavigation)
        {
            clearCurrentGuiObject();
        }
    }

    /// <summary>
    /// True while the current target was chosen by SelectByKeyboard; cleared when the ray lands on
    /// a new target.
    /// </summary>
    bool lastSelectionThroughCursorNavigation;

    /// <summary>
    /// Returns true only when a click activated the current target; every other path returns false,
    /// leaving the frame to the raycasting code.
    /// </summary>
    private bool HandleKeyboardControls()
    {
        bool lClickInput = GetClickInput();
        if (lClickInput)
        {
            if (currentVrGuiObject != null)
            {
                ActivateCurrentVrGuiObject();
                return true;
            }
        }

        // Navigation needs a key pressed this frame and a nonzero axis value, so holding a key
        // does not repeat the move.
        if (Input.anyKeyDown == false)
        {
            return false;
        }

        var horizontalInput = Input.GetAxis("Horizontal");
        var verticalInput = Input.GetAxis("Vertical");

        if (Mathf.Abs(horizontalInput) <= 0
            && Mathf.Abs(verticalInput) <= 0
        )
        {
            return false;
        }

        // Candidates are all scene RectTransforms with an iVrGui, minus hover-only VrGuiGazeOver
        // elements.
        var rectTransforms = FindObjectsOfType<RectTransform>();
        var eligibleRectTransforms = new List<RectTransform>();

        foreach (var rectTransform in rectTransforms)
        {
            if (rectTransform.GetComponent<iVrGui>() != null
                && rectTransform.GetComponent<VrGuiGazeOver>() == null
            )
            {
                eligibleRectTransforms.Add(rectTransform);
            }
        }

        if (eligibleRectTransforms.Count < 1)
        {
            return false;
        }

        var selectedComponent = (currentVrGuiObject as MonoBehaviour);
        // Drops a selection whose component was destroyed (Unity's null check on the MonoBehaviour
        // cast) or whose object went inactive, so the search starts from an edge instead.
        if (selectedComponent == null
            || !selectedComponent.gameObject.activeInHierarchy
        )
        {
            currentVrGuiObject = null;
            selectedComponent = null;
        }

        // A single candidate is selected directly, whatever the direction.
        if (eligibleRectTransforms.Count == 1)
        {
            SelectByKeyboard(eligibleRectTransforms[0]);
            return false;
        }

        // All positions are measured in the local space of the first candidate's Canvas, including
        // candidates under other canvases.
        var canvas = eligibleRectTransforms[0].GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return false;
        }
        var canvasTransform = canvas.transform;
        var referenceVector3 = new Vector3();
        // The search starts from the current selection; without one, the reference is placed 10000
        // units out along the pressed axis so every candidate lies on the searched side, e.g. down
        // puts it at y 10000 and favours the highest items. Vertical input is checked first, so it
        // wins when both axes are nonzero.
        if (selectedComponent != null
            && selectedComponent.gameObject.activeInHierarchy)
        {
            referenceVector3 = canvasTransform.InverseTransformPoint(selectedComponent.transform.position);
        }
        else if (verticalInput < 0)//down
        {
            referenceVector3 = new Vector3(0, 10000, 0);
        }
        else if (verticalInput > 0) //up
        {
            referenceVector3 = new Vector3(0, -10000, 0);
        }
        else if (horizontalInput < 0) //right
        {
            referenceVector3 = new Vector3(10000, 0, 0);

        }
        else if (horizontalInput > 0) //left
        {
            referenceVector3 = new Vector3(-10000, 0, 0);

        }
        
        var index = FindIndexOfNearestViaKeyboard(
            eligibleRectTransforms
            ,canvasTransform
            ,verticalInput
            ,referenceVector3
            ,horizontalInput
        );

        // Nothing lies further in the pressed direction: search again from the far edge so the
        // selection wraps around, and fall back to the first candidate if that also finds nothing.
        if (index < 0)
        {            
            //complete circle reached. We don't want the user to get stuck, so lets lookup from the edge again to the center, index should be set then. We after that.
            Debug.Log("wrapping around");
            if (verticalInput < 0)//down
            {
                referenceVector3 = new Vector3(0, 10000, 0);
            }
            else if (verticalInput > 0) //up
            {
                referenceVector3 = new Vector3(0, -10000, 0);
            }
            else if (horizontalInput < 0) //right
            {
                referenceVector3 = new Vector3(10000, 0, 0);

            }
            else if (horizontalInput > 0) //left
            {
                referenceVector3 = new Vector3(-10000, 0, 0);

            }
            ;
            index = FindIndexOfNearestViaKeyboard(
                eligibleRectTransforms
                , canvasTransform
                , verticalInput
                , referenceVector3
                , horizontalInput
            );
            
            if (index < 0)
            {
                Debug.Log("warpping did not help");
                index = 0;
            }
        }
        SelectByKeyboard(eligibleRectTransforms[index]);
        
        return false;
    }

    /// <summary>
    /// Returns the index of the candidate nearest to referenceVector3 on the side given by the
    /// input, or -1 if none qualifies; zero input on both axes matches nothing.
    /// </summary>
    static int FindIndexOfNearestViaKeyboard(
        List<RectTransform> eligibleRectTransforms
        ,Transform canvasTransform
        , float yInput
        , Vector3 referenceVector3
        , float xInput
    )
    { 

        Vector3 canvasSpacePosition;
        Vector2 relativeCanvasSpacePosition;

        float smallestDistance = int.MaxValue;
        float smallestDistanceY = int.MaxValue;
        var result = -1;
        for (int i = 0; i < eligibleRectTransforms.Count; i++)
        {
            canvasSpacePosition = canvasTransform.InverseTransformPoint(eligibleRectTransforms[i].position);
            relativeCanvasSpacePosition = new Vector2(0,0);
            relativeCanvasSpacePosition.x = referenceVector3.x - canvasSpacePosition.x;
            // relative = reference minus candidate, so a positive y means the candidate is below
            // the reference and a positive x means it is to its left.
            relativeCanvasSpacePosition.y = referenceVector3.y - canvasSpacePosition.y;

            if (yInput < 0) //we search for objects left or right, or below. These should have a smaller x distance
            {
                // The strict comparison skips the reference point itself and anything at the same
                // height, so the current selection is never returned.
                if (relativeCanvasSpacePosition.y <= 0) //too high!
                {
                    continue;
                }
                // Example for down from (0,0): a candidate at (30,-10) gives (-90,10) after
                // tripling x, magnitude about 90.6, while one at (0,-50) gives (0,50), magnitude
                // 50, so the one straight below wins.
                relativeCanvasSpacePosition.x = relativeCanvasSpacePosition.x * 3;  //this should avoid words suggesting items to far far away to the centered x
            }
            else if (yInput > 0)
            {
                if (relativeCanvasSpacePosition.y >= 0) //too low!
                {
                    continue;
                }
                relativeCanvasSpacePosition.x = relativeCanvasSpacePosition.x * 3;  //this should avoid words suggesting items to far far away to the centered x
            }
            else if (xInput < 0)
            {
                if (relativeCanvasSpacePosition.x <= 0) //too left!
                {
                    continue;
                }
                relativeCanvasSpacePosition.y = relativeCanvasSpacePosition.y * 3;  //this should avoid words suggesting items to far far away to the centered x
            }
            else if (xInput > 0)
            {
                if (relativeCanvasSpacePosition.x >= 0) //too right!
                {
                    continue;
                }
                relativeCanvasSpacePosition.y = relativeCanvasSpacePosition.y *3;  //this should avoid words suggesting items to far far away to the centered x
            }
            else
            {
                continue;
            }

            // Equal distances don't skip, so on a tie the later index wins.
            if (smallestDistance < relativeCanvasSpacePosition.magnitude)
            {
                continue;
            }

            result = i;
            smallestDistance = relativeCanvasSpacePosition.magnitude;
        }
        return result;
    }

    /// <summary>
    /// Takes the first enabled raycaster found; if none is enabled, CuiRaycaster stays as it was
    /// and Update retries next frame.
    /// </summary>
    private void SearchForCuiRaycaster()
    {
        var cuis = GameObject.FindObjectsOfType<CurvedUI.CurvedUIRaycaster>();
        foreach ( var cui in cuis)
        {
            if(cui.enabled)
            {
                CuiRaycaster = cui;
                return;
            }
        }
    }

    
    /// <summary>
    /// Callers must ensure currentVrGuiObject is set. During the cooldown the call does nothing and
    /// the activated flag stays false.
    /// </summary>
    private void ActivateCurrentVrGuiObject()
    {
        if (coolDownTimer > 0)
        {
            return ;
        }
        currentVrGuiObject.Activate();        
        currentVrObjectAlreadyActivated = true;
        StartCoolDown();
    }

    private float coolDownTimer = 0;
    private void StartCoolDown()
    {
        coolDownTimer = coolDownTime;
    }

    /// <summary>
    /// Selects the element as if gazed at and, inside a ScrollRect, scrolls vertically toward it.
    /// </summary>
    private void SelectByKeyboard(RectTransform eligibleRectTransform)
    {
        if (currentVrGuiObject != null)
        {
            currentVrGuiObject.OnGazeLeft();
        }
        currentVrGuiObject = eligibleRectTransform.GetComponent<iVrGui>();
        currentVrGuiObject.OnGazeEnter();
        lastSelectionThroughCursorNavigation = true;

        //optionally scroll

        var scrollRect = eligibleRectTransform.GetComponentInParent<UnityEngine.UI.ScrollRect>();

        if (scrollRect == null)
        {
            return;
        }

        // Example: localPosition.y -300 and height 50 give 250; content 1000 and viewport 500 give
        // 500 scrollable, so 1 - 250/500 = 0.5, where 1 is the top. The result is clamped to 0..1.
        float distanceToScrolRectContentTop = -eligibleRectTransform.localPosition.y - eligibleRectTransform.rect.height;
        float maxScollableDistance = scrollRect.content.rect.size.y - scrollRect.viewport.rect.height;

        var targetNormalizedPosition = distanceToScrolRectContentTop / maxScollableDistance;
        targetNormalizedPosition = Mathf.Min(1, Mathf.Max(0, 1 - targetNormalizedPosition));

        Debug.Log("Trying to scroll to position: " + targetNormalizedPosition + "(Debug values: " + (-distanceToScrolRectContentTop) + " / " + maxScollableDistance + ")");
        
        scrollRect.verticalNormalizedPosition = targetNormalizedPosition;
    }

    private bool GetClickInput()
    {
        return _vrManager.GetInput(TorradorVrManager.UnifiedInput.FIRE);
    }

    private void clearCurrentGuiObject()
    {
        // Casting to MonoBehaviour uses Unity's null check, which also treats a destroyed
        // component as null.
        if ((MonoBehaviour)currentVrGuiObject != null)
        {
            currentVrGuiObject.OnGazeLeft();
            currentVrGuiObject = null;
            currentVrObjectAlreadyActivated = false;
            gazeProgress = 0f;
            UpdateGazeProgressVisuals();
        }
    }

    private void UpdateGazeProgressVisuals()
    {
        // cutoff = 1 - gazeProgress clamped to 0.04..1: progress 0 gives 1, 0.75 gives 0.25, and
        // anything from 0.96 up gives 0.04.
        float cutoff = Mathf.Min(1f, Mathf.Max(1f - gazeProgress, 0.04f));
        gazeProgressRenderer.material.SetFloat("_Cutoff", cutoff);
    }

    public void ReloadPlayerSettings()
    {
        // With no saved preference the current UseGazing is kept.
        int defaultValue = (this.UseGazing) ? 1 : 0;

        int rawUseGazing = PlayerPrefs.GetInt(SettingsUiManager.gazeButtonsPrefString, defaultValue);
        this.UseGazing = rawUseGazing > 0;
    }

    private void UpdateGazingPointerVisibility(bool isVisible)
    {
        this.Pointer.gameObject.SetActive(isVisible);
    }
}
