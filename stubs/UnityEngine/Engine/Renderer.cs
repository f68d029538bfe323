// Stand-in for Unity's UnityEngine renderers: Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer (engine not in this repository).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}

	public enum GraphicsTier
	{
		Tier1 = 0,
		Tier2 = 1,
		Tier3 = 2
	}

	public enum GraphicsDeviceType
	{
		Direct3D11 = 2,
		Null = 4,
		OpenGLES2 = 8,
		OpenGLES3 = 11,
		Metal = 16,
		OpenGLCore = 17,
		Direct3D12 = 18,
		Vulkan = 21
	}
}

namespace UnityEngine
{
	// Draws nothing; holds its materials and switches, and reports its world bounds.
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool[] m_Owned = new bool[0];
		MaterialPropertyBlock m_PropertyBlock;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					SetMaterials(new Material[1]);
				m_Materials[0] = value;
				m_Owned[0] = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { SetMaterials(value); }
		}

		// The first read gives this renderer its own copy of the shared material, as in Unity.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
					return null;
				Own(0);
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
					Own(i);
				return (Material[])m_Materials.Clone();
			}
			set { SetMaterials(value); }
		}

		// World box of what the renderer shows.
		public Bounds bounds
		{
			get { return WorldBounds(); }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_PropertyBlock = properties;
		}

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		void SetMaterials(Material[] value)
		{
			m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
			m_Owned = new bool[m_Materials.Length];
		}

		void Own(int i)
		{
			if (m_Owned[i] || m_Materials[i] == null)
				return;
			Material copy = new Material(m_Materials[i]);
			copy.name = m_Materials[i].name + " (Instance)";
			m_Materials[i] = copy;
			m_Owned[i] = true;
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds WorldBounds()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if (f == null || f.sharedMesh == null)
				return base.WorldBounds();
			return Mesh.Transform(f.sharedMesh.bounds, transform.localToWorldMatrix);
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		internal Mesh m_SharedMesh;

		internal override Bounds WorldBounds()
		{
			if (m_SharedMesh == null)
				return base.WorldBounds();
			return Mesh.Transform(m_SharedMesh.bounds, transform.localToWorldMatrix);
		}
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
				return;
			m_Positions[index] = position;
		}

		internal override Bounds WorldBounds()
		{
			if (m_Positions.Length == 0)
				return base.WorldBounds();
			// The box spans only the points, with no allowance for line width. Unity's line bounds
			// also cover the width.
			Bounds b = new Bounds(m_Positions[0], Vector3.zero);
			for (int i = 1; i < m_Positions.Length; i++)
				b.Encapsulate(m_Positions[i]);
			return b;
		}
	}
}
