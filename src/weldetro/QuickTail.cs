/*
 * Edits a set of slider-driven settings stored as rows of the attribs table for the current model.
 * Setup runs on enable and on becoming visible. It rebuilds the unapplied ('false') copies of the
 * applied rows, passes the response mode and VBar mode rows to the FlEqHelperService on this
 * GameObject, and loads each slider from its applied row through convertFlEqToDialog. ClickApply
 * goes the other way, converting with convertDialogToFlEq and writing the applied rows, then hides
 * the dialog and resets the model. OnQueryResult receives the tagged query callbacks and acts on
 * only two tags.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


using weldetro;
using weldetro.json;


namespace weldetro {
	public class QuickTail : UIDialog {

		/// <summary>
		/// Each slider's data string is used as the attribs title and as the column name looked up
		/// in query results, so it must match the stored title exactly.
		/// </summary>
		[SerializeField]
		private SettingsSlider[] m_Sliders;

		/// <summary>
		/// True only while Setup runs, so change callbacks raised by SetValue during loading return
		/// early in OnSliderChanged.
		/// </summary>
		[SerializeField]
		private bool m_IsInitialising = false;

		public bool isInitialising { get{ return m_IsInitialising; } set{ m_IsInitialising = value; } }

		void OnBecameVisible(){
			Setup ();
		}

		void OnEnable(){
			Setup ();
		}

		public override void Start()
		{
			base.Start ();
		}

		/// <summary>
		/// Doubles every single quote so the text can sit inside a quoted SQL literal; for example
		/// O'Neil becomes O''Neil.
		/// </summary>
		private static string EscapeSql(object value)
		{
			string text = Convert.ToString (value);
			return text.Replace ("'", "''");
		}

		private query getAttribs(string title, string value, string applied, string tag)
		{
			ApplicationManager am = ApplicationManager.instance;
			// The nested subqueries read the current model_id from sim_states, then take the
			// configured_model_id of that model's row whose value is 'flybarctrl', so only rows of
			// that configuration match.
			string jsonStr_GetConfigAttribs = "select * from attribs where title='" + EscapeSql (title) + "' AND applied = '" + EscapeSql (applied) + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id'))";
			// Synchronous overload: the rows are returned directly instead of going through
			// OnQueryResult.
			query q = am.ExecuteQuery (jsonStr_GetConfigAttribs);
			return q;
		}

		private void Setup()
		{
			isInitialising = true;

			ApplicationManager am = ApplicationManager.instance;
			if (am) {
				FlEqHelperService helperService = GetComponent<FlEqHelperService> ();
				addUnappliedAttribs ();
				// The response mode and its VBar mode rows, handed to the helper as QuickFlybarless does.
				foreach (rows r in am.ExecuteQuery ("SELECT * FROM attribs WHERE applied = 'true' AND title IN ('ResponseMode','VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode') AND model_id = (select value from sim_states where param = 'model_id')").rows) {
					string title = Util.GetFieldValue (r, "title");
					if (title == "ResponseMode")
						helperService.currentResponseMode = (FlEqHelperService.ResponseModes)int.Parse (Util.GetFieldValue (r, "value"));
					else
						helperService.SetVBarModeValues (Util.GetFieldValue (r, "value"), Array.IndexOf (FlEqHelperService.VBarModeTitles, title).ToString ());
				}

				foreach (SettingsSlider item in m_Sliders) {
					float imin = item.GetValueAsFloat ();
					string paramName = item.data;
					// Starts at 0, so a slider whose title has no applied row is set to 0; if
					// several rows match, the last one wins because each overwrites value.
					float value = 0f;
					string val = value.ToString ();

					query q = getAttribs (paramName, val, "true", "getValue_" + paramName);
					foreach (rows r in q.rows) {
						string ret_val = Util.GetFieldValue (r, "value");
						value = float.Parse (ret_val);
						// Stored values are in FlEq units and are converted to the slider's dialog
						// scale before display.
						value = helperService.convertFlEqToDialog (paramName, value);
					}
					item.SetValue (value);
				}

				{
					// The scalar subquery aliased as FlEqGyroServoOffset yields one row whose
					// single column is named after the title, which OnQueryResult matches against
					// slider data.
					string jsonStr_GetVBarSettings = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqGyroServoOffset' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGyroServoOffset";
					am.ExecuteQuery ("getFlEqGyroServoOffset", jsonStr_GetVBarSettings, OnQueryResult);
				}

			}

			isInitialising = false;

		}

		public override void Update()
		{
		}

		public void OnSliderChanged()
		{
			if (isInitialising)
				return;
		}

		private void sliderUpdated(string id, string value)
		{
		}

		/// <summary>
		/// Dispatches by tag, so results of the delete, insert and update queries issued in this
		/// class match neither branch. Any exception, such as float.Parse failing on a non-numeric
		/// value, is logged and stops the remaining handling.
		/// </summary>
		public override void OnQueryResult(string tag, string queryStr)
		{
			try {
				ApplicationManager am = ApplicationManager.instance;

				if (tag == "getVBarSettings") {
					query q = JsonUtility.FromJson<query> (queryStr);
					if (q.rows.Count > 0) {
						rows r = q.rows [0];
						foreach (SettingsSlider item in m_Sliders) {
							// Values for this tag are applied as stored, without the
							// FlEq-to-dialog conversion used in the branch below.
							string value = Util.GetFieldValue (r, item.data);
							if (!string.IsNullOrEmpty (value))
								item.SetValue (float.Parse (value));
						}
					}
				}

				if (tag == "getFlEqGyroServoOffset") {
					query q = JsonUtility.FromJson<query> (queryStr);
					if (q.rows.Count > 0) {
						rows r = q.rows [0];
						foreach (SettingsSlider item in m_Sliders) {
							string val = Util.GetFieldValue (r, item.data);
							// Sliders for which GetFieldValue yields null or empty keep their
							// current value.
							if (!string.IsNullOrEmpty (val)) {
								float value = float.Parse (val);
								FlEqHelperService helperService = GetComponent<FlEqHelperService> ();
								if (helperService) {
									value = helperService.convertFlEqToDialog (item.data, value);
								}
								item.SetValue (value);
							}
						}
					}
				}

			}
			catch (Exception exc) {
				Debug.LogException (exc);
			}
		}
			
		/// <summary>
		/// The queries are issued in this order: the delete clears all unapplied rows, then the
		/// applied rows of the flybarctrl configuration and the current model's VBar mode rows are
		/// copied back with applied set to 'false'. Without the delete, each Setup would add
		/// another set of copies.
		/// </summary>
		private void addUnappliedAttribs()
		{
			ApplicationManager am = ApplicationManager.instance;
			string jsonStr_DeleteAllUnappliedAttribs = "DELETE FROM attribs WHERE applied = 'false'";
			am.ExecuteQuery ("deleteAllUnappliedAttribs", jsonStr_DeleteAllUnappliedAttribs, OnQueryResult);
			jsonStr_DeleteAllUnappliedAttribs = "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) SELECT title, value, ref_component_id, model_id, configured_model_id, 'false' FROM attribs WHERE applied = 'true' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id')) AND model_id = (select value from sim_states where param = 'model_id')";
			am.ExecuteQuery ("addUnappliedAttribs", jsonStr_DeleteAllUnappliedAttribs, OnQueryResult);
			jsonStr_DeleteAllUnappliedAttribs = "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) SELECT title, value, ref_component_id, model_id, configured_model_id, 'false' FROM attribs WHERE applied = 'true' AND model_id = (select value from sim_states where param = 'model_id') AND title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode')";
			am.ExecuteQuery ("addUnappliedAttribsVBar", jsonStr_DeleteAllUnappliedAttribs, OnQueryResult);
		}

		private void updateAttribs(string title, string value, string applied, string tag)
		{
			ApplicationManager am = ApplicationManager.instance;
			string jsonStr_UpdateAttribs = "update attribs set value = '" + EscapeSql (value) + "' where applied = '" + EscapeSql (applied) + "' AND title = '" + EscapeSql (title) + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id'))";
			am.ExecuteQuery (tag, jsonStr_UpdateAttribs, OnQueryResult);
		}

		/// <summary>
		/// Writes the helper's values string for its current VBar mode into that mode's row,
		/// filtered only by model_id and not by configuration. Nothing is written when no
		/// FlEqHelperService is attached.
		/// </summary>
		private void updateAttribsVBarMode(string applied)
		{
			ApplicationManager am = ApplicationManager.instance;

			FlEqHelperService helperService = GetComponent<FlEqHelperService> ();
			if (helperService) {
				string VBarMode = helperService.getCurrentVBarModeName ();
				string jsonStr_UpdateAttribs = "update attribs set value = '" + EscapeSql (helperService.getCurrentVBarModeValues ()) + "' where applied = '" + EscapeSql (applied) + "' AND title = '" + EscapeSql (VBarMode) + "' AND model_id = (select value from sim_states where param = 'model_id')";
				am.ExecuteQuery ("updateAttribsVBarMode", jsonStr_UpdateAttribs, OnQueryResult);
			}

		}

		/// <summary>
		/// For each slider, any VBar mode value is written to the unapplied copy and the converted
		/// value to the applied row; applyNewSettings runs only after all sliders. The dialog is
		/// hidden and the model reset even when no helper is attached.
		/// </summary>
		public void ClickApply()
		{
			FlEqHelperService helperService = GetComponent<FlEqHelperService>();
			if (helperService) {
				foreach(SettingsSlider item in m_Sliders)
				{
					string title = item.data;
					float valueFloat = item.GetValueAsFloat ();
					// fldialogvalue is parsed back from this same string; ToString and float.Parse
					// both use the current culture, so the round trip stays consistent.
					string value = valueFloat.ToString ();
					float fldialogvalue = float.Parse (value);
					// A VBar mode value is stored under the current response mode's integer, the
					// whole mode row is rewritten, and the slider is still written through
					// updateAttribs below.
					if (helperService.isVBarModeValue(title))
					{
						helperService.setVBarModeValue (title, value, ((int)helperService.currentResponseMode).ToString ());
						updateAttribsVBarMode ("false");
					}
					float fleqvalue = helperService.convertDialogToFlEq (title, fldialogvalue);
					string fleqstrvalue = fleqvalue.ToString ();
					updateAttribs (title, fleqstrvalue, "true", "update" + title);
				}
				helperService.applyNewSettings ();
			}

			dialog.Hide ();

			{
				ApplicationManager am = ApplicationManager.instance;
				am.ResetModel ();
			}
		}
	}

}
