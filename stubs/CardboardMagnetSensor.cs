// Stands in for the Cardboard SDK's CardboardMagnetSensor device script: the magnet-trigger button.
// There is no magnet here: the host (the program standing in for the device) calls Trigger().
using System;
using UnityEngine;

public class CardboardMagnetSensor : MonoBehaviour
{
    // Raised each time the magnet trigger is pulled.
    public static event Action OnCardboardTrigger;

    // Called by the host: the user pulled the magnet trigger.
    public static void Trigger()
    {
        Host.Raise(OnCardboardTrigger);
    }

    // Host.Reset: a fresh start of the player forgets the subscribers.
    internal static void Reset()
    {
        OnCardboardTrigger = null;
    }
}
