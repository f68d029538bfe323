/*
 * On start, turns off a PlayerCamera on the same object and turns on its Camera and AudioListener.
 * Each frame it then sweeps along the target's z axis while easing its rotation toward the target.
 */
using UnityEngine;

public class ReplayCamera : MonoBehaviour 
{
	public Transform target;

	/// <summary>
	/// Assigned from a Vector2, so z is 0; only x and y offset the camera.
	/// </summary>
	public Vector3 offset = new Vector2(10.0f, 5.0f);

	public float distance = 10.0f;
	public float maxDistance = 20.0f;
	public float speed = 2.5f;
	public float rotationSpeed = 5.0f;

	void Start() 
	{
		if (GetComponent<PlayerCamera>()) 
		{
			GetComponent<PlayerCamera>().enabled = false;
			GetComponent<Camera>().enabled = true;
			GetComponent<AudioListener>().enabled = true;
		}
	}

	void Update () 
	{
		if (!target) target = GameObject.FindGameObjectWithTag("Player").transform;

        // Sweeps between -maxDistance and maxDistance; with the defaults at time 4, PingPong(10,
        // 40) - 20 gives -10.
        distance = PingPong(Time.time * speed, -maxDistance, maxDistance);
	}

	void LateUpdate () 
	{
		if (!target) return;

		transform.position = new Vector3(target.position.x + offset.x, target.position.y + offset.y, target.position.z + distance);
		
		Vector3 relativePos = target.position - transform.position;
		Quaternion rotation = Quaternion.LookRotation(relativePos);
		transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * rotationSpeed);
	}

    float PingPong(float aValue, float aMin, float aMax)
    {
        return Mathf.PingPong(aValue, aMax - aMin) + aMin;
    }
}
