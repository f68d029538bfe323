/*
 * Drives one row of an input-assignment screen, which binds a named control function for one model
 * type to a device axis or button and stores that binding in the rx_map table through
 * ApplicationManager.ExecuteQuery. Setup reads the row whose value column holds the function,
 * loads channel, cmap, reverse, offset and multiplier from it, and rebuilds the dropdown. The
 * change handlers write back through UpdateSimChannel, SetReversed, OnReverseClick or
 * ApplySettings, and most then save the transmitter profile. Update runs about fifteen times a
 * second, or every frame while assigning, to move the position slider and labels from the shared
 * player input state. While assigning it also polls for the first deflected axis. The
 * isInitialising flag is held during loads so the UI callbacks that check it return early instead
 * of writing back the values being loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using System.Collections.Generic;
using weldetro.json;
using Sirenix.OdinInspector;
using System;
using System.Globalization;
using System.Linq;

namespace weldetro
{
    public class InputAssignItem : MonoBehaviour
    {
        /// <summary>
        /// Toggle whose isOn is the reverse flag. Setup sets it on only when the row's reverse
        /// column is exactly "true", and the reverse handlers write its state back to the row.
        /// </summary>
        [SerializeField]
        private SettingsSwitch m_Reverse;
        [SerializeField]
        private Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
        [SerializeField]
        private Text m_PositionText;
        [SerializeField]
        private Slider m_PositionSlider;
        [SerializeField]
        private Text m_FunctionText;
        /// <summary>
        /// Function name matched against rx_map's value column; a row belongs to this item when its
        /// value equals this string for the same model type.
        /// </summary>
        [SerializeField]
        private string m_Function = string.Empty;
        [SerializeField]
        private string m_Reference = string.Empty;
        [SerializeField]
        private string m_InputAssigned = string.Empty;
        [SerializeField]
        private Button m_InputButton;
        [SerializeField]
        Dropdown m_InputDropDown;
        [SerializeField]
        private Text m_InputText;
        [SerializeField]
        private Image m_DownImage;
        [SerializeField]
        private Image m_UpImage;

        /// <summary>
        /// isButton and isAxis together decide how cmap is read: as an axis index, or as a bit in
        /// the button mask. Every write inside this class sets the two as an opposite pair.
        /// </summary>
        [SerializeField]
        bool m_IsButton = false;
        [SerializeField]
        bool m_IsAxis = true;

        /// <summary>
        /// Second sign flip, applied only to the displayed value on the axis paths in Update. When
        /// the reverse toggle is also on, the two flips cancel.
        /// </summary>
        [SerializeField]
        bool m_ReverseSlider = false;

        /// <summary>
        /// -1 means unbound; otherwise a zero-based axis index or button bit, chosen by isAxis and
        /// isButton. For axes it equals the dropdown option minus two and is shown as Channel
        /// cmap+1.
        /// </summary>
        [SerializeField]
        int m_CMap = -1;
        /// <summary>
        /// Channel column of the loaded row, or -1 when Setup found no assigned row. Setup selects
        /// a dropdown entry only when both this and cmap are set.
        /// </summary>
        [SerializeField]
        int m_Channel = -1;

        [SerializeField]
        int m_ButtonIndex = 0;

        /// <summary>
        /// Loaded by Setup from the row's offset column with the invariant culture, so "0.5" parses
        /// the same in every locale. It is reset to 0 when the matching row is Unassigned.
        /// </summary>
        [SerializeField]
        float m_Offset = 0.0f;

        /// <summary>
        /// Loaded from the multiplier column. Unlike offset, it keeps its previous value when the
        /// row is Unassigned or no row matches.
        /// </summary>
        [SerializeField]
        float m_Multiplier = 1.0f;

        /// <summary>
        /// Time.time before which Update skips its work, unless assigning. It is set to now plus
        /// 1/15 s after each pass.
        /// </summary>
        [ShowInInspector]
        float m_NextUpdateTime = 0.0f;

        [SerializeField]
        [Tooltip("Use to know if the user is assigning input.")]
        bool m_IsAssigning = false;

        public Image downImage
        {
            get { return m_DownImage; }
            set { m_DownImage = value; }
        }
        public Image upImage
        {
            get { return m_UpImage; }
            set { m_UpImage = value; }
        }
        public Model.ModelType modelType
        {
            get { return m_ModelType; }
            set { m_ModelType = value; }
        }
        public bool isButton
        {
            get { return m_IsButton; }
            set { m_IsButton = value; }
        }
        public bool isAxis
        {
            get { return m_IsAxis; }
            set { m_IsAxis = value; }
        }

        /// <summary>
        /// Button state copied from the player input state on each Update pass. It is read as a bit
        /// mask in which bit n is tested for button index n; prevButtons keeps the previous pass's
        /// mask.
        /// </summary>
        [SerializeField]
        int m_PrevButtons;
        [SerializeField]
        int m_CurrentButtons;
        [SerializeField]
        int m_NumButtons;

        public int prevButtons
        {
            get { return m_PrevButtons; }
            set { m_PrevButtons = value; }
        }
        public int currentButtons
        {
            get { return m_CurrentButtons; }
            set { m_CurrentButtons = value; }
        }
        public int numButtons
        {
            get { return m_NumButtons; }
            set { m_NumButtons = value; }
        }
        public float offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public float multiplier
        {
            get { return m_Multiplier; }
            set { m_Multiplier = value; }
        }

        [SerializeField]
        bool m_IsInitialising = false;

        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        public string function
        {
            get
            {
                return m_Function;
            }
            set
            {
                m_Function = value;
            }
        }

        public string reference
        {
            get
            {
                return m_Reference;
            }
            set
            {
                m_Reference = value;
            }
        }

        /// <summary>
        /// The setter sends the setAssigningInput plugin event, with arg1 "true" or "false", only
        /// when the value actually changes, so setting the same value again sends nothing.
        /// </summary>
        public bool isAssigning
        {
            get
            {
                return m_IsAssigning;
            }
            set
            {
                if (m_IsAssigning != value)
                {
                    m_IsAssigning = value;
                    PluginEvent pluginEvent = new PluginEvent();
                    pluginEvent.arg1 = m_IsAssigning ? "true" : "false";
                    ApplicationManager.instance.SendPluginEvent("setAssigningInput", pluginEvent);
                }
            }
        }

        /// <summary>
        /// Reads the toggle directly, so it reflects the UI state even before that state is written
        /// to rx_map.
        /// </summary>
        public bool reversed
        {
            get { return m_Reverse.isOn; }
        }

        /// <summary>
        /// Time.time at which the current assignment started, written only through the assignTime
        /// setter; GetAssignTimeLeft measures the window from it.
        /// </summary>
        [SerializeField]
        float m_AssignTime = 0;

        public int cmap
        {
            get { return m_CMap; }
            set { m_CMap = value; }
        }
        public int channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }
        public int buttonIndex
        {
            get { return m_ButtonIndex; }
            set { m_ButtonIndex = value; }
        }

        /// <summary>
        /// Input button's normal colour while assigning (highlight) and otherwise (normal). Update
        /// reapplies the normal colour on every pass while not assigning.
        /// </summary>
        [SerializeField]
        private Color32 m_HighlightColour = new Color32(182, 124, 0, 255);
        [SerializeField]
        private Color32 m_NormalColour = new Color32(77, 131, 37, 255);

        public Color32 highlightColour
        {
            get { return m_HighlightColour; }
            set { m_HighlightColour = value; }
        }

        public Color32 normalColour
        {
            get { return m_NormalColour; }
            set { m_NormalColour = value; }
        }

        [SerializeField]
        private bool m_Interactable = true;

        public bool interactable
        {
            get
            {
                return m_Interactable;
            }
            // Pushes the value to the input button only on a real change. m_InputButton must be
            // assigned by then, since it is not null-checked here.
            set
            {
                if (m_Interactable != value)
                {
                    m_Interactable = value;
                    m_InputButton.interactable = m_Interactable;
                }
            }
        }

        public float assignTime
        {
            set { m_AssignTime = value; }
        }

        /// <summary>
        /// Length in seconds of the auto-detect window. Start sets it back to 10 regardless of the
        /// serialized value.
        /// </summary>
        [SerializeField]
        float m_MaxAssignTime = 10.0f;

        public float maxAssignTime
        {
            get { return m_MaxAssignTime; }
            set { m_MaxAssignTime = value; }
        }

        public bool reverseSlider
        {
            get
            {
                return m_ReverseSlider;
            }
            set
            {
                m_ReverseSlider = value;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// Pilot's becomes Pilot''s. Null passes through as null, which then concatenates as an
        /// empty string.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Seconds until the window ends, computed as start plus window minus now, and negative
        /// once expired. Example: started at 100, window 10, now 104 gives 6.
        /// </summary>
        public float GetAssignTimeLeft()
        {
            float assignTime = m_AssignTime + m_MaxAssignTime;
            return assignTime - Time.time;
        }

        /// <summary>
        /// Reloads from the database each time the object is enabled, so the row shows the current
        /// binding when its panel is shown again.
        /// </summary>
        void OnEnable()
        {
            Setup();
        }

        void OnBecameVisible()
        {
            Setup();
        }

        /// <summary>
        /// Rebuilds the item's state from rx_map and repopulates the dropdown. channel and cmap are
        /// reset first, so an item with no matching row ends up unbound. If several rows match, the
        /// last one read wins. Any exception is logged, and isInitialising is still cleared
        /// afterwards.
        /// </summary>
        public void Setup()
        {
            isInitialising = true;
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                Transmitter transmitter = Transmitter.instance;
                string modelTypeAsString = transmitter.GetModelTypeAsString(modelType);
                channel = -1;
                cmap = -1;

                // Selects rows whose value is this function for this model type. Both strings are
                // escaped because they are placed inside quotes.
                string query = "select * from rx_map WHERE value='" + EscapeSql(function) + "' AND type='" + EscapeSql(modelTypeAsString) + "';";
                query queryResult = app.ExecuteQuery(query);
                foreach (rows row in queryResult.rows)
                {
                    string s = Util.GetFieldValue(row, "reverse");
                    m_Reverse.isOn = s == "true";
                    s = Util.GetFieldValue(row, "value");
                    // A row whose value reads Unassigned clears the channel, cmap and offset; any
                    // other row loads the channel, cmap and scaling.
                    if (s != "Unassigned")
                    {
                        s = Util.GetFieldValue(row, "channel");
                        channel = int.Parse(s);
                        s = Util.GetFieldValue(row, "cmap");
                        int result;
                        // The cmap column holds either a plain integer, read as an axis index, or
                        // CMapData JSON. In the JSON an axis other than -1 takes priority;
                        // otherwise the button index is used. Example: {"axis":-1,"button":4}
                        // gives cmap 4 with isButton set.
                        if (!int.TryParse(s, out result))
                        {
                            result = -1;
                            try
                            {
                                CMapData cMapData = JsonUtility.FromJson<CMapData>(s);
                                
                                if (cMapData.axis != -1)
                                {
                                    result = cMapData.axis;
                                    isButton = false;
                                    isAxis = true;
                                }
                                else
                                {
                                    result = cMapData.button;
                                    isButton = true;
                                    isAxis = false;
                                }
                            }
                            catch (System.Exception e)
                            {
                                // A parse failure leaves result at -1, so the row shows as
                                // unbound.
                                Debug.LogException(e);
                            }
                            
                        }
                        else
                        {
                            isButton = false;
                            isAxis = true;
                        }
                        cmap = result;

                        s = Util.GetFieldValue(row, "offset");
                        offset = float.Parse(s, CultureInfo.InvariantCulture);

                        s = Util.GetFieldValue(row, "multiplier");
                        multiplier = float.Parse(s, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        channel = -1;
                        cmap = -1;
                        offset = 0.0f;
                    }
                }

                WeldetroInputManager sim = WeldetroInputManager.instance;
                {
                    // Axis count for the dropdown, capped at 32. A count of 0 is replaced by 12,
                    // so the list still offers twelve axis entries.
                    int numAxes = sim.GetNumAxes();
                    if (numAxes > 32)
                    {
                        numAxes = 32;
                    }
                    if (numAxes == 0)
                    {
                        numAxes = 12;
                    }

                    int numButtons = 0;
                    if (m_InputDropDown)
                    {
                        m_InputDropDown.options.Clear();

                        // Option layout: 0 is None, 1 is Auto Detect, and 2 onward are Axis 1 to
                        // Axis numAxes, so an axis cmap maps to option cmap+2. Example: cmap 3 on
                        // an assigned channel selects option 5, Axis 4. With no binding the
                        // selection stays at 0.
                        int optionToSetAfter = 0;

                        m_InputDropDown.options.Add(new Dropdown.OptionData("None"));
                        m_InputDropDown.options.Add(new Dropdown.OptionData("Auto Detect"));
                        if (channel != -1 && cmap != -1)
                        {
                            optionToSetAfter = cmap + 2;
                        }
                        // For a button, the index is placed after all the axis entries.
                        if(isButton && cmap != -1)
                        {
                            optionToSetAfter = cmap + 2 + numAxes;
                        }

                        for (int i = 0; i < numAxes; i++)
                        {
                            string s = "Axis " + (i + 1);
                            m_InputDropDown.options.Add(new Dropdown.OptionData(s));
                        }

                        for (int i = 0; i < numButtons; i++)
                        {
                            string s = "Button " + (i + 1);
                            m_InputDropDown.options.Add(new Dropdown.OptionData(s));
                        }
                       
                        m_InputDropDown.value = optionToSetAfter;
                        m_InputDropDown.RefreshShownValue();
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            // Cleared after the try, so a failed load does not leave the change handlers blocked.
            isInitialising = false;
        }
        /// <summary>
        /// Handler for Transmitter.transmitterMapUpdate. It reloads this item from the database,
        /// then saves the current profile if a transmitter exists.
        /// </summary>
        void OnMapUpdate()
        {
            Setup();
            Transmitter transmitter = Transmitter.instance;
            if (transmitter)
            {
                transmitter.SaveCurrentProfile();
            }
        }
        /// <summary>
        /// Every item that has started adds its own handler to the static event, so one map update
        /// triggers a reload and a profile save per item.
        /// </summary>
        void Start()
        {
            maxAssignTime = 10.0f;
            Transmitter.transmitterMapUpdate += OnMapUpdate;
        }

        /// <summary>
        /// Sets the toggle and writes the reverse column for this function's channel row.
        /// isInitialising is held around the change, so OnReverseClick returns early if the toggle
        /// change calls it and does not write a second time. Rows are keyed by GetSpektrumChannel's
        /// index plus one; for example, index 2 updates channel '3'.
        /// </summary>
        public void SetReversed(bool isReversed)
        {
            isInitialising = true;
            ApplicationManager app = ApplicationManager.instance;
            Transmitter transmitter = Transmitter.instance;
            int spektrumChannel = transmitter.GetSpektrumChannel(function, modelType) + 1;
            string modelTypeAsString = transmitter.GetModelTypeAsString(modelType);
            m_Reverse.isOn = isReversed;
            string reverse = isReversed ? "true" : "false";
            string query = "UPDATE rx_map SET reverse='" + reverse + "' WHERE channel='" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
            app.ExecuteQuery(query);
            isInitialising = false;
        }

        /// <summary>
        /// Writes the whole binding for this item. The function is first removed from any row of
        /// this type that holds it, then placed on its channel's row, so afterwards it sits on one
        /// row. cmap and reverse are then written to that same row, found by channel.
        /// </summary>
        public void ApplySettings()
        {
            ApplicationManager app = ApplicationManager.instance;
            Transmitter transmitter = Transmitter.instance;
            string function = this.function;
            string modelTypeAsString = transmitter.GetModelTypeAsString(modelType);
            int spektrumChannel = transmitter.GetSpektrumChannel(function, modelType) + 1;
            int control_map = this.cmap + 1;

            string query = "UPDATE rx_map SET value = 'Unassigned' WHERE value = '" + EscapeSql(function) + "' AND type = '" + EscapeSql(modelTypeAsString) + "';";
            app.ExecuteQuery(query);

            query = "UPDATE rx_map SET value = '" + EscapeSql(function) + "' WHERE channel = '" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "';";
            app.ExecuteQuery(query);
            // control_map - 1 is just this.cmap. It is stored as CMapData JSON, as UpdateSimChannel
            // stores it, so Setup reads a button back as a button.
            CMapData cMapData = new CMapData();
            if (isButton)
            {
                cMapData.button = control_map - 1;
            }
            else
            {
                cMapData.axis = control_map - 1;
            }
            query = "UPDATE rx_map SET cmap = '" + EscapeSql(JsonUtility.ToJson(cMapData)) + "' WHERE channel = '" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
            app.ExecuteQuery(query);
            // Reverse is taken from the toggle's current state, not from a stored field.
            string reverse = m_Reverse.isOn ? "true" : "false";
            query = "UPDATE rx_map SET reverse='" + reverse + "' WHERE channel='" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
            app.ExecuteQuery(query);
        }

        /// <summary>
        /// Sends setAdapterMode with an arg1 chosen by model type. A type string other than the
        /// five listed sends the event with arg1 left at PluginEvent's initial value.
        /// </summary>
        public void SetupTx()
        {
            ApplicationManager app = ApplicationManager.instance;
            Transmitter transmitter = Transmitter.instance;
            string modelTypeAsString = transmitter.GetModelTypeAsString(modelType);

            PluginEvent pluginEvent = new PluginEvent();
            if (modelTypeAsString == "heli")
            {
                pluginEvent.arg1 = "setTxDataHeli";
            }
            else if (modelTypeAsString == "plane")
            {
                pluginEvent.arg1 = "setTxDataPlane";
            }
            else if (modelTypeAsString == "drone")
            {
                pluginEvent.arg1 = "setTxDataDrone";
            }
            else if (modelTypeAsString == "car")
            {
                pluginEvent.arg1 = "setTxDataCar";
            }
            else if (modelTypeAsString == "misc")
            {
                pluginEvent.arg1 = "setTxDataMisc";
            }
            app.SendPluginEvent("setAdapterMode", pluginEvent);
        }

        /// <summary>
        /// Saves the current cmap as this function's binding, then refreshes the screen. It moves
        /// the function to its own channel row, writes the CMapData JSON to that row, resends the
        /// adapter mode, and reloads every active InputAssignItem so rows that gained or lost a
        /// function update their display. Errors are logged, not rethrown.
        /// </summary>
        void UpdateSimChannel()
        {
            try
            {
                // This is called when the user sets a control map.
                ApplicationManager app = ApplicationManager.instance;
                Transmitter transmitter = Transmitter.instance;

                string function = this.function;
                string modelTypeAsString = transmitter.GetModelTypeAsString(modelType);
                int spektrumChannel = transmitter.GetSpektrumChannel(function, modelType) + 1;
                int control_map = this.cmap + 1;

                // The unused side is set to -1, which is how Setup tells axis from button.
                // Example: axis 2 becomes {"axis":2,"button":-1}.
                CMapData cMapData = new CMapData();
                if (isButton)
                {
                    cMapData.axis = -1;
                    cMapData.button = this.cmap;
                }
                else
                {
                    cMapData.axis = this.cmap;
                    cMapData.button = -1;
                }

                string cmap = JsonUtility.ToJson(cMapData);

                string query = "UPDATE rx_map SET cmap='" + EscapeSql(cmap) + "' WHERE value='" + EscapeSql(function) + "';";

                query = "select * from rx_map WHERE channel = '" + control_map + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
                query targetChannelQuery = app.ExecuteQuery(query);

                // Get this current function name mapped to this spektrum channel
                query = "select * from rx_map WHERE value = '" + EscapeSql(function) + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
                query currentChannelQuery = app.ExecuteQuery(query);

                string targetConfig = string.Empty;
                int targetConfigSpk = -1;
                int targetConfigCmap = -1;

                string currentConfig = string.Empty;
                int currentConfigSpk = -1;

                foreach (rows row in targetChannelQuery.rows)
                {
                    targetConfig = Util.GetFieldValue(row, "value");
                    string s = Util.GetFieldValue(row, "channel");
                    targetConfigSpk = int.Parse(s);
                }

                // Clears the function from any row of this type that held it before claiming the
                // target row; without this step the function could appear on two channels.
                query = "UPDATE rx_map SET value = 'Unassigned' WHERE value = '" + EscapeSql(function) + "' AND type = '" + EscapeSql(modelTypeAsString) + "';";
                app.ExecuteQuery(query);

                query = "UPDATE rx_map SET value = '" + EscapeSql(function) + "' WHERE channel = '" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "';";
                app.ExecuteQuery(query);

                foreach (rows row in currentChannelQuery.rows)
                {
                    currentConfig = Util.GetFieldValue(row, "value");
                    string s = Util.GetFieldValue(row, "channel");
                    currentConfigSpk = int.Parse(s);
                }

                List<string> lstMapDBVal = new List<string>();

                query = "select * from rx_map WHERE type = '" + EscapeSql(modelTypeAsString) + "'" + "  ORDER BY channel";
                {
                    query mapDBQuery = app.ExecuteQuery(query);
                    foreach (rows row in mapDBQuery.rows)
                    {
                        string s = Util.GetFieldValue(row, "value");
                        lstMapDBVal.Add(s);
                    }
                }

                int functionIndex = lstMapDBVal.IndexOf(function) + 1;

                // The cmap JSON is written after the row has been claimed, and is keyed by channel
                // rather than by value.
                query = "UPDATE rx_map SET cmap = '" + EscapeSql(cmap) + "' WHERE channel = '" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
                app.ExecuteQuery(query);

                SetupTx();

                // FindObjectsOfType returns only active objects, so items on inactive panels pick
                // up the change later through OnEnable.
                InputAssignItem[] items = FindObjectsOfType<InputAssignItem>();
                foreach (InputAssignItem item in items)
                {
                    item.Setup();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            
        }

        /// <summary>
        /// One polling step of auto-detect, called from Update while assigning. It ends assignment
        /// when the window expires and shows a countdown in the last five seconds. Otherwise it
        /// takes the first axis whose value passes 0.5 in either direction as the new cmap and
        /// saves it through UpdateSimChannel. Buttons are not detected here.
        /// </summary>
        void UpdateAssignment()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                WeldetroState weldetroState = app.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;
                UIManager uiManager = UIManager.instance;
                float timeLeft = GetAssignTimeLeft();
                if (timeLeft <= 0.0f)
                {
                    uiManager.HideMessageBox();
                    isAssigning = false;
                    return;
                }

                // Shows the whole seconds left, truncated; for example, 3.7 s left shows Timeout:
                // 3. The message is re-shown on every frame of the last five seconds.
                if (timeLeft < 5.0f)
                {
                    int timeOut = (int)(timeLeft);
                    uiManager.ShowMessageBox("Timeout: " + timeOut, 5.0f);
                }

                if (isAssigning == true)
                {
                    // Raw axes are scanned first. The processed axes below are checked only when
                    // no raw axis crossed the threshold, because a hit clears isAssigning.
                    for (int i = 0; i < playerInputState.axisCount; i++)
                    {
                        float value = playerInputState.rawAxes[i];
                        if (value > 0.5f || value < -0.5f)
                        {
                            WeldetroInputManager sim = WeldetroInputManager.instance;
                            if (sim)
                            {
                                // Refreshes the input manager's map before the binding is saved.
                                sim.UpdateInputMap();
                            }
                            uiManager.HideMessageBox();
                            // i becomes the zero-based axis index; axis 3 later shows as Channel 4
                            // and matches dropdown option 5.
                            cmap = i;
                            isAssigning = false;
                            isAxis = true;
                            isButton = false;
                            UpdateSimChannel();

                            break;
                        }
                    }
                }

                if (isAssigning == true)
                {
                    for (int i = 0; i < playerInputState.axisCount; i++)
                    {
                        float value = playerInputState.axes[i];
                        if (value > 0.5f || value < -0.5f)
                        {
                            WeldetroInputManager sim = WeldetroInputManager.instance;
                            if (sim)
                            {
                                sim.UpdateInputMap();
                            }

                            uiManager.HideMessageBox();
                            cmap = i;
                            isAssigning = false;
                            isAxis = true;
                            isButton = false;
                            UpdateSimChannel();
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            
        }

        /// <summary>
        /// Runs about 15 passes per second, or every frame while assigning. Each pass copies the
        /// button mask and either steps auto-detect or restores the input button colour. It then
        /// computes the slider value for the current binding and refreshes the position and input
        /// labels. Exceptions are logged so one bad pass does not stop later ones.
        /// </summary>
        void Update()
        {
            try
            {
                if (m_NextUpdateTime < Time.time || isAssigning == true)
                {
                    ApplicationManager app = ApplicationManager.instance;
                    Transmitter transmitter = Transmitter.instance;
                    WeldetroState weldetroState = app.weldetroState;
                    WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                    prevButtons = currentButtons;
                    currentButtons = playerInputState.buttonValues;
                    numButtons = playerInputState.numButtons;

                    if (isAssigning == true)
                    {
                        UpdateAssignment();
                    }
                    else if (m_InputButton)
                    {
                        // Restores the normal colour on every pass while not assigning, which
                        // undoes the highlight once assignment ends, including by timeout.
                        var colors = m_InputButton.colors;
                        colors.normalColor = normalColour;
                        m_InputButton.colors = colors;
                    }
                    float sliderValue = 0.0f;

                    int chIndex = cmap;
                    int spektrum = channel - 1;
                    // Index into playerInputState.functions for this function. An out-of-range
                    // index leaves the axis path's value at 0 unless the raw-axis case below
                    // applies.
                    spektrum = transmitter.GetSpektrumChannel(function, modelType);

                    if (isAxis == true && isButton == true)
                    {
                        if (spektrum >= 0 && spektrum < playerInputState.functions.Length)
                        {

                            float value = playerInputState.functions[spektrum];
                            if (m_Reverse.isOn)
                            {
                                value *= -1.0f;
                            }

                            if (reverseSlider == true)
                            {
                                value *= -1.0f;
                            }
                            sliderValue = value;
                        }
                        else
                        {
                            // Is button is index value here not spek ch
                            bool isOn = (currentButtons >> chIndex & 1) == 1 ? true : false;
                            float value = isOn == true ? 0.5f + 0.3f : 0.0f;
                            if (m_Reverse.isOn)
                            {
                                value *= -1.0f;
                            }
                            sliderValue = value;
                        }
                    }

                    // For an axis, the slider shows the function's output, flipped once by the
                    // reverse toggle and once more by reverseSlider.
                    if (isAxis == true)
                    {
                        if (spektrum >= 0 && spektrum < playerInputState.functions.Length)
                        {
                            float value = playerInputState.functions[spektrum];
                            if (m_Reverse.isOn)
                            {
                                value *= -1.0f;
                            }
                            if (reverseSlider == true)
                            {
                                value *= -1.0f;
                            }
                            sliderValue = value;
                        }

                        // These three function names show the raw axis at cmap instead of the
                        // function output.
                        if (function == "Normal" || function == "IdleUp" || function == "ThrottleHold")
                        {
                            // Is axis is index value here not spek ch
                            if (chIndex >= 0 && chIndex < playerInputState.rawAxes.Length)
                            {
                                float value = playerInputState.rawAxes[chIndex];
                                if (m_Reverse.isOn)
                                {
                                    value *= -1.0f;
                                }
                                if (reverseSlider == true)
                                {
                                    value *= -1.0f;
                                }
                                    
                                sliderValue = value;
                            }
                        }
                    }
                    else if (isButton == true)
                    {
                        // cmap is index value here not spek ch
                        bool isOn = (currentButtons >> chIndex & 1) == 1 ? true : false;
                        // A pressed button shows 0.8 (0.5 + 0.3), negated when reversed; a
                        // released button shows 0. Example: mask 0b0100 with cmap 2 tests bit 2,
                        // which is set.
                        float value = isOn == true ? 0.5f + 0.3f : 0.0f;
                        if (m_Reverse.isOn)
                        {
                            value *= -1.0f;
                        }
                        sliderValue = value;
                    }

                    // An unbound item shows 0 whatever the paths above produced.
                    if (cmap == -1)
                    {
                        sliderValue = 0.0f;
                    }

                    if (m_PositionSlider)
                    {
                        m_PositionSlider.value = sliderValue;
                    }
                    if (m_PositionText)
                    {
                        // The label scales the slider value by 125 and truncates, so 0.8 shows 100
                        // and -1 shows -125.
                        m_PositionText.text = ((int)(sliderValue * 125.0f)).ToString();
                    }

                    // Axes show the one-based Channel cmap+1, while buttons show cmap unchanged,
                    // so button index 2 reads Button 2. A cmap of -1 shows Not Assigned.
                    if (isAssigning == false && m_InputText)
                    {
                        if (cmap >= 0)
                        {
                            if (isAxis)
                            {
                                m_InputText.text = "Channel " + (cmap + 1);
                            }
                            else if (isButton)
                            {
                                m_InputText.text = "Button " + cmap;
                            }
                            else
                            {
                                m_InputText.text = "Channel " + (cmap + 1);
                            }
                        }
                        else
                        {
                            m_InputText.text = "Not Assigned";
                        }
                    }

                    m_NextUpdateTime = Time.time + 1.0f / 15.0f; // Approx 15 times per second
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Writes the toggle's current state to the reverse column of this function's channel row,
        /// then resends the adapter mode and saves the profile. It returns early during Setup or
        /// SetReversed, so a value being loaded is not written back.
        /// </summary>
        public void OnReverseClick()
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }
                ApplicationManager app = ApplicationManager.instance;
                Transmitter transmitter = Transmitter.instance;

                string function = this.function;
                string modelTypeAsString = transmitter.GetModelTypeAsString(modelType);
                int spektrumChannel = transmitter.GetSpektrumChannel(function, modelType) + 1;
                int control_map = this.cmap + 1;

                string reverse = m_Reverse.isOn ? "true" : "false";
                string query = "UPDATE rx_map SET reverse='" + reverse + "' WHERE channel='" + spektrumChannel + "' AND type = '" + EscapeSql(modelTypeAsString) + "'";
                app.ExecuteQuery(query);

                SetupTx();
                transmitter.SaveCurrentProfile();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Starts the auto-detect window. Setting isAssigning notifies the plugin, assignTime
        /// starts the countdown that GetAssignTimeLeft measures, and the button stays highlighted
        /// until Update restores it after assignment ends. The profile is saved now, before any
        /// axis is detected.
        /// </summary>
        public void OnInputAssignClick()
        {
            if (isInitialising)
            {
                return;
            }
            ApplicationManager app = ApplicationManager.instance;
            isAssigning = true;
            assignTime = Time.time;

            if (m_InputButton)
            {
                var colors = m_InputButton.colors;
                colors.normalColor = highlightColour;
                m_InputButton.colors = colors;
            }

            Transmitter transmitter = Transmitter.instance;
            if (transmitter)
            {
                transmitter.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Steps cmap down through the range -1 to 7 and treats the result as an axis. Example: 0
        /// goes to -1 (unbound), and -1 wraps to 7.
        /// </summary>
        public void OnPrevChannel()
        {
            try
            {
                cmap -= 1;
                if (cmap < -1)
                {
                    cmap = 7;
                }
                isAxis = true;
                isButton = false;
                UpdateSimChannel();

                Transmitter transmitter = Transmitter.instance;
                if (transmitter)
                {
                    transmitter.SaveCurrentProfile();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Steps cmap up, wrapping 7 back to -1, so the cycle runs unbound, then axes 0 to 7.
        /// </summary>
        public void OnNextChannel()
        {
            try
            {
                cmap += 1;
                if (cmap > 7)
                {
                    cmap = -1;
                }
                isAxis = true;
                isButton = false;
                UpdateSimChannel();

                Transmitter transmitter = Transmitter.instance;
                if (transmitter)
                {
                    transmitter.SaveCurrentProfile();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public string GetModelTypeAsString()
        {
            Transmitter transmitter = Transmitter.instance;
            return transmitter.GetModelTypeAsString(modelType);
        }

        /// <summary>
        /// Null-checked, so items without a label text accept the call.
        /// </summary>
        public void SetLabelText(string val)
        {
            if (m_FunctionText)
            {
                m_FunctionText.text = val;
            }
        }

        /// <summary>
        /// Reads the dropdown's own value rather than the val argument. Options 2 and up bind axis
        /// option minus two, and option 0 unbinds with cmap -1; both are saved and the profile
        /// stored. Option 1 starts auto-detect as OnInputAssignClick does, then shows a prompt with
        /// a duration argument of 2.
        /// </summary>
        public void OnDropDown(int val)
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }
                int option = m_InputDropDown.value;
                // Values set by Setup are ignored above, so loading does not write the binding
                // back through UpdateSimChannel.
                if (option >= 2)
                {
                    // Example: option 5 (Axis 4) stores cmap 3.
                    cmap = option - 2;
                    isAxis = true;
                    isButton = false;
                    UpdateSimChannel();

                    Transmitter transmitter = Transmitter.instance;
                    if (transmitter)
                    {
                        transmitter.SaveCurrentProfile();
                    }
                }
                else if (option == 0)
                {
                    cmap = -1;
                    isAxis = true;
                    isButton = false;
                    UpdateSimChannel();

                    Transmitter transmitter = Transmitter.instance;
                    if (transmitter)
                    {
                        transmitter.SaveCurrentProfile();
                    }
                }
                else if (option == 1)
                {
                    if (isInitialising)
                    {
                        return;
                    }
                    ApplicationManager app = ApplicationManager.instance;
                    isAssigning = true;
                    assignTime = Time.time;

                    if (m_InputButton)
                    {
                        var colors = m_InputButton.colors;
                        colors.normalColor = highlightColour;
                        m_InputButton.colors = colors;
                    }

                    Transmitter transmitter = Transmitter.instance;
                    if (transmitter)
                    {
                        transmitter.SaveCurrentProfile();
                    }

                    UIManager.instance.ShowInformation("Move desired axis.", 2);
                }

            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
