/*
 * Fills the drone settings sliders from the model's multirotorctrl component. On enable, on
 * becoming visible, after a level load and after a reset, it waits three seconds. It then reads
 * the component as JSON and passes each field to the child slider whose settingName matches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class DronePanel : MonoBehaviour
	{
		public int m_Something = 0;
		
		public int something
		{
			get
			{
				return m_Something;
			}
			set
			{
				m_Something = value;
			}
		}

		public void UpdateSliderValues()
		{
			try
			{
				ApplicationManager app = ApplicationManager.instance;
				if(app)
				{
					// An empty or null result means there is no such component, so the sliders
					// keep their values.
					string jsonComponent = app.GetModelComponentByTypeJSON("multirotorctrl");
					if(string.IsNullOrEmpty(jsonComponent))
					{
						return;
					}
					weldetro.json.component_data component = JsonUtility.FromJson<weldetro.json.component_data>( jsonComponent );
					// Children that are inactive are not returned, so their sliders are not
					// updated.
					SettingsSlider[] arr = gameObject.GetComponentsInChildren<SettingsSlider>();
					// Sliders whose settingName matches none of the names below are left
					// unchanged.
					foreach(var slider in arr)
					{
						if(slider.settingName == "Drone/MaxRPM")
						{
							slider.SetValue(component.multiRotorCtrlData.maxRPM);
						}
						else if(slider.settingName == "Drone/AngularDamping")
						{
							slider.SetValue(component.multiRotorCtrlData.angularDamping);
						}
						else if(slider.settingName == "Drone/MaxTorque")
						{
							slider.SetValue(component.multiRotorCtrlData.maxTorque);
						}
						else if(slider.settingName == "Drone/PropPitch")
						{
							slider.SetValue(component.multiRotorCtrlData.propPitch);
						}
						else if(slider.settingName == "Drone/PropDiameter")
						{
							slider.SetValue(component.multiRotorCtrlData.propDiameter);
						}
						else if(slider.settingName == "Drone/VoMultiplier")
						{
							slider.SetValue(component.multiRotorCtrlData.voMultiplier);
						}
						else if(slider.settingName == "Drone/Drag")
						{
							slider.SetValue(component.multiRotorCtrlData.drag);
						}
						else if(slider.settingName == "Drone/MoiX")
						{
							slider.SetValue(component.multiRotorCtrlData.moiX);
						}
						else if(slider.settingName == "Drone/MoiY")
						{
							slider.SetValue(component.multiRotorCtrlData.moiY);
						}
						else if(slider.settingName == "Drone/MoiZ")
						{
							slider.SetValue(component.multiRotorCtrlData.moiZ);
						}
						else if(slider.settingName == "Drone/MaxThrust")
						{
							slider.SetValue(component.multiRotorCtrlData.maxThrust);
						}
						else if(slider.settingName == "Drone/ThrustMultiplier")
						{
							slider.SetValue(component.multiRotorCtrlData.thrustMultiplier);
						}
					}
				}
			}
			catch(Exception e)
			{
				// Any failure, such as malformed JSON, is logged with its stack trace and not
				// thrown further.
				Debug.Log(e.Message+" trace: "+e.StackTrace );
			}
		}
		
		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}

	
		void OnLevelWasLoaded(int level)
		{
			StartCoroutine(UpdateSliderValuesCoroutine(3.0f));
		}
	
		void OnBecameVisible()
		{
			StartCoroutine(UpdateSliderValuesCoroutine(3.0f));
		}

		void OnEnable()
		{
			StartCoroutine(UpdateSliderValuesCoroutine(3.0f));
		}

		public void resetSettings()
		{
			ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
				// The refresh below runs even without an ApplicationManager, after the same three
				// second wait.
				app.SendPluginEvent("ResetDroneSettings", new PluginEvent());
			}
			StartCoroutine(UpdateSliderValuesCoroutine(3.0f));
		}

		IEnumerator UpdateSliderValuesCoroutine(float delaySeconds)
		{
			// WaitForSeconds uses scaled time, and the coroutine stops if this object is disabled
			// before the delay ends.
			yield return new WaitForSeconds(delaySeconds);
			UpdateSliderValues();
		}

	}
}
