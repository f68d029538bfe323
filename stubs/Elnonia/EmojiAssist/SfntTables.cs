// Stand-in for the EmojiAssist library's sfnt (TrueType) table reader (Elnonia.EmojiAssist.TTF.SfntTables, CharacterMap).
using System;
using System.Collections.Generic;
using System.IO;

namespace Elnonia.EmojiAssist.TTF
{
	// Maps code points to glyph indices, from the font's cmap table.
	public class CharacterMap
	{
		private readonly Dictionary<int, int> m_Glyphs;

		internal CharacterMap(Dictionary<int, int> glyphs)
		{
			m_Glyphs = glyphs;
		}

		// The glyph index of a code point; 0 (the missing glyph) when the font has none.
		public int Lookup(CodePoint codePoint)
		{
			int glyph;
			return m_Glyphs.TryGetValue(codePoint.Value, out glyph) ? glyph : 0;
		}
	}

	public static class SfntTables
	{
		// Reads the table directory at the start of the file.
		public static TableRecord[] ReadTableRecords(BinaryReader reader)
		{
			reader.BaseStream.Position = 0;
			BigEndian.U32(reader); // sfnt version
			int numTables = BigEndian.U16(reader);
			reader.ReadBytes(6); // searchRange, entrySelector, rangeShift
			var records = new TableRecord[numTables];
			for (int i = 0; i < numTables; i++)
			{
				records[i].Tag = new FourCC(reader.ReadUInt32());
				BigEndian.U32(reader); // checksum
				records[i].Offset = BigEndian.U32(reader);
				records[i].Length = BigEndian.U32(reader);
			}
			return records;
		}

		// Moves the reader to the start of the table; false (or an exception when required) if the font lacks it.
		public static bool SeekToTable(BinaryReader reader, TableRecord[] tables, FourCC tag, bool required = false)
		{
			for (int i = 0; i < tables.Length; i++)
			{
				if ((uint)tables[i].Tag == (uint)tag)
				{
					reader.BaseStream.Position = tables[i].Offset;
					return true;
				}
			}
			if (required)
			{
				throw new InvalidDataException("missing required table " + tag);
			}
			return false;
		}

		// numGlyphs from the maxp table.
		public static int ReadGlyphCount(BinaryReader reader, TableRecord[] tables)
		{
			SeekToTable(reader, tables, FourCC.maxp, true);
			BigEndian.U32(reader); // version
			return BigEndian.U16(reader);
		}

		// Reads the best Unicode subtable of the cmap table: a full-repertoire format 12 one if there is one,
		// else a BMP format 4 one.
		public static CharacterMap ReadCmap(BinaryReader reader, TableRecord[] tables)
		{
			SeekToTable(reader, tables, FourCC.cmap, true);
			long cmapStart = reader.BaseStream.Position;
			BigEndian.U16(reader); // version
			int numTables = BigEndian.U16(reader);
			long format12 = -1, format4 = -1;
			for (int i = 0; i < numTables; i++)
			{
				int platform = BigEndian.U16(reader);
				int encoding = BigEndian.U16(reader);
				long offset = cmapStart + BigEndian.U32(reader);
				long back = reader.BaseStream.Position;
				reader.BaseStream.Position = offset;
				int format = BigEndian.U16(reader);
				reader.BaseStream.Position = back;
				bool unicode = platform == 0 || (platform == 3 && (encoding == 1 || encoding == 10));
				if (!unicode)
				{
					continue;
				}
				if (format == 12 && format12 < 0)
				{
					format12 = offset;
				}
				else if (format == 4 && format4 < 0)
				{
					format4 = offset;
				}
			}

			var glyphs = new Dictionary<int, int>();
			if (format12 >= 0)
			{
				ReadFormat12(reader, format12, glyphs);
			}
			else if (format4 >= 0)
			{
				ReadFormat4(reader, format4, glyphs);
			}
			else
			{
				throw new InvalidDataException("no Unicode character map in font");
			}
			return new CharacterMap(glyphs);
		}

		private static void ReadFormat12(BinaryReader reader, long offset, Dictionary<int, int> glyphs)
		{
			reader.BaseStream.Position = offset + 12; // format, reserved, length, language
			uint numGroups = BigEndian.U32(reader);
			for (uint g = 0; g < numGroups; g++)
			{
				uint startChar = BigEndian.U32(reader);
				uint endChar = BigEndian.U32(reader);
				uint startGlyph = BigEndian.U32(reader);
				for (uint c = startChar; c <= endChar && c <= 0x10FFFF; c++)
				{
					glyphs[(int)c] = (int)(startGlyph + (c - startChar));
				}
			}
		}

