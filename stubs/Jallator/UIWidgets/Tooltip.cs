// Stand-in for the UIWidgets tooltip (Jallator.UIWidgets.Tooltip, UIUtility).
using UnityEngine;

namespace Jallator.UIWidgets
{
	// The shared tooltip panel: triggers count themselves in referenceCount while they show it, and it hides
	// once none does.
	public class Tooltip : MonoBehaviour
	{
		public int referenceCount;

		private string m_Text;
		private Sprite m_Icon;
		private float m_Width;
		private bool m_ShowBackground;

		public void Show(string text, Sprite icon, float width, bool showBackground)
		{
			m_Text = text;
			m_Icon = icon;
			m_Width = width;
			m_ShowBackground = showBackground;
			gameObject.SetActive(true);
		}

		public void Close()
		{
			gameObject.SetActive(false);
		}

		private void Update()
		{
			if (referenceCount <= 0)
			{
				Close();
			}
		}
	}

	public static class UIUtility
	{
		// Wraps text in a rich-text colour tag, e.g. "<color=#FF0000FF>text</color>".
		public static string ColorString(string text, Color color)
		{
			return "<color=#" + Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a) + ">" + text + "</color>";
		}

		private static string Hex(float channel)
		{
			return ((int)System.Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
		}
	}
}
