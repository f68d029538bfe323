/*
 * Keeps a settings panel's switches, sliders and dropdown in step with stored simulation settings.
 * OnEnable runs Setup, which raises isInitialising, asks ApplicationManager for five values from
 * the settings table with OnQueryResult as the callback for each, and reads crash tolerance and
 * the two switches from DatabaseManager or PlayerPrefs directly. Each On... handler writes one
 * control's value back through ApplicationManager, DatabaseManager or PlayerPrefs, and returns at
 * once while isInitialising is set. As a result, a handler that runs while Setup is filling the
 * controls writes nothing back. Crash tolerance has no handler and is saved only in OnDisable.
 */
using UnityEngine;
using weldetro.json;
using System;
using System.Globalization;

namespace weldetro {
public class SystemSettingsSimulation : MonoBehaviour
{
	#region Private fields

	[SerializeField] 
	private SettingsSwitch m_FullControlModeSwitch;

	[SerializeField] 
	private SettingsSwitch m_AggressiveCpuUtilisationSwitch;

	[SerializeField] 
	private SettingsSlider m_SimulationSpeedSlider;

	[SerializeField] 
	private SettingsSlider m_BladeOpacitySlider;

	[SerializeField] 
	private SettingsSlider m_BladeSlapSlider;

	[SerializeField] 
	private SettingsSlider m_CrashResetTimeSlider;

	[SerializeField] 
	private SettingsSlider m_CrashToleranceSlider;

	[SerializeField] 
	private UnityEngine.UI.Dropdown m_DefaultFlybarlessDropdown;

	/// <summary>
	/// True only for the span of Setup. The reset comes after the catch, so it is cleared even when
	/// Setup throws; every handler checks it through isInitialising before writing.
	/// </summary>
	private bool m_IsInitialising;

	#endregion
	#region Public fields

	public bool isInitialising
	{
		get { return m_IsInitialising; }
		set { m_IsInitialising = value; }
	}

	#endregion
	#region Private functions

	void OnEnable () 
	{
		Setup ();
	}

	void OnDisable()
	{
		// Crash tolerance is stored under crash_tolerance each time the component is disabled, and
		// Setup reads it back from the same key.
		DatabaseManager databaseManager = DatabaseManager.instance;

		if (m_CrashToleranceSlider) {
			float value = m_CrashToleranceSlider.GetValueAsFloat ();
			databaseManager.SetSettingAsFloat ("crash_tolerance", value);
		}
	}

	void Start () 
	{
	
	}

	#endregion
	#region Public Functions

	/// <summary>
	/// The switch is stored twice, in DatabaseManager as a bool and in PlayerPrefs as 1 or 0. Setup
	/// prefers the PlayerPrefs key whenever it exists.
	/// </summary>
	public void OnControlSystemSwitch()
	{
		if (isInitialising) {
			return;
		}

		ApplicationManager applicationManager = ApplicationManager.instance;

		DatabaseManager databaseManager = DatabaseManager.instance;
		databaseManager.SetSettingAsBool("fullcontrolsystem", m_FullControlModeSwitch.isOn);

		// save setting.
		PlayerPrefs.SetInt("fullcontrolsystem", (m_FullControlModeSwitch.isOn ? 1 : 0));
	}

	/// <summary>
	/// Nothing is stored or sent unless ApplicationManager.instance is present. When it is, the
	/// state goes out as the text "true" or "false", both as a setting and as arg1 of a plugin
	/// event, and is kept in PlayerPrefs as 1 or 0 for Setup to read.
	/// </summary>
	public void OnAggressiveCpuUtilisationSwitch()
	{
		if (isInitialising) {
			return;
		}

		ApplicationManager applicationManager = ApplicationManager.instance;
		
		if (applicationManager)
		{
			string value = ((m_AggressiveCpuUtilisationSwitch.isOn == false) ? "false" : "true");
			applicationManager.SetSetting("aggressiveCpuUtilisation",value);
			
			// send event
			PluginEvent pluginEvent = new PluginEvent();
			pluginEvent.arg1 = value;
			applicationManager.SendPluginEvent ("aggressiveCpuUtilisation", pluginEvent);

			// save setting.
			PlayerPrefs.SetInt("aggressiveCpuUtilisation", (m_AggressiveCpuUtilisationSwitch.isOn ? 1 : 0));
		}
	}

