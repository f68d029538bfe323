// Stand-in for ZenleNix.Core.IntersectionType / IntersectionTests (the library's volume tests; library not in this repository).
using UnityEngine;

namespace ZenleNix.Core
{
	public enum IntersectionType
	{
		Disjoint,
		Intersects,
		Contains
	}

	public static class IntersectionTests
	{
		// How box b lies relative to box a: Contains when b is wholly inside a.
		public static IntersectionType GetIntersectionType(ref Bounds a, ref Bounds b)
		{
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			if (bMax.x < aMin.x || bMin.x > aMax.x || bMax.y < aMin.y || bMin.y > aMax.y || bMax.z < aMin.z || bMin.z > aMax.z)
			{
				return IntersectionType.Disjoint;
			}
			if (bMin.x >= aMin.x && bMax.x <= aMax.x && bMin.y >= aMin.y && bMax.y <= aMax.y && bMin.z >= aMin.z && bMax.z <= aMax.z)
			{
				return IntersectionType.Contains;
			}
			return IntersectionType.Intersects;
		}

		// How a box lies relative to the volume on the positive side of all planes (normals point inwards, as
		// GeometryUtility.CalculateFrustumPlanes gives them).
		public static IntersectionType GetIntersectionType(Plane[] planes, ref Bounds bounds)
		{
			Vector3 center = bounds.center;
			Vector3 extents = bounds.extents;
			IntersectionType result = IntersectionType.Contains;
			for (int i = 0; i < planes.Length; i++)
			{
				Vector3 n = planes[i].normal;
				float distance = Vector3.Dot(n, center) + planes[i].distance;
				float radius = extents.x * System.Math.Abs(n.x) + extents.y * System.Math.Abs(n.y) + extents.z * System.Math.Abs(n.z);
				if (distance + radius < 0f)
				{
					return IntersectionType.Disjoint;
				}
				if (distance - radius < 0f)
				{
					result = IntersectionType.Intersects;
				}
			}
			return result;
		}

		// How a box lies relative to a sphere: Contains when every corner is inside the sphere.
		public static IntersectionType GetIntersectionType(Vector3 position, float radius, ref Bounds bounds)
		{
			Vector3 min = bounds.min, max = bounds.max;
			float nearest = 0f, farthest = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				float p = position[axis], lo = min[axis], hi = max[axis];
				float d = p < lo ? lo - p : (p > hi ? p - hi : 0f);
				nearest += d * d;
				float f = System.Math.Max(System.Math.Abs(p - lo), System.Math.Abs(hi - p));
				farthest += f * f;
			}
			float r2 = radius * radius;
			if (nearest > r2)
			{
				return IntersectionType.Disjoint;
			}
			return farthest <= r2 ? IntersectionType.Contains : IntersectionType.Intersects;
		}

		// Whether the segment from start to end touches the box (slab test); a segment never contains a box.
		public static IntersectionType GetIntersectionType(Vector3 start, Vector3 end, ref Bounds bounds)
		{
			Vector3 min = bounds.min, max = bounds.max;
			float tMin = 0f, tMax = 1f;
			for (int axis = 0; axis < 3; axis++)
			{
				float s = start[axis], d = end[axis] - s;
				if (System.Math.Abs(d) < 1e-12f)
				{
					if (s < min[axis] || s > max[axis])
					{
						return IntersectionType.Disjoint;
					}
					continue;
				}
				float t1 = (min[axis] - s) / d, t2 = (max[axis] - s) / d;
				if (t1 > t2)
				{
					float t = t1; t1 = t2; t2 = t;
				}
				if (t1 > tMin) tMin = t1;
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax)
				{
					return IntersectionType.Disjoint;
				}
			}
			return IntersectionType.Intersects;
		}
	}
}
