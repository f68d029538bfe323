/*
 * Binds one named receiver function, such as "Throttle", to a controller axis or button, and keeps
 * that binding in the rx_map table through ApplicationManager.ExecuteQuery, keyed by the function
 * name and a model-type string. Setup reads the matching rows, restores the reverse switch and the
 * input index, and rebuilds the ChannelAssignControl rows under a container from the JSON stored
 * in the cmap column. OnInputAssignClick starts a timed capture; Update then polls the shared
 * player input state every frame, and UpdateAssignment takes the first axis or button that moves.
 * UpdateSimChannel writes the result, sends the adapter-mode plugin event and re-runs Setup on
 * every InputAssignItem in the scene. The isInitialising flag is raised while Setup or SetReversed
 * changes the UI, so the click handlers ignore events caused by that code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;
using Sirenix.OdinInspector;
using Rewired;

namespace weldetro
{
    public class ChannelAssignItem : MonoBehaviour
    {
        /// <summary>
        /// Container whose child ChannelAssignControl components are gathered in Setup; new
        /// controls from the prefab are parented under it.
        /// </summary>
        [SerializeField]
        GameObject m_ChannelAssignControls;
        [SerializeField]
        GameObject m_ChannelAssignControlPrefab;
        [SerializeField]
        SettingsSwitch m_Reverse;
        [SerializeField]
        UnityEngine.UI.Text m_PositionText;

        [SerializeField]
        UnityEngine.UI.Image m_BgImage;

        [SerializeField]
        UnityEngine.UI.Text m_FunctionText;

        [SerializeField]
        UnityEngine.UI.Button m_InputButton;

        [SerializeField]
        UnityEngine.UI.Text m_InputText;

        /// <summary>
        /// Filled from Util.hashInt(function) in both Awake and Start.
        /// </summary>
        [SerializeField]
        int m_FunctionHash;

        /// <summary>
        /// Filled from Util.hashInt(reference) in both Awake and Start.
        /// </summary>
        [SerializeField]
        int m_ReferenceHash;

        [SerializeField]
        bool m_IsButton;
        
        /// <summary>
        /// When true, Update flips the sign of the displayed axis value once more. Combined with an
        /// active reverse switch, the two flips cancel out.
        /// </summary>
        [SerializeField]
        bool m_ReverseSlider;
        
        [SerializeField]
        bool m_IsTxFunction;
        
        [SerializeField]
        Rewired.Player currentPlayer;
        
        [SerializeField]
        List<ChannelAssignControl> m_ChannelControls = new List<ChannelAssignControl>();
        
        [SerializeField]
        weldetro.json.CMapData m_CmapData = new weldetro.json.CMapData();
        
        [SerializeField]
        Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;

        /// <summary>
        /// Function name. It is the value matched against the rx_map `value` column, and it is
        /// looked up in the Spektrum name lists to find the channel.
        /// </summary>
        [SerializeField]
        string m_Function = string.Empty;

        [SerializeField]
        string m_Reference = string.Empty;

        [SerializeField]
        string m_InputAssigned = string.Empty;

        [SerializeField]
        bool m_IsAxis = true;

        /// <summary>
        /// Index of the assigned axis or button. -1 means not assigned, and OnPrevChannel and
        /// OnNextChannel cycle it through -1..7.
        /// </summary>
        [SerializeField]
        int m_CMap;

        [SerializeField]
        int m_Key    = -1;

        [SerializeField]
        int m_Channel;
        
        [SerializeField]
        int m_ButtonIndex;
        
        [SerializeField]
        float m_Multiplier = 1.0f;
        
        [SerializeField]
        float m_Offset;

        /// <summary>
        /// Earliest Time.time at which Update does its next refresh. This keeps the idle refresh to
        /// about 15 per second.
        /// </summary>
        [ShowInInspector]
        float m_NextUpdateTime = 0.0f;

        [SerializeField]
        [Tooltip("Use to know if the user is assigning input.")]
        bool m_IsAssigning = false;
        
        [SerializeField]
        bool m_IsInitialising;

        [SerializeField]
        [ColorPalette("PanelHighlight")]
        Color m_HighlightColour = new Color32(182, 124, 0, 255);

        [SerializeField]
        [ColorPalette("PanelHighlight")]
        Color m_NormalColour = new Color32(77, 131, 37, 255);

        [SerializeField]
        bool m_Interactable = true;

        /// <summary>
        /// Seconds a capture may run before it times out. Start resets this to 10, whatever the
        /// inspector holds.
        /// </summary>
        [SerializeField]
        float m_MaxAssignTime = 10;

        /// <summary>
        /// Time.time at the moment the capture started. GetAssignTimeLeft measures from this point.
        /// </summary>
        [SerializeField]
        float m_AssignTime = 0;

        /// <summary>
        /// Button bitmask from the previous refresh, where bit i is button i. XOR with
        /// m_CurrentButtons gives the buttons that changed.
        /// </summary>
        [SerializeField]
        int m_PrevButtons;

        [SerializeField]
        int m_CurrentButtons;

        [SerializeField]
        int m_NumButtons;

        /// <summary>
        /// A list position is the zero-based Spektrum channel. Callers add 1 to get the 1-based
        /// channel stored in rx_map, so "Elevator" at index 2 becomes channel 3.
        /// </summary>
        public static List<string> spektrumChannelNames = new List<string> { "Throttle", "Aileron", "Elevator", "Rudder", "Gyro", "Collective Pitch", "Aux2", "Aux3", "Normal", "IdleUp", "ThrottleHold" };
        /// <summary>
        /// Plane layout. It matches the helicopter list except at indices 4 and 5, which are "Gear"
        /// and "Flaps" in place of "Gyro" and "Collective Pitch".
        /// </summary>
        public static List<string> spektrumChannelPlaneNames = new List<string> { "Throttle", "Aileron", "Elevator", "Rudder", "Gear", "Flaps", "Aux2", "Aux3", "Normal", "IdleUp", "ThrottleHold" };

        public UnityEngine.UI.Image bgImage
        {
            get
            {
                return m_BgImage;
            }

            set
            {
                m_BgImage = value;
            }
        }

        public UnityEngine.UI.Text functionText
        {
            get
            {
                return m_FunctionText;
            }

            set
            {
                m_FunctionText = value;
            }
        }

        public List<ChannelAssignControl> channelControls
        {
            get
            {
                return m_ChannelControls;
            }

            set
            {
                m_ChannelControls = value;
            }
        }

        public UnityEngine.UI.Text positionText
        {
            get
            {
                return m_PositionText;
            }

            set
            {
                m_PositionText = value;
            }
        }

        public Model.ModelType modelType
        {
            get
            {
                return m_ModelType;
            }

            set
            {
                m_ModelType = value;
            }
        }

        public bool isButton
        {
            get
            {
                return m_IsButton;
            }
            set
            {
                m_IsButton = value;
            }
        }

        public bool isAxis
        {
            get
            {
                return m_IsAxis;
            }

            set
            {
                m_IsAxis = value;
            }
        }

        public int prevButtons
        {
            get
            {
                return m_PrevButtons;
            }

            set
            {
                m_PrevButtons = value;
            }
        }

        public int currentButtons
        {
            get
            {
                return m_CurrentButtons;
            }

            set
            {
                m_CurrentButtons = value;
            }
        }

        public int numButtons
        {
            get
            {
                return m_NumButtons;
            }

            set
            {
                m_NumButtons = value;
            }
        }
        public float offset
        {
            get
            {
                return m_Offset;
            }

            set
            {
                m_Offset = value;
            }
        }

        public float multiplier
        {
            get
            {
                return m_Multiplier;
            }

            set
            {
                  m_Multiplier = value;
            }
        }

        public bool isInitialising
        {
            get
            {
                return m_IsInitialising;
            }

            set
            {
                m_IsInitialising = value;
            }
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

        public bool isAssigning
        {
            get
            {
                return m_IsAssigning;
            }
            // The plugin event is sent only when the value actually changes, so repeated sets to
            // the same value don't spam "setAssigningInput". Its argument is the string "true" or
            // "false".
            set
            {
                if (m_IsAssigning != value)
                {
                    m_IsAssigning = value;

                    PluginEvent ev = new PluginEvent();
                    ev.arg1 = m_IsAssigning == false ? "false" : "true";
                    ApplicationManager.instance.SendPluginEvent("setAssigningInput",ev);
                }
            }
        }

        /// <summary>
        /// Reads the current state of the reverse switch; there is no backing field.
        /// </summary>
        public bool reversed
        {
            get
            {
                return m_Reverse.isOn;
            }
        }

        public int cmap
        {
            get
            {
                return m_CMap;
            }

            set
            {
                m_CMap = value;
            }
        }

        public int channel
        {
            get
            {
                return m_Channel;
            }

            set
            {
                m_Channel = value;
            }
        }

        public int buttonIndex
        {
            get
            {
                return m_ButtonIndex;
            }

            set
            {
                m_ButtonIndex = value;
            }
        }

        public Color32 highlightColour
        {
            get
            {
                return m_HighlightColour;
            }
            set
            {
                m_HighlightColour = value;
            }
        }

        public Color32 normalColour
        {
            get
            {
                return m_NormalColour;
            }
            set
            {
                m_NormalColour = value;
            }
        }

        public bool interactable
        {
            get
            {
                return m_Interactable;
            }
            // The new value is copied to the input button only when it changes.
            set
            {
                if( m_Interactable != value)
                {
                    m_Interactable = value;
                    m_InputButton.interactable = m_Interactable;
                }
            }
        }

        /// <summary>
        /// Write-only. OnInputAssignClick stores Time.time here to start the capture timeout.
        /// </summary>
        public float assignTime
        {
            set
            {
                m_AssignTime = value;
                
            }
        }

        public float maxAssignTime
        {
            get
            {
                return m_MaxAssignTime;
            }
            set
            {
                m_MaxAssignTime = value;
            }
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
        /// The result is the capture deadline minus the current time. Example: a start at 100 s
        /// with a maximum of 10 s, checked at 104 s, gives 6 s. A value of zero or less means the
        /// capture has expired.
        /// </summary>
        public float GetAssignTimeLeft()
        {
            float finalTime = m_AssignTime + m_MaxAssignTime;
            float currentTime = Time.time;
            return finalTime - currentTime;
        }

        public bool isTxFunction
        {
            get
            {
                return m_IsTxFunction;
            }
            set
            {
                m_IsTxFunction = value;
            }
        }

        public int functionHash
        {
            get
            {
                return m_FunctionHash;
            }
            set
            {
                m_FunctionHash = value;
            }
        }

        public int referenceHash
        {
            get
            {
                return m_ReferenceHash;
            }
            set
            {
                m_ReferenceHash = value;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// "Pilot's" becomes "Pilot''s". A null value becomes an empty string.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        void OnDisable()
        {    
          
        }

        /// <summary>
        /// Every enable re-reads the database, so the row always reflects the stored mapping when
        /// it is shown again.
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
        /// The returned string is the value of the rx_map `type` column. It also picks the name
        /// list and the plugin event. Any enum value not listed falls back to "heli".
        /// </summary>
        public string GetModelTypeAsString()
        {
            string type = "heli";

            switch (modelType)
            {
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

        /// <summary>
        /// Serialises every control into one CMapData JSON: control 0 fills the top-level fields,
        /// and each later control adds a ChannelAssignControlData to controlData. The JSON is
        /// stored in the cmap column of the row holding this function for the current model type.
        /// An empty control list throws at index 0, and the exception is logged.
        /// </summary>
        public void SaveCmap()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                string functionName1 = function;
                string modelType = GetModelTypeAsString();
                int   spektrumChannel = GetSpektrumChannel(function) + 1;
                int    slaveCMapIndex = cmap + 1;

                //fill cmap data struct
                weldetro.json.CMapData firstJson = new weldetro.json.CMapData();

                //use the first element as primary data
                //This is used when the user has not set any
                //multi functions on a single rx channel.
                //If multi functions exist the primary setting
                //will be ignored. 
                ChannelAssignControl firstControl = m_ChannelControls[0];

                // A control sets either button or axis from its cmap. The other field keeps its
                // CMapData default, and Setup uses that default to tell which kind it is.
                if (firstControl.isButton)
                    firstJson.button = firstControl.cmap;
                else
                    firstJson.axis = firstControl.cmap;

                firstJson.minRange = firstControl.minMaxSlider.minValue;
                firstJson.maxRange = firstControl.minMaxSlider.maxValue;
                firstJson.isReversed = firstControl.reverse.isOn;
                firstJson.isToggleMode = firstControl.isToggleMode;

                //Start Setup mulitple functions
                if (m_ChannelControls.Count > 1)
                {
                    for (int i = 1; i < m_ChannelControls.Count; ++i)
                    {
                        ChannelAssignControlData multiJson = new ChannelAssignControlData();

                        ChannelAssignControl cntrl = m_ChannelControls[i];

                        if (cntrl.isButton)
                            multiJson.button = cntrl.cmap;
                        else
                            multiJson.axis = cntrl.cmap;

                        multiJson.minRange = cntrl.minMaxSlider.minValue;
                        multiJson.maxRange = cntrl.minMaxSlider.maxValue;
                        multiJson.isReversed = cntrl.reverse.isOn;
                        multiJson.isToggleMode = cntrl.isToggleMode;

                        firstJson.controlData.Add(multiJson);
                    }
                }
                //End Setup mulitple functions

                string cmapStr = JsonUtility.ToJson(firstJson);

                // The JSON goes through EscapeSql as well, so a single quote inside any string
                // field cannot end the SQL literal.
                string query1 = "UPDATE rx_map SET cmap = '" + EscapeSql(cmapStr) + "' WHERE value = '" + EscapeSql(function) + "' AND type = '" + modelType + "'";

                appMgr.ExecuteQuery(query1);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the row from the database. It relies on at least one ChannelAssignControl
        /// already existing under the container to serve as the primary control. Any exception is
        /// logged, and isInitialising is still cleared afterwards.
        /// </summary>
        public void Setup()
        {
            // Raised while the switches and sliders are set from stored data, so OnReverseClick
            // and OnInputAssignClick return early during that time.
            isInitialising = true;

            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                int id = 0;
                m_ChannelControls.Clear();
                ChannelAssignControl[] components = m_ChannelAssignControls.GetComponentsInChildren<ChannelAssignControl>();
                
                m_ChannelControls.AddRange(components);

                // The first child found is the primary control. It is kept and reused, while the
                // other controls are rebuilt from the stored JSON.
                ChannelAssignControl primaryChnlCntrl = m_ChannelControls[0];

                // Ids follow list order (0, 1, 2...). These are the ids OnDeleteChannelControl
                // receives.
                foreach (ChannelAssignControl channelControl in m_ChannelControls)
                {
                    channelControl.id = id++;
                    channelControl.owner = this;
                }

                if (m_ChannelControls.Count > 1)
                {
                    // Each cached extra control is detached from the container and its
                    // ChannelAssignControl destroyed. Without this, the controls recreated from
                    // JSON below would pile up on top of the old ones.
                    for (int i = 1; i < m_ChannelControls.Count; ++i)
                    {
                        //destroy all the cached sections
                        ChannelAssignControl cntrl = m_ChannelControls[i];
                        cntrl.transform.SetParent(null);
                        GameObject.Destroy(cntrl);
                    }
                }

                m_ChannelControls = new List<ChannelAssignControl>();//clear the cache
                m_ChannelControls.Add(primaryChnlCntrl);//add back the primary controller

                string modelType = GetModelTypeAsString();
                // The item is reset to unassigned first, so a function with no matching row keeps
                // channel and cmap at -1.
                channel = -1;
                cmap= -1;

                const string queryFormat1 = "select * from rx_map WHERE value='{0}' AND type='{1}';";
                string query1 = string.Format(queryFormat1, EscapeSql(function), modelType);
                weldetro.json.query query1Result = appMgr.ExecuteQuery(query1);

                foreach (weldetro.json.rows row in query1Result.rows)
                {
                    // Only the exact string "true" turns the switch on; any other stored text
                    // turns it off.
                    string reverse = Util.GetFieldValue(row, "reverse");

                    if (m_Reverse != null)
                    {
                        m_Reverse.isOn = reverse == "true" ? true : false;
                    }

                    string valueStr = Util.GetFieldValue(row, "value");

                    // A row whose value is "Unassigned" sends control to the else branch, which
                    // clears the primary control's channel and cmap.
                    if (valueStr != "Unassigned")
                    {

                        valueStr = Util.GetFieldValue(row, "channel");
                        primaryChnlCntrl.channel = Int32.Parse(valueStr);

                        valueStr = Util.GetFieldValue(row, "cmap");
                        //This value can be an INT (legacy) or a String
                        //we need to check for both
                        if (Int32.TryParse(valueStr, out m_CMap))
                        {
                            // Legacy integer format: a plain number in the cmap column is an axis
                            // index, and TryParse has already written it into m_CMap.
                            primaryChnlCntrl.isButton = false;
                            primaryChnlCntrl.isAxis = true;
                            primaryChnlCntrl.minMaxSlider.minValue = 0.8f;
                            primaryChnlCntrl.minMaxSlider.maxValue = 1.0f;

                            // These assignments replace the 0.8 and 1.0 set just above. The slider
                            // ends up with the primary control's own minValue and maxValue.
                            primaryChnlCntrl.minMaxSlider.maxValue = primaryChnlCntrl.maxValue;
                            primaryChnlCntrl.minMaxSlider.minValue = primaryChnlCntrl.minValue;
                        }
                        else
                        {
                            // The failed parse set cmap to 0; a JSON map is held by the controls, so the item stays unassigned.
                            cmap = -1;
                            try
                            {
                                weldetro.json.CMapData cmapData
                                = JsonUtility.FromJson<weldetro.json.CMapData>(valueStr);

                                primaryChnlCntrl.reverse.isOn = cmapData.isReversed;
                                primaryChnlCntrl.isToggleMode = cmapData.isToggleMode;

                                // An axis of -1 means the stored entry is a button. If both fields
                                // are -1, the button branch runs and cmap stays -1.
                                if (cmapData.axis != -1)
                                {
                                    primaryChnlCntrl.cmap = cmapData.axis;
                                    primaryChnlCntrl.isButton = false;
                                    primaryChnlCntrl.isAxis = true;
                                }
                                else
                                {
                                    primaryChnlCntrl.cmap = cmapData.button;
                                    primaryChnlCntrl.isButton = true;
                                    primaryChnlCntrl.isAxis = false;
                                }

                                primaryChnlCntrl.minValue = cmapData.minRange;
                                primaryChnlCntrl.maxValue = cmapData.maxRange;

                                primaryChnlCntrl.minMaxSlider.maxValue = primaryChnlCntrl.maxValue;
                                primaryChnlCntrl.minMaxSlider.minValue = primaryChnlCntrl.minValue;

                                //parse each entry
                                foreach (ChannelAssignControlData assignData in cmapData.controlData)
                                {
                                    // Each controlData entry becomes a new control instantiated
                                    // from the prefab. It gets the next id, so ids keep matching
                                    // list positions.
                                    GameObject newObject = GameObject.Instantiate<GameObject>(m_ChannelAssignControlPrefab);

                                    if (newObject != null)
                                    {
                                        ChannelAssignControl channelControl = newObject.GetComponent<ChannelAssignControl>();

                                        if (channelControl != null)
                                        {
                                            channelControl.id = m_ChannelControls.Count;
                                            channelControl.owner = this;
                                            channelControl.reverse.isOn = assignData.isReversed;
                                            channelControl.isToggleMode = assignData.isToggleMode;

                                            if (assignData.axis != -1)
                                            {
                                                channelControl.cmap = assignData.axis;
                                                channelControl.isButton = false;
                                                channelControl.isAxis = true;

                                            }
                                            else
                                            {
                                                channelControl.cmap = assignData.button;
                                                channelControl.isButton = true;
                                                channelControl.isAxis = false;
                                            }


                                            channelControl.minMaxSlider.minValue = assignData.minRange;
                                            channelControl.minMaxSlider.maxValue = assignData.maxRange;
                                        }

                                        // Passing false keeps the prefab's local layout values
                                        // when the control is parented under the container.
                                        channelControl.transform.SetParent(m_ChannelAssignControls.transform, false);

                                        m_ChannelControls.Add(channelControl);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.LogException(ex);
                            }


                        }

                        valueStr = Util.GetFieldValue(row, "offset");
                        // The values are stored with the invariant culture, so they are read with it.
                        offset = float.Parse(valueStr, CultureInfo.InvariantCulture);

                        valueStr = Util.GetFieldValue(row, "multiplier");
                        multiplier = float.Parse(valueStr, CultureInfo.InvariantCulture);


                      
                    }
                    else
                    {
                        primaryChnlCntrl.channel = -1;
                        primaryChnlCntrl.cmap = -1;
                    }
                }

                // Each control's own Setup runs only after the full list has been built.
                foreach( ChannelAssignControl cntrl in m_ChannelControls)
                {
                    cntrl.Setup();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // This runs after the catch as well, so a parse failure part-way through never leaves
            // the click handlers blocked.
            isInitialising = false;
        }

        /// <summary>
        /// Awake and Start both compute the hashes, so they are ready before other objects' Start
        /// methods run.
        /// </summary>
        void Awake()
        {
            try
            {
                functionHash = Util.hashInt(function);
                referenceHash = Util.hashInt(reference);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Use this for initialization
        void Start()
        {
            try
            {
                functionHash = Util.hashInt(function);
                referenceHash = Util.hashInt(reference);

                maxAssignTime = 10.0f;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        //Assuming SPEKTRUM
        public int GetSpektrumChannel(string function)
        {
            int channel = 0;
            string modelType =  GetModelTypeAsString();

            if (modelType == "heli")
            {
                channel = spektrumChannelNames.IndexOf(this.function);
            }
            else if (modelType == "plane")
            {
                channel = spektrumChannelPlaneNames.IndexOf(this.function);
            }
            else
            {
                channel = spektrumChannelNames.IndexOf(this.function);
            }

            return channel;
        }

        /// <summary>
        /// Sets the switch and writes the reverse flag to the rx_map row for this function's
        /// 1-based channel. isInitialising is raised meanwhile, so OnReverseClick returns early if
        /// the switch change reaches it.
        /// </summary>
        public void SetReversed(bool isReversed)
        {
            isInitialising = true;
            
            ApplicationManager appMgr = ApplicationManager.instance;
            int   spektrumChannel = GetSpektrumChannel(function) + 1;
            string modelType = GetModelTypeAsString();

            m_Reverse.isOn = isReversed;//input text update

            string reverseOn = isReversed == false ? "false" : "true";

            string query = "UPDATE rx_map SET reverse='" + reverseOn + "' WHERE channel='" + spektrumChannel + "' AND type = '" + modelType + "'";
            appMgr.ExecuteQuery(query);

            isInitialising = false;
        }

        /// <summary>
        /// Moves the function onto its Spektrum channel and stores the plain integer cmap and the
        /// reverse flag there.
        /// </summary>
        public void ApplySettings()
        {
            ApplicationManager appMgr = ApplicationManager.instance;

            string name = function;
            string modelType = GetModelTypeAsString();
            int    channel = GetSpektrumChannel(function) + 1;
            int slaveCMapIndex = cmap + 1;

            // This must run first: it clears the function from every row of this type, so that
            // after the next update the name is held only by the target channel's row.
            string query = "UPDATE rx_map SET value = 'Unassigned' WHERE value = '" + EscapeSql(name) + "' AND type = '" + modelType + "';";
            appMgr.ExecuteQuery(query);

            query = "UPDATE rx_map SET value = '" + EscapeSql(name) + "' WHERE channel = '" + channel + "' AND type = '" + modelType + "';";
            appMgr.ExecuteQuery(query);

            // slaveCMapIndex - 1 is just cmap. With cmap 3, slaveCMapIndex is 4 and the column
            // receives '3'. This is the legacy integer form that Setup parses with Int32.TryParse.
            query = "UPDATE rx_map SET cmap = '" + (slaveCMapIndex - 1 ) + "' WHERE channel = '" + channel + "' AND type = '" + modelType + "'";
            appMgr.ExecuteQuery(query);

            string reverseOn = m_Reverse.isOn == false ? "false" : "true";

            string query3 = "UPDATE rx_map SET reverse='" + reverseOn + "' WHERE channel='" + channel + "' AND type = '" + modelType + "'";
            appMgr.ExecuteQuery(query3);
        }

        /// <summary>
        /// Sends "setAdapterMode" with the transmitter data name for the current model type. An
        /// unmatched type sends the event with arg1 left at its default.
        /// </summary>
        public void SetupTx()
        {
            ApplicationManager appMgr = ApplicationManager.instance;
            string modelType = GetModelTypeAsString();
            PluginEvent ev = new PluginEvent();

            if (modelType == "heli")
            {
                ev.arg1 = "setTxDataHeli";
            }
            else if (modelType == "plane")
            {
                ev.arg1 = "setTxDataPlane";
            }
            else if (modelType == "drone")
            {
                ev.arg1 = "setTxDataDrone";
            }
            else if (modelType == "car")
            {
                ev.arg1 = "setTxDataCar";
            }
            else if (modelType == "misc")
            {
                ev.arg1 = "setTxDataMisc";
            }

            appMgr.SendPluginEvent("setAdapterMode", ev);
        }

         /// <summary>
         /// Stores a new capture or a stepped cmap. It writes JSON holding only the axis or the
         /// button index to this function's Spektrum channel row, then refreshes the transmitter
         /// and every InputAssignItem. Any exception is logged, not rethrown.
         /// </summary>
         void UpdateSimChannel()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                string name = function;
                string modelType = GetModelTypeAsString();
                int channel = GetSpektrumChannel(function) + 1;
                int slaveCMapIndex = cmap + 1;

                //fill cmap data struct
                weldetro.json.CMapData mapData = new weldetro.json.CMapData();
                // isButton decides which JSON field receives cmap. Setup later reads an axis of -1
                // as a button mapping.
                if (isButton)
                    mapData.button = cmap;
                else
                    mapData.axis = cmap;

                //convert to json string
                string jsonStr = JsonUtility.ToJson(mapData);

                string query0 = "UPDATE rx_map SET cmap='" + EscapeSql(jsonStr) + "' WHERE value='" + EscapeSql(name) + "';";

                // This select and the one below both run before the updates, so their rows show
                // the table as it was before the function moved.
                string query = "select * from rx_map WHERE channel = '" + slaveCMapIndex + "' AND type = '" + modelType + "'";

                weldetro.json.query result = appMgr.ExecuteQuery(query);

                query = "select * from rx_map WHERE value = '" + EscapeSql(name) + "' AND type = '" + modelType + "'";

                weldetro.json.query result1 = appMgr.ExecuteQuery(query);


                string oldFunctionName = string.Empty;
                int oldChannel = -1;
                int oldCMap = -1;

                string otherFunctionName = string.Empty;
                int otherChannel = -1;

                // Int32.Parse throws on a non-numeric channel value. The exception is caught by
                // the method's catch, and the updates below are skipped.
                foreach (weldetro.json.rows row in result.rows)
                {
                    oldFunctionName = Util.GetFieldValue(row, "value");

                    string valueStr = Util.GetFieldValue(row, "channel");
                    oldChannel = Int32.Parse(valueStr);
                }

                // Same clear-then-assign order as ApplySettings: free the function name
                // everywhere, then put it on the target channel.
                query = "UPDATE rx_map SET value = 'Unassigned' WHERE value = '" + EscapeSql(name) + "' AND type = '" + modelType + "';";
                appMgr.ExecuteQuery(query);

                query = "UPDATE rx_map SET value = '" + EscapeSql(name) + "' WHERE channel = '" + channel + "' AND type = '" + modelType + "';";
                appMgr.ExecuteQuery(query);


                foreach (weldetro.json.rows row in result1.rows)
                {
                    otherFunctionName = Util.GetFieldValue(row, "value");

                    string valueStr = Util.GetFieldValue(row, "channel");
                    otherChannel = Int32.Parse(valueStr);
                }


                List<string> functionList = new List<string>();

                query = "select * from rx_map WHERE type = '" + modelType + "'  ORDER BY channel";
                weldetro.json.query cmapsQry = appMgr.ExecuteQuery(query);

                // Rows come back ordered by channel, so functionList holds the function names in
                // channel order.
                foreach (weldetro.json.rows row in cmapsQry.rows)
                {

                    string functionNameStr = Util.GetFieldValue(row, "value");
                    functionList.Add(functionNameStr);
                }

                // This is the function's 1-based position in that order, or 0 if it is absent.
                int index = functionList.IndexOf(function) + 1;

                // The JSON mapping goes to the row chosen by Spektrum channel. The function name
                // was moved onto that row just above.
                query = "UPDATE rx_map SET cmap = '" + EscapeSql(jsonStr) + "' WHERE channel = '" + channel + "' AND type = '" + modelType + "'";
                appMgr.ExecuteQuery(query);

                //Update TX
                SetupTx();

                //update the cmap for the moved control
                InputAssignItem[] assignItems = GameObject.FindObjectsOfType<InputAssignItem>();

                // Every InputAssignItem re-reads the table, so rows that lost this channel or this
                // input show the new state.
                foreach (InputAssignItem item in assignItems)
                {
                    item.Setup();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Runs once per frame while capturing. It checks the timeout, then scans raw axes, then
        /// processed axes, then buttons. The first input found stops the capture and is written
        /// through UpdateSimChannel.
        /// </summary>
        void UpdateAssignment()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                WeldetroState weldetroState = appMgr.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;
                UIManager ui = UIManager.instance;

                float timeLeft = GetAssignTimeLeft();

                // When the capture expires, the message box is hidden and capture stops. Nothing
                // is written, so the previous mapping stays.
                if (timeLeft <= 0.0f)
                {
                    ui.HideMessageBox();
                    isAssigning = false;
                    return;
                }
                else if (timeLeft < 5.0f)
                {
                    // The countdown appears only in the last five seconds. The cast truncates, so
                    // 4.7 s left shows "Timeout: 4".
                    ui.ShowMessageBox("Timeout: " + (int)timeLeft, 5.0f);
                }

                if (isAssigning)
                {
                    for (int i = 0; i < playerInputState.axisCount; ++i)
                    {
                        float value = playerInputState.rawAxes[i];


                        // An axis counts as moved only beyond ±0.5, so small drift or noise near
                        // centre doesn't trigger an assignment.
                        if (value > 0.5f || value < -0.5f)
                        {
                            WeldetroInputManager inputMgr = WeldetroInputManager.instance;
                            
                            if( inputMgr != null)
                            {
                                inputMgr.UpdateInputMap();
                            }

                            cmap = i;
                            isAssigning = false;
                            isAxis = true;
                            isButton = false;
                            UpdateSimChannel();
                            // Stops at the first moved axis. Because isAssigning is now false, the
                            // later blocks are skipped.
                            break;
                        }
                    }
                }

                // Reached only if no raw axis moved. It then checks the processed axes, using the
                // same ±0.5 threshold.
                if (isAssigning)
                {
                    for (int i = 0; i < playerInputState.axisCount; ++i)
                    {
                        
                        float value = playerInputState.axes[i];

                        if (value > 0.5f || value < -0.5f)
                        {
                            WeldetroInputManager inputMgr = WeldetroInputManager.instance;

                            if (inputMgr != null)
                            {
                                inputMgr.UpdateInputMap();
                            }

                            ui.HideMessageBox();

                            cmap = i;
                            isAssigning = false;
                            isAxis = true;
                            isButton = false;
                            UpdateSimChannel();
                            break;
                        }
                    }
                }

                if (isAssigning)
                {
                    // XOR keeps only the bits that differ from the last refresh. Example: prev
                    // 0b0010 and current 0b0110 give 0b0100, so button 2 is picked.
                    int changedButtons = (prevButtons ^ currentButtons);

                    for (int i = 0; i < numButtons; ++i)
                    {
                        // Both a press and a release of a button assign it. The loop has no break,
                        // so when several bits change in one refresh, the highest-numbered one is
                        // written last.
                        if ((changedButtons >> i & 1) == 1)
                        {
                            if ((currentButtons >> i & 1) == 1)
                            {
                                ui.HideMessageBox();

                                cmap = i;
                                isAssigning = false;
                                isAxis = false;
                                isButton = true;
                                UpdateSimChannel();
                            }
                            else
                            {
                                ui.HideMessageBox();

                                cmap = i;
                                isAssigning = false;
                                isAxis = false;
                                isButton = true;
                                UpdateSimChannel();
                            }
                        }
                    }

                   
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

           
        }

        /// <summary>
        /// Refreshes about 15 times per second, or every frame while capturing. Each refresh shifts
        /// the button mask, runs the capture, recomputes the mapped value and updates the input
        /// label.
        /// </summary>
        void Update()
        {
            try
            {
                if (m_NextUpdateTime < Time.time
                    || isAssigning)
                {
                    ApplicationManager appMgr = ApplicationManager.instance;
                    WeldetroState weldetroState = appMgr.weldetroState;
                    WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                    // The current mask moves to prev before the new one is read. UpdateAssignment
                    // depends on this to find button edges.
                    prevButtons = currentButtons;
                    currentButtons = playerInputState.buttonValues;
                    numButtons = playerInputState.numButtons;

                    if (isAssigning)
                    {
                        UpdateAssignment();
                    }
                    else
                    {
                        // Outside a capture, the button goes back to its normal colour, which
                        // undoes the highlight set by OnInputAssignClick.
                        if (m_InputButton != null)
                        {
                            ColorBlock colours = m_InputButton.colors;
                            colours.normalColor = normalColour;
                            m_InputButton.colors = colours;
                        }
                    }

                    float value = 0.0f;
                    int cmapValue = cmap;
                    int channelValue = channel - 1;
                    // The channel index comes from the function name, which replaces the channel -
                    // 1 value set just above.
                    channelValue = GetSpektrumChannel(this.function);

                    if (isAxis && isButton)
                    {

                        if (channelValue >= 0 && channelValue < playerInputState.functions.Length)
                        {
                            float assignedValue = playerInputState.functions[channelValue];

                            if (m_Reverse.isOn)
                            {
                                // The reverse switch and reverseSlider each flip the sign, so with
                                // both on the value keeps its original sign.
                                assignedValue *= -1;
                            }

                            if (reverseSlider)
                            {
                                assignedValue *= -1;
                            }

                            value = assignedValue;
                        }
                        else
                        {
                            // A pressed button reads as 0.8, and a released one as 0.
                            float assignedValue = ((currentButtons >> cmapValue) & 1) == 1 ? 0.8f : 0.0f;

                            if (m_Reverse.isOn)
                            {
                                assignedValue *= -1;
                            }

                            value = assignedValue;
                        }
                    }

                    if (isAxis)
                    {
                        //Generally we should be using channel value since the function string info has changed since the initial port
                        //Initially we would calculate the channel by the definition "Throttle"", "Aileron", "Elevator", "Rudder"
                        if ( channelValue >= 0 && channelValue < playerInputState.functions.Length)
                        {
                            float assignedValue = playerInputState.functions[channelValue];

                            if (m_Reverse.isOn)
                            {
                                assignedValue *= -1;
                            }

                            if (reverseSlider)
                            {
                                assignedValue *= -1;
                            }

                            value = assignedValue;
                        }

                        // These three mode functions read the raw axis at cmap directly. That
                        // value replaces the per-channel function value.
                        if( function == "Normal" || function == "IdleUp" || function == "ThrottleHold")
                        {
                            if( cmapValue >= 0 && cmapValue < playerInputState.rawAxes.Length) 
                            {
                                float assignedValue = playerInputState.rawAxes[cmapValue];

                                if (m_Reverse.isOn)
                                {
                                    assignedValue *= -1;
                                }

                                if (reverseSlider)
                                {
                                    assignedValue *= -1;
                                }

                                value = assignedValue;
                            }
                        }

                    }
                    else if (isButton)
                    {
                        // If cmap is -1, C# masks the shift count to 31, so this reads bit 31 of
                        // the mask.
                        float assignedValue = ((currentButtons >> cmapValue) & 1) == 1 ? 0.8f : 0.0f;

                        if (m_Reverse.isOn)
                        {
                            assignedValue *= -1;
                        }

                        value = assignedValue;
                    }

                    if (!isAssigning
                        && m_InputText != null)
                    {
                        if (cmap >= 0)
                        {
                            if (isAxis)
                            {
                                // Axes are shown 1-based, so cmap 0 shows "Channel 1". Buttons
                                // below are shown with their zero-based index.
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

                    // The next refresh is due 1/15 s (about 0.067 s) from now.
                    m_NextUpdateTime = Time.time + 1.0f / 15.0f;//function is called 15 times a second
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Writes the reverse switch state to the rx_map row for this function's 1-based channel,
        /// then refreshes the transmitter data.
        /// </summary>
        public void OnReverseClick()
        {
            //If we are initialising the setting
            //we don't want to call this
            if (isInitialising == true)
            {
                return;
            }

            ApplicationManager appMgr = ApplicationManager.instance;
            string name = function;
            string modelType = GetModelTypeAsString();
            int channel = GetSpektrumChannel(function) + 1;
            int slaveCMapIndex = cmap + 1;

            string reverseOn = m_Reverse.isOn == false ? "false" : "true";

            string rxMapQuery = "UPDATE rx_map SET reverse='" + reverseOn + "' WHERE channel='" + channel + "' AND type = '" + modelType + "'";
            appMgr.ExecuteQuery(rxMapQuery);

            SetupTx();

            //This page does not trigger the other events that save the profile data to the collective `channels` DB entry
            //We need to do this manually here
            Transmitter txInstance = Transmitter.instance;

            if( txInstance != null)
            {
                txInstance.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Starts a capture. It sets the flag (which sends the plugin event), records the start
        /// time for the timeout, highlights the button, and shows a prompt that depends on whether
        /// the item currently holds an axis.
        /// </summary>
        public void OnInputAssignClick()
        {
            //Setup was called manually in code, return
            if (isInitialising == true)
            {
                return;
            }

            ApplicationManager appMgr = ApplicationManager.instance;

            isAssigning = true;
            assignTime = Time.time;

            if (m_InputButton != null)
            {
                ColorBlock colours = m_InputButton.colors;
                colours.normalColor = highlightColour;
                m_InputButton.colors = colours;
            }

            if (isAxis)
            {
                if (m_InputText != null)
                {
                    m_InputText.text = "Move axis to assign";
                }
            }
            else
            {
                if (m_InputText != null)
                {
                    m_InputText.text = "Press button to assign";
                }
            }

            //Saving triggers other events that will save the data
            Transmitter txInstance = Transmitter.instance;

            if( txInstance != null)
            {
                txInstance.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Steps cmap down and wraps from below -1 to 7, so the cycle covers the ten values -1..7.
        /// Example: -1 gives -2, which wraps to 7. The new value is stored at once through
        /// UpdateSimChannel.
        /// </summary>
        public void OnPrevChannel()
        {
            cmap = cmap - 1;

            if (cmap < -1)
            {
                cmap = 7;
            }

            UpdateSimChannel();

            Transmitter txInstance = Transmitter.instance;

            if( txInstance != null)
            {
                txInstance.SaveCurrentProfile();
            }
        }

        public void OnNextChannel()
        {
            // Steps cmap up and wraps from 8 to -1 (unassigned). This mirrors OnPrevChannel.
            cmap = cmap + 1;

            if (cmap > 7)
            {
                cmap = -1;
            }

            UpdateSimChannel();

            Transmitter txInstance = Transmitter.instance;

            if( txInstance != null)
            {
                txInstance.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Adds one control from the prefab with the prefab's default settings. SaveCmap then runs
        /// at once, so the stored JSON includes the new control.
        /// </summary>
        public void OnClickAddChannelControl()
        {
            if (m_ChannelAssignControls != null)
            {
                GameObject newObject = GameObject.Instantiate<GameObject>(m_ChannelAssignControlPrefab);

                if (newObject != null)
                {
                    ChannelAssignControl  channelControl = newObject.GetComponent<ChannelAssignControl>();

                    if (channelControl != null)
                    {
                        // The id is the count before the add, so it equals the control's new list
                        // index.
                        channelControl.id = m_ChannelControls.Count;
                        channelControl.owner = this;
                    }

                    channelControl.transform.SetParent(m_ChannelAssignControls.transform, false);

                    m_ChannelControls.Add(channelControl);
                }

                SaveCmap();

                Transmitter txInstance = Transmitter.instance;

                if( txInstance != null)
                {
                    txInstance.SaveCurrentProfile();
                }
            }
        }

        /// <summary>
        /// An id outside the list or the last remaining control leaves the list unchanged, but the
        /// profile is still saved.
        /// </summary>
        public void OnDeleteChannelControl(int id)
        {
            try
            {
                // The primary control at index 0 can be removed when it is not the last one. The
                // ids of later controls are renumbered, so they keep matching their list positions.
                if (id < m_ChannelControls.Count && m_ChannelControls.Count > 1)
                {
                    ChannelAssignControl channelControl = m_ChannelControls[id];
                    m_ChannelControls.Remove(channelControl);
                    for (int i = 0; i < m_ChannelControls.Count; i++)
                    {
                        m_ChannelControls[i].id = i;
                    }
                    channelControl.transform.SetParent(null);
                    GameObject.Destroy(channelControl);
                }

                Transmitter txInstance = Transmitter.instance;

                if( txInstance != null)
                {
                    txInstance.SaveCurrentProfile();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        [Button(ButtonSizes.Medium)]
        void CreateFunctions()
        {

        }
    }

}
