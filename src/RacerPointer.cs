/*
 * Keeps this object hovering above a target at a fixed height, turned to follow the target's
 * heading.
 */
using UnityEngine;

public class RacerPointer : MonoBehaviour 
{
	public float height = 25.0f;
	public Transform target;
	float wantedHeight = 0.0f;

	void Start () 
	{
		// Computed once, so later vertical movement of the target never changes the hover height.
		wantedHeight = target.position.y + height;
	}
	
	void Update () 
	{
        transform.position = new Vector3(target.position.x, wantedHeight, target.position.z);
        Quaternion targetRot = transform.rotation;
        targetRot = target.rotation;
        targetRot.x = 0.0f;
        targetRot.z = 0.0f;
        transform.rotation = targetRot;
    }
}
