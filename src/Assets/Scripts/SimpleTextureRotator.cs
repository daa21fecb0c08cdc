using UnityEngine;

public class SimpleTextureRotator : MonoBehaviour 
{
    public Vector2 rotation;
	private Vector2 temp;
    public Vector2 tiling;
    public float speedMultiplier = 1.0f;

	
	// Use this for initialization
	void Start () 
	{
	    // The material's tiling replaces any inspector value.
	    tiling = this.GetComponent<Renderer>().material.mainTextureScale;
    }
	
	// Update is called once per frame
	void Update () 
	{
		//get texture's current placement and offset by our rotation amount
		temp = GetComponent<Renderer>().material.mainTextureOffset;
	    Vector2 tempRot = rotation * Time.deltaTime * speedMultiplier;
	    // Scaling by tiling keeps the on-screen scroll speed the same at any tiling.
	    tempRot.Scale(tiling);
	    temp += tempRot;

		//update our rotation if any of our axis are past 1 or -1
		if(temp.x > 1.0f)
			temp.x -= 1.0f;
		if(temp.x < -1.0f)
			temp.x += 1.0f;

		if(temp.y > 1.0f)
			temp.y -= 1.0f;
		if(temp.y < -1.0f)
			temp.y += 1.0f;

		//return the new temp value with the new rotation
		GetComponent<Renderer>().material.mainTextureOffset = temp;
	}
}
