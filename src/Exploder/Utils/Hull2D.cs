/*
 * Computes the 2D convex hull of a point set with the monotone chain method. Points are sorted by
 * x then y, then a lower chain and an upper chain are built, and any turn that is not
 * counter-clockwise is popped.
 */
using System;
using UnityEngine;

namespace Exploder.Utils {

	/// <summary>
	/// 2D Convex Hull Generation by Chain
	/// </summary>
	class Hull2D {

		#region Public Methods

		public static void Sort(Vector2[] array) {
			Array.Sort(array, (Vector2 value0, Vector2 value1) =>
			{
				int num = value0.x.CompareTo(value1.x);
				if ( num != 0 ) {
					return num;
				}
				return value0.y.CompareTo(value1.y);
			});
		}

		public static void DumpArray(Vector2[] array) {
			foreach ( var vec in array ) {
				Debug.Log("V: " + vec);
			}
		}

		/// <summary>
		/// Sorts Pnts in place. The returned hull is counter-clockwise and repeats its first point
		/// at the end, so the unit square's four corners give (0,0),(1,0),(1,1),(0,1),(0,0).
		/// </summary>
		public static Vector2[] ChainHull2D(Vector2[] Pnts) {
			int PC = Pnts.Length;
			int P = 0;
			Sort(Pnts);
			var H = new Vector2[2 * PC];
			for ( int i = 0; i < PC; i++ ) {
				while ( P >= 2 && Hull2DCross(ref H[P - 2], ref H[P - 1], ref Pnts[i]) <= 0 )
					--P;
				H[P++] = Pnts[i];
			}

			// t stops the upper pass from popping into the finished lower chain.
			int t = P + 1;

			for ( int i = PC - 2; i >= 0; i-- ) {
				while ( P >= t && Hull2DCross(ref H[P - 2], ref H[P - 1], ref Pnts[i]) <= 0 )
					--P;
				H[P++] = Pnts[i];
			}

			var H2 = new Vector2[P];
			for ( int i = 0; i < P; i++ )
				H2[i] = H[i];

			return H2;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Positive when O→A→B turns left; collinear points give zero and are dropped from the
		/// hull.
		/// </summary>
		private static float Hull2DCross(ref Vector2 O, ref Vector2 A, ref Vector2 B) {
			return (A.x - O.x) * (B.y - O.y) - (A.y - O.y) * (B.x - O.x);
		}

		#endregion Private Methods
	}
}
