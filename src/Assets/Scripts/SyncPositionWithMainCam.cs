using UnityEngine;

/**
 * this script is syncs provides a feature like a vr cockpit. the object stays relative to screen position, but lets head translations pass.
 * */
public class SyncPositionWithMainCam : MonoBehaviour
{
    private Vector3 offsetPos;
    [SerializeField]
    private Camera MainCam;

    // Use this for initialization
    void Start()
    {
        if (MainCam == null)
        {
            MainCam = Camera.main;
        }

        // The offset is captured once at start. Each frame the camera's local x and z are added,
        // while y stays fixed.
        offsetPos = this.transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        var newPosition = offsetPos;
        if (MainCam == null)
        {
            return;
        }
        var camPos = MainCam.transform.localPosition;        
        newPosition.x = offsetPos.x + camPos.x;
        newPosition.z = offsetPos.z + camPos.z;
        this.transform.localPosition = newPosition;
    }
}
