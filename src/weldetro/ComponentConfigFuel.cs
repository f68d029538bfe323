/*
 * Runs a fuel panel with two dropdowns: nitro percentage and smoke colour template. Setup reads
 * the FlEqNitroBoost and template attribs of the selected configured model and current sim model
 * into the dropdowns while isInitialising is set. Each change handler writes the chosen list entry
 * back to the same row. Dropdown index i always maps to entry i of m_FuelNitroValues or
 * m_FuelTemplateValues.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace weldetro
{
	public class ComponentConfigFuel : ComponentConfigPanel
	{
		[SerializeField]
		private Dropdown m_FuelNitroDropdown;
		[SerializeField]
		private Dropdown m_SmokeColourDropdown;

		/// <summary>
		/// Display labels in the same order as m_FuelNitroValues.
		/// </summary>
		string[] m_FuelNitroStringValues = new string[]{ "5%", "10%", "15%", "20%", "25%", "30%" };

		/// <summary>
		/// Stored nitro percentages by dropdown index: index 2 is stored as 15.
		/// </summary>
		List<int> m_FuelNitroValues = new List<int>()
		{
			5,
			10,
			15,
			20,
			25,
			30
		};

		List<string> m_FuelValues = new List<string>()
		{
			"None",
			"White",
			"Red",
			"Blue",
			"Pink",
			"Cyan",
			"Green",
			"Yellow",
			"Orange",
			"Purple",
			"Violet",
			"Grey"
		};
		/// <summary>
		/// Stored template name for each smoke option, by position: option 2 is written as
		/// "RedSmoke", and position 0, paired with "None" in m_FuelValues, is "NewSmoke".
		/// </summary>
		List<string> m_FuelTemplateValues = new List<string>()
		{
			"NewSmoke",
			"WhiteSmoke",
			"RedSmoke",
			"BlueSmoke",
			"PinkSmoke",
			"CyanSmoke",
			"GreenSmoke",
			"YellowSmoke",
			"OrangeSmoke",
			"PurpleSmoke",
			"VioletSmoke",
			"GreySmoke"
		};

		public override void Setup()
		{
			try
			{
				isInitialising = true;
				ApplicationManager _appMan = ApplicationManager.instance;

				int currentId = _appMan.selectedComponentRowId;
				// Returns one row of two scalar subqueries; a missing attrib gives a NULL column
				// rather than no row.
				string qString = "SELECT " +
					" (select value from attribs where title = 'FlEqNitroBoost' AND applied = 'true' and configured_model_id = '"+currentId+"' AND model_id = (select value from sim_states where param='model_id')) as FlEqNitroBoost, " +
					" (select value from attribs where title = 'template' AND applied = 'true' and configured_model_id = '"+currentId+"' AND model_id = (select value from sim_states where param='model_id')) as template";
				var q = _appMan.ExecuteQuery(qString);

				foreach (var r in q.rows)
				{
					string val = r.GetFieldValue("FlEqNitroBoost");

					// int.Parse throws if no FlEqNitroBoost row exists; the finally block then
					// clears isInitialising. A value not in the list gives index -1.
					int _intVal = m_FuelNitroValues.IndexOf(int.Parse(val));

					// Assigning value raises the dropdown's change event when the index changes,
					// which is why the handlers check isInitialising.
					m_FuelNitroDropdown.value = _intVal;

					string str = r.GetFieldValue("template");
					// A template name that is not in the list gives index -1.
					int _valIndex = m_FuelTemplateValues.IndexOf(str);
					
					m_SmokeColourDropdown.value = _valIndex;
				}

				// Only reached on success. After an exception, the finally block clears it.
				isInitialising = false;
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
			finally
			{
				isInitialising = false;
			}
		}

		/// <summary>
		/// Reads the choice from the dropdown rather than the argument: index 3 writes "20".
		/// </summary>
		public void OnFuelNitroDropdownChanged(int val)
		{
			try
			{
				if (isInitialising)
					return;
				
				ApplicationManager _appMan = ApplicationManager.instance;
				int currentId = _appMan.selectedComponentRowId;

				string valStr = m_FuelNitroValues[m_FuelNitroDropdown.value].ToString();
				string applied = "true";
				string title = "FlEqNitroBoost";

				string qString = "update attribs set value = '" + valStr + "' where applied = '" + applied + "' AND title = '" + title + "' AND configured_model_id = '" + currentId + "' AND model_id = (select value from sim_states where param = 'model_id')";
				var query = _appMan.ExecuteQuery(qString);
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}

		/// <summary>
		/// Index 4 writes "PinkSmoke" to the template row of the selected configured model.
		/// </summary>
		public void OnSmokeColourDropdownChanged(int val)
		{
			try
			{
				if (isInitialising)
					return;
				
				ApplicationManager _appMan = ApplicationManager.instance;
				int currentId = _appMan.selectedComponentRowId;

				string valStr = m_FuelTemplateValues[m_SmokeColourDropdown.value];
				string applied = "true";
				string title = "template";

				string qString = "update attribs set value = '" + valStr + "' where applied = '" + applied + "' AND title = '" + title + "' AND configured_model_id = '" + currentId + "' AND model_id = (select value from sim_states where param = 'model_id')";
				var query = _appMan.ExecuteQuery(qString);
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}
	}
}
