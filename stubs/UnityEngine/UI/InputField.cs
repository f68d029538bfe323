// Stand-in for Unity's UnityEngine.UI.InputField (engine not in this repository).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[SerializeField] Text m_TextComponent;
		[SerializeField] string m_Text = "";
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

		bool m_HasFocus;

		protected InputField()
		{
		}

		public Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; UpdateLabel(); }
		}

		// Setting the text shows it in the text component.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (value == null)
					value = "";
				if (m_Text == value)
					return;
				m_Text = value;
				UpdateLabel();
			}
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
		}

		public bool isFocused
		{
			get { return m_HasFocus; }
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_HasFocus = true;
		}

		// Ending the edit raises onEndEdit with the text.
		public void DeactivateInputField()
		{
			if (!m_HasFocus)
				return;
			m_HasFocus = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		void UpdateLabel()
		{
			if (m_TextComponent != null)
				m_TextComponent.text = m_Text;
		}
	}
}
