/*
 * Makes Vector2I an alias for this two-int vector across the project, which offers component-wise
 * equality, negation and subtraction.
 */
global using Vector2I = PRIBETRO.FBVector2I;

using System;

namespace PRIBETRO
{
    [Serializable]
    public struct FBVector2I : IEquatable<FBVector2I>
    {
        public int x;
        public int y;

        public FBVector2I(int inX, int inY)
        {
            x = inX;
            y = inY;
        }

        public bool Equals(FBVector2I other)
        {
            return x == other.x && y == other.y;
        }

        /// <summary>
        /// The struct arrives as a copy, so negating its fields leaves the caller's value
        /// untouched.
        /// </summary>
        public static FBVector2I Negate(FBVector2I value)
        {
            value.x = -value.x;
            value.y = -value.y;
            return value;
        }

        public static FBVector2I Subtract(FBVector2I value1, FBVector2I value2)
        {
            value1.x = value1.x - value2.x;
            value1.y = value1.y - value2.y;
            return value1;
        }

        /// <summary>
        /// Gives the same difference as the by-value overload, for example (5,2) minus (1,4) is
        /// (4,-2), but takes its inputs by reference instead of copying them.
        /// </summary>
        public static void Subtract(ref FBVector2I value1, ref FBVector2I value2, out FBVector2I result)
        {
            result.x = value1.x - value2.x;
            result.y = value1.y - value2.y;
        }
    }
}
