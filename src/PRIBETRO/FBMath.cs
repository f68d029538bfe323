/*
 * Static helpers for averaging, rounding transforms, mapping values between ranges and
 * percentages, finding nearest points on lines, and checking for finite values. The percentage
 * helpers chain together: GetValueAsPercentage scales GetValueAsNormalised by 100, and
 * GetValueAs0To1 returns the same value. GetValueFromPecentage maps the other way.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PRIBETRO
{
	public static class FBMath
	{
		/// <summary>
		/// Calculate the average value of a list
		/// </summary>
		/// <returns>The average.</returns>
		/// <param name="values">Values.</param>
		public static float Average(List<float> values) {
			// Sums, then divides by Count: {2, 4, 9} gives 15 / 3 = 5. An empty list gives 0 / 0,
			// which is NaN.
			float ret = 0;
			foreach (float val in values) {
				ret += val;
			}
			return ret / values.Count;
		}

		public static double Average(List<double> values) {
			double ret = 0;
			foreach (double val in values) {
				ret += val;
			}
			return ret / values.Count;
		}

		public static Vector3 Average(List<Vector3> values) {
			Vector3 ret = Vector3.zero;
			foreach (Vector3 val in values) {
				ret += val;
			}
			return ret / (float)values.Count;
		}

		/// <summary>
		/// Rounds local position, rotation and scale, then recurses into every descendant. Rotation
		/// components are rounded one by one, so the quaternion may not stay exactly unit length.
		/// </summary>
		public static void RoundTransforms(Transform transform, int decimals) {
			transform.localPosition = Round(transform.localPosition, decimals);
			transform.localRotation = Round(transform.localRotation, decimals);
			transform.localScale = Round(transform.localScale, decimals);
			foreach (Transform child in transform) {
				RoundTransforms(child, decimals);
			}
		}

		public static Vector3 Round(Vector3 val, int decimals) {
			// System.Math.Round rounds midpoints to even, so 0.125 with 2 decimals gives 0.12.
			// Values of decimals outside 0 to 15 throw.
			return new Vector3((float)System.Math.Round(val.x, decimals), (float)System.Math.Round(val.y, decimals), (float)System.Math.Round(val.z, decimals));
		}

		public static Quaternion Round(Quaternion val, int decimals) {
			return new Quaternion((float)System.Math.Round(val.x, decimals), (float)System.Math.Round(val.y, decimals), (float)System.Math.Round(val.z, decimals), (float)System.Math.Round(val.w, decimals));
		}

		/// <summary>
		/// Gets the value from one value to another based on a percentage.
		/// The val should be between 0 and 100
		/// </summary>
		/// <returns>The value from pecentage.</returns>
		/// <param name="val">Value.</param>
		/// <param name="minVal">Minimum value.</param>
		/// <param name="maxVal">Max value.</param>
		public static float GetValueFromPecentage(float val, float minVal, float maxVal) {
			// The result is not clamped: val 25 between 10 and 30 gives 10 + 0.25 * 20 = 15, while
			// val 150 gives 40.
			float percent = val / 100f;
			float absVal = maxVal - minVal;
			return minVal + (float)(percent * (float)absVal);
		}

		/// <summary>
		/// Gets the value from a range to a percentage.
		/// </summary>
		/// <returns>The value as percentage.</returns>
		/// <param name="val">Value.</param>
		/// <param name="minVal">Minimum value.</param>
		/// <param name="maxVal">Max value.</param>
		public static float GetValueAsPercentage(float val, float minVal, float maxVal) {
			float valCalculated = GetValueAsNormalised(val, minVal, maxVal);
			return valCalculated * 100.0f;
		}

		public static string GetValueAsPercentageString(float val, float minVal, float maxVal) {
			return GetValueAsPercentage(val, minVal, maxVal).ToString();
		}

		public static float GetValueAsNormalised(float val, float minVal, float maxVal) {
			// 15 between 10 and 30 gives 5 / 20 = 0.25. Equal bounds divide by zero, giving
			// infinity or NaN.
			return (val - minVal) / (maxVal - minVal);
		}

		public static float GetValueAs0To1(float val, float minVal, float maxVal) {
			return GetValueAsNormalised(val, minVal, maxVal);
		}

		public static Vector3 NearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 pnt)
		{
			// Projects pnt onto the segment direction and clamps the distance to [0, len]. From
			// (0,0,0) to (10,0,0), pnt (12,3,0) projects to 12, clamps to 10 and returns (10,0,0).
			// If start equals end, Normalize leaves a zero vector and start is returned.
			Vector3 line = (end - start);
			float len = line.magnitude;
			line.Normalize();

			Vector3 v = pnt - start;
			float d = Vector3.Dot(v, line);
			d = Mathf.Clamp(d, 0f, len);
			return start + line * d;
		}

		public static bool ClosestPointsOnTwoLines(
			out Vector3 closestPointLine1,
			out Vector3 closestPointLine2,
			Vector3 linePoint1,
			Vector3 lineVec1,
			Vector3 linePoint2,
			Vector3 lineVec2) {

			closestPointLine1 = Vector3.zero;
			closestPointLine2 = Vector3.zero;

			// Solves for s and t so that the segment joining the two points is perpendicular to
			// both directions. d is zero for parallel or zero-length directions, which return
			// false with both outputs left at zero.
			float a = Vector3.Dot(lineVec1, lineVec1);
			float b = Vector3.Dot(lineVec1, lineVec2);
			float e = Vector3.Dot(lineVec2, lineVec2);

			float d = a*e - b*b;

			//lines are not parallel
			if (d != 0.0f) {

				Vector3 r = linePoint1 - linePoint2;
				float c = Vector3.Dot(lineVec1, r);
				float f = Vector3.Dot(lineVec2, r);

				float s = (b*f - c*e)/d;
				float t = (a*f - c*b)/d;

				closestPointLine1 = linePoint1 + lineVec1 * s;
				closestPointLine2 = linePoint2 + lineVec2 * t;

				return true;

			}

			else {
				return false;
			}
		}

		public static bool IsFinite(float val) {
			if (float.IsInfinity(val))
				return false;
			if (float.IsNaN(val))
				return false;
			return true;
		}

		/// <summary>
		/// Determines whether val is a finite Vector3 not NAN and not infinity
		/// </summary>
		/// <returns><c>true</c> if is finite the specified vec; otherwise, <c>false</c>.</returns>
		/// <param name="vec">Vec.</param>
		public static bool IsFinite(Vector3 vec) {
			if (float.IsInfinity(vec.x))
				return false;
			if (float.IsNaN(vec.x))
				return false;
			if (float.IsInfinity(vec.y))
				return false;
			if (float.IsNaN(vec.y))
				return false;
			if (float.IsInfinity(vec.z))
				return false;
			if (float.IsNaN(vec.z))
				return false;
			return true;
		}

		public static bool IsFinite(Quaternion vec) {
			if (float.IsInfinity(vec.w))
				return false;
			if (float.IsNaN(vec.w))
				return false;

			if (float.IsInfinity(vec.x))
				return false;
			if (float.IsNaN(vec.x))
				return false;
			if (float.IsInfinity(vec.y))
				return false;
			if (float.IsNaN(vec.y))
				return false;
			if (float.IsInfinity(vec.z))
				return false;
			if (float.IsNaN(vec.z))
				return false;
			return true;
		}
	}
}
