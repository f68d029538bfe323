/*
 * Shows and edits flybarless-controller settings: sliders and switches whose values are loaded
 * from and written back to the attribs table through ApplicationManager queries. Setup runs
 * SetupDialog, which feeds the stored VBar response-mode strings to the FlEqHelperService on the
 * same GameObject, then converts each stored value to dialog scale and shows it. Slider edits are
 * only queued by index, and Update writes them at most every three seconds, converting back to
 * stored scale, then sends the "applyFlybarless" plugin event. Switch and gyro edits are written
 * at once. The inherited isInitialising flag stops the change handlers from writing while values
 * are set in code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace weldetro
{


	/// <summary>
	/// Inherits the lifecycle hooks and the isInitialising flag from ComponentConfigPanel; the
	/// overrides below fill in Start, Update, Setup and the apply, cancel and close buttons.
	/// </summary>
	public class ComponentConfigFlybarless : ComponentConfigPanel
	{
		/// <summary>
		/// The ten slider groups are joined in the order M1 to M6, then T1 to T4, and a slider's
		/// position in that joined list is its event index.
		/// </summary>
		[SerializeField]
		private SettingsSlider[] m_SlidersM1;
		[SerializeField]
		private SettingsSlider[] m_SlidersM2;
		[SerializeField]
		private SettingsSlider[] m_SlidersM3;
		[SerializeField]
		private SettingsSlider[] m_SlidersM4;
		[SerializeField]
		private SettingsSlider[] m_SlidersM5;
		[SerializeField]
		private SettingsSlider[] m_SlidersM6;
		[SerializeField]
		private SettingsSlider[] m_SlidersT1;
		[SerializeField]
		private SettingsSlider[] m_SlidersT2;
		[SerializeField]
		private SettingsSlider[] m_SlidersT3;
		[SerializeField]
		private SettingsSlider[] m_SlidersT4;
		/// <summary>
		/// Rebuilt by SetupSliders; SetupDialog rebuilds it only when it is null or empty.
		/// </summary>
		[SerializeField]
		private SettingsSlider[] m_AllSliders;
		/// <summary>
		/// Built by SetupSwitches in the order left, right and centre reverse switches, then the
		/// gyro sense switch.
		/// </summary>
		[SerializeField]
		private SettingsSwitch[] m_AllSwitches;
		[SerializeField]
		private SettingsSwitch[] m_LeftServoReverse;
		[SerializeField]
		private SettingsSwitch[] m_RightServoReverse;
		[SerializeField]
		private SettingsSwitch[] m_CentreServoReverse;
		[SerializeField]
		private SettingsSwitch m_ReverseGyroSenseSwitch;
		[SerializeField]
		private Dropdown m_FlybarlessMode;
		[SerializeField]
		private Dropdown m_GyroMode;
		/// <summary>
		/// Holds the stored ResponseMode, which starts at 1, so dropdown option index = value - 1.
		/// </summary>
		[SerializeField]
		private int m_CurrentResponseMode;
		/// <summary>
		/// Set by slider and switch edits and cleared by Update once it has written them and sent
		/// "applyFlybarless".
		/// </summary>
		[SerializeField]
		private bool m_IsDirty;
		/// <summary>
		/// A Time.time threshold: Update does nothing until the clock passes it, then moves it
		/// three seconds on.
		/// </summary>
		[SerializeField]
		private float m_NextUpdateTime;
		/// <summary>
		/// Holds m_AllSliders indices waiting to be written; one slider can appear many times.
		/// </summary>
		[SerializeField]
		private List<int> m_UpdateSliderQueue = new List<int>();

		[SerializeField]
		private string[] _VBarModeValues = new string[] { "VBarSportMode", "VBarExpertMode", "VBarProMode", "VBarCustomMode" };

		/// <summary>
		/// Entry i is the stored FlEqVBarStabilize value for gyro dropdown option i; a gyro edit
		/// writes "on" for option 1.
		/// </summary>
		List<string> m_GyroModeValues = new List<string>()
		{
			"off",
			"on"
		};

		List<string> m_GyroModeLabels = new List<string>()
		{
			"Normal",
			"Active Stability"
		};

		public bool isDirty { get { return m_IsDirty; } set { m_IsDirty = value; } }
		public float nextUpdateTime { get { return m_NextUpdateTime; } set { m_NextUpdateTime = value; } }
		public int currentResponseMode { get { return m_CurrentResponseMode; } set { m_CurrentResponseMode = value; } }

		/// <summary>
		/// Joins the switch arrays and gives each switch its position as eventData, so
		/// SwitchValueChanged can index m_AllSwitches straight from the event; changing the
		/// AddRange order changes which index names which switch.
		/// </summary>
		private void SetupSwitches()
		{
			List<SettingsSwitch> allSwitches = new List<SettingsSwitch>();

			allSwitches.AddRange(m_LeftServoReverse);
			allSwitches.AddRange(m_RightServoReverse);
			allSwitches.AddRange(m_CentreServoReverse);
			allSwitches.Add(m_ReverseGyroSenseSwitch);

			m_AllSwitches = allSwitches.ToArray();

			int switchIndex = 0;
			foreach (SettingsSwitch _switch in m_AllSwitches)
			{
				_switch.valueChanged += SwitchValueChanged;
				_switch.eventData = switchIndex++;
			}
		}

		/// <summary>
		/// Joins the slider groups and tags each slider with its position, so SliderValueChanged
		/// queues an index into m_AllSliders; for example, with three sliders in M1 the first M2
		/// slider gets eventData 3.
		/// </summary>
		private void SetupSliders()
		{
			List<SettingsSlider> allSliders = new List<SettingsSlider>();
			allSliders.AddRange(m_SlidersM1);
			allSliders.AddRange(m_SlidersM2);
			allSliders.AddRange(m_SlidersM3);
			allSliders.AddRange(m_SlidersM4);
			allSliders.AddRange(m_SlidersM5);
			allSliders.AddRange(m_SlidersM6);
			allSliders.AddRange(m_SlidersT1);
			allSliders.AddRange(m_SlidersT2);
			allSliders.AddRange(m_SlidersT3);
			allSliders.AddRange(m_SlidersT4);

			m_AllSliders = allSliders.ToArray();

			int sliderIndex = 0;
			foreach (SettingsSlider slider in m_AllSliders)
			{
				slider.valueChanged += SliderValueChanged;
                slider.eventData = sliderIndex++;
			}
		}


		/// <summary>
		/// The arrays are built after base.Start so the handlers are wired before the user can
		/// touch a control.
		/// </summary>
		public override void Start()
		{
			base.Start();

			SetupSliders();
			SetupSwitches();
		}

		// Update is called once per frame
		public override void Update()
		{ 
			// Throttles writes: an edit at t = 1.2 with nextUpdateTime at 3 is written in the
			// first frame after t = 3, and the clock moves on whether or not anything was dirty.
			if (nextUpdateTime < Time.time) {
				
				
				if (isDirty)
				{
					
					var _appMan = ApplicationManager.instance;
					// Removes repeated indices, so a slider dragged many times is written once;
					// the value written is the slider's value now, not the value it had when
					// queued.
					m_UpdateSliderQueue = m_UpdateSliderQueue.Distinct().ToList();
					foreach (var dataIndex in m_UpdateSliderQueue)
					{
						var helper = GetComponent<FlEqHelperService>();
						SettingsSlider slider = m_AllSliders[dataIndex];
						var value = slider.GetValueAsFloat();

						// Turns the dialog value back into the stored FlEq scale, then formats it
						// with the invariant culture so a comma decimal separator never reaches
						// the SQL text.
						value = helper.convertDialogToFlEq(slider.data, value);
						var valueStr = value.ToString(CultureInfo.InvariantCulture);

						// updateAttribs targets the configured model that owns the 'flybarctrl'
						// row, not selectedComponentRowId.
						updateAttribs(slider.data, valueStr, "true", "update" + slider.data);

					}

					// Also runs when only a switch made the panel dirty, because the loop above
					// then has nothing to write.
					_appMan.SendPluginEvent("applyFlybarless", new PluginEvent());
					isDirty = false;
				}

				nextUpdateTime = Time.time + 3f;
			}
		}

		/// <summary>
		/// Linear search on the data tag: it returns the first slider whose tag matches, or null.
		/// </summary>
		SettingsSlider GetSliderByName(string name)
		{
			foreach (SettingsSlider item in m_AllSliders)
			{
				if (item.data == name)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Same search over m_AllSwitches: it returns the first match or null.
		/// </summary>
		SettingsSwitch GetSwitchByName(string name)
		{
			foreach (SettingsSwitch item in m_AllSwitches)
			{
				if (item.data == name)
				{
					return item;
				}
			}

			return null;
		}


		/// <summary>
		/// Loads the dialog in one pass. First it reads ResponseMode and the four VBar mode strings
		/// into the helper, then the per-control values of the selected component, then the two
		/// dropdowns. If the GameObject has no FlEqHelperService, only the arrays are built.
		/// </summary>
		void SetupDialog()
		{
			var _appMan = ApplicationManager.instance;

			if (m_AllSliders == null || m_AllSliders.Length == 0)
			{
				SetupSliders();
			}

			if (m_AllSwitches == null || m_AllSwitches.Length == 0)
			{
				SetupSwitches();
			}

			var helper = GetComponent<FlEqHelperService>();
			if (helper)
			{
				int responseMode = 0;
				List<string> _vbarModes = new List<string>() { "ResponseMode", "VBarSportMode", "VBarExpertMode", "VBarProMode", "VBarCustomMode" };

				int currentId = _appMan.selectedComponentRowId;
				string applied = "true";

				// Takes the applied rows of the selected configured model, plus the applied VBar
				// mode rows of the current sim model, whose model_id comes from sim_states.
				var q1	= _appMan.ExecuteQuery("SELECT * FROM attribs WHERE applied = 'true' AND (configured_model_id = '"+ currentId +"' OR (title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode') AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')))");
				foreach (var r in q1.rows)
				{
					var tag_ = r.GetFieldValue("title");
					var val_ = r.GetFieldValue("value");


					if (_vbarModes.IndexOf(tag_) != -1 && tag_ != null)
					{
						switch (tag_)
						{
							case "ResponseMode":
								// An empty or missing ResponseMode leaves responseMode at 0.
								if (!string.IsNullOrEmpty(val_))
								{
									responseMode = int.Parse(val_);
								}
								break;

							case "VBarSportMode":
								// Mode keys "1" to "4" match the (index + 1) keys that
								// SetCurrentResponseMode reads from helper._VBarModes.
								helper.SetVBarModeValues(val_, "1");
								break;

							case "VBarExpertMode":
								helper.SetVBarModeValues(val_, "2");
								break;

							case "VBarProMode":
								helper.SetVBarModeValues(val_, "3");
								break;

							case "VBarCustomMode":
								helper.SetVBarModeValues(val_, "4");
								break;
						}
					}
				}

				// The int is cast to the enum as it is; 0 when no ResponseMode row was found.
				helper.currentResponseMode = (FlEqHelperService.ResponseModes)responseMode;

				// Each row title is checked against both the sliders and the switches, so one row
				// can set a control of each kind.
				var qString = "SELECT * FROM attribs WHERE applied = 'true' AND configured_model_id = '" + currentId + "'";
				var q = _appMan.ExecuteQuery(qString);
				foreach (var r in q.rows)
				{
					string tag = r.GetFieldValue("title");

					SettingsSlider slider = GetSliderByName(tag);
					if (slider)
					{
						float value = r.GetFieldValueAsFloat("value");

						// Stored value to dialog scale, the inverse of the convertDialogToFlEq
						// call used when writing.
						value = helper.convertFlEqToDialog(tag, value);

						slider.SetValue(value);
					}

					SettingsSwitch _switch = GetSwitchByName(tag);

					if (_switch)
					{
						string val = r.GetFieldValue("value");
						_switch.SetValueAsString(val);
					}
				}
				if(m_FlybarlessMode)
				{	
					m_FlybarlessMode.options.Clear();
					foreach (var optionStr in _appMan.flybarlessOptions)
					{
						m_FlybarlessMode.options.Add(new Dropdown.OptionData(optionStr));
					}
					// Turns the 1-based mode into a clamped option index: responseMode 3 gives 2,
					// and 0 (no row) gives -1, clamped to 0.
					int optIndex = Mathf.Clamp(responseMode - 1, 0, _appMan.flybarlessOptions.Length - 1);

					m_FlybarlessMode.captionText.text = _appMan.flybarlessOptions[optIndex];
					m_FlybarlessMode.value = optIndex;
					
				}

				// Reads the gyro setting from the 'flybarctrl' model; with several rows, the last
				// row sets the dropdown.
				var q2 = getAttribs("FlEqVBarStabilize", string.Empty, "true", string.Empty);
				foreach (var r in q2.rows)
				{
					string val = r.GetFieldValue("value");

					var valIndex = m_GyroModeValues.IndexOf(val);
					m_GyroMode.value = valIndex;
				}

				// Reads ResponseMode again and may move the dropdown, but only when the stored
				// value falls in 1..flybarlessOptions.Length.
				getDialogDetails("true");
			}
		}

		/// <summary>
		/// Does the same loading as SetupDialog spread over several frames, with yield return null
		/// between stages. Each slider and switch is read one by one through getAttribs, which
		/// scopes rows to the 'flybarctrl' model rather than to selectedComponentRowId.
		/// </summary>
		IEnumerator SetupDialogCoroutine()
		{
			var _appMan = ApplicationManager.instance;

			if (m_AllSliders == null || m_AllSliders.Length == 0)
			{
				SetupSliders();
			}

			yield return null;


			if (m_AllSwitches == null || m_AllSwitches.Length == 0)
			{
				SetupSwitches();
			}

			yield return null;

			var helper = GetComponent<FlEqHelperService>();
			// Without a helper the coroutine stops after building the arrays, like the helper
			// check in SetupDialog.
			if (!helper)
				yield break;

			int responseMode_ = 0;
			List<string> _vbarModes = new List<string>() { "ResponseMode", "VBarSportMode", "VBarExpertMode", "VBarProMode", "VBarCustomMode" };

			int currentId = _appMan.selectedComponentRowId;
			string qString = "SELECT * FROM attribs WHERE applied = 'true' AND (configured_model_id = '" + currentId + "' OR (title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode') AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')))";
			var q1 = _appMan.ExecuteQuery(qString);
			foreach (var r in q1.rows)
			{
				var tag_ = r.GetFieldValue("title");
				var val_ = r.GetFieldValue("value");


				if (_vbarModes.IndexOf(tag_) != -1 && tag_ != null)
				{
					switch (tag_)
					{
						case "ResponseMode":
							responseMode_ = int.Parse(val_);
							break;

						case "VBarSportMode":
							helper.SetVBarModeValues(val_, "1");							
							break;

						case "VBarExpertMode":
							helper.SetVBarModeValues(val_, "2");							
							break;

						case "VBarProMode":
							helper.SetVBarModeValues(val_, "3");
							break;

						case "VBarCustomMode":
							helper.SetVBarModeValues(val_, "4");
							break;
					}
				}
			}

			yield return null;

			helper.currentResponseMode = (FlEqHelperService.ResponseModes)responseMode_;

			SettingsSlider[] sliders = m_AllSliders;
			foreach (var slider in sliders)
			{
				float value = slider.GetValueAsFloat();
				string tag = slider.data;
				string applied = "true";
				// A slider with no stored row gets 0, set straight without scale conversion; with
				// several rows, the last row wins.
				float entryVal_ = 0f;
				string entryVal = entryVal_.ToString();

				var q = getAttribs(tag, entryVal, applied, "getValue_" + tag);
				foreach (var r in q.rows)
				{
					var val = r.GetFieldValue("value");
					// Values are stored with the invariant culture, so they are read with it.
					entryVal_ = float.Parse(val, CultureInfo.InvariantCulture);
					entryVal_ = helper.convertFlEqToDialog(tag, entryVal_);
				}
				slider.SetValue(entryVal_);
			}



			yield return null;

			SettingsSwitch[] switches = m_AllSwitches;
			foreach (var _switch in switches)
			{
				bool val1 = _switch.isOn;
				string tag = _switch.data;
				string applied = "true";
				// A switch with no stored row keeps its current state.
				string entryVal = "false";

				var q = getAttribs(tag, entryVal, applied, "getValue_" + tag);
				foreach (var r in q.rows)
				{
					var val = r.GetFieldValue("value");
					_switch.SetValueAsString(val);
				}
			}
			
			yield return null;

			if (m_FlybarlessMode)
			{		
				m_FlybarlessMode.options.Clear();
				foreach (var optionStr in _appMan.flybarlessOptions)
				{
					m_FlybarlessMode.options.Add(new Dropdown.OptionData(optionStr));
				}

                // Always shows the first option here; the getDialogDetails call at the end may
                // replace it with the stored mode.
                int optIndex = 0;

				m_FlybarlessMode.captionText.text = _appMan.flybarlessOptions[optIndex];
				m_FlybarlessMode.value = optIndex;
				
			}
			
			yield return null;
			
			var q2 = getAttribs("FlEqVBarStabilize", string.Empty, "true", string.Empty);
			foreach (var r in q2.rows)
			{
				string val = r.GetFieldValue("value");

				var valIndex = m_GyroModeValues.IndexOf(val);
				m_GyroMode.value = valIndex;
			}
			
			getDialogDetails("true");
		}

		/// <summary>
		/// isInitialising stays set for the whole load so the SetValue calls inside SetupDialog
		/// don't queue or write anything; finally clears it even when loading throws.
		/// </summary>
		public override void Setup()
		{
			try
			{
				var uiMan = UIManager.instance;
				uiMan.componentConfig.componentConfigButtons.ShowClosePanel();

				isInitialising = true;
				SetupDialog();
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
		/// Selects the rows with the given title and applied flag, limited to the configured model
		/// that owns the 'flybarctrl' value row for the current sim model_id.
		/// </summary>
		weldetro.json.query getAttribs(string title, string value, string applied, string tag)
		{
			ApplicationManager _appMan = ApplicationManager.instance;

			string qString = "select * from attribs where title='" + title + "' AND applied = '" + applied + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id'))";
			var query = _appMan.ExecuteQuery(qString);
			return query;
		}

		/// <summary>
		/// Sets value on the matching rows under the same 'flybarctrl' scoping as getAttribs, sent
		/// through ExecuteQueryAsync with no result read.
		/// </summary>
		void updateAttribs(string title, string value, string applied, string tag)
		{
			ApplicationManager _appMan = ApplicationManager.instance;
			string qString = "update attribs set value = '" + value + "' where applied = '" + applied + "' AND title = '" + title + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id'))";

			_appMan.ExecuteQueryAsync(qString);
		}

		/// <summary>
		/// Builds a single row of five scalar subqueries for the current sim model. A NULL
		/// ResponseMode makes int.Parse throw, which Setup's handler catches and logs.
		/// </summary>
		public void getDialogDetails(string applied)
		{
			ApplicationManager _appMan = ApplicationManager.instance;
			var helper = GetComponent<FlEqHelperService>();
			string qString = "SELECT (SELECT value FROM attribs WHERE title = 'ResponseMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as ResponseMode, " +
							 "(SELECT value FROM attribs WHERE title = 'VBarSportMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarSportMode, " +
							 "(SELECT value FROM attribs WHERE title = 'VBarExpertMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarExpertMode, " +
							 "(SELECT value FROM attribs WHERE title = 'VBarProMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarProMode, " +
							 "(SELECT value FROM attribs WHERE title = 'VBarCustomMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarCustomMode";

			var q = _appMan.ExecuteQuery(qString);
			foreach (var r in q.rows)
			{
				foreach (var col in r.fieldPairs)
				{
					var n = col.name;
					var val = col.value;

					if (n == "ResponseMode")
					{
						int _int_val = int.Parse(val);

						currentResponseMode = _int_val;

						if (m_FlybarlessMode)
						{
							// For example, ResponseMode 2 selects index 1, while 0 or a value
							// above the option count leaves the dropdown as it is.
							int index = _int_val - 1;
							if (index >= 0 && index < _appMan.flybarlessOptions.Length)
							{
								m_FlybarlessMode.captionText.text = _appMan.flybarlessOptions[index];
								m_FlybarlessMode.value = index;
							}
						}
					}
					else if (n == "VBarSportMode")
					{
						// Each mode string is a comma-separated list of invariant-culture floats,
						// and a malformed entry throws FormatException.
						string[] svals = val.Split(',');
						List<float> vals = new List<float>();
						foreach (var str in svals)
						{
							var v = float.Parse(str, CultureInfo.InvariantCulture);
							vals.Add(v);
						}
					}
					else if (n == "VBarExpertMode")
					{
						string[] svals = val.Split(',');
						List<float> vals = new List<float>();
						foreach (var str in svals)
						{
							var v = float.Parse(str, CultureInfo.InvariantCulture);
							vals.Add(v);
						}
					}
					else if (n == "VBarProMode")
					{
						string[] svals = val.Split(',');
						List<float> vals = new List<float>();
						foreach (var str in svals)
						{
							var v = float.Parse(str, CultureInfo.InvariantCulture);
							vals.Add(v);
						}
					}
					else if (n == "VBarCustomMode")
					{
						string[] svals = val.Split(',');
						List<float> vals = new List<float>();
						foreach (var str in svals)
						{
							var v = float.Parse(str, CultureInfo.InvariantCulture);
							vals.Add(v);
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the choice from m_FlybarlessMode.value rather than from the argument, applies that
		/// mode's preset values, then tells the plugin the option text and the 1-based mode number.
		/// </summary>
		public void OnFlybarlessModeValueChanged(int val)
		{
			try
			{
				if (isInitialising)
					return;
				
				if (m_FlybarlessMode)
				{
					ApplicationManager _appMan = ApplicationManager.instance;

					var optionText = _appMan.flybarlessOptions[m_FlybarlessMode.value]; 
					SetCurrentResponseMode(m_FlybarlessMode.value);

					PluginEvent evt = new PluginEvent();

					evt.arg1 = optionText;
					evt.arg2 = (m_FlybarlessMode.value + 1).ToString();	// ResponseModes denote response mode starting from ResponseModes.Sport = 1
					_appMan.SendPluginEvent("updateResponseMode", evt);
				}
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}

		/// <summary>
		/// Loads preset mode (value + 1) from helper._VBarModes into the helper and the sliders,
		/// with isInitialising set so those SetValue calls queue no writes. Then it hands all the
		/// preset values to ApplyVBarModeValues for modelConfigId. A key missing from _VBarModes
		/// throws KeyNotFoundException, which the caller catches and logs.
		/// </summary>
		void SetCurrentResponseMode(int value)
		{
			isInitialising = true;

			var helper = GetComponent<FlEqHelperService>();
			if (helper)
			{
				string responseModeValueStr = (value + 1).ToString();

				int i = 0;					

				foreach (var key in helper._VBarModes[responseModeValueStr].Keys)
				{				
		
					if (helper._VBarModes[responseModeValueStr].ContainsKey(key))
					{
						helper.SetDialogFlEqValue(key, helper._VBarModes[responseModeValueStr][key], true);
						Debug.Log("setCurrentResponseMode: " + key + " = " + helper._VBarModes[responseModeValueStr][key]);
					}

					if (m_AllSliders != null)
					{
						foreach (var slider in m_AllSliders)
						{
							if (slider && slider.data == key)
							{
								var val = helper._VBarModes[responseModeValueStr][key];
								var valTranslated = helper.convertFlEqToDialog(slider.data, val);
								if (key == "FlEqVBarStickSensitivity")
								{
									// Stick sensitivity is rescaled and rounded before it is
									// shown: a stored 50 gives Round(43.05 + 0.5) = 44.
									slider.SetValue(Mathf.Round(val * 0.861f + 0.5f));
								}
								else
								{
									slider.SetValue(val);
								}
							}
						}
					}

					i++;
				}

				var _appMan = ApplicationManager.instance;	
				var modeVals = helper._VBarModes[responseModeValueStr].Values;
				helper.ApplyVBarModeValues(modeVals.ToList<float>(), _appMan.modelConfigId);
			}

			isInitialising = false;
		}

		/// <summary>
		/// Writes the chosen stored value ("off" or "on") at once to the FlEqVBarStabilize row of
		/// selectedComponentRowId; it does not mark the panel dirty.
		/// </summary>
		public void OnGyroModeValueChanged(int val)
		{
			if (isInitialising)
				return;

			if ( m_GyroMode )
			{
				ApplicationManager _appMan = ApplicationManager.instance;

				string valStr = m_GyroModeValues[m_GyroMode.value];
				int currentId = _appMan.selectedComponentRowId;
				string qUpdateStr = "UPDATE attribs SET value = '" + valStr + "' WHERE title='FlEqVBarStabilize' AND configured_model_id = '" + currentId + "'";
				var updateResult = _appMan.ExecuteQuery(qUpdateStr);
			}
		}

		/// <summary>
		/// val is the slider's eventData index; the write waits for the next Update flush.
		/// </summary>
		public void SliderValueChanged(int val)
		{
			if (isInitialising)	
				return;

			if (isInitialising)
				return;
			
			m_UpdateSliderQueue.Add(val);

			isDirty = true;
		}

		/// <summary>
		/// index is the switch's eventData position. The value is written at once for
		/// selectedComponentRowId, and isDirty makes the next Update send "applyFlybarless".
		/// </summary>
		public void SwitchValueChanged(int index)
		{
			if (isInitialising)
				return;

			ApplicationManager _appMan = ApplicationManager.instance;
			SettingsSwitch _switch = m_AllSwitches[index];
			string valStr = _switch.GetValueAsString();
			int currentId = _appMan.selectedComponentRowId;
			string qUpdateStr = "UPDATE attribs SET value = '" + valStr + "' WHERE title='" + _switch.data + "' AND configured_model_id = '" + currentId + "'";
			var updateResult = _appMan.ExecuteQuery(qUpdateStr);

			isDirty = true;
		}

		/// <summary>
		/// Writes every slider (scoped to 'flybarctrl') and every switch (scoped to
		/// selectedComponentRowId), edited or not, then sends "applyFlybarless"; isDirty and the
		/// queue are left as they are.
		/// </summary>
		public override void OnClickApply()
		{
			try
			{
				if (isInitialising)
					return;
				
				ApplicationManager _appMan = ApplicationManager.instance;
				var helper = GetComponent<FlEqHelperService>();

				foreach (var slider in m_AllSliders)
				{
					float value = slider.GetValueAsFloat();
					
	
					value = helper.convertDialogToFlEq(slider.data, value);
	
					string valueStr = value.ToString(CultureInfo.InvariantCulture);
					updateAttribs(slider.data, valueStr, "true", "update" + slider.data);
				}

				foreach (var _switch in m_AllSwitches)
				{
					string valStr = _switch.GetValueAsString();
					int currentId = _appMan.selectedComponentRowId;
					string qUpdateStr = "UPDATE attribs SET value = '" + valStr + "' WHERE title='" + _switch.data + "' AND configured_model_id = '" + currentId + "'";
					var updateResult = _appMan.ExecuteQuery(qUpdateStr);
				}

				_appMan.SendPluginEvent("applyFlybarless", new PluginEvent());
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}

		/// <summary>
		/// Has no body and does not call the base, so cancelling leaves written values and queued
		/// slider indices as they are.
		/// </summary>
		public override void OnClickCancel()
		{
		}

		/// <summary>
		/// Sends "applyFlybarless" and brings back the apply and cancel buttons, undoing the
		/// ShowClosePanel call made in Setup.
		/// </summary>
		public override void OnConfigClose()
		{
			try
			{
				if (isInitialising)
					return;
				
				ApplicationManager _appMan = ApplicationManager.instance;
				var helper = GetComponent<FlEqHelperService>();
				_appMan.SendPluginEvent("applyFlybarless", new PluginEvent());
				UIManager uiMan = UIManager.instance;
				uiMan.componentConfig.componentConfigButtons.ShowApplyCancelPanel();
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}

	}

}
