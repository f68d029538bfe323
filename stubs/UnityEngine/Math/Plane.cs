// Stand-in for Unity's UnityEngine.Plane (engine not in this repository).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
	// The points p with Dot(normal, p) + distance == 0; the normal side is the positive side.
	[Serializable]
	[JsonObject(MemberSerialization.Fields)]
	public struct Plane
	{
		[SerializeField] Vector3 m_Normal;
		[SerializeField] float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }

		// enter is the distance along the ray to the plane; false (with enter set) when the plane
		// lies behind the ray, and false with enter 0 when the ray runs parallel to it.
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, m_Normal);
			float toPlane = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(along, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(normal:" + m_Normal.ToString() + ", distance:" + m_Distance.ToString("F1", c) + ")";
		}
	}
}
