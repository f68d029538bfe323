/*
 * An infinite plane shape given by a normal and a signed distance from the origin.
 * UpdateCollisionData recomputes the distance from the stored normal and this object's world
 * position. toJSONStructure exports the normal, distance, material and inherited transform as a
 * plane record, so the distance is current only if UpdateCollisionData ran after the object last
 * moved.
 */
using UnityEngine;

namespace weldetro
{
public class WeldetroPlaneCollider : WeldetroCollider
{
	/////////////////////////////////////////////////
	// public members
	/////////////////////////////////////////////////
	public Vector3 m_Normal = Vector3.zero;
	public float m_Distance = 0f;

	/////////////////////////////////////////////////
	// public properties
	/////////////////////////////////////////////////
	public Vector3 normal
	{
		get
		{
			return m_Normal;
		}
		set
		{
			m_Normal = value;
		}
	}

	public float distance
	{
		get
		{
			return m_Distance;
		}
		set
		{
			m_Distance = value;
		}
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public override void UpdateCollisionData()
	{
		Plane plane;
		
		plane = new Plane();
		// Unity's Plane normalizes the normal and sets the distance to minus its dot product with
		// the point. For example, normal (0,1,0) at position (0,2,0) gives -2, and the default
		// zero normal gives 0.
		plane.SetNormalAndPosition(m_Normal, this.gameObject.transform.position);
		distance = plane.distance;
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public override weldetro.json.collider toJSONStructure()
	{
		weldetro.json.plane_collider component = new weldetro.json.plane_collider();

		component.isTrigger = isTrigger;
		component.physicsMaterial = GetJsonMaterial();

		component.transform.position = new weldetro.json.vec4(position.x, position.y, position.z);
		component.transform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z);
		component.transform.orientation = new weldetro.json.vec4(rotation.x, rotation.y, rotation.z, rotation.w);
		
		component.colliderType = "plane";
		
		component.physicsMaterial = GetJsonMaterial();
		
		// The normal is exported as stored, not normalized, while the distance was computed from
		// its unit-length form.
		component.normal = new weldetro.json.vec4(normal.x, normal.y, normal.z);
		component.distance = distance;
		
		return component;
	}
}
}
