// Stand-in for Unity's UnityEngine.Color (engine not in this repository).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Json.NET writes only the fields r, g, b and a here. Unity's Color has no such attribute, so
	/// Json.NET would also write its public properties, such as grayscale and maxColorComponent.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.Fields)]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1f;
		}

		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		// Hue, saturation and value, each in [0, 1].
		public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
		{
			float max = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
			float min = Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
			float delta = max - min;
			V = max;
			S = max > 0f ? delta / max : 0f;
			if (delta <= 0f)
			{
				H = 0f;
				return;
			}
			float h;
			if (max == rgbColor.r)
				h = (rgbColor.g - rgbColor.b) / delta;
			else if (max == rgbColor.g)
				h = 2f + (rgbColor.b - rgbColor.r) / delta;
			else
				h = 4f + (rgbColor.r - rgbColor.g) / delta;
			h /= 6f;
			if (h < 0f)
				h += 1f;
			H = h;
		}

		public static Color HSVToRGB(float H, float S, float V)
		{
			return HSVToRGB(H, S, V, true);
		}

		// Without hdr the channels are clamped to [0, 1].
		public static Color HSVToRGB(float H, float S, float V, bool hdr)
		{
			Color c = new Color(V, V, V, 1f);
			if (S != 0f)
			{
				float h = (H - (float)Math.Floor(H)) * 6f;
				int sector = (int)Math.Floor(h);
				float f = h - sector;
				float p = V * (1f - S);
				float q = V * (1f - S * f);
				float t = V * (1f - S * (1f - f));
				switch (sector)
				{
					case 0: c = new Color(V, t, p); break;
					case 1: c = new Color(q, V, p); break;
					case 2: c = new Color(p, V, t); break;
					case 3: c = new Color(p, q, V); break;
					case 4: c = new Color(t, p, V); break;
					default: c = new Color(V, p, q); break;
				}
			}
			if (!hdr)
			{
				c.r = Mathf.Clamp01(c.r);
				c.g = Mathf.Clamp01(c.g);
				c.b = Mathf.Clamp01(c.b);
			}
			return c;
		}

		public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
		public static Color operator *(float b, Color a) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
		public static Color operator /(Color a, float b) { return new Color(a.r / b, a.g / b, a.b / b, a.a / b); }

		// Compared as Vector4s, approximately.
		public static bool operator ==(Color lhs, Color rhs) { return (Vector4)lhs == (Vector4)rhs; }
		public static bool operator !=(Color lhs, Color rhs) { return !(lhs == rhs); }

		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
		public override bool Equals(object other) { return other is Color c && Equals(c); }
		public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }

		public override string ToString() { return ToString("F3"); }

		public string ToString(string format)
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "RGBA(" + r.ToString(format, c) + ", " + g.ToString(format, c) + ", " + b.ToString(format, c) + ", " + a.ToString(format, c) + ")";
		}
	}
}
