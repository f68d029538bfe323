// Stand-in for the colour picker's GlobalTypes.ColourHelper.
using UnityEngine;

namespace GlobalTypes
{
	public static class ColourHelper
	{
		// Hex digits without '#': RRGGBB, followed by AA when the colour is not opaque.
		public static string ToRGBHex(Color color)
		{
			string hex = Byte(color.r) + Byte(color.g) + Byte(color.b);
			return color.a < 1f ? hex + Byte(color.a) : hex;
		}

		private static string Byte(float channel)
		{
			return ((int)System.Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
		}
	}
}
