/*
 * Homing projectile that turns toward its target each frame, points its velocity along its up
 * axis, and keeps raising its turn speed while it is below 40.
 */
using UnityEngine;

public class Rocket : Projectile
{
	[SerializeField]private float m_TurnSpeed = 10f;
	[SerializeField]private float m_LastTurn;

	public float turnSpeed
	{
		get { return m_TurnSpeed; }
		set { m_TurnSpeed = value; }
	}

	public float lastTurn
	{
		get { return m_LastTurn; }
		set { m_LastTurn = value; }
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		// The look direction runs from the target to the rocket, with world forward as the up
		// hint. The slerp factor is deltaTime × turnSpeed, so a higher turnSpeed closes the gap
		// faster.
		Quaternion targetRot = Quaternion.LookRotation( transform.position - target.transform.position, Vector3.forward );
		transform.rotation = Quaternion.Slerp( transform.rotation, targetRot, Time.deltaTime * turnSpeed );

		velocity = transform.up * speed;

		if ( turnSpeed < 40 )
		{
			// lastTurn grows by dt² × 50 each frame. At dt 0.02 that is 0.02 per frame, so
			// turnSpeed goes 10.02, 10.06, 10.12 and so on. The last step can carry it past 40.
			lastTurn += ( Time.deltaTime * Time.deltaTime ) * 50;
			turnSpeed += lastTurn;
		}
	}
}
