using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;


namespace Elnonia.EmojiAssist.TTF
{
    /// <summary>
    /// TrueType data is big-endian. Reversing before BitConverter assumes a little-endian host. If
    /// fewer bytes remain than requested, BitConverter throws.
    /// </summary>
    public static class BinaryReaderExt
    {
        /// <summary>
        /// Seeks to a particuler position of the file
        /// </summary>
        public static void Seek(this BinaryReader self, uint position)
        {
            var stream = self.BaseStream;
            // Absolute position from the start of the stream.
            stream.Position = (long)position;
        }

        public static int GetPosition(this BinaryReader self)
        {
            return (int)self.BaseStream.Position;
        }

        /// <summary>
        /// Skips a certain number of bytes
        /// </summary>
        /// <param name="self"></param>
        /// <param name="nbytes"></param>
        public static void Skip(this BinaryReader self, int nbytes)
        {
            // Reads and discards; near end of stream fewer bytes are skipped without error.
            var bytes = self.ReadBytes(nbytes);
        }

        /// <summary>
        /// Reads a signed 16-bit integer in big endian format
        /// </summary>
        public static Int16 ReadInt16BE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(2);
            Array.Reverse(bytes);
            return System.BitConverter.ToInt16(bytes, 0);
        }

        /// <summary>
        /// Reads a unsigned 16-bit integer in big endian format
        /// </summary>
        public static UInt16 ReadUInt16BE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(2);
            Array.Reverse(bytes);
            return System.BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Reads a signed 32-bit integer in big endian format
        /// </summary>
        public static Int32 ReadInt32BE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(4);
            Array.Reverse(bytes);
            return System.BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Reads a unsigned 32-bit integer in big endian format
        /// </summary>
        public static UInt32 ReadUInt32BE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(4);
            Array.Reverse(bytes);
            return System.BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Returns the raw 16.16 bits; divide by 65536 for the value, e.g. 0x00018000 is 1.5.
        /// </summary>
        public static UInt32 ReadFixedBE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(4);
            Array.Reverse(bytes);
            return System.BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// A 4-byte big-endian value, not 8.
        /// </summary>
        public static UInt32 ReadULongBE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(4);
            Array.Reverse(bytes);
            return System.BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Reads a signed 64-bit integer in big endian format
        /// </summary>
        public static Int64 ReadInt64BE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(8);
            Array.Reverse(bytes);
            return System.BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Reads an unsigned 64-bit integer in big endian format
        /// </summary>
        public static UInt64 ReadUInt64BE(this BinaryReader self)
        {
            var bytes = self.ReadBytes(8);
            Array.Reverse(bytes);
            return System.BitConverter.ToUInt64(bytes, 0);
        }

    }


    // https://www.microsoft.com/typography/otspec/sbix.htm#sctbl
    public class SbixTable
    {

        /// <summary>
        /// One bitmap size; glyph data offsets are relative to strike_dataOff.
        /// </summary>
        public class Strike
        {
            public ushort ppem;                 //	uint16  Size for which this strike was designed
            public ushort resolution;           //	uint16  The device pixel density (in PPI) for which this strike was designed. (E.g., 96 PPI, 192 PPI.)

            //	uint32  glyphDataOffsets[numGlyphs + 1]
            public uint[] glyphDataOffset;

            /// <summary>
            /// Absolute file offset of this strike's header.
            /// </summary>
            public int strike_dataOff;

            public int GetGlyphDataLen(int glyphID)
            {
                // Length from consecutive offsets, e.g. 40 and 1040 give 1000; equal offsets mean
                // no bitmap.
                var result = glyphDataOffset[glyphID+1] - glyphDataOffset[glyphID];//next - currne

                return (int)result;
            }

            public byte[] Read(BinaryReader reader, int glyph_id)
            {
                if (glyphDataOffset.Length <= glyph_id)
                {
                    Debug.LogError("glyphid doesn't exist");
                }


                uint glyphDataOffset_ = glyphDataOffset[glyph_id];



                int glyphDataLen = GetGlyphDataLen(glyph_id);
                // Equal offsets: no bitmap in this strike, so GetBytes moves on to the next one.
                if (glyphDataLen == 0)
                    return null;

                // A zero offset throws. GetBytes does not catch it, so the exception leaves
                // GetBytes instead of moving on to the next strike.
                if (glyphDataOffset_ <= 0)
                    throw new Exception("invalid offset");

                long offset = strike_dataOff + glyphDataOffset_;
                reader.Seek((uint)offset);

                //	GlyphData:
                //int16   originOffsetX
                //int16   originOffsetY
                //Tag     graphicType
                //uint8   data[]

                Int16 originOffsetX = reader.ReadInt16BE();
                Int16 originOffsetY = reader.ReadInt16BE();

                // Read without byte reversal, unlike the fields around it, so it is compared in
                // the byte order FourCC.png_ is built with.
                uint graphicsTag = reader.ReadUInt32();
                if (graphicsTag != (uint)FourCC.png_)
                    throw new Exception("unknown graphics type :" + new FourCC(graphicsTag).ToString());
                // Drops the 8 header bytes (two int16 plus tag), e.g. 1000 leaves 992 image bytes.
                glyphDataLen -= 8;

                byte[] bytes = reader.ReadBytes(glyphDataLen);
                return bytes;
            }
        }

        public ushort version;
        public ushort flags;
        public uint numStrikes;

        //	uint32  strikeOffset[numStrikes]
        public uint[] strikesOffsets;
        public List<Strike> strikes = new List<Strike>();

        public static SbixTable Read(BinaryReader reader, TableRecord[] tables, BaseGlyph[] glyphs)
        {

            // Returns null when the font has no sbix table.
            if (!SfntTables.SeekToTable(reader, tables, FourCC.sbix, false))
                return null;

            int numGlyphs = glyphs.Length;

            // Strike offsets are relative to the start of the sbix table.
            int sbix_offset = reader.GetPosition();

            var sbix = new SbixTable();
            sbix.version = reader.ReadUInt16BE();
            sbix.flags = reader.ReadUInt16BE();
            sbix.numStrikes = reader.ReadUInt32BE();
            sbix.strikesOffsets = new uint[sbix.numStrikes];

            for (int i = 0; i < sbix.numStrikes; i++)
            {
                uint strikeOffset = reader.ReadUInt32BE();
                sbix.strikesOffsets[i] = strikeOffset;
            }


            for (int i = 0; i < sbix.numStrikes; i++)
            {
                uint strike_offset = sbix.strikesOffsets[i];

                // Go to the subtable
                long strike_dataOff = sbix_offset + strike_offset;
                reader.Seek((uint)strike_dataOff);

                var strike = new Strike();
                strike.ppem = reader.ReadUInt16BE();
                strike.resolution = reader.ReadUInt16BE();
                strike.strike_dataOff = (int)strike_dataOff;

                // numGlyphs + 1 entries so the last glyph's length can also be computed as a
                // difference.
                strike.glyphDataOffset = new uint[numGlyphs + 1];
                for (int j = 0; j < numGlyphs + 1; j++)
                {
                    uint glyphDataOffset = reader.ReadUInt32BE();
                    strike.glyphDataOffset[j] = glyphDataOffset;
                }

                sbix.strikes.Add(strike);
            }

            return sbix;
        }


        /// <summary>
        /// Gets the bytes from the glyph Id at the highest resolution
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="glyph_id"></param>
        /// <returns></returns>
        public byte[] GetBytes(BinaryReader reader, int glyph_id, bool highrez = false)
        {

            if (highrez)
            {
                // Last to first; if none yields bytes, the loop below reads the same strikes again
                // in forward order.
                for(int i = (strikes.Count - 1); i >= 0; i--)
                {
                    var strike = strikes[i];

                    var bytes_ = strike.Read(reader, glyph_id);

                    if (bytes_ != null && bytes_.Length > 0)
                    {
                        return bytes_;
                    }

                }
            }

            //the higher indexes appear to be higher rez
            foreach (var strike in strikes)
            {
                var bytes_ = strike.Read(reader, glyph_id);

                if (bytes_ != null && bytes_.Length > 0)
                {
                    return bytes_;
                }
            }

            Debug.LogError("could not determine the bytes of a glyph : " + glyph_id);



            // Only reached when no strike yielded bytes.
            return null;
        }
    }
}
