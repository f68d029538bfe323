// Part of the FMOD stand-in: reads what can be read of a sound file without decoding it (length of MP3/WAV, ID3v2 tags).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD
{
	internal class SoundTag
	{
		internal string name;
		internal TAGDATATYPE datatype;
		internal IntPtr data;
		internal uint datalen;
	}

	internal static class SoundFile
	{
		static readonly int[] s_Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
		static readonly int[] s_Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };
		static readonly int[] s_Mpeg1Rates = { 44100, 48000, 32000, 0 };

		/// <summary>Length in ms of a WAV file or an MPEG layer III file (Xing/Info frame count, else constant bit rate); 0 if unknown.</summary>
		internal static uint LengthMs(byte[] b)
		{
			// Only WAV and MPEG layer III are recognised here; FMOD also reports the length of
			// other formats, such as Ogg Vorbis.
			if (b.Length >= 12 && Ascii(b, 0, 4) == "RIFF" && Ascii(b, 8, 4) == "WAVE")
				return WavLengthMs(b);
			return Mp3LengthMs(b, Id3v2End(b));
		}

		static uint WavLengthMs(byte[] b)
		{
			long byteRate = 0;
			for (int pos = 12; pos + 8 <= b.Length;)
			{
				string id = Ascii(b, pos, 4);
				long size = BitConverter.ToUInt32(b, pos + 4);
				if (id == "fmt " && pos + 20 <= b.Length)
					byteRate = BitConverter.ToUInt32(b, pos + 16);
				else if (id == "data")
					return byteRate > 0 ? (uint)(size * 1000 / byteRate) : 0;
				pos += 8 + (int)size + (int)(size & 1);
			}
			return 0;
		}

		static uint Mp3LengthMs(byte[] b, int start)
		{
			for (int i = start; i + 4 <= b.Length; i++)
			{
				if (b[i] != 0xFF || (b[i + 1] & 0xE0) != 0xE0)
					continue;
				int version = (b[i + 1] >> 3) & 3; // 0 MPEG 2.5, 2 MPEG 2, 3 MPEG 1
				int layer = (b[i + 1] >> 1) & 3;   // 1 layer III
				int bitrateIndex = b[i + 2] >> 4;
				int rateIndex = (b[i + 2] >> 2) & 3;
				if (version == 1 || layer != 1 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
					continue;
				bool mpeg1 = version == 3;
				int kbps = mpeg1 ? s_Mpeg1Layer3Kbps[bitrateIndex] : s_Mpeg2Layer3Kbps[bitrateIndex];
				int sampleRate = s_Mpeg1Rates[rateIndex] / (mpeg1 ? 1 : version == 2 ? 2 : 4);
				int samplesPerFrame = mpeg1 ? 1152 : 576;
				bool mono = (b[i + 3] >> 6) == 3;
				int xing = i + 4 + (mpeg1 ? (mono ? 17 : 32) : (mono ? 9 : 17));
				if (xing + 12 <= b.Length && (Ascii(b, xing, 4) == "Xing" || Ascii(b, xing, 4) == "Info") && (b[xing + 7] & 1) != 0)
				{
					long frames = BigEndian(b, xing + 8, 4);
					return (uint)(frames * samplesPerFrame * 1000L / sampleRate);
				}
				return (uint)((b.Length - i) * 8L / kbps);
			}
			return 0;
		}

		/// <summary>The text frames (and others, as binary) of an ID3v2.3/2.4 tag at the start of the file.</summary>
		internal static List<SoundTag> ReadId3v2(byte[] b)
		{
			List<SoundTag> tags = new List<SoundTag>();
			int end = Id3v2End(b);
			// ID3v1 tags are not read at all, and ID3v2 only in versions 3 and 4; FMOD reports
			// ID3v1 tags too.
			if (end == 0 || (b[3] != 3 && b[3] != 4))
				return tags;
			bool v4 = b[3] == 4;
			int pos = 10;
			if ((b[5] & 0x40) != 0)
				pos += v4 ? (int)SyncSafe(b, 10) : 4 + (int)BigEndian(b, 10, 4);
			while (pos + 10 <= end && b[pos] != 0)
			{
				string id = Ascii(b, pos, 4);
				int size = (int)(v4 ? SyncSafe(b, pos + 4) : BigEndian(b, pos + 4, 4));
				int data = pos + 10;
				if (size <= 0 || data + size > end)
					break;
				SoundTag tag = new SoundTag();
				tag.name = id;
				if (id[0] == 'T' && id != "TXXX")
				{
					string text = Decode(b[data], b, data + 1, size - 1).TrimEnd('\0');
					// Every text frame is given as STRING in the ANSI code page, whatever its
					// encoding byte. FMOD hands UTF-16 and UTF-8 frames over as STRING_UTF16,
					// STRING_UTF16BE or STRING_UTF8.
					tag.datatype = TAGDATATYPE.STRING;
					tag.data = Marshal.StringToHGlobalAnsi(text);
					tag.datalen = (uint)text.Length;
				}
				else
				{
					tag.datatype = TAGDATATYPE.BINARY;
					tag.data = Marshal.AllocHGlobal(size);
					Marshal.Copy(b, data, tag.data, size);
					tag.datalen = (uint)size;
				}
				tags.Add(tag);
				pos = data + size;
			}
			return tags;
		}

		internal static void Free(List<SoundTag> tags)
		{
			foreach (SoundTag t in tags)
				Marshal.FreeHGlobal(t.data);
			tags.Clear();
		}

		static int Id3v2End(byte[] b)
		{
			if (b.Length < 10 || Ascii(b, 0, 3) != "ID3")
				return 0;
			int end = 10 + (int)SyncSafe(b, 6) + ((b[5] & 0x10) != 0 ? 10 : 0);
			return Math.Min(end, b.Length);
		}

		static string Decode(byte encoding, byte[] b, int start, int count)
		{
			if (count <= 0)
				return "";
			switch (encoding)
			{
				case 1:
					if (count >= 2 && b[start] == 0xFE && b[start + 1] == 0xFF)
						return Encoding.BigEndianUnicode.GetString(b, start + 2, count - 2);
					return Encoding.Unicode.GetString(b, start, count).TrimStart('\uFEFF');
				case 2: return Encoding.BigEndianUnicode.GetString(b, start, count);
				case 3: return Encoding.UTF8.GetString(b, start, count);
				default: return Encoding.Latin1.GetString(b, start, count);
			}
		}

		static string Ascii(byte[] b, int start, int count)
		{
			return start + count <= b.Length ? Encoding.ASCII.GetString(b, start, count) : "";
		}

		static long BigEndian(byte[] b, int start, int count)
		{
			long v = 0;
			for (int i = 0; i < count; i++)
				v = (v << 8) | b[start + i];
			return v;
		}

		static long SyncSafe(byte[] b, int start)
		{
			return (b[start] & 0x7F) << 21 | (b[start + 1] & 0x7F) << 14 | (b[start + 2] & 0x7F) << 7 | (b[start + 3] & 0x7F);
		}
	}
}
