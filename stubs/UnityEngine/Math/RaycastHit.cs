// Stand-in for Unity's UnityEngine.RaycastHit (engine not in this repository).
namespace UnityEngine
{
	// What a physics ray query found: the collider, where it was hit, its surface normal there,
	// and the distance from the ray's origin. The physics stand-in fills it in.
	public struct RaycastHit
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;
		Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }

		public Collider collider
		{
			get { return m_Collider; }
			internal set { m_Collider = value; }
		}
	}
}
