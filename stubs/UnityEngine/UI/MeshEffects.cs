// Stand-in for Unity's UnityEngine.UI mesh building (VertexHelper, BaseMeshEffect, Shadow, Outline; engine not in this repository).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// The vertices and triangle indices of one UI mesh.
	public class VertexHelper
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public void Clear()
		{
			m_Verts.Clear();
			m_Indices.Clear();
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_Verts.Count;
			for (int i = 0; i < 4; i++)
				m_Verts.Add(verts[i]);
			m_Indices.Add(start);
			m_Indices.Add(start + 1);
			m_Indices.Add(start + 2);
			m_Indices.Add(start + 2);
			m_Indices.Add(start + 3);
			m_Indices.Add(start);
		}

		// The mesh as a triangle list: three vertices per triangle.
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in m_Indices)
				stream.Add(m_Verts[i]);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			foreach (UIVertex v in verts)
			{
				m_Indices.Add(m_Verts.Count);
				m_Verts.Add(v);
			}
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		protected BaseMeshEffect()
		{
		}

		protected Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}

		protected override void OnEnable()
		{
			Graphic g = graphic;
			if (g != null)
				g.SetVerticesDirty();
		}

		protected override void OnDisable()
		{
			Graphic g = graphic;
			if (g != null)
				g.SetVerticesDirty();
		}

		/// <summary>
		/// Nothing here calls this on its own, whereas in Unity a graphic calls ModifyMesh on each
		/// mesh effect on its object whenever it rebuilds its mesh.
		/// </summary>
		public abstract void ModifyMesh(VertexHelper vh);
	}

	// Puts a copy of the mesh behind it, moved by the effect distance and tinted with the effect colour.
	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
		[SerializeField] bool m_UseGraphicAlpha = true;

		protected Shadow()
		{
		}

		public Color effectColor
		{
			get { return m_EffectColor; }
			set
			{
				m_EffectColor = value;
				Graphic g = graphic;
				if (g != null)
					g.SetVerticesDirty();
			}
		}

		internal Vector2 EffectDistance
		{
			get { return m_EffectDistance; }
		}

		internal void AddCopy(List<UIVertex> source, List<UIVertex> target, float x, float y)
		{
			foreach (UIVertex v in source)
			{
				UIVertex s = v;
				s.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
				Color32 c = m_EffectColor;
				if (m_UseGraphicAlpha)
					c.a = (byte)(c.a * v.color.a / 255);
				s.color = c;
				target.Add(s);
			}
		}

		internal virtual void AddShadows(List<UIVertex> source, List<UIVertex> target)
		{
			AddCopy(source, target, m_EffectDistance.x, m_EffectDistance.y);
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;
			List<UIVertex> source = new List<UIVertex>();
			vh.GetUIVertexStream(source);
			List<UIVertex> result = new List<UIVertex>();
			AddShadows(source, result);
			result.AddRange(source);
			vh.Clear();
			vh.AddUIVertexTriangleStream(result);
		}
	}

	// A shadow at each of the four diagonal offsets.
	public class Outline : Shadow
	{
		protected Outline()
		{
		}

		internal override void AddShadows(List<UIVertex> source, List<UIVertex> target)
		{
			Vector2 d = EffectDistance;
			AddCopy(source, target, d.x, d.y);
			AddCopy(source, target, d.x, -d.y);
			AddCopy(source, target, -d.x, d.y);
			AddCopy(source, target, -d.x, -d.y);
		}
	}
}
