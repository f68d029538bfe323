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

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] Text m_TextComponent;
		[SerializeField] string m_Text = "";
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		bool m_HasFocus;

		protected InputField()
		{
		}

		public Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; UpdateLabel(); }
		}

		// Setting the text shows it in the text component and raises onValueChanged when it changes.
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
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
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
