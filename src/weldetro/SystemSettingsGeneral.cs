/*
 * General settings panel for automatic quality configuration. On enable it shows the device rating
 * text and loads the enableAutoConfig setting into a switch, with an initialising flag so that
 * load is not treated as a user toggle. Toggling stores the setting and turns auto quality on or
 * off. The setup button runs the configuration and refreshes the text 3 s later through a
 * coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace weldetro
{
	public class SystemSettingsGeneral : MonoBehaviour
	{
		[SerializeField] private Text m_Text;
		[SerializeField] private SettingsSwitch m_AutoConfigSwitch;
		
		[SerializeField] private bool m_IsInitialising = false;
        public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }

		[Button]
		public void ToggleAutoConfigSwitch()
		{
			try 
			{								
				// Returns early when the switch is being set by OnEnable rather than by the user.
				if (isInitialising)
				{
					return;
				}
			
				bool bToggle = m_AutoConfigSwitch.isOn;
						
				DatabaseManager DBMgr = DatabaseManager.instance;
				DBMgr.SetSettingAsBool("enableAutoConfig", bToggle);

				AutoConfiguration AutoConfig = AutoConfiguration.instance;
				AutoConfig.SetAutoQualityEnabled(bToggle);
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
		
        /// <summary>
        /// Refreshes the text once, 3 s after starting. WaitForSeconds counts scaled time.
        /// </summary>
        public IEnumerator UpdateDataCoroutine()
        {
            yield return new WaitForSeconds(3);

			AutoConfiguration AutoConfig = AutoConfiguration.instance;
									
			string status = AutoConfig.deviceRating.GetDataText();
						
			m_Text.text = status;
		}
		
		[Button]
		public void OnClickSetupSettings()
		{
			try 
			{		
				AutoConfiguration AutoConfig = AutoConfiguration.instance;
				
				AutoConfig.SetupSettings();
				
				StartCoroutine(UpdateDataCoroutine());
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
		}
				
		private void OnEnable() 
        {
			try 
			{		
				
				isInitialising = true;
				
				AutoConfiguration AutoConfig = AutoConfiguration.instance;
					
				string status = AutoConfig.deviceRating.GetDataText();
	
				m_Text.text = status;
				
				DatabaseManager DBMgr = DatabaseManager.instance;
					
				// Defaults to true when the key is missing.
				bool bToggle = DBMgr.GetSettingAsBool("enableAutoConfig", true);
				m_AutoConfigSwitch.isOn = bToggle;				
			}
			catch(System.Exception Ex)
			{
				Debug.LogException(Ex);
			}
			finally
			{
				// Cleared in finally, so a failure while loading cannot leave toggles ignored.
				isInitialising = false;
			}

		}	
	}
}
