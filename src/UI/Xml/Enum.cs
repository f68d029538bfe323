/*
 * Names the option sets for XML-defined UI elements: icon side, show and hide animations, parse
 * outcomes, nine-point rectangle alignment, slide directions and view-model binding direction,
 * plus a struct that groups pivot, anchor range and position vectors.
 */
namespace UI.Xml
{
	public enum ButtonIconAlignment
	{
		Left,
		Right
	}

	public enum HideAnimation
	{
		None,
		SlideOut_Top,
		SlideOut_Bottom,
		SlideOut_Left,
		SlideOut_Right,
		FadeOut,
		Shrink,
		Shrink_Vertical,
		Shrink_Horizontal
	}

	public enum ParseXmlResult
	{
		Changed,
		Unchanged,
		Failed
	}

	public enum RectAlignment
	{
		UpperCenter,
		MiddleCenter,
		LowerCenter,
		UpperLeft,
		MiddleLeft,
		LowerLeft,
		UpperRight,
		MiddleRight,
		LowerRight
	}

	public enum ShowAnimation
	{
		None,
		SlideIn_Top,
		SlideIn_Bottom,
		SlideIn_Left,
		SlideIn_Right,
		FadeIn,
		Grow,
		Grow_Vertical,
		Grow_Horizontal
	}

	public enum SlideDirection
	{
		Top,
		Bottom,
		Left,
		Right
	}

	public enum ViewModelBindingType
	{
		OneWay,
		TwoWay
	}
}
namespace UI.Xml.CustomAttributes
{
	public struct RectAlignmentStruct
	{
		public UnityEngine.Vector2 Pivot;

		public UnityEngine.Vector2 AnchorMin;

		public UnityEngine.Vector2 AnchorMax;

		public UnityEngine.Vector2 Position;
	}
}
