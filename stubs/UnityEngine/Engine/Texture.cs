// Stand-in for Unity's UnityEngine textures: Texture, Texture2D, RenderTexture, MovieTexture (engine not in this repository).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20,
		ARGBHalf = 24
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7,
		ARGB2101010 = 8,
		DefaultHDR = 9,
		ARGBFloat = 11,
		RGFloat = 12,
		RGHalf = 13,
		RFloat = 14,
		RHalf = 15,
		R8 = 16
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
	}

	// A texture keeps its pixels in memory (row 0 at the bottom, as in Unity).
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		internal Color[] m_Pixels = new Color[0];

		public int width
		{
			get { return m_Width; }
		}

		public int height
		{
			get { return m_Height; }
		}

		public float mipMapBias { get; set; }

		// No graphics device: there is no native texture.
		public IntPtr GetNativeTexturePtr()
		{
			return IntPtr.Zero;
		}

		internal void Allocate(int w, int h)
		{
			m_Width = Math.Max(0, w);
			m_Height = Math.Max(0, h);
			m_Pixels = new Color[m_Width * m_Height];
		}

		internal Color PixelClamped(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
				return new Color(0f, 0f, 0f, 0f);
			x = Math.Clamp(x, 0, m_Width - 1);
			y = Math.Clamp(y, 0, m_Height - 1);
			return m_Pixels[y * m_Width + x];
		}

		// Nearest-pixel copy of src into dst, scaled to dst's size (used by Graphics.Blit).
		internal static void CopyScaled(Texture src, Texture dst)
		{
			for (int y = 0; y < dst.m_Height; y++)
			{
				for (int x = 0; x < dst.m_Width; x++)
				{
					int sx = dst.m_Width > 0 ? x * src.m_Width / dst.m_Width : 0;
					int sy = dst.m_Height > 0 ? y * src.m_Height / dst.m_Height : 0;
					dst.m_Pixels[y * dst.m_Width + x] = src.PixelClamped(sx, sy);
				}
			}
		}
	}

	public class Texture2D : Texture
	{
		static Texture2D s_White;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		/// <summary>
		/// The format is only recorded, and mipChain and linear are ignored. One level of
		/// full-precision Color pixels is kept, so values are not rounded to the format's bits as
		/// in Unity, where an RGBA32 texture keeps 8 bits per channel and a mip chain is allocated
		/// when mipChain is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			m_Format = textureFormat;
			Allocate(width, height);
		}

		internal TextureFormat m_Format;

		public static Texture2D whiteTexture
		{
			get
			{
				if (s_White == null)
				{
					s_White = new Texture2D(4, 4);
					for (int i = 0; i < s_White.m_Pixels.Length; i++)
						s_White.m_Pixels[i] = Color.white;
				}
				return s_White;
			}
		}

		public Color GetPixel(int x, int y)
		{
			// Reads clamp out-of-range coordinates to the nearest edge pixel, while Unity applies
			// the texture's wrap mode, whose default Repeat wraps them around.
			return PixelClamped(x, y);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			m_Pixels[y * m_Width + x] = color;
		}

		// Bilinear sample at normalized coordinates, clamped at the edges.
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * m_Width - 0.5f;
			float fy = v * m_Height - 0.5f;
			int x0 = (int)Math.Floor(fx);
			int y0 = (int)Math.Floor(fy);
			float tx = fx - x0;
			float ty = fy - y0;
			Color a = Color.Lerp(PixelClamped(x0, y0), PixelClamped(x0 + 1, y0), tx);
			Color b = Color.Lerp(PixelClamped(x0, y0 + 1), PixelClamped(x0 + 1, y0 + 1), tx);
			return Color.Lerp(a, b, ty);
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, m_Width, m_Height, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				Debug.LogError("SetPixels called with invalid number of pixels in the array");
				return;
			}
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length)
			{
				Debug.LogError("SetPixels32 called with invalid number of pixels in the array");
				return;
			}
			for (int i = 0; i < colors.Length; i++)
				m_Pixels[i] = colors[i];
		}

		public void Apply()
		{
		}

		/// <summary>
		/// Both flags are ignored, so the pixels stay readable after this call. In Unity,
		/// makeNoLongerReadable drops the CPU copy, and later pixel reads fail.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		// Resizing drops the old contents, as in Unity.
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			m_Format = format;
			Allocate(width, height);
			return true;
		}

		// Copies from the active render texture (nothing to read from the screen without a device).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y;
			for (int j = 0; j < (int)source.height; j++)
			{
				for (int i = 0; i < (int)source.width; i++)
				{
					Color c = rt != null ? rt.PixelClamped(sx + i, sy + j) : new Color(0f, 0f, 0f, 1f);
					SetPixel(destX + i, destY + j, c);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			return Png.Encode(this);
		}

		// Decodes 8-bit PNG data; other formats (JPG, ...) have no decoder here and give false.
		public bool LoadImage(byte[] data)
		{
			return Png.Decode(data, this);
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_Temporary = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Depth = depth;
			m_Format = format;
			Allocate(width, height);
		}

		internal int m_Depth;
		internal RenderTextureFormat m_Format;

		public static RenderTexture active { get; set; }

		/// <summary>
		/// The readWrite argument is ignored both when matching a pooled texture and when creating
		/// a new one, while Unity uses it to choose linear or sRGB.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
		{
			for (int i = 0; i < s_Temporary.Count; i++)
			{
				RenderTexture t = s_Temporary[i];
				if (t != null && t.m_Width == width && t.m_Height == height && t.m_Depth == depthBuffer && t.m_Format == format)
				{
					s_Temporary.RemoveAt(i);
					return t;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Temporary.Contains(temp))
				s_Temporary.Add(temp);
		}

		public void Release()
		{
			Array.Clear(m_Pixels, 0, m_Pixels.Length);
		}
	}

	// A movie needs a decoder; this one only keeps its play state.
	public class MovieTexture : Texture
	{
		internal bool m_Playing;

		public bool loop { get; set; }

		public void Play()
		{
			m_Playing = true;
		}
	}

	// PNG reading and writing for Texture2D (8 bits per channel, not interlaced).
	internal static class Png
	{
		static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_Crc;

		public static byte[] Encode(Texture t)
		{
			int w = t.m_Width, h = t.m_Height;
			byte[] raw = new byte[h * (w * 4 + 1)];
			int o = 0;
			for (int y = h - 1; y >= 0; y--)
			{
				raw[o++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color32 c = t.m_Pixels[y * w + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					raw[o++] = c.a;
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
				zs.Write(raw, 0, raw.Length);
			MemoryStream png = new MemoryStream();
			png.Write(s_Signature, 0, 8);
			byte[] ihdr = new byte[13];
			PutInt(ihdr, 0, w);
			PutInt(ihdr, 4, h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public static bool Decode(byte[] data, Texture2D t)
		{
			if (data == null || data.Length < 8)
				return false;
			for (int i = 0; i < 8; i++)
				if (data[i] != s_Signature[i])
					return false;
			int w = 0, h = 0, depth = 0, colorType = 0, interlace = 0;
			byte[] palette = null, trns = null;
			MemoryStream idat = new MemoryStream();
			int p = 8;
			while (p + 8 <= data.Length)
			{
				int len = GetInt(data, p);
				string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				int d = p + 8;
				if (len < 0 || d + len > data.Length)
					return false;
				if (type == "IHDR")
				{
					w = GetInt(data, d);
					h = GetInt(data, d + 4);
					depth = data[d + 8];
					colorType = data[d + 9];
					interlace = data[d + 12];
				}
				else if (type == "PLTE")
				{
					palette = new byte[len];
					Array.Copy(data, d, palette, 0, len);
				}
				else if (type == "tRNS")
				{
					trns = new byte[len];
					Array.Copy(data, d, trns, 0, len);
				}
				else if (type == "IDAT")
					idat.Write(data, d, len);
				else if (type == "IEND")
					break;
				p = d + len + 4;
			}
			int channels;
			switch (colorType)
			{
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return false;
			}
			if (depth != 8 || interlace != 0 || w <= 0 || h <= 0 || (colorType == 3 && palette == null))
				return false;
			int stride = w * channels;
			byte[] raw = new byte[h * (stride + 1)];
			try
			{
				idat.Position = 0;
				using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int read = 0, n;
					while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0)
						read += n;
					if (read < raw.Length)
						return false;
				}
			}
			catch (InvalidDataException)
			{
				return false;
			}
			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			t.Allocate(w, h);
			for (int row = 0; row < h; row++)
			{
				int f = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int v = cur[i];
					switch (f)
					{
						case 1: v += a; break;
						case 2: v += b; break;
						case 3: v += (a + b) / 2; break;
						case 4: v += Paeth(a, b, c); break;
					}
					cur[i] = (byte)v;
				}
				int y = h - 1 - row;
				for (int x = 0; x < w; x++)
				{
					int k = x * channels;
					byte r, g, bl, al = 255;
					switch (colorType)
					{
						case 0: r = g = bl = cur[k]; break;
						case 4: r = g = bl = cur[k]; al = cur[k + 1]; break;
						case 2: r = cur[k]; g = cur[k + 1]; bl = cur[k + 2]; break;
						case 3:
							int idx = cur[k];
							r = palette[idx * 3]; g = palette[idx * 3 + 1]; bl = palette[idx * 3 + 2];
							if (trns != null && idx < trns.Length)
								al = trns[idx];
							break;
						default: r = cur[k]; g = cur[k + 1]; bl = cur[k + 2]; al = cur[k + 3]; break;
					}
					t.m_Pixels[y * w + x] = new Color32(r, g, bl, al);
				}
				byte[] swap = prev;
				prev = cur;
				cur = swap;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
				return a;
			return pb <= pc ? b : c;
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] head = new byte[8];
			PutInt(head, 0, body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xffffffffu, head, 4, 4), body, 0, body.Length) ^ 0xffffffffu;
			byte[] tail = new byte[4];
			PutInt(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		static uint Crc(uint crc, byte[] buf, int start, int len)
		{
			if (s_Crc == null)
			{
				s_Crc = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xedb88320u ^ (c >> 1) : c >> 1;
					s_Crc[n] = c;
				}
			}
			for (int i = start; i < start + len; i++)
				crc = s_Crc[(crc ^ buf[i]) & 0xff] ^ (crc >> 8);
			return crc;
		}

		static void PutInt(byte[] b, int o, int v)
		{
			b[o] = (byte)(v >> 24);
			b[o + 1] = (byte)(v >> 16);
			b[o + 2] = (byte)(v >> 8);
			b[o + 3] = (byte)v;
		}

		static int GetInt(byte[] b, int o)
		{
			return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
		}
	}
}
