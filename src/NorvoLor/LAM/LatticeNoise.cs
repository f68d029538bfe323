/*
 * Seeded integer hash of lattice coordinates: the same inputs always give the same float. GetValue
 * returns a value in (-1, 1], because the masked n is non-negative and below 2^31, and GetValue01
 * remaps that to (0, 1].
 */
using UnityEngine;

namespace NorvoLor.LAM
{
    public struct LatticeNoise
    {
        private readonly int m_Seed;

        public LatticeNoise(int seed)
        {
            m_Seed = seed;
        }

        public int Seed { get { return m_Seed; } }

        public float GetValue01(int x, int y)
        {
            return (1f + GetValue(x, y))*0.5f;
        }

        public float GetValue(int x, int y)
        {
            int n = (1619 * x + 31337 * y + 1013 * m_Seed) & 0x7fffffff;
            n = (n >> 13) ^ n;
            n = (n * (n * n * 60493 + 19990303) + 1376312589) & 0x7fffffff;
            return 1f - ((float)n / 1073741824.0f);
        }
    }
}
