/*
 * Reports an on/off toggle pair to ApplicationManager.HandleSetting as the string "True" or
 * "False", under m_SettingName.
 */
using UnityEngine;
using UnityEngine.UI;

using weldetro;

namespace weldetro {
	public class RadioButtonsOnOff : MonoBehaviour {

		public Toggle m_On;

		public Toggle m_Off;

		public string m_SettingName = string.Empty;

		private void Start () {
		}

		private void Update () {
		}

		public void ValueToggled(bool val)
		{
			ApplicationManager am = ApplicationManager.instance;
			if (am) {
				// Defaults to false, so the setting is reported as False when neither toggle is
				// on.
				bool toggled = false;
				if (m_On && m_On.isOn) {
					toggled = true;
				} else if (m_Off && m_Off.isOn) {
					toggled = false;
				}
				am.HandleSetting(m_SettingName, toggled.ToString());
			}
		}

	}
}
