/*
 * Groups several settings sliders behind one event. A change to any slider raises valueChanged
 * carrying this component's eventValue. GetEndPoint reads a slider's value by index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class EndPointSetting : MonoBehaviour
	{
		[SerializeField] private SettingsSlider[]		m_SettingsSlider;

		[SerializeField] private int m_EventValue = 0;
		
		public int eventValue { get {return m_EventValue;} set { m_EventValue = value; } }
		
		public event UnityEngine.Events.UnityAction<int> 		valueChanged;

		// Use this for initialization
		void Start ()
		{
			foreach(var s in m_SettingsSlider)
			{
				// Subscribed in Start, so slider changes before Start are not passed on.
				s.valueChanged += OnSliderChanged;
			}
		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}
		
		public void OnSliderChanged(int val)
		{
			if(valueChanged != null)
			{
				// The slider's own value is dropped; listeners get eventValue, which tells them
				// which setting changed, and can read the values through GetEndPoint.
				valueChanged(eventValue);
			}
		}

		public float GetEndPoint(int index)
		{
			try
			{
				return m_SettingsSlider[index].GetValueAsFloat();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
			// A bad index or failed read is logged and returns 0.
			return 0f;
		}

		public SettingsSlider GetSettingsSlider(int index)
		{
			// Unlike GetEndPoint, a bad index here throws to the caller.
			return m_SettingsSlider[index];
		}

	}
}
