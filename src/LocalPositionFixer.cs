using UnityEngine;

/// <summary>
/// Pins the object's local position to LocalPos every frame. ResetLocalPos takes the current
/// position as the new one to hold.
/// </summary>
public class LocalPositionFixer : MonoBehaviour
{
    public Vector3 LocalPos;

    // Use this for initialization
    void Start()
    {
        LocalPos = transform.localPosition;
    }

    public void ResetLocalPos()
    {
        LocalPos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        transform.localPosition = LocalPos;
    }
}
