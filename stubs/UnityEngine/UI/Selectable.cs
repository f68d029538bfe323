// Stand-in for Unity's UnityEngine.UI controls (Selectable, ColorBlock, Button, Toggle, Slider; engine not in this repository).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;

		public Color normalColor
		{
			get { return m_NormalColor; }
			set { m_NormalColor = value; }
		}

		internal static ColorBlock Default
		{
			get { return new ColorBlock { m_NormalColor = Color.white }; }
		}
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] ColorBlock m_Colors = ColorBlock.Default;

		protected Selectable()
		{
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public virtual bool IsInteractable()
		{
			// This reads only the component's own flag, unlike Unity, which also returns false
			// when a CanvasGroup above has interactable off.
			return m_Interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		protected Button()
		{
		}

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
		}

		// A left click on an active, interactable button raises onClick.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		protected Toggle()
		{
		}

		// Setting isOn raises onValueChanged only when the value changes.
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}

		// A left click on an active, interactable toggle flips it.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_MinValue = 0f;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers = false;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		protected Slider()
		{
		}

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				if (m_MinValue == value)
					return;
				m_MinValue = value;
				Set(m_Value, true);
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				if (m_MaxValue == value)
					return;
				m_MaxValue = value;
				Set(m_Value, true);
			}
		}

		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set
			{
				if (m_WholeNumbers == value)
					return;
				m_WholeNumbers = value;
				Set(m_Value, true);
			}
		}

		// The value is kept within minValue..maxValue (rounded when wholeNumbers); a change raises onValueChanged.
		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value, true); }
		}

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers)
				v = Mathf.Round(v);
			if (m_Value == v)
				return;
			m_Value = v;
			if (sendCallback)
				m_OnValueChanged.Invoke(v);
		}
	}
}