	/// <summary>
	/// Of the slider handlers here, this is the only one that writes through ExecuteQueryAsync; the
	/// others call ExecuteQuery.
	/// </summary>
	public void OnSimspeed()
	{
		try
		{
			if (isInitialising) {
				return;
			}
			
			ApplicationManager applicationManager = ApplicationManager.instance;
			
			if (applicationManager) {
				// The invariant culture keeps '.' as the decimal point in every locale, so 1.5 is
				// stored as "1.5". OnQueryResult parses with the same culture.
				string dbValue = m_SimulationSpeedSlider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture);
				string queryStr = "update settings set value='" + dbValue + "'" + " where param = 'simspeed'";
				applicationManager.ExecuteQueryAsync(queryStr);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void OnBladediskopacity()
	{
		try
		{
			if (isInitialising) {
				return;
			}
			
			ApplicationManager applicationManager = ApplicationManager.instance;
			
			if (applicationManager) {
				// The slider works in percent and the database in fractions, so a slider at 75 is
				// stored as 0.75. OnQueryResult multiplies by 100 when reading the value back.
				float fValue = m_BladeOpacitySlider.GetValueAsFloat () / 100.0f;
				
				string dbValue = fValue.ToString(CultureInfo.InvariantCulture);
				string queryStr = "update settings set value='" + dbValue + "'" + " where param = 'bladediskopacity'";
				applicationManager.ExecuteQuery(queryStr);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

	}

	public void OnBladeslapfrequency()
	{
		try
		{
			if (isInitialising) {
				return;
			}
			
			ApplicationManager applicationManager = ApplicationManager.instance;
			
			if (applicationManager) {
				// Stored as the slider gives it, with no scaling, and read back the same way.
				string dbValue = m_BladeSlapSlider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture);
				string queryStr = "update settings set value='" + dbValue + "'" + " where param = 'bladeslapfrequency'";
				applicationManager.ExecuteQuery(queryStr);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void OnCrashresettime()
	{
		try
		{
			if (isInitialising) {
				return;
			}
			
			ApplicationManager applicationManager = ApplicationManager.instance;
			
			if (applicationManager) {
				string dbValue = m_CrashResetTimeSlider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture);
				string queryStr = "update settings set value='" + dbValue + "'" + " where param = 'crashresettime'";
				applicationManager.ExecuteQuery(queryStr);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void OnDefaultresponsemode(int val)
	{
		try
		{
			if (isInitialising) {
				return;
			}
			
			ApplicationManager applicationManager = ApplicationManager.instance;
			
			if (applicationManager) {
				// The dropdown index starts at 0 while the stored mode starts at 1, so index 0 is
				// written as "1". OnQueryResult subtracts 1 on the way back.
				string dbValue = (m_DefaultFlybarlessDropdown.value + 1).ToString();
				string queryStr = "update settings set value='" + dbValue + "'" + " where param = 'defaultresponsemode'";
				applicationManager.ExecuteQuery(queryStr);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void Setup()
	{
		isInitialising = true;
		try
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			DatabaseManager databaseManager = DatabaseManager.instance;

			if (applicationManager) {
				string queryStr = String.Empty;

				queryStr = "SELECT value FROM settings WHERE param = 'simspeed'";
				// The parameter name is passed as the tag that OnQueryResult matches to choose the
				// control. When each result arrives depends on ApplicationManager.
				applicationManager.ExecuteQuery("simspeed", queryStr, OnQueryResult);
				
				queryStr = "SELECT value FROM settings WHERE param = 'bladediskopacity'";
				applicationManager.ExecuteQuery("bladediskopacity", queryStr, OnQueryResult);

				queryStr = "SELECT value FROM settings WHERE param = 'bladeslapfrequency'";
				applicationManager.ExecuteQuery("bladeslapfrequency", queryStr, OnQueryResult);

				queryStr = "SELECT value FROM settings WHERE param = 'crashresettime'";
				applicationManager.ExecuteQuery("crashresettime", queryStr, OnQueryResult);

				queryStr = "SELECT value FROM settings WHERE param = 'defaultresponsemode'";
				applicationManager.ExecuteQuery("defaultresponsemode", queryStr, OnQueryResult);

				// 100 is the fallback passed to DatabaseManager when no crash_tolerance value is
				// stored.
				m_CrashToleranceSlider.SetValue(databaseManager.GetSettingAsFloat("crash_tolerance", 100.0f));

				// The PlayerPrefs copy written by the switch handlers wins. The database value,
				// with false as its fallback, is used only when the key has never been saved.
				if(PlayerPrefs.HasKey("fullcontrolsystem")) {
					m_FullControlModeSwitch.isOn = (PlayerPrefs.GetInt("fullcontrolsystem", 0) == 1 ? true : false);
				}
				else {
					m_FullControlModeSwitch.isOn = databaseManager.GetSettingAsBool("fullcontrolsystem", false);
				}

				if(PlayerPrefs.HasKey("aggressiveCpuUtilisation")) {
					m_AggressiveCpuUtilisationSwitch.isOn = (PlayerPrefs.GetInt("aggressiveCpuUtilisation", 0) == 1 ? true : false);
				}
				else {
					m_AggressiveCpuUtilisationSwitch.isOn = databaseManager.GetSettingAsBool("aggressiveCpuUtilisation", false);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		isInitialising = false;
	}
	
	/// <summary>
	/// Dispatches on tag to choose the control, parses the JSON into query rows and applies each
	/// row's value field. One catch covers the whole method, so a malformed payload or an
	/// unparsable value is logged and leaves the rest of that result unapplied.
	/// </summary>
	public void OnQueryResult(string tag, string queryStr)
	{
		try
		{
			if (tag == "fullcontrolsystem") {
				query queryResult = JsonUtility.FromJson<query>(queryStr);
				foreach (var queryResultRow in queryResult.rows)
				{
					string val = Util.GetFieldValue(queryResultRow, "value");

					if(m_FullControlModeSwitch) {
						m_FullControlModeSwitch.isOn = (val == "false" ? true : false);
						break;
					}
				}
			}
			else if (tag == "simspeed") {
				query queryResult = JsonUtility.FromJson<query>(queryStr);
				foreach (var queryResultRow in queryResult.rows)
				{
					string val = Util.GetFieldValue(queryResultRow, "value");

					if(m_SimulationSpeedSlider) {
						// A value that will not parse is caught and logged below. Every row is
						// applied, so the last row wins.
						m_SimulationSpeedSlider.SetValue(float.Parse(val, CultureInfo.InvariantCulture));
					}
				}
			}
			else if (tag == "bladediskopacity") {
				query queryResult = JsonUtility.FromJson<query>(queryStr);
				foreach (var queryResultRow in queryResult.rows)
				{
					string val = Util.GetFieldValue(queryResultRow, "value");
					
					if(m_BladeOpacitySlider) {
						m_BladeOpacitySlider.SetValue(float.Parse(val, CultureInfo.InvariantCulture) * 100.0f);
					}
				}
			}
			else if (tag == "bladeslapfrequency") {
				query queryResult = JsonUtility.FromJson<query>(queryStr);
				foreach (var queryResultRow in queryResult.rows)
				{
					string val = Util.GetFieldValue(queryResultRow, "value");
					
					if(m_BladeSlapSlider) {
						m_BladeSlapSlider.SetValue(float.Parse(val, CultureInfo.InvariantCulture));
					}
				}
			}
			else if (tag == "crashresettime") {
				query queryResult = JsonUtility.FromJson<query>(queryStr);
				foreach (var queryResultRow in queryResult.rows)
				{
					string val = Util.GetFieldValue(queryResultRow, "value");
					
					if(m_CrashResetTimeSlider) {
						m_CrashResetTimeSlider.SetValue(float.Parse(val, CultureInfo.InvariantCulture));
					}
				}
			}
			else if (tag == "defaultresponsemode") {
				query queryResult = JsonUtility.FromJson<query>(queryStr);
				foreach (var queryResultRow in queryResult.rows)
				{
					string val = Util.GetFieldValue(queryResultRow, "value");
					
					if(m_DefaultFlybarlessDropdown) {
						// A stored value of 1 selects index 0. The caption is then copied from the
						// option at the index the dropdown ends up holding.
						m_DefaultFlybarlessDropdown.value = int.Parse(val) - 1;
						m_DefaultFlybarlessDropdown.captionText.text = m_DefaultFlybarlessDropdown.options[m_DefaultFlybarlessDropdown.value].text;
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void OnEnableDirectControls()
	{
	}

	#endregion
}
}
