// Stand-in for Unity's UnityEngine terrain: Terrain, TerrainData, SplatPrototype, TreeInstance, TreePrototype,
// DetailPrototype (engine not in this repository). The heightmap, splat maps and detail layers are held in
// arrays; heights, normals and steepness are computed from them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class SplatPrototype
	{
		public Texture2D texture { get; set; }
		public Texture2D normalMap { get; set; }
		public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
		public Vector2 tileOffset { get; set; }
		public Color specular { get; set; }
		public float metallic { get; set; }
		public float smoothness { get; set; }
	}

	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}

	public sealed class DetailPrototype
	{
		public GameObject prototype { get; set; }
		public Texture2D prototypeTexture { get; set; }
	}

	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public float rotation;
		public Color32 color;
		public Color32 lightmapColor;
		public int prototypeIndex;
	}

	public sealed class TerrainData : Object
	{
		/// <summary>
		/// No member changes these resolutions, so the heightmap stays 33 by 33 samples, the splat
		/// maps 16 by 16 and the detail layers 0 by 0. Unity's TerrainData lets
		/// heightmapResolution, alphamapResolution and the detail resolution be set.
		/// </summary>
		int m_HeightRes = 33;
		float[,] m_Heights = new float[33, 33];
		Vector3 m_Size = new Vector3(32f, 1f, 32f);
		int m_AlphaRes = 16;
		float[,,] m_Alphas = new float[16, 16, 0];
		SplatPrototype[] m_Splats = new SplatPrototype[0];
		int m_DetailRes = 0;
		List<int[,]> m_Details = new List<int[,]>();
		DetailPrototype[] m_DetailPrototypes = new DetailPrototype[0];
		TreePrototype[] m_TreePrototypes = new TreePrototype[0];
		TreeInstance[] m_Trees = new TreeInstance[0];

		public int heightmapResolution
		{
			get { return m_HeightRes; }
		}

		public int heightmapWidth
		{
			get { return m_HeightRes; }
		}

		public int heightmapHeight
		{
			get { return m_HeightRes; }
		}

		// Total size in world units; y is the height that a normalized height of 1 reaches.
		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		// World size of one heightmap cell (y: the full height).
		public Vector3 heightmapScale
		{
			get
			{
				float cells = Math.Max(1, m_HeightRes - 1);
				return new Vector3(m_Size.x / cells, m_Size.y, m_Size.z / cells);
			}
		}

		// Normalized heights (0..1) indexed [y, x].
		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > m_HeightRes || yBase + height > m_HeightRes)
				throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
			float[,] r = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					r[y, x] = m_Heights[yBase + y, xBase + x];
			return r;
		}

		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			int h = heights.GetLength(0), w = heights.GetLength(1);
			if (xBase < 0 || yBase < 0 || xBase + w > m_HeightRes || yBase + h > m_HeightRes)
				throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + w) + "x" + (yBase + h) + " while map size is " + m_HeightRes + "x" + m_HeightRes);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					m_Heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
		}

		// Height in world units at a heightmap sample.
		public float GetHeight(int x, int y)
		{
			x = Math.Clamp(x, 0, m_HeightRes - 1);
			y = Math.Clamp(y, 0, m_HeightRes - 1);
			return m_Heights[y, x] * m_Size.y;
		}

		// Bilinear height in world units at normalized coordinates.
		public float GetInterpolatedHeight(float x, float y)
		{
			return Sample(x, y) * m_Size.y;
		}

		public Vector3 GetInterpolatedNormal(float x, float y)
		{
			float cells = Math.Max(1, m_HeightRes - 1);
			float d = 1f / cells;
			float dx = (Sample(x + d, y) - Sample(x - d, y)) * m_Size.y / (2f * d * m_Size.x);
			float dz = (Sample(x, y + d) - Sample(x, y - d)) * m_Size.y / (2f * d * m_Size.z);
			return new Vector3(-dx, 1f, -dz).normalized;
		}

		// Slope in degrees: 0 flat, 90 vertical.
		public float GetSteepness(float x, float y)
		{
			Vector3 n = GetInterpolatedNormal(x, y);
			return (float)(Math.Acos(Math.Clamp(n.y, -1f, 1f)) * 180.0 / Math.PI);
		}

		float Sample(float u, float v)
		{
			float cells = m_HeightRes - 1;
			float fx = Mathf.Clamp01(u) * cells, fy = Mathf.Clamp01(v) * cells;
			int x0 = Math.Min((int)fx, m_HeightRes - 1), y0 = Math.Min((int)fy, m_HeightRes - 1);
			int x1 = Math.Min(x0 + 1, m_HeightRes - 1), y1 = Math.Min(y0 + 1, m_HeightRes - 1);
			float tx = fx - x0, ty = fy - y0;
			float a = m_Heights[y0, x0] + (m_Heights[y0, x1] - m_Heights[y0, x0]) * tx;
			float b = m_Heights[y1, x0] + (m_Heights[y1, x1] - m_Heights[y1, x0]) * tx;
			return a + (b - a) * ty;
		}

		// Splat maps: one weight per layer, indexed [y, x, layer].

		public int alphamapWidth
		{
			get { return m_AlphaRes; }
		}

		public int alphamapHeight
		{
			get { return m_AlphaRes; }
		}

		public int alphamapLayers
		{
			get { return m_Alphas.GetLength(2); }
		}

		public SplatPrototype[] splatPrototypes
		{
			get { return (SplatPrototype[])m_Splats.Clone(); }
			set
			{
				m_Splats = value != null ? (SplatPrototype[])value.Clone() : new SplatPrototype[0];
				int layers = m_Splats.Length;
				if (layers == alphamapLayers)
					return;
				float[,,] a = new float[m_AlphaRes, m_AlphaRes, layers];
				for (int y = 0; y < m_AlphaRes; y++)
					for (int x = 0; x < m_AlphaRes; x++)
						for (int l = 0; l < layers; l++)
							a[y, x, l] = l < alphamapLayers ? m_Alphas[y, x, l] : (l == 0 ? 1f : 0f);
				m_Alphas = a;
			}
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > m_AlphaRes || y + height > m_AlphaRes)
				throw new ArgumentException("Invalid argument for GetAlphaMaps");
			int layers = alphamapLayers;
			float[,,] r = new float[height, width, layers];
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int l = 0; l < layers; l++)
						r[j, i, l] = m_Alphas[y + j, x + i, l];
			return r;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int h = map.GetLength(0), w = map.GetLength(1);
			if (map.GetLength(2) != alphamapLayers)
				throw new ArgumentException("Float array size wrong (layers should be " + alphamapLayers + ")");
			if (x < 0 || y < 0 || x + w > m_AlphaRes || y + h > m_AlphaRes)
				throw new ArgumentException("Invalid argument for SetAlphamaps");
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++)
					for (int l = 0; l < alphamapLayers; l++)
						m_Alphas[y + j, x + i, l] = map[j, i, l];
		}

		// The splat maps as textures, four layers per texture (r, g, b, a).
		public Texture2D[] alphamapTextures
		{
			// Each read builds new textures from the weights, so writing into them leaves the
			// splat maps unchanged. In Unity these textures are the terrain's own splat maps.
			get
			{
				int layers = alphamapLayers;
				Texture2D[] r = new Texture2D[(layers + 3) / 4];
				for (int t = 0; t < r.Length; t++)
				{
					r[t] = new Texture2D(m_AlphaRes, m_AlphaRes, TextureFormat.RGBA32, false);
					for (int y = 0; y < m_AlphaRes; y++)
					{
						for (int x = 0; x < m_AlphaRes; x++)
						{
							float[] c = new float[4];
							for (int k = 0; k < 4 && t * 4 + k < layers; k++)
								c[k] = m_Alphas[y, x, t * 4 + k];
							r[t].SetPixel(x, y, new Color(c[0], c[1], c[2], c[3]));
						}
					}
				}
				return r;
			}
		}

		// Detail layers: a density per cell, indexed [y, x].

		public int detailWidth
		{
			get { return m_DetailRes; }
		}

		public int detailHeight
		{
			get { return m_DetailRes; }
		}

		public DetailPrototype[] detailPrototypes
		{
			get { return (DetailPrototype[])m_DetailPrototypes.Clone(); }
			set
			{
				m_DetailPrototypes = value != null ? (DetailPrototype[])value.Clone() : new DetailPrototype[0];
				while (m_Details.Count < m_DetailPrototypes.Length)
					m_Details.Add(new int[m_DetailRes, m_DetailRes]);
				if (m_Details.Count > m_DetailPrototypes.Length)
					m_Details.RemoveRange(m_DetailPrototypes.Length, m_Details.Count - m_DetailPrototypes.Length);
			}
		}

		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			int[,] r = new int[height, width];
			int[,] d = m_Details[layer];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					r[y, x] = d[yBase + y, xBase + x];
			return r;
		}

		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			int[,] d = m_Details[layer];
			int h = details.GetLength(0), w = details.GetLength(1);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					if (yBase + y < m_DetailRes && xBase + x < m_DetailRes)
						d[yBase + y, xBase + x] = details[y, x];
		}

		public TreePrototype[] treePrototypes
		{
			get { return (TreePrototype[])m_TreePrototypes.Clone(); }
			set { m_TreePrototypes = value != null ? (TreePrototype[])value.Clone() : new TreePrototype[0]; }
		}

		public TreeInstance[] treeInstances
		{
			get { return (TreeInstance[])m_Trees.Clone(); }
			set { m_Trees = value != null ? (TreeInstance[])value.Clone() : new TreeInstance[0]; }
		}
	}

	public sealed class Terrain : Behaviour
	{
		public enum MaterialType
		{
			BuiltInStandard = 0,
			BuiltInLegacyDiffuse = 1,
			BuiltInLegacySpecular = 2,
			Custom = 3
		}

		static readonly List<Terrain> s_Terrains = new List<Terrain>();

		public Terrain()
		{
			s_Terrains.Add(this);
		}

		public TerrainData terrainData { get; set; }
		public MaterialType materialType { get; set; }
		public Material materialTemplate { get; set; }
		public bool collectDetailPatches { get; set; } = true;

		// The first active, enabled terrain.
		public static Terrain activeTerrain
		{
			get
			{
				s_Terrains.RemoveAll(t => t.m_Destroyed);
				foreach (Terrain t in s_Terrains)
					if (t.isActiveAndEnabled)
						return t;
				return null;
			}
		}

		// Nothing is drawn, so there is nothing to push to a renderer.
		public void Flush()
		{
		}

		// Height of the terrain surface under a world position, in world units relative to the terrain.
		public float SampleHeight(Vector3 worldPosition)
		{
			if (terrainData == null)
				return 0f;
			Vector3 local = worldPosition - transform.position;
			Vector3 size = terrainData.size;
			float u = size.x != 0f ? local.x / size.x : 0f;
			float v = size.z != 0f ? local.z / size.z : 0f;
			return terrainData.GetInterpolatedHeight(u, v);
		}
	}
}
