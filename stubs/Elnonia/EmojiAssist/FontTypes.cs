// Stand-in for the EmojiAssist library's TrueType value types (Elnonia.EmojiAssist.TTF: FourCC, CodePoint, TableRecord, BaseGlyph, SmallGlyphMetrics).
namespace Elnonia.EmojiAssist.TTF
{
	// A four-character table or data tag, packed with the first character in the lowest byte, so it equals the
	// tag's four file bytes read as a little-endian uint32.
	public struct FourCC
	{
		public static readonly FourCC png_ = new FourCC("png ");
		public static readonly FourCC sbix = new FourCC("sbix");
		public static readonly FourCC CBDT = new FourCC("CBDT");
		public static readonly FourCC CBLC = new FourCC("CBLC");
		internal static readonly FourCC cmap = new FourCC("cmap");
		internal static readonly FourCC maxp = new FourCC("maxp");

		private readonly uint m_Value;

		public FourCC(uint value)
		{
			m_Value = value;
		}

		public FourCC(string tag)
		{
			m_Value = (uint)(tag[0] | (tag[1] << 8) | (tag[2] << 16) | (tag[3] << 24));
		}

		public static explicit operator uint(FourCC tag)
		{
			return tag.m_Value;
		}

		public override string ToString()
		{
			return new string(new[] { (char)(m_Value & 0xFF), (char)((m_Value >> 8) & 0xFF), (char)((m_Value >> 16) & 0xFF), (char)(m_Value >> 24) });
		}
	}

	public struct CodePoint
	{
		public readonly int Value;

		public CodePoint(int value)
		{
			Value = value;
		}
	}

	// One entry of the font's table directory: where a table lies in the file.
	public struct TableRecord
	{
		public FourCC Tag;
		public uint Offset;
		public uint Length;
	}

	// One glyph of the font; the colour-bitmap readers use only its index, outlines are not read.
	public class BaseGlyph
	{
	}

	// Metrics in front of a CBDT small-metrics bitmap (image formats 1, 2, 8, 17).
	public struct SmallGlyphMetrics
	{
		public byte height;
		public byte width;
		public char BearingX;
		public char BearingY;
		public byte Advance;
	}
}
