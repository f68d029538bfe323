/*
 * Base component that keeps a velocity, a target GameObject and a speed in inspector-serialized
 * fields behind plain properties; Rocket derives from it and rewrites velocity every frame.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	[SerializeField]private	Vector3	m_Velocity = Vector3.zero;

	public 	Vector3	velocity
	{
		get	{ return m_Velocity; }
		set	{ m_Velocity = value; }
	}

	[SerializeField]private	GameObject	m_Target;
	
	public 	GameObject	target
	{
		get	{ return m_Target; }
		set	{ m_Target = value; }
	}

	[SerializeField]private	float	m_Speed = 1;

	public 	float	speed
	{
		get	{ return m_Speed; }
		set	{ m_Speed = value; }
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
