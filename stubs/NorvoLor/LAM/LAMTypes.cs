// Stand-in for the LAM terrain library's value types and inspector attributes (NorvoLor.LAM: MinMax, MinMaxAttribute, CurveGraphAttribute).
using System;
using UnityEngine;

namespace NorvoLor.LAM
{
	// A range of values, e.g. the random scale of placed foliage.
	[Serializable]
	public class MinMax
	{
		public float Min;
		public float Max;
	}

	// Draws a MinMax as a range slider between MinLimit and MaxLimit in the inspector.
	public class MinMaxAttribute : PropertyAttribute
	{
		public float MinLimit;
		public float MaxLimit;
	}

	// Draws a curve over Start..End in the inspector.
	public class CurveGraphAttribute : PropertyAttribute
	{
		public float Start;
		public float End;
	}
}
