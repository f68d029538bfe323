/*
 * Connects a regional settings panel (language, keyboard layout and speed units) to the languages
 * table, the settings table, PlayerPrefs and DatabaseManager. Setup runs on enable with
 * isInitialising set, so the handlers fired by assigning dropdown values do not save anything. The
 * keyboard layout is requested as a tagged query whose JSON result OnQueryResult turns into a
 * dropdown index. The selection handlers map dropdown positions back to m_LanguageOptions, or to
 * fixed strings, and save them through ApplicationManager, DatabaseManager and PlayerPrefs.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

using weldetro.json;
using weldetro;

namespace weldetro
{
	public class SystemSettingsRegional : MonoBehaviour
	{
		[SerializeField]
		private SettingsDropDown m_LanguageDropdown;

		[SerializeField]
		private SettingsDropDown m_KeyboardLayoutDropdown;

		[SerializeField]
		private SettingsDropDown m_SpeedUnitsDropdown;

		/// <summary>
		/// OnSelectLanguage and the caption lookup in Setup index this list by dropdown position.
		/// </summary>
		[SerializeField]
		private List<LanguageOption> m_LanguageOptions = new List<LanguageOption> ();

		[SerializeField]
		private bool m_IsInitialising;

		public bool isInitialising {get {return m_IsInitialising;} set {m_IsInitialising = value;}}

		void OnEnable ()
		{
			try {
				Setup ();
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		void OnDisable ()
		{
		}

		void Start ()
		{
		}

		// Update is called once per frame
		void Update ()
		{
		}

		public void Setup ()
		{
			try {
				this.isInitialising = true;
				ApplicationManager appManager = ApplicationManager.instance;	
				DatabaseManager databaseManager = DatabaseManager.instance;	

				if (m_LanguageDropdown) {
					string query_str = "select * from languages";
					query q = appManager.ExecuteQuery (query_str);

					Dropdown dropdown = m_LanguageDropdown.dropdown;
					dropdown.options.Clear ();

					string code = PlayerPrefs.GetString ("languageCode");

					int counter = 0;
					foreach (rows r in q.rows) {
						string iso_code = Util.GetFieldValue (r, "iso_code");
						string display_name = Util.GetFieldValue (r, "display_name");
						string e_name = Util.GetFieldValue (r, "english_name");

						// Disabled rows are skipped entirely, so positions count only enabled
						// languages. For example, with rows en (enabled), fr (disabled) and de
						// (enabled), de sits at index 1.
						bool enabled = Util.GetFieldValueAsInt (r, "enabled") == 1;

						if (enabled) {
							LanguageOption lo = new LanguageOption();
							lo.language = e_name;
							lo.code = iso_code;
							lo.displayName = display_name;
							lo.enabled = enabled;

							m_LanguageOptions.Add(lo);

							dropdown.options.Add (new Dropdown.OptionData (lo.language));
							// Options list the English name, but the caption for the saved code
							// shows the display name.
							if (lo.code == code) {
								dropdown.captionText.text = m_LanguageOptions[counter].displayName;
								dropdown.value = counter;
							}
							counter += 1;
						}
					}

					dropdown.RefreshShownValue ();
				}

				string query_str2 = "SELECT * FROM settings WHERE param = 'keyboard'";
				// The result comes back through OnQueryResult, tagged "keyboard".
				appManager.ExecuteQuery ("keyboard", query_str2, this.OnQueryResult);

				if (m_SpeedUnitsDropdown) {
					// unitsspeed
					string val = databaseManager.GetSetting ("unitsspeed", "mph");
					// Any stored value other than "mph" selects index 1.
					m_SpeedUnitsDropdown.dropdown.value = val == "mph" ? 0 : 1;
					m_SpeedUnitsDropdown.dropdown.RefreshShownValue ();
				}
			} catch (System.Exception e) {
				Debug.LogException (e);
			} finally {
				this.isInitialising = false;
			}
		}

		public void OnQueryResult (string tag, string queryStr)
		{
			ApplicationManager appManager = ApplicationManager.instance;
			// "qwerty" selects index 0 and any other value selects index 1. With several rows, the
			// last row wins.
			if (tag == "keyboard") {
				query q = JsonUtility.FromJson<query> (queryStr);
				foreach (rows r in q.rows) {
					string val = Util.GetFieldValue (r, "value");
					if (val == "qwerty") {
						m_KeyboardLayoutDropdown.dropdown.value = 0;
					} else {
						m_KeyboardLayoutDropdown.dropdown.value = 1;
					}
				}
			}
		}

		public void OnUnitsSpeed (int val)
		{
			if (!isInitialising) {
				if (m_SpeedUnitsDropdown) {
					DatabaseManager databaseManager = DatabaseManager.instance;

					string selectedVal = m_SpeedUnitsDropdown.dropdown.value == 0 ? "mph" : "kmh";
					databaseManager.SetSetting ("unitsspeed", selectedVal);
					ApplicationManager appManager = ApplicationManager.instance;

					// The index is cast directly, so ESpeedUnits' numeric values must follow the
					// dropdown order: 0 is mph, 1 is kmh.
					appManager.speedUnits = (ApplicationManager.ESpeedUnits)m_SpeedUnitsDropdown.dropdown.value;
				}
			}
		}

		public void OnSelectLanguage (int val)
		{
			try {
				ApplicationManager appManager = ApplicationManager.instance;	
				if (isInitialising == false) {
					Dropdown dropdown = m_LanguageDropdown.dropdown;

					UIManager uiManager = UIManager.instance;
					if (uiManager) {
						// The language is chosen by dropdown position in m_LanguageOptions. The
						// text setter is switched before the setting is saved.
						LanguageOption option = m_LanguageOptions [m_LanguageDropdown.dropdown.value];
						if (option != null) {
							string val2 = option.code;
							uiManager.languageTextSetter.setLanguage (val2);
						}
						appManager.UpdateSettings ("language", option.code);
					}

					try {
						setup_wizard_data swd = new json.setup_wizard_data ();

						try {
							LanguageOption option = m_LanguageOptions [m_LanguageDropdown.dropdown.value];
							swd.language = option.language;
							swd.languageCode = option.code;
							// Setup reads this key to preselect the language next time.
							PlayerPrefs.SetString ("languageCode", option.code);
						} catch (System.Exception e) {
							Debug.LogException (e);
						}
					} catch (System.Exception e) {
						Debug.LogException (e);
					}

					// Replaces the English option name in the caption with the display name.
					dropdown.captionText.text = m_LanguageOptions [dropdown.value].displayName;
				}
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnSelectKeyboardLayout (int val)
		{
			try {
				if (isInitialising == false) {
					UIManager uiManager = UIManager.instance;
					if (uiManager) {
						string selectedKeyboard = m_KeyboardLayoutDropdown.dropdown.options [m_KeyboardLayoutDropdown.dropdown.value].text;

						ApplicationManager appManager = ApplicationManager.instance;
						// Lowercased before saving, for example "QWERTY" becomes "qwerty". This
						// matches the comparison in OnQueryResult.
						appManager.UpdateSettings ("keyboard", selectedKeyboard.ToLower ());
					}
				}
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}
	}
}
