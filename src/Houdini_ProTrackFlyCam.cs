/*
 * Fly camera: mouse input builds target yaw and pitch that the view eases toward, movement axes
 * and Q/E build a move vector, and that displacement is smoothed again before being added to the
 * position.
 */
using UnityEngine;

public class Houdini_ProTrackFlyCam : MonoBehaviour
{
	float rotationX = 0.0f;
	float rotationY = 0.0f;
	float finalRotX = 0.0f;
	float finalRotY = 0.0f;
	public float rotSensitivity = 5.0f;
	public float normalMoveSpeed = 1.0f;
	public float smoothSpeed = 3.0f;
	Vector3 upVec;
	float upVal;
	
	Vector3 wantedPos = Vector3.zero;
	
	void Start ()
	{
		Screen.lockCursor = true;
	}
	
	void FixedUpdate ()
	{
		rotationX += Input.GetAxis("Mouse X") * rotSensitivity;
		rotationY += Input.GetAxis("Mouse Y") * rotSensitivity;
		
		rotationY = Mathf.Clamp (rotationY, -90.0f, 90.0f);
		
		// Inside FixedUpdate Time.deltaTime is the fixed step; at 0.02 with smoothSpeed 3 each
		// step closes 6% of the gap.
		finalRotX = Mathf.Lerp (finalRotX, rotationX, Time.deltaTime * smoothSpeed);
		finalRotY = Mathf.Lerp (finalRotY, rotationY, Time.deltaTime * smoothSpeed);
				
		transform.localRotation = Quaternion.AngleAxis (finalRotX, Vector3.up);
		transform.localRotation *= Quaternion.AngleAxis (finalRotY, Vector3.left);
		
		if (Input.GetKey(KeyCode.Q))
		{
			upVal = -1f;
		}
		else if (Input.GetKey(KeyCode.E))
		{
			upVal = 1f;
		}
		else
		{
			upVal = 0f;
		}

		
		
		
		upVec = (transform.up * upVal) * normalMoveSpeed;
		
		Vector3 moveVec = (transform.forward * Input.GetAxis("Vertical")) + (transform.right * Input.GetAxis("Horizontal")) + upVec;
		
		// wantedPos is a per-step offset, so motion ramps up and coasts down.
		wantedPos = Vector3.Lerp(wantedPos, moveVec * normalMoveSpeed, Time.deltaTime  *3f);
		transform.position += wantedPos;
		
	}
	
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Screen.lockCursor = !Screen.lockCursor;
		}
	}
}
