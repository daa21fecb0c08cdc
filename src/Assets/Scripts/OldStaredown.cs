/*
 * Drives gaze selection. Each frame a ray is cast along this object's forward axis, the Pointer is
 * moved to the hit distance, and the iVrGui under it gets OnGazeEnter and OnGazeLeft as the gaze
 * moves between objects. Staying on a gaze-activatable object counts down GazeToActivateTime and
 * activates it once, while Fire1 activates it at once. Progress is shown by setting _Cutoff on the
 * material of the Pointer's first child, which Start must find.
 */
using UnityEngine;

public class OldStaredown : MonoBehaviour {
    public Transform Pointer;
    private Renderer gazeProgressRenderer;
    public float MaxDistance;
    public float GazeToActivateTime = 2f;
    public LayerMask LayerMask;
    private float currentGazeTimeLeft;
    
    public float gazeProgress = 0f;

    private iVrGui currentVrGuiObject = null;
    private bool currentVrObjectAlreadyActivated = false;
    
    void Start() {
        gazeProgressRenderer = Pointer.GetChild(0).GetComponent<Renderer>();
        if(gazeProgressRenderer == null) {
            Debug.LogError("no GazeProgressRenderer found!!");
        }
    }

    void Update () {
        RaycastHit hitInfo;
        
        
        if(Physics.Raycast(new Ray(transform.position,transform.forward),out hitInfo,MaxDistance,LayerMask))
        {
            // The Pointer sits on its parent's local z axis at the hit distance, and at
            // MaxDistance when nothing is hit.
            Pointer.localPosition = new Vector3(0f, 0f, hitInfo.distance);
            var vrGui = hitInfo.transform.GetComponent<iVrGui>();
            if(vrGui!=null)
            {
                // This is the same object as last frame, so the countdown continues. With
                // GazeToActivateTime 2, after 0.5 s there are 1.5 s left and gazeProgress is 0.25.
                if(vrGui == currentVrGuiObject)
                {
                    if(currentVrGuiObject.IsGazeActivatable() &&!currentVrObjectAlreadyActivated){
                        currentGazeTimeLeft -= Time.deltaTime;
                        gazeProgress =  1f - currentGazeTimeLeft / GazeToActivateTime;
                        UpdateGazeProgressVisuals();
                        
                        if(currentGazeTimeLeft < 0f)
                        {
                            currentVrGuiObject.Activate();
                            // Stops the countdown from activating again until
                            // clearCurrentGuiObject resets the flag when the gaze leaves.
                            currentVrObjectAlreadyActivated = true;
                        }
                    }

                    if(UnityEngine.Input.GetButtonDown("Fire1"))
                    {
                        currentVrGuiObject.Activate();
                        currentVrObjectAlreadyActivated = true;
                        gazeProgress = 0f;
                        UpdateGazeProgressVisuals();
                    }
                    
                }
                else
                {
                    if(currentVrGuiObject != null)
                    {
                        clearCurrentGuiObject();
                    }
                    // Start new iVrGui Object
                    currentVrGuiObject = vrGui;
                    currentVrGuiObject.OnGazeEnter();
                    if(currentVrGuiObject.IsGazeActivatable())
                    {
                        // The timer is only reset for activatable objects, since no other object
                        // reads it.
                        currentGazeTimeLeft = GazeToActivateTime;
                    }
                }
            }
            else
            {
                clearCurrentGuiObject();
            }
        }
        else
        {
            clearCurrentGuiObject();
            Pointer.localPosition = new Vector3(0f, 0f, MaxDistance);
        }
    }

    /// <summary>
    /// Sends OnGazeLeft and resets the selection, the activation flag and the progress; does
    /// nothing when no object is selected.
    /// </summary>
    void clearCurrentGuiObject()
    {
        if(currentVrGuiObject != null)
        {
            currentVrGuiObject.OnGazeLeft();
            currentVrGuiObject = null;
            currentVrObjectAlreadyActivated = false;
            gazeProgress = 0f;
            UpdateGazeProgressVisuals();
        }
        
    }

    void UpdateGazeProgressVisuals()
    {
        // Clamps 1 - gazeProgress to [0.04, 1]. Progress 0 gives 1, progress 0.25 gives 0.75, and
        // any progress from 0.96 upward gives 0.04.
        float cutOffValue = Mathf.Min(1.0f, Mathf.Max(1.0f - gazeProgress, 0.04f));
        gazeProgressRenderer.material.SetFloat("_Cutoff", cutOffValue);
    }
}
