/*
 * Names TrueType font concepts: outline point kinds, styles, and bit-flag sets whose values match
 * the format's glyph, head and OS/2 fields, so a raw integer from font data can be cast and tested
 * with bitwise operators.
 */
namespace Elnonia.EmojiAssist.TTF
{
	public enum IndexFormat
	{
		Short,
		Long
	}

	public enum PointType
	{
		OnCurve,
		Quadratic,
		Cubic
	}

	public enum FontStyle
	{
		Regular,
		Bold,
		Italic,
		Oblique
	}

	[System.Flags]
	public enum SimpleGlyphFlags
	{
		/// <summary>
		/// For example, a raw flag byte of 0x09 reads as OnCurve | Repeat.
		/// </summary>
		None = 0x0,
		OnCurve = 0x1,
		ShortX = 0x2,
		ShortY = 0x4,
		Repeat = 0x8,
		SameX = 0x10,
		SameY = 0x20
	}

	[System.Flags]
	public enum CompositeGlyphFlags
	{
		None = 0x0,
		ArgsAreWords = 0x1,
		ArgsAreXYValues = 0x2,
		RoundXYToGrid = 0x4,
		HaveScale = 0x8,
		MoreComponents = 0x20,
		HaveXYScale = 0x40,
		HaveTransform = 0x80,
		HaveInstructions = 0x100,
		UseMetrics = 0x200,
		ScaledComponentOffset = 0x800
	}

	[System.Flags]
	public enum HeadFlags
	{
		None = 0x0,
		SimpleBaseline = 0x1,
		SimpleLsb = 0x2,
		SizeDependentInstructions = 0x4,
		IntegerPpem = 0x8,
		InstructionsAlterAdvance = 0x10
	}

	[System.Flags]
	public enum FsSelectionFlags
	{
		Italic = 0x1,
		Bold = 0x20,
		Regular = 0x40,
		UseTypoMetrics = 0x80,
		WWS = 0x100,
		Oblique = 0x200
	}
}
