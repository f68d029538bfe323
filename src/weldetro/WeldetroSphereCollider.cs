/*
 * Sphere collision shape for the Weldetro plugin, described by a center offset and a radius. It is
 * serialized, with the inherited trigger flag, material and transform, into a sphere_collider JSON
 * record that WeldetroRigidBody collects. UpdateCollisionData can refit the center and radius to
 * the mesh and draws the sphere as debug lines.
 */
using UnityEngine;

namespace weldetro
{
	public class WeldetroSphereCollider : WeldetroCollider
	{
		public		Vector3		m_Center = new Vector3();
		public		float		m_Radius = 1;

		public Vector3 center
		{
			get	{ return m_Center; }
			set
			{
				m_Center = value;
			}
		}

		public float radius
		{
			get	{ return m_Radius; }
			set
			{
				m_Radius = value;
			}
		}

		/// <summary>
		/// colliderType "sphere" is the string WeldetroRigidBody matches to put this record in its
		/// sphere list.
		/// </summary>
		public override weldetro.json.collider toJSONStructure()
		{
			weldetro.json.sphere_collider	collider = new weldetro.json.sphere_collider();

			collider.isTrigger = isTrigger;

			collider.physicsMaterial = GetJsonMaterial();

			collider.transform.position = new weldetro.json.vec4( position.x, position.y, position.z );
			collider.transform.scale = new weldetro.json.vec4( scale.x, scale.y, scale.z );
			collider.transform.orientation = new weldetro.json.vec4( rotation.x, rotation.y, rotation.z, rotation.w );

			collider.colliderType = "sphere";

			collider.physicsMaterial = GetJsonMaterial();

			Vector3	c = center;
			float r = radius;

			collider.center = new weldetro.json.vec4( c.x, c.y, c.z );
			collider.radius = r;

			return collider;
		}

		public override void UpdateCollisionData()
		{
			// With auto bounds on and a Renderer present, the center and radius are refit to the
			// MeshFilter's shared mesh. The vertices are in the mesh's local space, so the values
			// ignore the object's scale and rotation.
			if ( m_AutoUpdateBounds == true )
			{
				Renderer r = GetComponent <Renderer>();
				if ( r )
				{
					MeshFilter		mf = GetComponent <MeshFilter>();

					Mesh		mesh = mf.sharedMesh;
					PRIBETRO.BoundingSphere		bound = PRIBETRO.BoundingSphere.Calculate( mesh.vertices );

					m_Center = bound.center;
					m_Radius = bound.radius;
				}
			}

			Quaternion	rotation = gameObject.transform.rotation;
			Vector3		scale = gameObject.transform.lossyScale;
			scale = rotation * scale;

			Vector3 transformPos = gameObject.transform.position;

			// Draws two circles of radius m_Radius around the world-space center, one flat (normal
			// up) and one upright (normal right). At position (0, 1, 0) with center (0, 0.5, 0),
			// both are centered on (0, 1.5, 0).
			DebugExtension.DebugCircle( transformPos + m_Center, Vector3.up, Color.blue, m_Radius );
			DebugExtension.DebugCircle( transformPos + m_Center, Vector3.right, Color.blue, m_Radius );
		}
	}
}
