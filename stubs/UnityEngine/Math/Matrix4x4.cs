// Stand-in for Unity's UnityEngine.Matrix4x4 (engine not in this repository).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
	// 4x4 matrix for column vectors (M * v); mRC is row R, column C. Stored column by column,
	// so the flat index is row + column * 4.
	[Serializable]
	[JsonObject(MemberSerialization.Fields)]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		public Matrix4x4 inverse { get { return Inverse(this); } }

		// Gauss-Jordan elimination with partial pivoting; a singular matrix gives the zero matrix.
		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			double[,] a = new double[4, 8];
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
					a[r, c] = m[r, c];
				a[r, 4 + r] = 1.0;
			}
			for (int c = 0; c < 4; c++)
			{
				int pivot = c;
				for (int r = c + 1; r < 4; r++)
					if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
						pivot = r;
				if (Math.Abs(a[pivot, c]) < 1e-12)
					return zero;
				if (pivot != c)
				{
					for (int k = 0; k < 8; k++)
					{
						double s = a[c, k];
						a[c, k] = a[pivot, k];
						a[pivot, k] = s;
					}
				}
				double p = a[c, c];
				for (int k = 0; k < 8; k++)
					a[c, k] /= p;
				for (int r = 0; r < 4; r++)
				{
					if (r == c)
						continue;
					double f = a[r, c];
					if (f == 0.0)
						continue;
					for (int k = 0; k < 8; k++)
						a[r, k] -= f * a[c, k];
				}
			}
			Matrix4x4 result = new Matrix4x4();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					result[r, c] = (float)a[r, 4 + c];
			return result;
		}

		public static Matrix4x4 Scale(Vector3 vector)
		{
			Matrix4x4 m = identity;
			m.m00 = vector.x;
			m.m11 = vector.y;
			m.m22 = vector.z;
			return m;
		}

		public static Matrix4x4 Rotate(Quaternion q)
		{
			float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
			float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
			float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
			Matrix4x4 m = identity;
			m.m00 = 1f - 2f * (yy + zz);
			m.m01 = 2f * (xy - wz);
			m.m02 = 2f * (xz + wy);
			m.m10 = 2f * (xy + wz);
			m.m11 = 1f - 2f * (xx + zz);
			m.m12 = 2f * (yz - wx);
			m.m20 = 2f * (xz - wy);
			m.m21 = 2f * (yz + wx);
			m.m22 = 1f - 2f * (xx + yy);
			return m;
		}

		// Scales first, then rotates, then translates.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Matrix4x4 m = Rotate(q);
			m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
			m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
			m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			return m;
		}

		// OpenGL-style projection (clip z from -1 at near to 1 at far), camera looking down -z.
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = f / aspect;
			m.m11 = f;
			m.m22 = (zFar + zNear) / (zNear - zFar);
			m.m23 = 2f * zFar * zNear / (zNear - zFar);
			m.m32 = -1f;
			return m;
		}

		// Affine transform of a point (the bottom row is taken as 0 0 0 1).
		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		// Direction: no translation.
		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}

		public static Vector4 operator *(Matrix4x4 m, Vector4 v)
		{
			return new Vector4(
				m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
				m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
				m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}

		/// <summary>
		/// Here == and != compare all 16 floats exactly through Equals, while Unity compares the
		/// four columns as Vector4s, which allows a small tolerance.
		/// </summary>
		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs) { return lhs.Equals(rhs); }
		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) { return !lhs.Equals(rhs); }

		public bool Equals(Matrix4x4 other)
		{
			for (int i = 0; i < 16; i++)
				if (!this[i].Equals(other[i]))
					return false;
			return true;
		}

		public override bool Equals(object other) { return other is Matrix4x4 m && Equals(m); }

		public override int GetHashCode()
		{
			int h = 0;
			for (int i = 0; i < 16; i++)
				h = h * 31 + this[i].GetHashCode();
			return h;
		}

		// Four lines, one per row, tab-separated, as Unity prints it.
		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			string s = "";
			for (int r = 0; r < 4; r++)
				s += this[r, 0].ToString("F5", c) + "\t" + this[r, 1].ToString("F5", c) + "\t" + this[r, 2].ToString("F5", c) + "\t" + this[r, 3].ToString("F5", c) + "\n";
			return s;
		}
	}
}
