// Stand-in for Unity's UnityEngine.UI.Dropdown (engine not in this repository).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text
			{
				get { return m_Text; }
				set { m_Text = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] Text m_CaptionText;
		[SerializeField] int m_Value;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		protected Dropdown()
		{
		}

		public Text captionText
		{
			get { return m_CaptionText; }
			set { m_CaptionText = value; RefreshShownValue(); }
		}

		public List<OptionData> options
		{
			get { return m_Options; }
		}

		// The index of the chosen option, kept within the options (ignored while there are none); a change
		// shows it and raises onValueChanged.
		public int value
		{
			get { return m_Value; }
			set
			{
				if (m_Options.Count == 0)
					return;
				int v = Mathf.Clamp(value, 0, m_Options.Count - 1);
				if (m_Value == v)
					return;
				m_Value = v;
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		protected override void Start()
		{
			base.Start();
			RefreshShownValue();
		}

		// Shows the chosen option's text in the caption (empty when there are no options).
		public void RefreshShownValue()
		{
			if (m_CaptionText == null)
				return;
			if (m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count)
				m_CaptionText.text = m_Options[m_Value].text ?? "";
			else
				m_CaptionText.text = "";
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}
	}
}
