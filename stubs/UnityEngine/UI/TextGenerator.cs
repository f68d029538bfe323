// Stand-in for Unity's UnityEngine text generation (Font, TextAnchor, UIVertex, UICharInfo, TextGenerator; engine not in this repository).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Font : Object
	{
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector4 uv0;
		public Vector4 uv1;
	}

	public struct UICharInfo
	{
		public Vector2 cursorPos;
		public float charWidth;
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public TextAnchor textAnchor;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	// Lays the text out on one line with a fixed advance of half the font size per character (there is no
	// font rasteriser here): one quad of four vertices per character, plus the empty end-of-text character.
	public sealed class TextGenerator
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<UICharInfo> m_Characters = new List<UICharInfo>();

		public IList<UIVertex> verts
		{
			get { return m_Verts; }
		}

		public IList<UICharInfo> characters
		{
			get { return m_Characters; }
		}

		public int characterCount
		{
			get { return m_Characters.Count; }
		}

		public bool Populate(string str, TextGenerationSettings settings)
		{
			m_Verts.Clear();
			m_Characters.Clear();
			if (str == null)
				str = "";
			float h = settings.fontSize;
			float advance = h * 0.5f;
			float width = advance * str.Length;
			Vector2 ext = settings.generationExtents;
			Vector2 anchor = UI.Text.GetTextAnchorPivot(settings.textAnchor);
			float left = -settings.pivot.x * ext.x + anchor.x * (ext.x - width);
			float top = (1f - settings.pivot.y) * ext.y - (1f - anchor.y) * (ext.y - h);
			Color32 color = settings.color;
			for (int i = 0; i <= str.Length; i++)
			{
				float x0 = left + advance * i;
				float w = i < str.Length ? advance : 0f;
				m_Characters.Add(new UICharInfo { cursorPos = new Vector2(x0, top), charWidth = w });
				m_Verts.Add(new UIVertex { position = new Vector3(x0, top, 0f), color = color, uv0 = new Vector4(0f, 1f, 0f, 0f) });
				m_Verts.Add(new UIVertex { position = new Vector3(x0 + w, top, 0f), color = color, uv0 = new Vector4(1f, 1f, 0f, 0f) });
				m_Verts.Add(new UIVertex { position = new Vector3(x0 + w, top - h, 0f), color = color, uv0 = new Vector4(1f, 0f, 0f, 0f) });
				m_Verts.Add(new UIVertex { position = new Vector3(x0, top - h, 0f), color = color, uv0 = new Vector4(0f, 0f, 0f, 0f) });
			}
			return true;
		}
	}
}
