// Stand-in for Unity's UnityEngine physics components: Rigidbody, colliders, Collision, ContactPoint, PhysicMaterial
// (engine not in this repository). There is no physics world here: bodies and colliders hold their values.
using System;

namespace UnityEngine
{
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }

		// Forces are not integrated without a physics world.
		public void AddForce(Vector3 force)
		{
		}

		// A kinematic move lands at the position by the next step; without a simulation it lands at once.
		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}
	}

	public sealed class PhysicMaterial : Object
	{
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		// World box of the shape.
		public Bounds bounds
		{
			get { return WorldBounds(); }
		}

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds()
		{
			return Mesh.Transform(new Bounds(center, size), transform.localToWorldMatrix);
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
		}
	}

	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		internal override Bounds WorldBounds()
		{
			if (sharedMesh == null)
				return base.WorldBounds();
			return Mesh.Transform(sharedMesh.bounds, transform.localToWorldMatrix);
		}
	}

	public sealed class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }

		internal override Bounds WorldBounds()
		{
			if (terrainData == null)
				return base.WorldBounds();
			Vector3 size = terrainData.size;
			return new Bounds(transform.position + size * 0.5f, size);
		}
	}

	public sealed class WheelCollider : Collider
	{
		public float radius { get; set; }
		public float suspensionDistance { get; set; }
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_OtherCollider;

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider otherCollider { get { return m_OtherCollider; } }
	}

	// Collision details given to OnCollisionEnter; without a physics world only a test would build one.
	public class Collision
	{
		internal ContactPoint[] m_Contacts = new ContactPoint[0];
		internal Vector3 m_Impulse;
		internal Collider m_Collider;

		public ContactPoint[] contacts { get { return m_Contacts; } }
		public Vector3 impulse { get { return m_Impulse; } }
		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
	}
}
