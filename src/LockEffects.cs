using UnityEngine;

public class LockEffects : MonoBehaviour
{

    public FxPositionManager positionManager;

    // Use this for initialization
    void Start()
    { 
        // Locks the spiral to the head once, as soon as this starts.
        positionManager.LockSpiralToHead();
    }
}
