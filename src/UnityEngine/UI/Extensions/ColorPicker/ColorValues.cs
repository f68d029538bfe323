/*
 * Names the RGBA channels and the hue, saturation and value components.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
	public enum ColorValues
	{
		R,
		G,
		B,
		A,
		Hue,
		Saturation,
		Value
	}
}
