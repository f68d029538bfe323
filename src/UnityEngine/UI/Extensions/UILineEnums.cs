/*
 * Names gradient directions and whether a gradient applies globally or locally.
 */
namespace UnityEngine.UI.Extensions
{
	public enum GradientDir
	{
		Vertical,
		Horizontal,
		DiagonalLeftToRight,
		DiagonalRightToLeft
	}

	public enum GradientMode
	{
		Global,
		Local
	}
}
