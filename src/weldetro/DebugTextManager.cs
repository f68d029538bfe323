using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Draws the debug texts that the native core sends ("displayText" / "clearText" plugin events,
	/// see ApplicationManager.HandleDebugTextManager) at their screen positions, one per id.
	/// </summary>
	public class DebugTextManager : MonoBehaviour
	{
		private static DebugTextManager _instance = null;

		private Dictionary<int, json.debug_text_data> m_Texts = new Dictionary<int, json.debug_text_data>();

		/// <summary>
		/// Falls back to a scene search when read before Awake; null when there is none.
		/// </summary>
		public static DebugTextManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = GameObject.FindObjectOfType<DebugTextManager>();
				}

				return _instance;
			}
		}

		void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// Shows the text at x, y (pixels from the top left); a text with the same id is replaced.
		/// </summary>
		public void displayText(int id, float x, float y, string text)
		{
			json.debug_text_data data = new json.debug_text_data();
			data.id = id;
			data.x = x;
			data.y = y;
			data.text = text;
			data.visible = true;
			m_Texts[id] = data;
		}

		public void clearText()
		{
			m_Texts.Clear();
		}

		void OnGUI()
		{
			foreach (json.debug_text_data data in m_Texts.Values)
			{
				if (data.visible)
				{
					GUI.Label(new Rect(data.x, data.y, Screen.width - data.x, 20.0f), data.text);
				}
			}
		}
	}
}
