// Stand-in for the EmojiAssist library's TTFFont (kept beside Tables.cs, not under stubs/, because it holds its SbixTable).
using System;
using System.IO;
using UnityEngine;

namespace Elnonia.EmojiAssist.TTF
{
    /// <summary>
    /// An open TrueType font: its table directory, glyph count, character map and colour bitmap tables. The
    /// reader stays open, positioned anywhere, for the glyph readers that seek in it later.
    /// </summary>
    public class TTFFont
    {
        public BinaryReader reader;
        public TableRecord[] tables;
        public BaseGlyph[] glyphs;
        public CharacterMap charMap;
        public SbixTable sbix;
        public CblcTable cblc;

        /// <summary>
        /// Opens the font and reads its table directory, glyph count, cmap and sbix table; null (logged) if the
        /// file cannot be read as a TrueType font.
        /// </summary>
        public static TTFFont Read(string path)
        {
            BinaryReader reader = null;
            try
            {
                reader = new BinaryReader(File.OpenRead(path));
                var font = new TTFFont();
                font.reader = reader;
                font.tables = SfntTables.ReadTableRecords(reader);
                font.glyphs = new BaseGlyph[SfntTables.ReadGlyphCount(reader, font.tables)];
                for (int i = 0; i < font.glyphs.Length; i++)
                {
                    font.glyphs[i] = new BaseGlyph();
                }
                font.charMap = SfntTables.ReadCmap(reader, font.tables);
                font.sbix = SbixTable.Read(reader, font.tables, font.glyphs);
                return font;
            }
            catch (Exception e)
            {
                Debug.LogError("Error reading font " + path + " : " + e.Message);
                if (reader != null)
                {
                    reader.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the colour bitmap location table (CBLC) that fonts without sbix use; cblc stays null when the
        /// font has none.
        /// </summary>
        public void Analyze()
        {
            cblc = SfntTables.ReadCblc(reader, tables);
        }
    }
}
