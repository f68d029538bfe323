// Stand-in for Unity's UnityEngine.Mesh, MeshFilter and PrimitiveType (engine not in this repository).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5
	}

	// Geometry held in arrays; bounds and normals are computed from it.
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		internal Vector3[] m_Normals = new Vector3[0];
		readonly List<Vector2>[] m_UVs = new List<Vector2>[8];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return GetChannel(0); }
			set { SetChannel(0, value); }
		}

		public Vector2[] uv2
		{
			get { return GetChannel(1); }
			set { SetChannel(1, value); }
		}

		// All submeshes' triangles together; setting makes one submesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in m_SubMeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				int[] t = value != null ? (int[])value.Clone() : new int[0];
				foreach (int i in t)
				{
					if (i < 0 || i >= m_Vertices.Length)
					{
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				}
				m_SubMeshes = new List<int[]> { t };
				RecalculateBounds();
			}
		}

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				while (m_SubMeshes.Count < value)
					m_SubMeshes.Add(new int[0]);
				if (value >= 0 && m_SubMeshes.Count > value)
					m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
			}
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		/// <summary>
		/// An out-of-range submesh throws from the list here. Unity logs an error and returns an
		/// empty array instead.
		/// </summary>
		public int[] GetIndices(int submesh)
		{
			return (int[])m_SubMeshes[submesh].Clone();
		}

		public void GetUVs(int channel, List<Vector2> uvs)
		{
			uvs.Clear();
			if (m_UVs[channel] != null)
				uvs.AddRange(m_UVs[channel]);
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			m_UVs[channel] = new List<Vector2>(uvs);
		}

		Vector2[] GetChannel(int channel)
		{
			return m_UVs[channel] != null ? m_UVs[channel].ToArray() : new Vector2[0];
		}

		void SetChannel(int channel, Vector2[] value)
		{
			m_UVs[channel] = value != null ? new List<Vector2>(value) : null;
		}

		// Box around the vertices.
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
				b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}

		// Area-weighted average of the face normals at each vertex.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			foreach (int[] s in m_SubMeshes)
			{
				for (int t = 0; t + 2 < s.Length; t += 3)
				{
					Vector3 a = m_Vertices[s[t]], b = m_Vertices[s[t + 1]], c = m_Vertices[s[t + 2]];
					Vector3 face = Vector3.Cross(b - a, c - a);
					n[s[t]] += face;
					n[s[t + 1]] += face;
					n[s[t + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_Normals = n;
		}

		// World box around a local box seen through a matrix.
		internal static Bounds Transform(Bounds local, Matrix4x4 m)
		{
			Vector3 c = m.MultiplyPoint3x4(local.center);
			Vector3 e = local.extents;
			Vector3 x = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
			Vector3 y = m.MultiplyVector(new Vector3(0f, e.y, 0f));
			Vector3 z = m.MultiplyVector(new Vector3(0f, 0f, e.z));
			Vector3 ext = new Vector3(
				Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x),
				Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y),
				Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
			return new Bounds(c, ext * 2f);
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set
			{
				m_Mesh = value;
				m_Instanced = false;
			}
		}

		// The first read makes this filter its own copy of the shared mesh, as in Unity.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && !m_Instanced)
				{
					m_Mesh = Instantiate(m_Mesh);
					m_Instanced = true;
				}
				return m_Mesh;
			}
			set { sharedMesh = value; }
		}
	}
}
