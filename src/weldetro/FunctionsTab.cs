/*
 * Shows one of two FunctionsPanels, the RPM one or the normal one, according to the stored
 * "normalMode" setting, and keeps a switch in step with that setting. OnEnable reads the setting,
 * activates the matching panel and sets the switch while isInitialising is raised. OnNormalSwitch,
 * when the user toggles, swaps the panels, stores the new value and sends setEscMode to the
 * plugin.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro {
	public class FunctionsTab : MonoBehaviour {
		#region SerializeFields
		[SerializeField] private SettingsSwitch m_NormalSwitch;
		[SerializeField] private FunctionsPanel m_NormalPanel;
		[SerializeField] private FunctionsPanel m_RpmPanel;
		[SerializeField] private bool m_IsInitialising;
		#endregion
		
		#region Properties
		public bool isInitialising {
			get { return m_IsInitialising; }
			set { m_IsInitialising = value; }
		}
		#endregion
		
		#region UnityMethods
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		void OnEnable () {
			// Raised so that OnNormalSwitch returns early if setting isOn below triggers it.
			isInitialising = true;
			
			ApplicationManager appMan = ApplicationManager.instance;
			// A missing setting is read as false, which shows the RPM panel.
			bool a = appMan.GetSettingAsBool ("normalMode", false);
			if (a == false) {
				m_RpmPanel.gameObject.SetActive (true);
				m_NormalPanel.gameObject.SetActive (false);
			}
			else {
				m_RpmPanel.gameObject.SetActive (false);
				m_NormalPanel.gameObject.SetActive (true);
			}
						
			m_NormalSwitch.isOn = a;

			isInitialising = false;
		}

		#endregion
		
		#region Events
		#endregion
		
		#region ClickMethods
		public void OnNormalSwitch () {
			if (isInitialising) {
				return;
			}
			
			if (m_NormalSwitch.isOn == false) {
				m_RpmPanel.gameObject.SetActive (true);
				m_NormalPanel.gameObject.SetActive (false);
			}
			else {
				m_RpmPanel.gameObject.SetActive (false);
				m_NormalPanel.gameObject.SetActive (true);
			}
			
			ApplicationManager appMan = ApplicationManager.instance;
			appMan.SetSettingAsBool ("normalMode", m_NormalSwitch.isOn);

			PluginEvent evt = new PluginEvent();
			// Sends "1" when the switch is on (normal mode) and "0" when it is off.
			evt.arg1 = (m_NormalSwitch.isOn == false) ? "0" : "1";
			appMan.SendPluginEvent("setEscMode", evt);
		}
		#endregion
		
		#region PublicMethods
		#endregion
	}
}
