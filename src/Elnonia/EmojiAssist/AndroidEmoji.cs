/*
 * Turns one emoji character into a Unity Texture2D, using bitmap data from an Android system emoji
 * font, from a TrueType file the caller names, or from image resources. AndroidEmoji finds a font
 * under /system/fonts once and remembers the result. It parses that font with TTFFont.Read and
 * decodes PNG bytes from its sbix table. CustomEmojiPack.GetGlyphForChar chooses between reading
 * sbix or CBLC/CBDT data from a given ttf file and loading "Emoji/<hex code points>" through
 * Resources. Decoded font textures are kept in static dictionaries keyed by code point, so
 * repeated calls return the same Texture2D instance.
 */
using Elnonia.EmojiAssist.TTF;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elnonia.EmojiAssist
{
    public class AndroidEmoji // android has a font file sitting in /system/fonts
    {
        /// <summary>
        /// Cache of decoded glyphs keyed by UTF-32 code point; entries are only ever added.
        /// </summary>
        static Dictionary<int, Texture2D> fontTextures = new Dictionary<int, Texture2D>();
        /// <summary>
        /// Three states: null means the search has not run, empty means it ran and found nothing,
        /// anything else is the found path.
        /// </summary>
        static string fontFilePath = null;

        /// <summary>
        /// Parsed system font shared by all calls, read lazily on the first lookup that misses the
        /// cache.
        /// </summary>
        private static TTFFont font;

        public AndroidEmoji()
        {
        }

        public static string FontFilePath
        {
            get
            {
                // Tested before the IsNullOrEmpty check below, so a failed search is not repeated
                // on every call.
                if (fontFilePath == string.Empty)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(fontFilePath))
                {
                    return fontFilePath;
                }

                // Checked in order under /system/fonts; the first file that exists is cached and
                // returned.
                string[] possibleFiles = new string[]
                {
                    "NotoColorEmoji.ttf",
                    "AndroidEmoji.ttf",
                    "AndroidEmoji-htc.tff",
                    "AndroidEmoji-samsung.tff",
                    "LG_ColorEmoji.tff",
                    "LGColorEmoji.ttf",
                    "SamColorEmoji.ttf",
                    "LGColorEmoji.ttf"
                };


                string font_file_path = "/system/fonts/NotoColorEmoji.ttf";

                bool fileExists = false;


                for (int i = 0; i < possibleFiles.Length; i++)
                {
                    font_file_path = "/system/fonts/" + possibleFiles[i];

                    fileExists = File.Exists(font_file_path);

                    if (fileExists)
                    {
                        fontFilePath = font_file_path;
                        return font_file_path;
                    }
                }

                // Fallback: the first .ttf in the directory whose lower-cased name contains
                // "emoji". Any exception, such as an unreadable directory, is logged and falls
                // through to the failure marker.
                try
                {
                    string[] files = Directory.GetFiles("/system/fonts/", "*.ttf");

                    foreach (var file in files)
                    {
                        if (file.ToLower().Contains("emoji"))
                        {
                            font_file_path = file;

                            fontFilePath = font_file_path;

                            return font_file_path;
                        }
                    }
                    Debug.LogError("Error locating android emoji amongst files : \n" + string.Join(",\n", files));
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error getting emoji file from system : " + e);
                }

                // Marks the search as failed so later reads return null straight away.
                fontFilePath = string.Empty;
                return null;
            }

        }



        /// <summary>
        /// Only the first code point of ch is used; ConvertToUtf32 joins a surrogate pair, so the
        /// two chars of U+1F600 give 0x1F600. An empty ch throws from ConvertToUtf32.
        /// </summary>
        public static Texture2D GetGlyphForChar(string ch, int height = 0)
        {
            var codepoint = char.ConvertToUtf32(ch, 0);


            // Read the TTF font

            if (fontTextures.ContainsKey(codepoint))
            {
                return fontTextures[codepoint];
            }
            else
            {



                if (font == null)
                {
                    // No font file means null is returned and nothing is cached.
                    if (string.IsNullOrEmpty(FontFilePath))
                    {
                        return null;
                    }
                    font = TTFFont.Read(FontFilePath);
                }

                // If parsing yields null, a white 2x2 texture is returned uncached, and font stays
                // null so the next miss tries to read it again.
                if (font == null)
                {
                    Debug.LogError("Error loading Emoji font!!");
                    var blank = new Texture2D(2, 2);
                    blank.SetPixels(new Color[] { Color.white, Color.white, Color.white, Color.white });
                    blank.Apply();
                    return blank;
                }

                // This path only decodes sbix bitmaps.
                if (font.sbix == null)
                {
                    Debug.LogError("Emoji font has no sbix table");
                    return null;
                }



                    // The cmap lookup gives the glyph index that the sbix strike offsets are
                    // indexed by.
                    int index = font.charMap.Lookup(new CodePoint(codepoint));

                    BaseGlyph glyph = font.glyphs[index];


                    // With highrez true, GetBytes tries strikes from last to first and returns the
                    // first non-empty PNG payload; if none has data, it logs and returns null.
                    byte[] bytes = font.sbix.GetBytes(font.reader, index, true);


                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(bytes);
                    texture.Apply();

                    // The ContainsKey check above means Add cannot meet an existing key on this
                    // path.
                    fontTextures.Add(codepoint, texture);
                    return fontTextures[codepoint];
            }
        }
    }

    public class CustomEmojiPack
    {

        static bool verbose = false;

        /// <summary>
        /// Parsed from filePath on the first TTF lookup and then reused for every later lookup.
        /// </summary>
        public static TTFFont font;


        static string filePath;

        /// <summary>
        /// Filled only by the TTF path; image resources are not cached here.
        /// </summary>
        public static Dictionary<int, Texture2D> fontTextures = new Dictionary<int, Texture2D>();

        /// <summary>
        /// Gets the texture for a specifc code point character  from  .ttf file -> not just color emojis -> but any sorta glyhp
        /// </summary>
        static Texture2D _GetGlyphForChar_TTF(string ch)
        {
            var codepoint = char.ConvertToUtf32(ch, 0);


            // Read the TTF font

            if (fontTextures.ContainsKey(codepoint))
            {//grab from saved textures
                return fontTextures[codepoint];
            }
            else
            {

                if (font == null)
                {
                    // The font is read and analyzed once, before the first character map lookup.
                    font = TTFFont.Read(filePath);
                    font.Analyze();
                }



                int index = font.charMap.Lookup(new CodePoint(codepoint));
                //sbix or CBLC

                byte[] bytes = null;

                // If a font has both an sbix table and CBLC data, sbix is used.
                if (font.sbix != null)
                {
                    BaseGlyph glyph = font.glyphs[index];
                    bytes = font.sbix.GetBytes(font.reader, index, true);
                    if (bytes == null || bytes.Length == 0)
                    {
                        Debug.Log("bytes is null");
                    }
                }
                else if (font.cblc != null && font.cblc.bmstList.Count > 0)
                {
                    //according to the spec thisi s random access - > offset
                    BitmapSizeTable bitmapSizeTable = font.cblc.bmstList[0];

                    // Only the first bitmap size table is searched, for the subtable whose glyph
                    // range holds index. With firstGlyphIndex 10, lastGlyphIndex 20 and index 13,
                    // glyphCodeIdx is 3 and offsetArray[3] is used.
                    foreach (var i in bitmapSizeTable.indexSubtableArray)
                    {
                        if (index >= i.firstGlyphIndex && index <= i.lastGlyphIndex)
                        {
                            var glyphCodeIdx = index - i.firstGlyphIndex;

                            //4.2 offsetArray (variablesize)

                            var indexSubHeader = i.indexSubHeader;

                            // Only format 1 index subtables are handled; any other format logs and
                            // stops the search with bytes still null.
                            var elem = (i.indexSubElem as EBLC_IndexSubElem_Format1);

                            if (elem == null)
                            {
                                Debug.LogError("unsupported index subtable format");
                                break;
                            }

                            var cbdt_offset = elem.offsetArray[glyphCodeIdx];

                            var base_dataOffset = indexSubHeader.imageDataOffset;

                            var glyphDataRangeOffset = cbdt_offset;

                            var reader = font.reader;

                            //17 = SmallGlyphMetrics + Image data
                            if (indexSubHeader.imageFormat == 17)
                            {
                                SfntTables.SeekToTable(reader, font.tables, FourCC.CBDT);
                                var CBDTTableOffset = reader.GetPosition();

                                // Absolute position is the CBDT table start plus the subtable's
                                // imageDataOffset plus the glyph's offset: 5000 + 200 + 40 gives
                                // 5240.
                                var glyphOffset = CBDTTableOffset + base_dataOffset + glyphDataRangeOffset;

                                if (verbose)
                                {
                                    Debug.Log("Seeking to final position : " + glyphOffset);
                                }

                                reader.Seek((uint)glyphOffset);

                                // The metrics must be read in this order to move the reader up to
                                // the 4-byte big-endian data length; their values are only logged.
                                var smallGlyphMetrics = new SmallGlyphMetrics()
                                {
                                    height = reader.ReadByte(),
                                    width = reader.ReadByte(),
                                    BearingX = reader.ReadChar(),
                                    BearingY = reader.ReadChar(),
                                    Advance = reader.ReadByte()
                                };

                                if (verbose)
                                {
                                    Debug.Log("height / width = " + smallGlyphMetrics.height + " , " + smallGlyphMetrics.width);
                                }

                                if (verbose)
                                {
                                    Debug.Log("bearx / beary = " + (int)smallGlyphMetrics.BearingX + " , " + (int)smallGlyphMetrics.BearingY);
                                }

                                if (verbose)
                                {
                                    Debug.Log("Advance = " + smallGlyphMetrics.Advance);
                                }

                                //data length

                                uint dataLen = reader.ReadUInt32BE();
                                if (verbose)
                                {
                                    Debug.Log("dataLen = " + dataLen);
                                }


                                // What remains is the embedded image, which LoadImage decodes
                                // below.
                                bytes = reader.ReadBytes((int)dataLen);
                            }
                            else
                            {
                                Debug.LogError("unsupported dataformat : " + indexSubHeader.imageFormat);
                            }

                            break;
                        }
                    }


                }


                // When no bytes were found, the placeholder texture is returned without caching,
                // so the same lookup runs again next time.
                Texture2D texture = new Texture2D(2, 2);

                texture.LoadImage(bytes);
                texture.Apply();
                if (bytes == null || bytes.Length == 0)
                {
                    return texture;
                }


                fontTextures.Add(codepoint, texture);
                return fontTextures[codepoint];
            }
        }

        /// <summary>
        /// Get texture2d - glyph for character - from an image file - .ping
        /// </summary>
        static Texture2D _GetGlyphForChar_IMG(string ch)
        {


            // Every code point is collected, but only the first two shape the resource path.
            var codepoints = ch.AsCodePoints().ToArray();

            if (codepoints.Length == 0)
            {
                Debug.LogError("Error getting codepoint in character string");
                return null;
            }

            // The path is built from lowercase hex: U+1F600 gives "Emoji/1f600", and U+0031
            // followed by U+20E3 gives "Emoji/31-20e3". Any code points after the second are
            // ignored.
            string path = "Emoji/" + codepoints[0].ToString("X").ToLower();

            if (codepoints.Length > 1)
            {
                path += "-" + codepoints[1].ToString("X").ToLower();
            }




            bool all = false;


            if (path.Contains("segui"))
            {
                all = true;
            }


            // Resources.Load returns null for a missing asset; that null is logged and returned to
            // the caller.
            Texture2D tex = (Texture2D)Resources.Load(path, typeof(Texture2D));


            if (tex == null)
            {
                Debug.LogError("tex is null when loading from path = " + path);
            }


            return tex;
        }


        /// <summary>
        /// Gets texture of glyph for character 
        /// </summary>
        public static Texture2D GetGlyphForChar(string ch, string ttfFile)
        {

            // A non-empty ttfFile selects font decoding; otherwise the image resource path is
            // used.
            if (!string.IsNullOrEmpty(ttfFile))
            {
                string filePath_ = ttfFile;

                // Replace swaps every "Assets/" for the project data folder, so
                // "Assets/Fonts/E.ttf" becomes Application.dataPath + "/Fonts/E.ttf".
                if (ttfFile.StartsWith("Assets/"))
                {
                    filePath_ = ttfFile.Replace("Assets/", Application.dataPath + "/");
                }

                // Stored in the static field before the existence check, so it holds even when the
                // method returns null.
                filePath = filePath_;

                if (!File.Exists(filePath))
                {
                    Debug.LogError("filePath = " + filePath + " doesnt exist");
                    return null;
                }

                return _GetGlyphForChar_TTF(ch);
            }

            return _GetGlyphForChar_IMG(ch);

        }
    }
}
