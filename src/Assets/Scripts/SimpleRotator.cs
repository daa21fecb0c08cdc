/*
 * Rotates its object each physics step by rotation × speed Euler degrees per second.
 */
using UnityEngine;

public class SimpleRotator : MonoBehaviour
{
    public Vector3 rotation = new Vector3();

    public float speed = 1f;
 
    
    // Use this for initialization
    void Start () {
	}
	
    void FixedUpdate()
    {
        transform.Rotate(rotation * speed * Time.fixedDeltaTime);
    }
}
