/*
 * Plain structs and constant tables for TrueType data: glyph bounds, horizontal metrics, cmap
 * platform and encoding IDs, name-string records, and composite-glyph components that carry a
 * Unity Matrix4x4 transform.
 */
using UnityEngine;

namespace Elnonia.EmojiAssist.TTF
{
	public struct GlyphHeader
	{
		/// <summary>
		/// In TrueType, a negative contour count marks a composite glyph built from Subglyph
		/// components.
		/// </summary>
		public short ContourCount;

		public short MinX;

		public short MinY;

		public short MaxX;

		public short MaxY;
	}

	public struct MetricsEntry
	{
		public int Advance;

		public int FrontSideBearing;
	}

	public struct MetricsHeader
	{
		public int Ascender;

		public int Descender;

		public int LineGap;

		public int MetricCount;
	}

	public static class PlatformID
	{
		public const int Unicode = 0;

		public const int Microsoft = 3;
	}

	public static class UnicodeEncoding
	{
		public const int Unicode32 = 4;
	}

	public static class WindowsEncoding
	{
		public const int UnicodeBmp = 1;

		public const int UnicodeFull = 10;
	}

	public struct StringData
	{
		public ushort Name;

		public ushort Offset;

		public ushort Length;
	}

	public struct Subglyph
	{
		public Matrix4x4 Transform;

		public CompositeGlyphFlags Flags;

		public int Index;

		public int Arg1;

		public int Arg2;
	}
}
