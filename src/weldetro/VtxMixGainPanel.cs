/*
 * Loads and saves the current model's mix and gain settings under fixed param names, instead of
 * through the base panel's generic widget lists. Setup copies the stored rows into four switches,
 * a dropdown and two sliders. Each change handler writes its single param back at once through
 * VtxPanel.UpdateProperty.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using UnityEngine.UI;

namespace weldetro
{
	public class VtxMixGainPanel : VtxPanel
	{
		#region Overrides
		public override void Setup()
		{
			isInitialising = true;

			try
			{
				ApplicationManager app = ApplicationManager.instance;
				string query = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
				json.query q = app.ExecuteQuery(query);

				foreach( json.rows row in q.rows )
				{
					// Each row has its own catch, so a bad value is logged and the remaining rows
					// still load.
					try
					{
						string param = Util.GetFieldValue(row, "param");
						string value = Util.GetFieldValue(row, "value");

						if (param == "ch5mode")
						{
							int val = int.Parse( value );
							m_Channel5Function.dropdown.value = val;
							// The caption is also copied from the selected option's text.
							m_Channel5Function.dropdown.captionText.text = m_Channel5Function.dropdown.options[m_Channel5Function.dropdown.value].text;
						}
						if (param == "gyroGainYes")
						{
							// A stored 0 means on and any other value means off; the handlers
							// below write 0 for on and 1 for off.
							m_GyroGain.isOn = value == "0" ? true : false;
						}
						if (param == "governorRPMYes")
						{
							m_GovernorRPM.isOn = value == "0" ? true : false;
						}
						if (param == "ch5switch")
						{
							m_Channel5Switching.isOn = value == "0" ? true : false;
						}
						if (param == "headingLockYes")
						{
							m_HeadingLockSwitch.isOn = value == "0" ? true : false;
						}

						if (param == "gyroGain")
						{
							// Sliders receive the stored text unchanged.
							m_GyroSlider.SetValue(value);
						}
						if (param == "governorAdjust")
						{
							m_GovernorAdjust.SetValue(value);
						}
					}
					catch (Exception ex) 
					{
						Debug.LogException(ex);
					}
				}
			}
			catch (Exception ex) 
			{
				Debug.LogException(ex);
			}

			isInitialising = false;
		}

		/// <summary>
		/// Each handler returns while Setup is filling the widgets, so loading does not write
		/// values back.
		/// </summary>
		public void OnGyroGainValueChanged()
		{
			if (isInitialising)
				return;

			var val = m_GyroGain.isOn == true ? "0" : "1";
			UpdateProperty( "gyroGainYes", val );
		}

		public void OnGovernorValueChanged()
		{
			if (isInitialising)
				return;

			var val = m_GovernorRPM.isOn == true ? "0" : "1";
			UpdateProperty( "governorRPMYes", val );
		}

		public void OnChannel5SwitchingValueChanged()
		{
			if (isInitialising)
				return;

			var val = m_Channel5Switching.isOn == true ? "0" : "1";
			UpdateProperty( "ch5switch", val );
		}

		public void OnHeadingLockSwitchValueChanged()
		{
			if (isInitialising)
				return;

			var val = m_HeadingLockSwitch.isOn == true ? "0" : "1";
			UpdateProperty( "headingLockYes", val );
		}

		public void OnCh5ModeValueChanged( int val )
		{
			if (isInitialising)
				return;

			// The dropdown index is stored as text, matching how Setup parses it back.
			var value = m_Channel5Function.dropdown.value.ToString();
			UpdateProperty( "ch5mode", value );
		}

		public void OnGyroSliderValueChanged()
		{
            if (isInitialising) return;
			
			var value = m_GyroSlider.GetValueAsInt().ToString();
			UpdateProperty( "gyroGain", value );
		}

		public void OnGovernorAdjustValueChanged()
		{
			if (isInitialising)
				return;
			
			var value = m_GovernorAdjust.GetValueAsInt().ToString();
			UpdateProperty( "governorAdjust", value );
		}
		#endregion

		#region Fields
		[SerializeField]
		SettingsSwitch m_GyroGain;
    	[SerializeField]
    	SettingsSwitch m_GovernorRPM;
    	[SerializeField]
    	SettingsSwitch m_Channel5Switching;
    	[SerializeField]
    	SettingsSwitch m_HeadingLockSwitch;
    	[SerializeField]
    	SettingsDropDown m_Channel5Function;
    	[SerializeField]
    	SettingsSlider m_GyroSlider;
    	[SerializeField]
    	SettingsSlider m_GovernorAdjust;
		#endregion
	}
}