		private static void ReadFormat4(BinaryReader reader, long offset, Dictionary<int, int> glyphs)
		{
			reader.BaseStream.Position = offset + 6; // format, length, language
			int segCount = BigEndian.U16(reader) / 2;
			reader.ReadBytes(6); // searchRange, entrySelector, rangeShift
			var endCodes = new int[segCount];
			var startCodes = new int[segCount];
			var deltas = new int[segCount];
			var rangeOffsets = new int[segCount];
			for (int i = 0; i < segCount; i++) endCodes[i] = BigEndian.U16(reader);
			BigEndian.U16(reader); // reserved pad
			for (int i = 0; i < segCount; i++) startCodes[i] = BigEndian.U16(reader);
			for (int i = 0; i < segCount; i++) deltas[i] = (short)BigEndian.U16(reader);
			long rangeOffsetsStart = reader.BaseStream.Position;
			for (int i = 0; i < segCount; i++) rangeOffsets[i] = BigEndian.U16(reader);

			for (int i = 0; i < segCount; i++)
			{
				for (int c = startCodes[i]; c <= endCodes[i] && c != 0xFFFF; c++)
				{
					int glyph;
					if (rangeOffsets[i] == 0)
					{
						glyph = (c + deltas[i]) & 0xFFFF;
					}
					else
					{
						// idRangeOffset counts bytes from its own slot to the glyph id to use.
						reader.BaseStream.Position = rangeOffsetsStart + i * 2 + rangeOffsets[i] + (c - startCodes[i]) * 2;
						glyph = BigEndian.U16(reader);
						if (glyph != 0)
						{
							glyph = (glyph + deltas[i]) & 0xFFFF;
						}
					}
					if (glyph != 0)
					{
						glyphs[c] = glyph;
					}
				}
			}
		}

		// Reads the CBLC table (colour bitmap locations); null when the font has none.
		public static CblcTable ReadCblc(BinaryReader reader, TableRecord[] tables)
		{
			if (!SeekToTable(reader, tables, FourCC.CBLC))
			{
				return null;
			}
			long cblcStart = reader.BaseStream.Position;
			reader.ReadBytes(4); // major, minor version
			uint numSizes = BigEndian.U32(reader);
			var arrayOffsets = new uint[numSizes];
			var arrayCounts = new uint[numSizes];
			for (uint s = 0; s < numSizes; s++)
			{
				arrayOffsets[s] = BigEndian.U32(reader);
				BigEndian.U32(reader); // indexTablesSize
				arrayCounts[s] = BigEndian.U32(reader);
				reader.ReadBytes(48 - 12); // colorRef, line metrics, glyph range, ppem, bit depth, flags
			}

			var cblc = new CblcTable();
			for (uint s = 0; s < numSizes; s++)
			{
				long arrayStart = cblcStart + arrayOffsets[s];
				var records = new IndexSubTableRecord[arrayCounts[s]];
				for (uint r = 0; r < arrayCounts[s]; r++)
				{
					reader.BaseStream.Position = arrayStart + r * 8;
					var record = new IndexSubTableRecord();
					record.firstGlyphIndex = BigEndian.U16(reader);
					record.lastGlyphIndex = BigEndian.U16(reader);
					reader.BaseStream.Position = arrayStart + BigEndian.U32(reader);
					var header = new IndexSubHeader();
					header.indexFormat = BigEndian.U16(reader);
					header.imageFormat = BigEndian.U16(reader);
					header.imageDataOffset = BigEndian.U32(reader);
					record.indexSubHeader = header;
					if (header.indexFormat == 1)
					{
						var offsets = new uint[record.lastGlyphIndex - record.firstGlyphIndex + 2];
						for (int i = 0; i < offsets.Length; i++)
						{
							offsets[i] = BigEndian.U32(reader);
						}
						record.indexSubElem = new EBLC_IndexSubElem_Format1 { offsetArray = offsets };
					}
					records[r] = record;
				}
				cblc.bmstList.Add(new BitmapSizeTable { indexSubtableArray = records });
			}
			return cblc;
		}
	}

	internal static class BigEndian
	{
		internal static ushort U16(BinaryReader reader)
		{
			byte[] b = reader.ReadBytes(2);
			if (b.Length < 2) throw new EndOfStreamException();
			return (ushort)((b[0] << 8) | b[1]);
		}

		internal static uint U32(BinaryReader reader)
		{
			byte[] b = reader.ReadBytes(4);
			if (b.Length < 4) throw new EndOfStreamException();
			return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
		}
	}
}
