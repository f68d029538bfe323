/*
 * Holds surface settings for a physics shape as a ScriptableObject asset: roughness, static and
 * dynamic friction, and restitution. Each property reads and writes its matching public field
 * directly, with no clamping or checks.
 */
using UnityEngine;

[System.Serializable]
public class WeldetroPhysicsMaterial : ScriptableObject
{
	/////////////////////////////////////////////////
	// public members
	/////////////////////////////////////////////////
	public float m_Roughness = 0f;
	public float m_StaticFriction = 1f;
	public float m_DynamicFriction = 1f;
	/// <summary>
	/// The defaults are no roughness, friction of one and restitution of 0.1. The setters accept
	/// any float, including negative values.
	/// </summary>
	public float m_Restitution = 0.1f;

	/////////////////////////////////////////////////
	// public properties
	/////////////////////////////////////////////////
	public float staticFriction
	{
		get
		{
			return m_StaticFriction;
		}
		set
		{
			m_StaticFriction = value;
		}
	}

	public float dynamicFriction
	{
		get
		{
			return m_DynamicFriction;
		}
		set
		{
			m_DynamicFriction = value;
		}
	}

	public float restitution
	{
		get
		{
			return m_Restitution;
		}
		set
		{
			m_Restitution = value;
		}
	}

	public float roughness
	{
		get
		{
			return m_Roughness;
		}
		set
		{
			m_Roughness = value;
		}
	}
}
