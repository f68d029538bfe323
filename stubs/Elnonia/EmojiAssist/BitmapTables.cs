// Stand-in for the EmojiAssist library's colour bitmap location table (CBLC/EBLC) records (Elnonia.EmojiAssist.TTF).
using System.Collections.Generic;

namespace Elnonia.EmojiAssist.TTF
{
	// The CBLC table: one BitmapSizeTable per strike (bitmap size).
	public class CblcTable
	{
		public List<BitmapSizeTable> bmstList = new List<BitmapSizeTable>();
	}

	public class BitmapSizeTable
	{
		public IndexSubTableRecord[] indexSubtableArray;
	}

	// A run of consecutive glyphs (first..last, both included) and where their bitmap data lies.
	public class IndexSubTableRecord
	{
		public ushort firstGlyphIndex;
		public ushort lastGlyphIndex;
		public IndexSubHeader indexSubHeader;
		// The subtable's offsets; null for index formats other than 1.
		public EBLC_IndexSubElem indexSubElem;
	}

	public class IndexSubHeader
	{
		public ushort indexFormat;
		public ushort imageFormat;
		// Offset of this run's image data from the start of the CBDT table.
		public uint imageDataOffset;
	}

	public abstract class EBLC_IndexSubElem
	{
	}

	// Index format 1: one 32-bit offset per glyph (plus one), relative to imageDataOffset.
	public class EBLC_IndexSubElem_Format1 : EBLC_IndexSubElem
	{
		public uint[] offsetArray;
	}
}
