/*
 * Drives the transmitter function pages and the import and export of joystick maps for the input
 * configuration screen. Start subscribes to the shared file browser and the tab bar, and OnEnable
 * subscribes to controller connect and disconnect events. ClickSave and ClickImport raise
 * m_AskedForFile before opening the browser, so only a submit this panel asked for reaches
 * ClickFileDialogSubmit. An import loads JSON into m_JoystickMapData and pushes it onto every
 * InputAssignItem through Setup. A save snapshots those items through RebuildJoystickData and
 * writes the result. m_ModelType, set from the tab index, selects both the function list and the
 * adapter mode sent by SetupTx.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Rewired;
using Sirenix.OdinInspector;

namespace weldetro {
	public class FunctionsPanel : UIDialog {
		/// <summary>
		/// Parent of the generated function rows, whose height SetupFunctions sets from the row
		/// count.
		/// </summary>
		[SerializeField] private GameObject m_Content;
		[SerializeField] private GameObject m_FunctionPrefab;
		/// <summary>
		/// Selects the function list in SetupFunctions and the adapter mode in SetupTx, and is
		/// updated by OnPanelActivated.
		/// </summary>
		[SerializeField] private Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
		/// <summary>
		/// True only while SetupPages runs.
		/// </summary>
		[SerializeField] private bool m_IsInitialising;
		/// <summary>
		/// When m_ListAll is false, picks Normal/IdleUp (true) or RPM1-3 (false) as the helicopter
		/// flight mode rows.
		/// </summary>
		[SerializeField] private bool m_IsNormalMode;
		[SerializeField] private bool m_ListAll;
		[SerializeField] private TabButtonsUI m_Tab;
		/// <summary>
		/// Applied to even-indexed rows (0, 2, 4…), with m_NormalColour on odd ones.
		/// </summary>
		[SerializeField] [ColorPalette("AlternatingPanelHighlight")] Color m_HighlightColour = new Color32(182, 124, 0, 255);
		[SerializeField] [ColorPalette("AlternatingPanelHighlight")] Color m_NormalColour = new Color32(77, 131, 37, 255);
		/// <summary>
		/// OnDisable saves the cmap of each item listed here, so the list must match the rows on
		/// screen; SetupFunctions and SetupFunctionList refill it.
		/// </summary>
		[SerializeField] private List<ChannelAssignItem> m_ChannelAssignItems = new List<ChannelAssignItem>();
		public SwitchIndicatorsPanel m_TxPanel;
		
		/// <summary>
		/// Holds the last imported or rebuilt map, and is the data GetFunctionData searches.
		/// </summary>
		weldetro.json.joystick_map_data m_JoystickMapData = new weldetro.json.joystick_map_data();
		
		// Set while the file dialog is open for this panel's import or save.
		bool m_AskedForFile = false;
		
		#region Properties
		public bool isInitialising {
			get { return m_IsInitialising; }
			set { m_IsInitialising = value; }
		}
		#endregion
		
		#region UnityMethods
		/// <summary>
		/// Any controller connect or disconnect reruns SetupPages.
		/// </summary>
		private void JoystickConnected (StateChangedEventArgs args) {
			SetupPages();
		}

		private void JoystickPreDisconnect (StateChangedEventArgs args) {
		}

		private void JoystickDisconnected (StateChangedEventArgs args) {
			SetupPages();
		}

		private void OnBecameVisible() {
			SetupPages();
		}

		private void OnEnable () {		
			try {
				//Input manager events
				WeldetroInputManager.ControllerConnectedEvent += JoystickConnected;
				WeldetroInputManager.ControllerPreDisconnectEvent += JoystickPreDisconnect;
				WeldetroInputManager.ControllerDisconnectedEvent += JoystickDisconnected;

				SetupPages();
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		
		/// <summary>
		/// Saves each row's cmap before the database is reread, so the reread picks up those saves.
		/// </summary>
		private void OnDisable () {
			try {
				foreach (ChannelAssignItem item in m_ChannelAssignItems) {
					item.SaveCmap();
				}
			
				//Input manager events
				WeldetroInputManager.ControllerConnectedEvent -= JoystickConnected;
				WeldetroInputManager.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
				WeldetroInputManager.ControllerDisconnectedEvent -= JoystickDisconnected;
				
				// reload the db
				Transmitter.instance.ReadDatabase();
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		
		/// <summary>
		/// Hooks the shared file browser here, and unhooks it in OnDestroy; OnScriptsReloaded hooks
		/// it again after a script reload.
		/// </summary>
		public override void Start () {
			try {
				base.Start();
				
				FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
				FileBrowserDialog.cancelClicked += ClickFileDialogCancel;

				if (m_Tab) {
					m_Tab.panelActivated += OnPanelActivated;
				}
				
				// Scrolls the content back to the top.
				RectTransform rt = m_Content.GetComponent<RectTransform> ();
				if (rt) {
					rt.anchoredPosition = Vector2.zero;
				}
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		
		/// <summary>
		/// Tab indices 0 to 3 map to helicopter, plane, multi rotor and car; any other index leaves
		/// m_ModelType unchanged.
		/// </summary>
		private void OnPanelActivated (int val) {
			ApplicationManager appMan = ApplicationManager.instance;
			
			if (val == 0) {
				m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
			}
			else if (val == 1) {
				m_ModelType = Model.ModelType.E_MODEL_TYPE_PLANE;
			}
			else if (val == 2) {
				m_ModelType = Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR;
			}
			else if (val == 3) {
				m_ModelType = Model.ModelType.E_MODEL_TYPE_CAR;
			}
		}

		public override void OnDestroy () {
			FileBrowserDialog.submitClicked -= ClickFileDialogSubmit; 
			FileBrowserDialog.cancelClicked -= ClickFileDialogCancel;
		}
		
		public override void OnScriptsReloaded () {
			FileBrowserDialog.submitClicked += ClickFileDialogSubmit; 
			FileBrowserDialog.cancelClicked += ClickFileDialogCancel;
		}

		/// <summary>
		/// Rebuilds m_JoystickMapData.functions from scratch, adding one entry per InputAssignItem
		/// found anywhere under the input configuration object. Each item is applied and set up
		/// before its fields are read. Its channel goes into id and its cmap goes into channel.
		/// </summary>
		void RebuildJoystickData () {
			try {
				ApplicationManager appMan = ApplicationManager.instance;
				WeldetroState weldetroState = appMan.weldetroState;
				WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;
				
				UIManager uiMan = UIManager.instance;
				
				m_JoystickMapData.functions.Clear();
				
				// find channel assign items
				GameObject go = uiMan.inputConfiguration.gameObject;
				List<GameObject> gos = Util.GetAllChildren(go);
				foreach (GameObject child in gos) {
					InputAssignItem cai = child.GetComponent<InputAssignItem>();
					if (cai) {
						cai.ApplySettings();
						cai.Setup();
						weldetro.json.joystick_function_data function_data = new weldetro.json.joystick_function_data();
						function_data.modelType = cai.GetModelTypeAsString();
						function_data.function = cai.function;
						function_data.id = cai.channel;
						function_data.channel = cai.cmap;
						function_data.button = cai.buttonIndex;
						function_data.reverse = cai.reversed;
						
						m_JoystickMapData.functions.Add(function_data);
					}
				}
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		#endregion
		
		#region UnityCallbacks
		public override void Update () {
		}
		#endregion
		
		#region Events
		#endregion
		
		#region PublicMethods
		/// <summary>
		/// Returns the first entry matching both the function name and the model type string, so
		/// later duplicates are ignored; returns null when none match.
		/// </summary>
		public weldetro.json.joystick_function_data GetFunctionData (string functionName, string modelType) {
			foreach (weldetro.json.joystick_function_data function_data in m_JoystickMapData.functions) {
				if (function_data.function == functionName && function_data.modelType == modelType) {
					return function_data;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Lookups go through GetFunctionData, so they read m_JoystickMapData rather than the
		/// argument; ClickFileDialogSubmit assigns that field before calling. An item with no
		/// matching entry keeps its current cmap, button and reverse, and is still applied and set
		/// up.
		/// </summary>
		public void Setup (weldetro.json.joystick_map_data data) {
			UIManager uiMan = UIManager.instance;
			
			GameObject go = uiMan.inputConfiguration.gameObject;
			List<GameObject> gos = Util.GetAllChildren(go);
			foreach (GameObject child in gos) {
				InputAssignItem cai = child.GetComponent<InputAssignItem>();
				if (cai) {
					cai.Setup();
					
					string modelType = cai.GetModelTypeAsString();

					weldetro.json.joystick_function_data function_data = GetFunctionData(cai.function, modelType);
					if (function_data != null) {
						cai.cmap = function_data.channel;
						cai.buttonIndex = function_data.button;
						cai.SetReversed(function_data.reverse);
					}
					
					cai.ApplySettings();
					cai.Setup();
				}
			}
			
			// A second Setup pass runs only after every item has been applied, so each item is set
			// up again once all the others have changed.
			foreach (GameObject child in gos) {
				InputAssignItem cai = child.GetComponent<InputAssignItem>();
				if (cai) {
					cai.Setup();
				}
			}
			
			SetupTx();
		}
		
		// A cancelled file dialog leaves no submit to wait for.
		public void ClickFileDialogCancel (string fileName) {
			m_AskedForFile = false;
		}
		
		public void ClickFileDialogSubmit (string filePath) {
			UIManager uiMan = UIManager.instance;
			
			// The handler is shared with every other user of the file browser, so it acts only
			// on a submit it asked for, while the input configuration dialog exists and is visible.
			if (!m_AskedForFile) {
				return;
			}
			m_AskedForFile = false;
			
			if (!uiMan.inputConfiguration) {
				return;
			}
			
			if (!uiMan.inputConfiguration.dialog.visible) {
				return;
			}
			
			FileBrowserDialog dialog = uiMan.fileBrowser;
			if (dialog) {
				if (dialog.mode == FileBrowserDialog.Mode.Open) {
					// The chosen file is read and parsed with Unity's JsonUtility, then pushed
					// onto the items.
					string json = System.IO.File.ReadAllText(filePath);
					m_JoystickMapData = JsonUtility.FromJson <weldetro.json.joystick_map_data>(json);
					Setup (m_JoystickMapData);
				}
				else if (dialog.mode == FileBrowserDialog.Mode.Save) {		 			
					RebuildJoystickData();
					
					// The second argument makes ToJson write indented JSON.
					string json = JsonUtility.ToJson(m_JoystickMapData, true);
					
					string sPath = filePath;
					string sEnsure = "." + "accurcmap";
					// The extension is appended only when the path does not already contain it
					// anywhere. For example, "mymap" becomes "mymap.accurcmap", while
					// "mymap.accurcmap" is written unchanged.
					if (!sPath.Contains(sEnsure)) {
						sPath += ("." + "accurcmap");
					}
					
					System.IO.File.WriteAllText (sPath, json);
				}
			}
		}
		#endregion
		
		#region ClickMethods
		public void ClickSave () {
			try {
				ApplicationManager appMan = ApplicationManager.instance;
				string mydocumentsPath = appMan.pathData.mydocumentsPath;

				// save dialog
				UIStateManager uiStateManager = UIStateManager.instance;
				if (uiStateManager) {
					// Set before the dialog opens so the submit handler will accept the result.
					m_AskedForFile = true;
					uiStateManager.ShowFileSaveDialog(mydocumentsPath, "*.accurcmap");
				}
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		
		public void ClickImport () {
			try {
				ApplicationManager appMan = ApplicationManager.instance;
				string mydocumentsPath = appMan.pathData.mydocumentsPath;

				// load dialog
				UIStateManager uiStateManager = UIStateManager.instance;
				if (uiStateManager) {
					m_AskedForFile = true;
					uiStateManager.ShowFileOpenDialog(mydocumentsPath, "*.accurcmap");
				}
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		#endregion
		
		#region PrivateMethods
		/// <summary>
		/// Brackets its work with isInitialising; any exception is logged, and the flag is still
		/// cleared afterwards.
		/// </summary>
		public void SetupPages () {
			isInitialising = true;
			
			try {
				ApplicationManager appMan = ApplicationManager.instance;
				if (appMan) {
				}
				
				string empty = "";
				string setup_wizard_data_str = PlayerPrefs.GetString("setup_wizard_data", empty);
				if (setup_wizard_data_str != empty) {
					weldetro.json.setup_wizard_data setup_wizard_data = JsonUtility.FromJson <weldetro.json.setup_wizard_data>(setup_wizard_data_str);
				}
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}
			
			isInitialising = false;
		}


		
		/// <summary>
		/// Any model type without a case here, and helicopter itself, yields "heli".
		/// </summary>
		public string GetModelTypeAsString () {
			string sType = "heli";
			switch (m_ModelType) {
				case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
					sType = "heli";
					break;
				case Model.ModelType.E_MODEL_TYPE_PLANE:
					sType = "plane";
					break;
				case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
					sType = "drone";
					break;
				case Model.ModelType.E_MODEL_TYPE_CAR:
					sType = "car";
					break;
				case Model.ModelType.E_MODEL_TYPE_MISC:
					sType = "misc";
					break;
			}
			
			return sType;
		}
		
		/// <summary>
		/// Sends setAdapterMode with an argument chosen by model type. "misc" and any unlisted type
		/// fall to the else branch and send the helicopter data argument.
		/// </summary>
		public void SetupTx () {
			ApplicationManager appMan = ApplicationManager.instance;
			
			string type = GetModelTypeAsString();
			PluginEvent evt = new PluginEvent();
			if (type == "heli") {
				evt.arg1 = "setTxDataHeli";
			}
			else if (type == "plane") {
				evt.arg1 = "setTxDataPlane";
			}
			else if (type == "drone") {
				evt.arg1 = "setTxDataDrone";
			}
			else if (type == "car") {
				evt.arg1 = "setTxDataCar";
			}
			else {
				evt.arg1 = "setTxDataHeli";
			}
				
			appMan.SendPluginEvent("setAdapterMode", evt);
		}

		/// <summary>
		/// Rebuilds rx_map from refdb.rx_map for the current transmitter make. Every row of the
		/// make query overwrites txmake, so the last row wins; with no rows the built-in default
		/// make is kept.
		/// </summary>
		public void OnResetClick () {
			try {
				ApplicationManager appMan = ApplicationManager.instance;
				string txmake = "Spektrum";
				string sql = "select * from settings where param = 'txmake'";
				weldetro.json.query result = appMan.ExecuteQuery(sql);
				foreach (weldetro.json.rows row in result.rows) {
					txmake = Util.GetFieldValue(row, "value");
				}
				// A null make becomes empty, and single quotes are doubled so the value stays
				// inside the quoted SQL literal.
				string txmakeSql = (txmake ?? "").Replace("'", "''");
				{
					// The table is emptied first, and then the matching reference rows for heli,
					// plane, drone, car and misc are copied in, one type per query. If any step
					// throws, the rest are skipped and the exception is logged.
					string sql2 = "DELETE FROM rx_map";
					weldetro.json.query result2 = appMan.ExecuteQuery(sql2);
				
					{
						string sql3 = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'heli' AND `emulation` = '" + txmakeSql + "'";
						weldetro.json.query result3 = appMan.ExecuteQuery(sql3);
				
						{
							string sql4 = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'plane' AND `emulation` = '" + txmakeSql + "'";
							weldetro.json.query result4 = appMan.ExecuteQuery(sql4);
				
							{
								string sql5 = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'drone' AND `emulation` = '" + txmakeSql + "'";
								weldetro.json.query result5 = appMan.ExecuteQuery(sql5);
				
								{
									string sql6 = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'car' AND `emulation` = '" + txmakeSql + "'";
									weldetro.json.query result6 = appMan.ExecuteQuery(sql6);
				
									{
										string sql7 = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'misc' AND `emulation` = '" + txmakeSql + "'";
										weldetro.json.query result7 = appMan.ExecuteQuery(sql7);
										
										// setup all channel assign items again
										InputAssignItem[] cais = UnityEngine.Object.FindObjectsOfType<InputAssignItem>();
										foreach (InputAssignItem cai in cais) {
											cai.Setup();
										}
									}
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex) {
				UnityEngine.Debug.LogError(ex.ToString());
			}
		}
		
		public void SetStatusFromJson (weldetro.json.switch_indicators_data data) {
			try {
				// Forwards to the switch indicator panel, and logs any exception instead of
				// letting it propagate.
				m_TxPanel.SetStatusFromJson(data);
			}
			catch (System.Exception ex) {
				UnityEngine.Debug.LogError(ex.ToString());
			}
		}
		#endregion



		/// <summary>
		/// Odin Inspector button that refills m_ChannelAssignItems from the ChannelAssignItems
		/// under this object, active ones by default.
		/// </summary>
		[Button (ButtonSizes.Medium)]
		private void SetupFunctionList () {
			m_ChannelAssignItems = new List<ChannelAssignItem>();
			m_ChannelAssignItems.AddRange(gameObject.GetComponentsInChildren<ChannelAssignItem>());
		}

		[Button (ButtonSizes.Medium)]
		private void SetupFunctions () {
			// functions holds the keys and text holds the labels shown; both are filled in the
			// same order so index i pairs them. Car and misc add nothing, which yields an empty
			// page.
			List<string> functions = new List<string>();
			List<string> text = new List<string>();
			
			switch (m_ModelType) {
				case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
					// m_ListAll lists all five flight mode rows; otherwise m_IsNormalMode picks
					// one group. For example, a helicopter in normal mode gets Normal, IdleUp plus
					// the five common rows, which makes 7.
					if (m_ListAll) {
						functions.Add("RPM1");
						functions.Add("RPM2");
						functions.Add("RPM3");
						functions.Add("Normal");
						functions.Add("IdleUp");
					}
					else {
						if (!m_IsNormalMode) {
							// RPM1 - 3
							functions.Add("RPM1");
							functions.Add("RPM2");
							functions.Add("RPM3");
						}
						else {
							// Normal/IdleUp
							functions.Add("Normal");
							functions.Add("IdleUp");
						}
					}
					functions.Add("ThrottleHold");
					functions.Add("DualRates");
					functions.Add("GroundLight");
					functions.Add("BailOut");
					functions.Add("Weapons");
					
					if (m_ListAll) {
						text.Add("RPM 1");
						text.Add("RPM 2");
						text.Add("RPM 3");
						text.Add("Normal");
						text.Add("Idle Up");
					}
					else {
						if (!m_IsNormalMode) {
							// RPM1 - 3
							text.Add("RPM 1");
							text.Add("RPM 2");
							text.Add("RPM 3");
						}
						else {
							// Normal/IdleUp
							text.Add("Normal");
							text.Add("Idle Up");
						}
					}
					text.Add("Throttle Hold");
					text.Add("Dual Rates");
					text.Add("Ground Light");
					text.Add("Rescue");
					text.Add("Weapons");
					break;
				case Model.ModelType.E_MODEL_TYPE_PLANE:
					functions.Add("Gear");
					functions.Add("Flaps");
					functions.Add("DualRates");
					functions.Add("Weapons");
					text.Add("Gear");
					text.Add("Flaps");
					text.Add("Dual Rates");
					text.Add("Weapons");
					break;
				case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
					functions.Add("Acro");
					functions.Add("Horizon");
					functions.Add("Angle");
					functions.Add("Arm");
					text.Add("Acro");
					text.Add("Horizon");
					text.Add("Angle");
					text.Add("Arm");
					break;
			}
			
			int idx = 0;
			
			// Old rows are cleared before one prefab instance is created per function.
			Util.DestroyAllChildren(m_Content);
			
			for (int i = 0; i < functions.Count; i++) {
				GameObject go = Instantiate (m_FunctionPrefab);
				// TransmitterFunction
				TransmitterFunction cai = go.GetComponent<TransmitterFunction>();
				if (cai) {
					cai.function = functions[idx];
					cai.reference = functions[idx];
				}

				go.transform.SetParent (m_Content.transform, false);

				idx++;
			}
			
			idx = 0;
			
			// Labels and colours are applied to the ChannelAssignItems found under the content,
			// and the panel's item list is replaced with them.
			ChannelAssignItem[] cais = m_Content.GetComponentsInChildren <ChannelAssignItem>();
			m_ChannelAssignItems.Clear();
			m_ChannelAssignItems.AddRange(cais);
			
			foreach (ChannelAssignItem cai in cais) {
				// Items beyond the function count keep their existing function and label, but are
				// still coloured and counted.
				if (idx < functions.Count) {
					cai.function = functions[idx];
					cai.reference = functions[idx];
				}
				
				if (idx < functions.Count) {
					cai.functionText.text = text[idx];
				}

				if ((idx % 2) == 0) {
					cai.bgImage.color = m_HighlightColour;
				}
				else {
					cai.bgImage.color = m_NormalColour;
				}
				
				idx ++;
			}
			
			RectTransform rt = m_Content.GetComponent<RectTransform>();
			if (rt) {
				// Each row gets 250 units of height. For example, 7 rows give a height of 1750.
				rt.sizeDelta = new Vector2(0, 250 * idx);
			}
		}
	}
}
