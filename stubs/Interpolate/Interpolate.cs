// Stand-in for the Interpolate helper (Catmull-Rom spline interpolation).
using UnityEngine;

public static class Interpolate
{
	// The point of the Catmull-Rom segment from start to end (previous and next shape it) at elapsedTime out of
	// duration: start at 0, end at duration.
	public static Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float elapsedTime, float duration)
	{
		float t = elapsedTime / duration;
		float t2 = t * t;
		float t3 = t2 * t;
		return previous * (-0.5f * t3 + t2 - 0.5f * t)
			+ start * (1.5f * t3 - 2.5f * t2 + 1f)
			+ end * (-1.5f * t3 + 2f * t2 + 0.5f * t)
			+ next * (0.5f * t3 - 0.5f * t2);
	}
}
