/*
 * Binds one named transmitter function to rows of the rx_map table, which it reads and writes
 * through ApplicationManager.ExecuteQuery, and drives the UI for assigning a joystick axis or
 * button to that function. Setup rebuilds the child TransmitterFunctionControl objects from the
 * row whose value matches the function and model type. It parses that row's cmap column either as
 * a plain integer or as JSON CMapData, and each controlData entry in the JSON becomes an extra
 * child. Assignment starts in OnInputAssignClick; each UpdateAssignment call then polls axes and
 * button bits until one triggers or the timer runs out, and UpdateSimChannel writes the result
 * back. isInitialising is held during Setup and SetReversed so the UI callbacks that check it
 * return without writing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Debug = UnityEngine.Debug;

namespace weldetro {
	public class TransmitterFunction : MonoBehaviour {
		/// <summary>
		/// Parent of the instantiated prefab copies; Setup destroys all of its children before
		/// rebuilding.
		/// </summary>
		[SerializeField]
		UnityEngine.GameObject	m_ChannelAssignControls;
		/// <summary>
		/// Copies whose root has no TransmitterFunctionControl component are not configured by
		/// Setup.
		/// </summary>
		[SerializeField]
		UnityEngine.GameObject	m_ChannelAssignControlPrefab;

		/// <summary>
		/// Its isOn state is the reverse flag, read by reversed and stored in the rx_map reverse
		/// column as "true" or "false".
		/// </summary>
		[SerializeField]
		SettingsSwitch		m_Reverse;
		[SerializeField]
		UnityEngine.UI.Text m_PositionText;
		[SerializeField]
		UnityEngine.UI.Image	m_BgImage;
		[SerializeField]
		UnityEngine.UI.Text m_FunctionText;
		[SerializeField]
		UnityEngine.UI.Button m_InputButton;
		[SerializeField]
		UnityEngine.UI.Text m_InputText;
		/// <summary>
		/// Awake and Start both fill these two fields from Util.hashInt of function and reference.
		/// </summary>
		[SerializeField]
		int m_FunctionHash;
		[SerializeField]
		int m_ReferenceHash;
		[SerializeField]
		Rewired.Player currentPlayer;

		public UnityEngine.UI.Text functionText {
			get {
				return m_FunctionText;
			}
			set {
				m_FunctionText = value;
			}
		}

		public UnityEngine.UI.Image bgImage {
			get {
				return m_BgImage;
			}
			set {
				m_BgImage = value;
			}

		}
		/// <summary>
		/// Each control's id is meant to equal its index here; OnClickAddChannelControl and Setup
		/// assign the count before adding, and OnDeleteChannelControl renumbers after removing.
		/// </summary>
		[SerializeField]
		List<TransmitterFunctionControl>	m_ChannelControls = new List<TransmitterFunctionControl>();

		public List<TransmitterFunctionControl> channelControls {
			get {
				return m_ChannelControls;
			}
			set {
				m_ChannelControls = value;
			}
		}

		public UnityEngine.UI.Text positionText {
			get {
				return m_PositionText;
			}
			set {
				m_PositionText = value;
			}
		}

		[SerializeField]
		json.CMapData m_CmapData = new json.CMapData();
		[SerializeField]
		bool m_IsButton;
		[SerializeField]
		bool m_ReverseSlider;
		[SerializeField]
		Model.ModelType	m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
		public Model.ModelType modelType { 
			get {
				return m_ModelType;
			}
			set {
				m_ModelType = value;
			}
		}

		public bool isButton { 
			get {
				return m_IsButton;
			}
			set {
				m_IsButton = value;
			}
		}
		[SerializeField]
		bool m_IsAxis = true;
		public bool isAxis {
			get {
				return m_IsAxis;
			}
			set {
				m_IsAxis = value;
			}
		}

		/// <summary>
		/// Button bitmasks where bit i is button i; UpdateAssignment XORs previous and current
		/// masks to find buttons that changed.
		/// </summary>
		[SerializeField]
		int m_PrevButtons;
		[SerializeField]
		int m_CurrentButtons;
		[SerializeField]
		int m_NumButtons;
		[SerializeField]
		bool m_IsTxFunction;

		public int prevButtons {
			get {
				return m_PrevButtons;
			}
			set {
				m_PrevButtons = value;
			}
		}

		public int currentButtons {
			get {
				return m_CurrentButtons;
			}
			set {
				m_CurrentButtons = value;
			}
		}

		public int numButtons {
			get {
				return m_NumButtons;
			}
			set {
				m_NumButtons = value;
			}
		}

		/// <summary>
		/// Loaded from the rx_map offset and multiplier columns with invariant culture, so "0.5"
		/// parses the same under any locale.
		/// </summary>
		[SerializeField]
		float m_Offset;
		public float offset {
			get {
				return m_Offset;
			}
			set {
				m_Offset = value;
			}
		}

		[SerializeField]
		float m_Multiplier = 1.0f;
		public float multiplier {
			get {
				return m_Multiplier;
			}
			set {
				m_Multiplier = value;
			}

		}


		[SerializeField]
		bool m_IsInitialising = false;
		

		public bool isInitialising {
			get {
				return m_IsInitialising;
			}
			set {
				m_IsInitialising = value;
			}
		}


		[SerializeField]
		string m_Function = string.Empty;
		[SerializeField]
		string m_Reference = string.Empty;

		public string function {
			get {
				return m_Function;
			}
			set {
				m_Function = value;
			}
		}


		public string reference {
			get {
				return m_Reference;
			}
			set {
				m_Reference = value;
			}
		}

		[SerializeField]
		string m_InputAssigned = string.Empty;
		/// <summary>
		/// The setter acts only on a real change, so setting the same value twice sends just one
		/// setAssigningInput plugin event.
		/// </summary>
		[SerializeField]
		[Tooltip("Use to know if the user is assigning input.")]
		bool m_IsAssigning = false;
		public bool isAssigning {
			get {
				return m_IsAssigning;
			}
			set {
				if (m_IsAssigning != value) { 
					m_IsAssigning = value;

					// Tell Unity we are assigning inputs.
					PluginEvent newEvent = new PluginEvent();
					newEvent.arg1 = m_IsAssigning == false ? "false" : "true";

					ApplicationManager.instance.SendPluginEvent(
						"setAssigningInput",
					newEvent);
				}
			}
		}

		public bool reversed {
			get {
				return m_Reverse.isOn;
			}
		}
		/// <summary>
		/// -1 means nothing is mapped; otherwise it is an axis or button index, depending on isAxis
		/// and isButton.
		/// </summary>
		[SerializeField]
		int m_CMap = -1;
		public int cmap {
			get {
				return m_CMap;
			}
			set {
				m_CMap = value;
			}
		}

		[SerializeField]
		int	m_Channel = -1;
		public int channel {
			get {
				return m_Channel;
			}
			set {
				m_Channel = value;
			}
		}

		[SerializeField]
		int m_ButtonIndex = 0;
		public int buttonIndex {
			get {
				return m_ButtonIndex;
			}
			set {
				m_ButtonIndex = value;
			}
		}
		[SerializeField, ColorPalette("PanelHighlight")]
		Color m_HighlightColour = new Color32(182, 124, 0, 255);
		[SerializeField, ColorPalette("PanelHighlight")]
		Color m_NormalColour = new Color32(77, 131, 37, 255);


		public Color32 highlightColour {
			get {
				return m_HighlightColour;
			}
			set {
				m_HighlightColour = value;
			}
		}
		public Color32 normalColour {
			get {
				return m_NormalColour;
			}
			set {
				m_NormalColour = value;
			}
		}

		[SerializeField]
		bool	m_Interactable = true;
		public bool interactable {
			get {
				return m_Interactable;
			}
			set {
				if (m_Interactable != value) { 
					m_Interactable = value;
					m_InputButton.interactable = m_Interactable;
				}
			}
		}

		/// <summary>
		/// Grows by Time.deltaTime on each UpdateAssignment call; Start forces the limit back to 10
		/// seconds whatever was serialized.
		/// </summary>
		[SerializeField]
		float m_AssignTime = 0.0f;
		[SerializeField]
		float m_MaxAssignTime = 10.0f;
		public float assignTime {
			get {
				return m_AssignTime;
			}
			set {
				m_AssignTime = value;
			}
		}

		public float maxAssignTime {
			get {
				return m_MaxAssignTime;
			}
			set {
				m_MaxAssignTime = value;
			}
		}

		public bool reverseSlider {
			get {
				return m_ReverseSlider;
			}
			set {
				m_ReverseSlider = value;
			}
		}

		/// <summary>
		/// Example: with assignTime 7.3 this returns 2.7, which UpdateAssignment shows as "Timeout:
		/// 2"; the result goes negative once time runs out.
		/// </summary>
		public float GetAssignTimeLeft() {
			return m_MaxAssignTime - m_AssignTime;
		}


		public bool	isTxFunction {
			get {
				return m_IsTxFunction;
			}
			set {
				m_IsTxFunction = value;
			}
		}
		public int functionHash {
			get {
				return m_FunctionHash;
			}
			set {
				m_FunctionHash = value;
			}
		}

		public int referenceHash {
			get {
				return m_ReferenceHash;
			}
			set {
				m_ReferenceHash = value;
			}
		}

		/// <summary>
		/// Doubles single quotes so the text can sit inside a quoted SQL literal, e.g. a'b becomes
		/// a''b; null is returned unchanged.
		/// </summary>
		static string SqlEscape(string text) {
			return text == null ? text : text.Replace("'", "''");
		}

		public void UpdateFunction() {
			foreach (TransmitterFunctionControl control in m_ChannelControls) {
				control.UpdateFunctionControl();
			}

		}
		void OnDisable() {
			SaveCmap();
		}

		/// <summary>
		/// Maps the model type to the rx_map type column value; any enum value not listed falls
		/// back to "heli".
		/// </summary>
		public string GetModelTypeAsString() {
			string type = "heli";
			switch (this.modelType) {
			case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
				type = "heli";
				break;
			case Model.ModelType.E_MODEL_TYPE_PLANE:
				type = "plane";
				break;
			case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
				type = "drone";
				break;
			case Model.ModelType.E_MODEL_TYPE_CAR:
				type = "car";
				break;
			case Model.ModelType.E_MODEL_TYPE_MISC:
				type = "misc";
				break;

			}
			return type;
		}

		public void SaveCmap() {
			try {
			} catch (Exception exc) {
				Debug.LogException(exc);
			}
		}

		/// <summary>
		/// Rebuilds the child controls from the database; the whole body is wrapped so an exception
		/// is logged and isInitialising is still cleared.
		/// </summary>
		public void Setup() {
			isInitialising = true;

			try {
				ApplicationManager appManager = ApplicationManager.instance;

				m_ChannelControls.Clear();
				Util.DestroyAllChildren(m_ChannelAssignControls);

				TransmitterFunctionControl firstControl = null;

				// Add set of controls.
				GameObject controlObj = null;
				// The first control is created before the query so that the row's channel and
				// mapping can be applied to it.
				controlObj = GameObject.Instantiate(m_ChannelAssignControlPrefab);
				if (controlObj) {
					TransmitterFunctionControl control = controlObj.GetComponent<TransmitterFunctionControl>();
					if (control) {
						control.owner = this;
						control.transform.SetParent(m_ChannelAssignControls.transform, false);
						m_ChannelControls.Add(control);

						firstControl = control;
					}


				}

				string type = GetModelTypeAsString();
				channel = -1;
				cmap = -1;

				// Each matching row overwrites the settings applied by the previous one, so the
				// last row returned decides the result.
				string cmd = "select * from rx_map WHERE value='" + SqlEscape(function) + "' AND type='" + type + "';";
				json.query query = appManager.ExecuteQuery(cmd);
				foreach (json.rows row in query.rows) {

					string value = Util.GetFieldValue(row, "reverse");
					if (m_Reverse) {
						m_Reverse.isOn = value == "true";
					}

					value = Util.GetFieldValue(row, "value");
					// A row marked "Unassigned" leaves the first control with channel and cmap
					// both at -1.
					if (value != "Unassigned") {

						value = Util.GetFieldValue(row, "channel");
						firstControl.channel = int.Parse(value);

						value = Util.GetFieldValue(row, "cmap");

						// A plain integer such as "3" is stored straight into m_CMap; anything
						// else is treated as JSON written by JsonUtility.ToJson of CMapData.
						if (!int.TryParse(value, out m_CMap)) {
							try {
								json.CMapData axisData = UnityEngine.JsonUtility.FromJson<json.CMapData>(value);

								firstControl.reverse = axisData.isReversed;
								firstControl.isToggleMode = axisData.isToggleMode;

								// An axis of -1 marks the mapping as a button, with the button
								// index used as cmap.
								if (axisData.axis != -1) {
									firstControl.cmap = axisData.axis;
									firstControl.isButton = false;
									firstControl.isAxis = true;
								} else {
									firstControl.cmap = axisData.button;
									firstControl.isButton = true;
									firstControl.isAxis = false;
								}
								

								firstControl.minValue = axisData.minRange;
								firstControl.maxValue = axisData.maxRange;

								// Each extra entry in controlData becomes another child control.
								// Its id is its index in m_ChannelControls; OnDeleteChannelControl
								// renumbers the rest.
								foreach (ChannelAssignControlData data in axisData.controlData) {
									// Add set of controls.
									GameObject controlCpy = GameObject.Instantiate(m_ChannelAssignControlPrefab);
									if (controlCpy) {
										TransmitterFunctionControl controlCpyFunc = controlCpy.GetComponent<TransmitterFunctionControl>();
										if (controlCpyFunc) {
											// The count before Add equals the index the new
											// control will occupy.
											controlCpyFunc.id = m_ChannelControls.Count;
											controlCpyFunc.owner = this;
											controlCpyFunc.reverse = data.isReversed;
											controlCpyFunc.isToggleMode = data.isToggleMode;

											if (data.axis != -1) {
												controlCpyFunc.cmap = data.axis;
												controlCpyFunc.isButton = false;
												controlCpyFunc.isAxis = true;
											} else {
												controlCpyFunc.cmap = data.button;
												controlCpyFunc.isButton = true;
												controlCpyFunc.isAxis = false;
											}
											controlCpyFunc.minValue = data.minRange;
											controlCpyFunc.maxValue = data.maxRange;
										}
										
										controlCpy.transform.SetParent(m_ChannelAssignControls.transform, false);
										m_ChannelControls.Add(controlCpyFunc);
									}
								}

							} catch (Exception exc) {
								Debug.LogException(exc);
							}
						} else {
							// The plain-integer form carries no range, so the first control gets
							// an axis mapping with the fixed range 0.8 to 1.0.
							firstControl.isButton = false;
							firstControl.isAxis = true;
							firstControl.minValue = 0.8f;
							firstControl.maxValue = 1.0f;
						}
						
						// float.Parse throws on a malformed value; the outer catch then logs it
						// and skips any remaining rows.
						value = Util.GetFieldValue(row, "offset");
						offset = float.Parse(value, CultureInfo.InvariantCulture);

						value = Util.GetFieldValue(row, "multiplier");
						multiplier = float.Parse(value, CultureInfo.InvariantCulture);

					} else {
						firstControl.channel = -1;
						firstControl.cmap = -1;
					}

				}

			} catch (Exception exc) {
				Debug.LogException(exc);
			}
			isInitialising = false;
		}

		/// <summary>
		/// Hashes are computed here so they exist before any other object's Start runs, and Start
		/// repeats the work.
		/// </summary>
		void Awake() {
			try {
				functionHash = Util.hashInt(this.function);
				referenceHash = Util.hashInt(this.reference);
			} catch (Exception exc) {
				Debug.LogException(exc);
			}
		}
		// Use this for initialization
		void Start() {
			try {
				functionHash = Util.hashInt(this.function);
				referenceHash = Util.hashInt(this.reference);

				maxAssignTime = 10.0f;
			} catch (Exception exc) {
				Debug.LogException(exc);
			}
		}



		/// <summary>
		/// A name's index plus one is its rx_map channel; the heli and plane lists differ only at
		/// indices 4 and 5.
		/// </summary>
		public static List<string>	spektrumChannelNames = new List<string>() 
			{ 
				"Throttle", 
				"Aileron", 
				"Elevator", 
				"Rudder", 
				"Gyro", 
				"Collective Pitch",
				"Aux2",
				"Aux3",
				"Normal",
				"IdleUp",
				"ThrottleHold"
			};

		public static List<string>	spektrumChannelPlaneNames = new List<string>() 
			{ 
				"Throttle", 
				"Aileron", 
				"Elevator", 
				"Rudder", 
				"Gear",
				"Flaps",
				"Aux2",
				"Aux3",
				"Normal",
				"IdleUp",
				"ThrottleHold"	
			};
		

		/// <summary>
		/// Looks up the component's own function name; drone, car and misc use the heli list. An
		/// unknown name gives -1, so callers that add one end up with channel 0. Example:
		/// "Elevator" gives 2, i.e. channel 3.
		/// </summary>
		public int GetSpektrumChannel(string function) {
			int index = 0;

			string type = GetModelTypeAsString();
			if (type == "heli") {
				index = spektrumChannelNames.IndexOf(this.function);
			} else if (type == "plane") {
				index = spektrumChannelPlaneNames.IndexOf(this.function);
			} else {
				index = spektrumChannelNames.IndexOf(this.function);
			}

			return index;
		}
		/// <summary>
		/// Sets the switch and stores the flag for this function's channel while isInitialising is
		/// held, so callbacks that check it do nothing.
		/// </summary>
		public void SetReversed(bool isReversed) {
			isInitialising = true;

			ApplicationManager appManager = ApplicationManager.instance;
			int dbChannel = GetSpektrumChannel(this.function) + 1;
			string type = GetModelTypeAsString();

			m_Reverse.isOn = isReversed;
			string value = isReversed == false ? "false" : "true";
			string cmd = "UPDATE rx_map SET reverse='" + value + "' WHERE channel='" + dbChannel + "' AND type = '" +type+"'";
			appManager.ExecuteQuery(cmd);
			isInitialising = false;
		}

		/// <summary>
		/// First marks every row of this type that holds the function as "Unassigned", then writes
		/// the function to its own channel, so at most one row of the type keeps it.
		/// </summary>
		public void ApplySettings() {
			ApplicationManager appManager = ApplicationManager.instance;
			string value = SqlEscape(this.function);
			string type = GetModelTypeAsString();
			int dbChannel = GetSpektrumChannel(this.function) + 1;

			int cmap = this.cmap;
			int dbCmap = cmap + 1;

			string cmd = "UPDATE rx_map SET value = 'Unassigned' WHERE value = '" + value + "' AND type = '" + type + "';";
			appManager.ExecuteQuery(cmd);

			cmd = "UPDATE rx_map SET value = '" + value + "' WHERE channel = '" + dbChannel + "' AND type = '" + type + "';";
			appManager.ExecuteQuery(cmd);

			// dbCmap - 1 equals cmap, so the column receives the plain integer form that Setup
			// parses with int.TryParse.
			cmd = "UPDATE rx_map SET cmap = '" + (dbCmap - 1) + "' WHERE channel = '" + dbChannel + "' AND type = '" + type + "'";
			appManager.ExecuteQuery(cmd);

			string _isReversed = m_Reverse.isOn == false ? "false" : "true";
			cmd = "UPDATE rx_map SET reverse='" + _isReversed + "' WHERE channel='" + dbChannel + "' AND type = '"+type+"'";
			appManager.ExecuteQuery(cmd);
		}

		/// <summary>
		/// GetModelTypeAsString returns only the five strings tested here, so arg1 is always set
		/// before the setAdapterMode event is sent.
		/// </summary>
		public void SetupTx() { 
			ApplicationManager appManager = ApplicationManager.instance;

			string type = GetModelTypeAsString();

			// Tell Unity the model type.
			PluginEvent setTxEvent = new PluginEvent();
			if (type == "heli") {
				setTxEvent.arg1 = "setTxDataHeli";
			} else if (type == "plane") {
				setTxEvent.arg1 = "setTxDataPlane";
			} else if (type == "drone") {
				setTxEvent.arg1 = "setTxDataDrone";
			} else if (type == "car") {
				setTxEvent.arg1 = "setTxDataCar";
			} else if (type == "misc") {
				setTxEvent.arg1 = "setTxDataMisc";
			}

			appManager.SendPluginEvent("setAdapterMode", setTxEvent);
		}

		/// <summary>
		/// Stores the current cmap for this function's channel as JSON, resends the adapter mode
		/// and reloads every InputAssignItem; errors are logged, not thrown.
		/// </summary>
		void UpdateSimChannel() {
			try {
				ApplicationManager appManager = ApplicationManager.instance;
				string value = SqlEscape(this.function);
				string type = GetModelTypeAsString();
				int dbChannel = GetSpektrumChannel(this.function) + 1;

				int cmap = this.cmap;
				int dbCmap = cmap + 1;

				json.CMapData cmapData = new json.CMapData();
				// Only one of button or axis receives cmap; the other keeps whatever CMapData sets
				// by default, which is how Setup tells the two apart.
				if (isButton) {
					cmapData.button = cmap;
				} else
					cmapData.axis = cmap;

				// The JSON is escaped because it is stored inside a quoted SQL literal.
				string strCmap = SqlEscape(UnityEngine.JsonUtility.ToJson(cmapData));

				// Check existence of SimChannel on Spektrum.
				string cmd = "select * from rx_map WHERE channel = '" + dbCmap + "' AND type = '" + type + "'";
				json.query queryRx = appManager.ExecuteQuery(cmd);

				// Check existence of Spektrum channel on SimChannel.
				cmd = "select * from rx_map WHERE value = '" + value + "' AND type = '" + type + "'";
				json.query querySim = appManager.ExecuteQuery(cmd);

				string firstRxFunction = string.Empty;
				int firstRxChannel = -1;

				string firstSimFunction = string.Empty;
				int firstSimChannel = -1;

				foreach (json.rows row in queryRx.rows) {
					firstRxFunction = Util.GetFieldValue(row, "value");

					string _channel = Util.GetFieldValue(row, "channel");
					firstRxChannel = int.Parse(_channel);
				}

				// Clear both values.
				cmd = "UPDATE rx_map SET value = 'Unassigned' WHERE value = '" + value + "' AND type = '" + type + "';";
				appManager.ExecuteQuery(cmd);

				cmd = "UPDATE rx_map SET value = '" + value + "' WHERE channel = '" + dbChannel + "' AND type = '" + type + "';";
				appManager.ExecuteQuery(cmd);

				foreach (json.rows row in querySim.rows) {
					firstSimFunction = Util.GetFieldValue(row, "value");

					string _channel = Util.GetFieldValue(row, "channel");
					firstSimChannel = int.Parse(_channel);
				}

				List<string> functions = new List<string> ();
				cmd = "select * from rx_map WHERE type = '" + type + "'  ORDER BY channel";
				json.query query = appManager.ExecuteQuery(cmd);
				foreach (json.rows row in query.rows) {
					string _value = Util.GetFieldValue (row, "value");
					functions.Add (_value);

				}

				cmd = "UPDATE rx_map SET cmap = '" + strCmap + "' WHERE channel = '" + dbChannel + "' AND type = '" + type + "'";
				appManager.ExecuteQuery(cmd);

				SetupTx();

				// Refresh all input assign items.
				InputAssignItem[] inputAssignItems = FindObjectsOfType<InputAssignItem>();
				foreach (InputAssignItem inputAssignItem in inputAssignItems) {
					inputAssignItem.Setup();
				}

			} catch (Exception exc) {
				Debug.LogException(exc);
			}

		}

		/// <summary>
		/// Each call adds one frame's time, shows a countdown once under 5 seconds remain, and at
		/// zero ends assignment without a mapping. Raw axes are checked first, then processed axes,
		/// then buttons; each later stage runs only if the earlier ones left isAssigning set.
		/// </summary>
		void UpdateAssignment() {
			try {
				ApplicationManager appManager = ApplicationManager.instance;
				WeldetroState state = appManager.weldetroState;
				WeldetroPlayerInputState playerInputState = state.playerInputState;

				assignTime += Time.deltaTime;

				float left = GetAssignTimeLeft();
				if (left < 5.0) {
					if (isAxis) {
						if (m_InputText) {
							m_InputText.text = "Timeout: " + (int)left;
						}
					} else {
						if (m_InputText) {
							m_InputText.text = "Timeout: " + (int)left;
						}
					}
				}




				if (left <= 0) {
					isAssigning = false;
					return;
				}
				// Check axis.
				if (isAssigning) {

					for (int i = 0; i < playerInputState.axisCount; i++) {
						float val = playerInputState.rawAxes[i];

						// The threshold is a magnitude above 0.5: a value of 0.6 or -0.7 assigns
						// axis i, while -0.4 does not.
						if (val > 0.5f || val < -0.5) {
							WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;

							if (weldetroInputManager) { 
								weldetroInputManager.UpdateInputMap();
							}
							cmap = i;
							isAssigning = false;
							isAxis = true;
							isButton = false;
							UpdateSimChannel();
							break;
						}
					}

				}

				// Check axis.
				if (isAssigning) {

					for (int i = 0; i < playerInputState.axisCount; i++) {
						float val = playerInputState.axes[i];

						if (val > 0.5f || val < -0.5) {
							WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;

							if (weldetroInputManager) { 
								weldetroInputManager.UpdateInputMap();
							}
							cmap = i;
							isAssigning = false;
							isAxis = true;
							isButton = false;
							UpdateSimChannel();
							break;
						}
					}

				}
				// Check buttons.
				if (isAssigning) {
					// Example: prev 0101 and current 0110 give changed 0011, where button 0 was
					// released and button 1 pressed. Both a press and a release assign. The loop
					// does not stop, so UpdateSimChannel runs for each changed bit and the highest
					// one below numButtons stays in cmap.
					int changed = prevButtons ^ currentButtons;
					for (int i = 0; i < numButtons; i++) {
						if ((changed >> i & 1) == 1) {

							if ((currentButtons >> i & 1) == 1) {
								// Trigger input field change.
								cmap = i;
								isAssigning = false;
								isAxis = false;
								isButton = true;
								UpdateSimChannel();
							} else {
								// Trigger input field change.
								cmap = i;
								isAssigning = false;
								isAxis = false;
								isButton = true;
								UpdateSimChannel();
							}
						} 
					}
				}
			} catch (Exception exc) {
				Debug.LogException(exc);
			}
		
		}


		/// <summary>
		/// Returns while isInitialising so changes to the switch made during Setup or SetReversed
		/// are not written back.
		/// </summary>
		public void OnReverseClick() {
			if (isInitialising) {
				return;
			}
			ApplicationManager appManager = ApplicationManager.instance;
			string type = GetModelTypeAsString();
			int dbChannel = GetSpektrumChannel(this.function) + 1;

			// Update reverse flag.
			string isReversed =  m_Reverse.isOn == false ? "false" : "true";
			string cmd = "UPDATE rx_map SET reverse='" + isReversed + "' WHERE channel='" + dbChannel + "' AND type = '"+type+"'";
			appManager.ExecuteQuery(cmd);

			SetupTx();
		}

		/// <summary>
		/// Restarts the timeout, gives the button its highlight colour and shows a prompt that
		/// matches the current mapping kind.
		/// </summary>
		public void OnInputAssignClick() {
			if (isInitialising) {
				return;
			}
			isAssigning = true;
			assignTime = 0.0f;
			if (m_InputButton) {
				ColorBlock colors = m_InputButton.colors;
				colors.normalColor = highlightColour;
				m_InputButton.colors = colors;
			}

			if (isAxis) {
				if (m_InputText) {
					m_InputText.text = "Move axis to assign";
				}
			} else {
				if (m_InputText) {
					m_InputText.text = "Press button to assign";
				}
			}
		}

		/// <summary>
		/// Cycles cmap through -1 to 7: from -1 it wraps to 7, and each step is written back
		/// immediately.
		/// </summary>
		public void OnPrevChannel() {
			m_CMap--;
			if (m_CMap < -1) {
				m_CMap = 7;
			}

			UpdateSimChannel();
		}

		/// <summary>
		/// From 7 this wraps to -1, which is the unmapped value.
		/// </summary>
		public void OnNextChannel() {
			m_CMap++;
			if (m_CMap > 7) {
				m_CMap = -1;
			}

			UpdateSimChannel();
		}

		/// <summary>
		/// New controls get an id equal to their index and are parented without keeping world
		/// position.
		/// </summary>
		public void OnClickAddChannelControl() {
			if (m_ChannelAssignControls) {
				GameObject controlObj = null;
				controlObj = GameObject.Instantiate(m_ChannelAssignControlPrefab);
				if (controlObj) {
					TransmitterFunctionControl control = controlObj.GetComponent<TransmitterFunctionControl>();
					if (control) {
						control.id = m_ChannelControls.Count;
						control.owner = this;
					}
					control.transform.SetParent(m_ChannelAssignControls.transform, false);
					m_ChannelControls.Add(control);
				}

				SaveCmap();
			}
		}


		/// <summary>
		/// Ignores an id past the end and never removes the last remaining control. A negative id
		/// makes the list indexer throw, which is caught and logged. The remaining controls are
		/// renumbered so each id matches its new index.
		/// </summary>
		public void OnDeleteChannelControl(int id) {
			try {
				if (id < m_ChannelControls.Count && m_ChannelControls.Count > 1) {
					TransmitterFunctionControl control = m_ChannelControls[id];

					m_ChannelControls.Remove(control);
					for (int i = 0; i < m_ChannelControls.Count; i++) {
						m_ChannelControls[i].id = i;
					}
					control.transform.SetParent(null);
					UnityEngine.Object.Destroy(control);
				}
			} catch (Exception exc) {
				Debug.LogException(exc);
			}
		}

		/// <summary>
		/// Sets every child control alike; IsKeyActive is true if at least one child is active and
		/// false for an empty list.
		/// </summary>
		public void SetKeyActive(bool active) {
			foreach (TransmitterFunctionControl control in m_ChannelControls) {
				control.IsKeyActive = active;
			}
		}
		public bool IsKeyActive() {
			foreach (TransmitterFunctionControl control in m_ChannelControls) {
				if (control.IsKeyActive) {
					return true;
				}
			}

			return false;
		}
	}
}
