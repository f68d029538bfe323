// Stand-in for Unity's UnityEngine.Random (engine not in this repository).
using System;

namespace UnityEngine
{
	// One shared xorshift128 generator, seeded from the clock at start like Unity's.
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// In [0, 1], both ends included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// Both ends included.
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		// max is excluded; when max is below min the answer lies in (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive)
				return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
			if (minInclusive > maxExclusive)
				return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
			return minInclusive;
		}

		// Uniform on the sphere: height uniform in [-1, 1], longitude uniform.
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				double phi = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi), z);
			}
		}
	}
}
