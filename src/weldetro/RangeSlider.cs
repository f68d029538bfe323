/*
 * Two sliders form a min/max range picker. Because of ExecuteInEditMode, Update also runs in the
 * editor. Each frame, ApplyValues pushes the range into both sliders and clamps the two values so
 * min never exceeds max. Refresh then stretches the fill area from the min handle across the
 * selected fraction of the width.
 */
using UnityEngine;

namespace weldetro {
	[ExecuteInEditMode]
	public class RangeSlider : MonoBehaviour {

		[SerializeField]
		private float m_MinRange = 0f;

		[SerializeField]
		private float m_MaxRange = 1f;

		[SerializeField]
		private float m_MinValue = 0f;

		[SerializeField]
		private float m_MaxValue = 1f;

		[SerializeField]
		private RectTransform m_MinHandle = null;

		[SerializeField]
		private RectTransform m_MaxHandle = null;

		[SerializeField]
		private RectTransform m_FillArea = null;

		[SerializeField]
		private float m_FillAreaScale = 1f;

		[SerializeField]
		private MaterialUI.MaterialSlider m_MinSlider = null;

		[SerializeField]
		private MaterialUI.MaterialSlider m_MaxSlider = null;

		[SerializeField]
		private bool m_IsInitialising = false;

		public float minRange { get{ return m_MinRange; } set{ m_MinRange = value; } }

		public float maxRange { get{ return m_MaxRange; } set{ m_MaxRange = value; } }

		public float minValue { get{ return m_MinValue; } set{ m_MinValue = value; } }

		public float maxValue { get{ return m_MaxValue; } set{ m_MaxValue = value; } }

		public bool isInitialising { get{ return m_IsInitialising; } set{ m_IsInitialising = value; } }

		private void Update()
		{
			ApplyValues ();
			Refresh ();
		}

		public void Refresh()
		{
			RectTransform fillarearect = GetComponent<RectTransform> ();
			m_FillArea.position = m_MinHandle.position;
			Vector2 fillareasizedelta = m_FillArea.sizeDelta;
			// The width is the selected fraction of the range; for example, a 200-wide rect with
			// values 2..6 in a 0..10 range gives 200 * 4/10 = 80 before scaling.
			fillareasizedelta.x = fillarearect.rect.width * ((m_MaxValue - m_MinValue) / (m_MaxRange - m_MinRange));
			fillareasizedelta.x = fillareasizedelta.x * m_FillAreaScale;
			m_FillArea.sizeDelta = fillareasizedelta;
		}

		private void ApplyValues()
		{
			// Guards the slider writes below: if OnMinValueChanged and OnMaxValueChanged are wired
			// to the sliders' change events, they would otherwise copy the temporary range values
			// into m_MinValue and m_MaxValue.
			isInitialising = true;
			m_MinSlider.slider.value = m_MinRange;
			m_MaxSlider.slider.value = m_MaxRange;
			m_MinSlider.slider.minValue = m_MinRange;
			m_MinSlider.slider.maxValue = m_MaxRange;
			m_MaxSlider.slider.minValue = m_MinRange;
			m_MaxSlider.slider.maxValue = m_MaxRange;
			// Min is clamped first against the old max, then max against the new min; for example,
			// min 7 and max 5 in a 0..10 range become min 5 and max 5.
			m_MinValue = Mathf.Clamp (m_MinValue, m_MinRange, m_MaxValue);
			m_MaxValue = Mathf.Clamp (m_MaxValue, m_MinValue, m_MaxRange);
			m_MinSlider.slider.value = m_MinValue;
			m_MaxSlider.slider.value = m_MaxValue;
			isInitialising = false;
		}

		public void OnMinValueChanged()
		{
			if (isInitialising)
				return;
			m_MinValue = m_MinSlider.slider.value;
		}

		public void OnMaxValueChanged()
		{
			if (isInitialising)
				return;
			m_MaxValue = m_MaxSlider.slider.value;
		}
			
	}

}
