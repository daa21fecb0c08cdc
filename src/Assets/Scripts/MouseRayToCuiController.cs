/*
 * Each frame, asks the CurvedUI raycaster for the objects under the mouse cursor. On the frame
 * Fire1 goes down, it activates every VrUGuiButton among them whose isMouseClickable flag is set.
 */
using CurvedUI;
using UnityEngine;

public class MouseRayToCuiController : MonoBehaviour {
    public CurvedUIRaycaster CuiRaycaster;
    // Update is called once per frame
    void Update ()
    {
        var results = CuiRaycaster.GetObjectsUnderScreenPos(Input.mousePosition);

        if (Input.GetButtonDown("Fire1"))
        {
            foreach (var gameObject in results)
            {
                // Objects without a VrUGuiButton are skipped.
                var clickable = gameObject.GetComponent<VrUGuiButton>();
                if(clickable != null) {
                    if(clickable.isMouseClickable) {
                        Debug.Log("Energize!");
                        clickable.Activate();
                    }
                    continue;
                }
                continue;
            }
        }
    }
}
