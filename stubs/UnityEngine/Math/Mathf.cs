// Stand-in for Unity's UnityEngine.Mathf (engine not in this repository).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		/// <summary>
		/// Unity sets Epsilon to the smallest normal float where the platform flushes denormals to
		/// zero, and to float.Epsilon otherwise; this stub always uses float.Epsilon.
		/// </summary>
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }

		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
				return 0f;
			if (value > 1f)
				return 1f;
			return value;
		}

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		public static float InverseLerp(float a, float b, float value)
		{
			if (a == b)
				return 0f;
			return Clamp01((value - a) / (b - a));
		}

		// Shortest signed difference between two angles in degrees, in (-180, 180].
		public static float DeltaAngle(float current, float target)
		{
			float d = Repeat(target - current, 360f);
			if (d > 180f)
				d -= 360f;
			return d;
		}

		public static float Repeat(float t, float length)
		{
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}

		public static float PingPong(float t, float length)
		{
			t = Repeat(t, length * 2f);
			return length - Abs(t - length);
		}

		// Hermite ease between from and to.
		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3f - 2f * t);
			return from + (to - from) * t;
		}

		public static bool Approximately(float a, float b)
		{
			return Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);
		}

		// Critically damped spring towards target (the rational approximation of exp(-omega*dt)),
		// the speed limited to maxSpeed, never passing the target.
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float k = omega * deltaTime;
			float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
			float goal = target;
			float limit = maxSpeed * smoothTime;
			float offset = Clamp(current - target, -limit, limit);
			target = current - offset;
			float step = (currentVelocity + omega * offset) * deltaTime;
			currentVelocity = (currentVelocity - omega * step) * decay;
			float result = target + (offset + step) * decay;
			if ((goal - current > 0f) == (result > goal))
			{
				result = goal;
				currentVelocity = 0f;
			}
			return result;
		}

		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
		{
			return SmoothDampAngle(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
		}

		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			target = current + DeltaAngle(current, target);
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
		}

		// Two-dimensional gradient noise: a fixed pseudo-random gradient at each integer lattice
		// point, blended with a quintic fade; the answer is moved from about [-1,1] into about [0,1].
		public static float PerlinNoise(float x, float y)
		{
			// The lattice gradients come from this stub's own hash, so the noise values do not
			// match what Unity's PerlinNoise returns for the same x and y.
			int xi = FloorToInt(x);
			int yi = FloorToInt(y);
			float xf = x - xi;
			float yf = y - yi;
			float u = Fade(xf);
			float v = Fade(yf);
			float n00 = Corner(xi, yi, xf, yf);
			float n10 = Corner(xi + 1, yi, xf - 1f, yf);
			float n01 = Corner(xi, yi + 1, xf, yf - 1f);
			float n11 = Corner(xi + 1, yi + 1, xf - 1f, yf - 1f);
			float nx0 = n00 + (n10 - n00) * u;
			float nx1 = n01 + (n11 - n01) * u;
			float n = nx0 + (nx1 - nx0) * v;
			return (n * 1.4142135f + 1f) * 0.5f;
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

		static float Corner(int ix, int iy, float dx, float dy)
		{
			uint h = (uint)ix * 0x8da6b343u ^ (uint)iy * 0xd8163841u;
			h ^= h >> 15;
			h *= 0x2c1b3c6du;
			h ^= h >> 12;
			h *= 0x297a2d39u;
			h ^= h >> 15;
			double angle = (h & 0xffff) * (2.0 * Math.PI / 65536.0);
			return (float)(Math.Cos(angle) * dx + Math.Sin(angle) * dy);
		}
	}
}
