/*
 * Declares a MonoBehaviour component that defines no fields or methods.
 */
using System.Net.Sockets;
using UnityEngine;
using Google.ProtocolBuffers;

public class RemoteInputBridge : MonoBehaviour {
}
