// Stand-in for Unity's UnityEngine.Bounds (engine not in this repository).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
	// Axis-aligned box given by its center and extents (half the size).
	[Serializable]
	[JsonObject(MemberSerialization.Fields)]
	public struct Bounds : IEquatable<Bounds>
	{
		/// <summary>
		/// Json.NET writes these two private fields under their own names, m_Center and m_Extent.
		/// Unity's Bounds has no such attribute, so Json.NET would write its public properties
		/// instead, such as center and extents.
		/// </summary>
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Extent;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extent = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extent * 2f; } set { m_Extent = value * 0.5f; } }
		public Vector3 extents { get { return m_Extent; } set { m_Extent = value; } }
		public Vector3 min { get { return m_Center - m_Extent; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extent; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extent = (max - min) * 0.5f;
			m_Center = min + m_Extent;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.m_Center - bounds.m_Extent);
			Encapsulate(bounds.m_Center + bounds.m_Extent);
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool IntersectRay(Ray ray)
		{
			float distance;
			return IntersectRay(ray, out distance);
		}

		// Slab test; distance is where the ray enters the box (negative when it starts inside).
		public bool IntersectRay(Ray ray, out float distance)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i];
				float t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2)
				{
					float s = t1;
					t1 = t2;
					t2 = s;
				}
				near = Math.Max(near, t1);
				far = Math.Min(far, t2);
			}
			if (near > far || far < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = near;
			return true;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs) { return lhs.m_Center == rhs.m_Center && lhs.m_Extent == rhs.m_Extent; }
		public static bool operator !=(Bounds lhs, Bounds rhs) { return !(lhs == rhs); }

		public bool Equals(Bounds other) { return m_Center.Equals(other.m_Center) && m_Extent.Equals(other.m_Extent); }
		public override bool Equals(object other) { return other is Bounds b && Equals(b); }
		public override int GetHashCode() { return m_Center.GetHashCode() ^ (m_Extent.GetHashCode() << 2); }

		public override string ToString()
		{
			return "Center: " + m_Center.ToString() + ", Extents: " + m_Extent.ToString();
		}
	}
}
