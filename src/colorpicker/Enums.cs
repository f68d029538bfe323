/*
 * Names color axes in RGB and HSV, and the 0–1 or 0–255 value scales.
 */
namespace colorpicker
{
	public enum Axis
	{
		R,
		G,
		B,
		H,
		S,
		V
	}

	public enum ScaleMode
	{
		ZeroToOne,
		ZeroTo255
	}
}
