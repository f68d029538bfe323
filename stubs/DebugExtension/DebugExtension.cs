// Stand-in for the Debug Extension asset's shape drawing (DebugExtension), built on Debug.DrawLine.
using UnityEngine;

public static class DebugExtension
{
	// The edges of a box given in the transform's local space (size and center), drawn in white.
	public static void DebugLocalCube(Transform transform, Vector3 size, Vector3 center, float duration, bool depthTest)
	{
		Vector3 h = size * 0.5f;
		var c = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			var local = new Vector3((i & 4) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 1) != 0 ? h.z : -h.z);
			c[i] = transform.TransformPoint(center + local);
		}
		for (int i = 0; i < 8; i++)
		{
			for (int bit = 1; bit <= 4; bit <<= 1)
			{
				if ((i & bit) == 0)
				{
					Debug.DrawLine(c[i], c[i | bit], Color.white, duration);
				}
			}
		}
	}

	// A circle around position in the plane whose normal is up.
	public static void DebugCircle(Vector3 position, Vector3 up, Color color, float radius)
	{
		Vector3 normal = up.normalized * radius;
		Vector3 forward = Vector3.Cross(normal, Mathf.Abs(normal.normalized.y) < 0.99f ? Vector3.up : Vector3.right).normalized * radius;
		Vector3 right = Vector3.Cross(normal.normalized, forward);
		Vector3 last = position + forward;
		for (int i = 1; i <= 90; i++)
		{
			float angle = i * 4f * Mathf.Deg2Rad;
			Vector3 next = position + forward * Mathf.Cos(angle) + right * Mathf.Sin(angle);
			Debug.DrawLine(last, next, color);
			last = next;
		}
	}
}
