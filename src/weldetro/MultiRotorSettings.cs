/*
 * Edits a multi-rotor model's stabilisation settings through child sliders. Start, OnEnable and
 * OnBecameVisible only raise m_Dirty, and the next Update runs Setup once. Setup parses the
 * avatar's "StabSettings" attribute into m_Settings, wires the sliders and loads the current
 * mode's values. Slider moves write back into the current mode's entry, and the mode buttons
 * switch currentOptionId and reload the sliders. OnDisable serializes m_Settings back into the
 * attribute and resets the model. PID sliders show a 0–100 percentage of a per-term maximum, while
 * other sliders hold raw values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro.json;

namespace weldetro
{
	public class MultiRotorSettings : MonoBehaviour
	{
		/// <summary>
		/// The tag counts from zero across the whole list, so it equals each slider's position in
		/// m_Sliders and OnSliderChanged can index straight back into the list.
		/// </summary>
		private void SetupSliders()
		{
		    SettingsSlider[] componentsInChildren = base.gameObject.GetComponentsInChildren<SettingsSlider>();
		    this.m_Sliders.AddRange(new List<SettingsSlider>(componentsInChildren));
		    int sliderIndex = 0;
		    foreach (SettingsSlider settingsSlider in this.m_Sliders)
		    {
		        settingsSlider.eventData = sliderIndex;
		        settingsSlider.valueChanged += new UnityAction<int>(this.OnSliderChanged);
		        sliderIndex++;
		    }
		}

		private void Start()
		{
			this.m_Dirty = true;
		}

		/// <summary>
		/// Copies one slider into the current mode's settings as an invariant-culture string. PID
		/// sliders are scaled from percent to the term's maximum: a "/P" slider at 50 stores 50 /
		/// 100 * 0.075 = 0.0375. Any exception, such as a currentOptionId outside settingsData, is
		/// logged rather than thrown.
		/// </summary>
		private void OnSliderChanged(int sliderIndex)
		{
			try
			{
				stab_settings_data modeSettings = this.m_Settings.settingsData[this.m_Settings.currentOptionId];
				SettingsSlider settingsSlider = this.m_Sliders[sliderIndex];
				string settingName = settingsSlider.settingName;
				if (settingName.Contains("Pid/"))
				{
					float maxPidValue = this.GetMaxPidValue(ref settingName);
					float pidValue = settingsSlider.GetValueAsFloat() / 100f * maxPidValue;
					modeSettings.SetValue(settingName, pidValue.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					modeSettings.SetValue(settingName, settingsSlider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture));
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Reads the controller's live data instead of m_Settings. It parses the "multirotorctrl"
		/// component JSON and gives each Expo and Rates slider the array entry 0, 1 or 2 that
		/// matches its name. An empty JSON string leaves every slider unchanged.
		/// </summary>
		public void UpdateSliderValues()
		{
			try
			{
				ApplicationManager instance = ApplicationManager.instance;
				if (instance)
				{
					string modelComponentByTypeJSON = instance.GetModelComponentByTypeJSON("multirotorctrl");
					if (modelComponentByTypeJSON == string.Empty)
					{
						return;
					}
					if (modelComponentByTypeJSON.Length == 0)
					{
						return;
					}
					component_data component_data = JsonUtility.FromJson<component_data>(modelComponentByTypeJSON);
					SettingsSlider[] componentsInChildren = base.gameObject.GetComponentsInChildren<SettingsSlider>();
					foreach (SettingsSlider settingsSlider in componentsInChildren)
					{
						if (settingsSlider.settingName == "Expo/Pitch")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.Expo[0]);
						}
						else if (settingsSlider.settingName == "Expo/Roll")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.Expo[1]);
						}
						else if (settingsSlider.settingName == "Expo/Yaw")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.Expo[2]);
						}
						else if (settingsSlider.settingName == "Expo/Thrust")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.Expo[2]);
						}
						if (settingsSlider.settingName == "Rates/Pitch")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.MaximumRate[0]);
						}
						else if (settingsSlider.settingName == "Rates/Roll")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.MaximumRate[1]);
						}
						else if (settingsSlider.settingName == "Rates/Yaw")
						{
							settingsSlider.SetValue(component_data.multiRotorCtrlData.stabSettingsData.MaximumRate[2]);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.Log(ex.Message + " trace: " + ex.StackTrace);
			}
		}

		public void OnLevelWasLoaded(int level)
		{
		}

		/// <summary>
		/// Runs Setup at most once for each raising of m_Dirty, so several requests in one frame
		/// collapse into a single Setup on the next Update.
		/// </summary>
		private void Update()
		{
			if (this.m_Dirty)
			{
				this.Setup();
				this.m_Dirty = false;
			}
		}

		private void OnBecameVisible()
		{
			m_Dirty = true;
		}

		/// <summary>
		/// Only for a multi-rotor avatar with at least one mode entry, m_Settings is written as
		/// JSON to the same "StabSettings" attribute that Setup reads, and then the model is reset.
		/// </summary>
		private void OnDisable()
		{
		    ApplicationManager instance = ApplicationManager.instance;
		    ModelController modelController = instance.modelController;
		    Model modelAvatar = modelController.modelAvatar;
		    if (modelAvatar && modelAvatar.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR &&
		        this.m_Settings != null)
		    {
		        if (this.m_Settings.settingsData.Count > 0)
		        {
		            string json = JsonUtility.ToJson(this.m_Settings);
		            modelAvatar.SetAttribute("StabSettings", json);
		            instance.ResetModel();
		        }
		    }
		}

		/// <summary>
		/// The checks run in this order over the whole name: x for "/P", y for "/I", z for anything
		/// else. The first match wins.
		/// </summary>
		private float GetMaxPidValue(ref string settingName)
		{
			float result = 0f;
			if (settingName.Contains("/P"))
			{
				result = this.m_PidMaxValue.x;
			}
			else if (settingName.Contains("/I"))
			{
				result = this.m_PidMaxValue.y;
			}
			else
			{
				result = this.m_PidMaxValue.z;
			}
			return result;
		}

		/// <summary>
		/// Pushes the current mode's stored values into all sliders, and does nothing if
		/// currentOptionId is past the end of settingsData. PID values are the inverse of
		/// OnSliderChanged: a stored "/I" value of 0.015 becomes 0.015 / 0.03 * 100 = 50.
		/// </summary>
		private void SetupSlidersFromJson()
		{
		    int currentOptionId = this.m_Settings.currentOptionId;
		    if (currentOptionId < this.m_Settings.settingsData.Count)
		    {
		        stab_settings_data json_data = this.m_Settings.settingsData[currentOptionId];
		        foreach (SettingsSlider settingsSlider in this.m_Sliders)
		        {
		            settingsSlider.isInitialising = true;
		            string settingName = settingsSlider.settingName;
		            if (settingName.Contains("Pid/"))
		            {
		                string value = json_data.GetValue(settingName);
		                float maxPidValue = this.GetMaxPidValue(ref settingName);
		                // float.Parse throws if the stored value is not a number in invariant
		                // format.
		                float value2 = float.Parse(value, CultureInfo.InvariantCulture) / maxPidValue * 100f;
		                settingsSlider.SetValue(value2);
		            }
		            else
		            {
		                settingsSlider.SetValue(json_data.GetValue(settingName));
		            }
		            settingsSlider.isInitialising = false;
		        }
		    }
		}

		/// <summary>
		/// Loads m_Settings from the avatar only when it is a multi-rotor; otherwise the serialized
		/// m_Settings is used as is. Sliders are wired before values are loaded because
		/// SetupSlidersFromJson walks m_Sliders. Option ids 1, 2 and 4 turn on the angle, horizon
		/// and acro buttons, while ids 0 and 3 leave the buttons untouched. Any exception,
		/// including one from a null m_Settings, is logged.
		/// </summary>
		private void Setup()
		{
		    try
		    {
		        ApplicationManager instance = ApplicationManager.instance;
		        ModelController modelController = instance.modelController;
		        Model modelAvatar = modelController.modelAvatar;
		        if (modelAvatar && modelAvatar.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
		        {
		            string attribute = modelAvatar.GetAttribute("StabSettings");
		            this.m_Settings = JsonUtility.FromJson<drone_stab_settings>(attribute);
		        }
		        this.SetupSliders();
		        this.SetupSlidersFromJson();
		        switch (this.m_Settings.currentOptionId)
		        {
		            case 0:
		                break;
		            case 1:
		                this.m_AngleBtn.SetActive();
		                break;
		            case 2:
		                this.m_HorizonBtn.SetActive();
		                break;
		            case 3:
		                break;
		            case 4:
		                this.m_AcroBtn.SetActive();
		                break;
		        }
		    }
		    catch (Exception ex)
		    {
		        Debug.LogException(ex);
		    }
		}

		private void OnEnable()
		{
			this.m_Dirty = true;
		}

		/// <summary>
		/// Waits the given number of seconds and then refreshes from the controller data. It only
		/// runs when started through StartCoroutine.
		/// </summary>
		private IEnumerator UpdateSliderValuesCoroutine(float delaySeconds)
		{
			yield return new WaitForSeconds(delaySeconds);
			this.UpdateSliderValues();
		}

		/// <summary>
		/// Each mode button sets its option id and reloads the sliders from that mode's entry: rate
		/// 4, attitude 1, rattitude 2, flybar 0, acro 3.
		/// </summary>
		public void MultiRotorModeRateClick()
		{
			this.m_Settings.currentOptionId = 4;
			this.SetupSlidersFromJson();
		}

		public void MultiRotorModeAttitudeClick()
		{
			this.m_Settings.currentOptionId = 1;
			this.SetupSlidersFromJson();
		}

		public void MultiRotorModeRattitudeClick()
		{
			this.m_Settings.currentOptionId = 2;
			this.SetupSlidersFromJson();
		}

		public void MultiRotorModeFlybarClick()
		{
			this.m_Settings.currentOptionId = 0;
			this.SetupSlidersFromJson();
		}

		public void MultiRotorModeAcroClick()
		{
			this.m_Settings.currentOptionId = 3;
			this.SetupSlidersFromJson();
		}

		[SerializeField]
		private ToggleButton m_AcroBtn;

		[SerializeField]
		private ToggleButton m_HorizonBtn;

		[SerializeField]
		private ToggleButton m_AngleBtn;

		[SerializeField]
		private drone_stab_settings m_Settings;

		/// <summary>
		/// Raised by Start, OnEnable and OnBecameVisible, and cleared by Update after Setup.
		/// </summary>
		private bool m_Dirty;

		[SerializeField]
		private List<SettingsSlider> m_Sliders = new List<SettingsSlider>();

		private Vector3 m_PidMaxValue = new Vector3(0.075f, 0.03f, 0.05f);
	}
}
