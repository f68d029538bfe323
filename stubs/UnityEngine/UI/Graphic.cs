// Stand-in for Unity's UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text; engine not in this repository).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Graphics hold their values and draw nothing; a mesh is only built when a caller asks for one.
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultMaterial;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;

		internal bool m_VerticesDirty;
		internal bool m_MaterialDirty;

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		// The material set on the graphic, else the shared default UI material.
		public virtual Material material
		{
			get
			{
				if (m_Material != null)
					return m_Material;
				if (s_DefaultMaterial == null)
				{
					s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
					s_DefaultMaterial.name = "Default UI Material";
				}
				return s_DefaultMaterial;
			}
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				m_MaterialDirty = true;
			}
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		public virtual void SetAllDirty()
		{
			m_VerticesDirty = true;
			m_MaterialDirty = true;
		}

		public virtual void SetVerticesDirty()
		{
			// This only sets the flag, unlike Unity, which also queues the graphic to rebuild its
			// mesh before the canvas is drawn.
			m_VerticesDirty = true;
		}

		// No pixel-perfect canvas here: points stay where they are.
		public Vector2 PixelAdjustPoint(Vector2 point)
		{
			return point;
		}

		// Fills the rectangle with one quad of the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform.rect;
			Color32 c = color;
			vh.Clear();
			vh.AddUIVertexQuad(new UIVertex[]
			{
				new UIVertex { position = new Vector3(r.xMin, r.yMin, 0f), color = c, uv0 = new Vector4(0f, 0f, 0f, 0f) },
				new UIVertex { position = new Vector3(r.xMin, r.yMax, 0f), color = c, uv0 = new Vector4(0f, 1f, 0f, 0f) },
				new UIVertex { position = new Vector3(r.xMax, r.yMax, 0f), color = c, uv0 = new Vector4(1f, 1f, 0f, 0f) },
				new UIVertex { position = new Vector3(r.xMax, r.yMin, 0f), color = c, uv0 = new Vector4(1f, 0f, 0f, 0f) }
			});
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		/// <summary>
		/// This is stored only: the mesh stays the full quad of Graphic, whereas a filled Image in
		/// Unity trims its mesh by this amount.
		/// </summary>
		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_FillAmount == v)
					return;
				m_FillAmount = v;
				SetVerticesDirty();
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				if (m_Texture == value)
					return;
				m_Texture = value;
				SetAllDirty();
			}
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

		protected bool m_DisableFontTextureRebuiltCallback = false;

		TextGenerator m_TextCache;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (value == null)
					value = "";
				if (m_Text == value)
					return;
				m_Text = value;
				SetVerticesDirty();
			}
		}

		public Font font
		{
			get { return m_Font; }
			set
			{
				if (m_Font == value)
					return;
				m_Font = value;
				SetAllDirty();
			}
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set
			{
				if (m_FontSize == value)
					return;
				m_FontSize = value;
				SetVerticesDirty();
			}
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set
			{
				if (m_Alignment == value)
					return;
				m_Alignment = value;
				SetVerticesDirty();
			}
		}

		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (m_TextCache == null)
					m_TextCache = new TextGenerator();
				return m_TextCache;
			}
		}

		// No canvas scaling here: one text unit per pixel.
		public float pixelsPerUnit
		{
			get { return 1f; }
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			// Only font, colour, size, anchor, extents and pivot are filled. Unity's version also
			// copies the scale factor, line spacing, rich text, wrapping and best-fit settings,
			// which keep their defaults here.
			TextGenerationSettings s = new TextGenerationSettings();
			s.font = m_Font;
			s.color = color;
			s.fontSize = m_FontSize;
			s.textAnchor = m_Alignment;
			s.generationExtents = extents;
			s.pivot = rectTransform.pivot;
			return s;
		}

		// Where the anchor lies in the text box: (0,1) upper left ... (1,0) lower right.
		public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
		{
			int a = (int)anchor;
			return new Vector2((a % 3) * 0.5f, 1f - (a / 3) * 0.5f);
		}
	}
}
