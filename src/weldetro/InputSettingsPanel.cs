/*
 * Runs the input settings screen. It fills the adapter, device, direct-input and deadband controls
 * from ApplicationManager settings, and it writes user changes back as settings and plugin events.
 * It also imports or saves the joystick function map as JSON through the shared file dialog.
 * SetupPages is the central refresh: it runs on enable, on becoming visible, and whenever a
 * controller connects or disconnects. While it runs it raises isInitialising, so the control
 * callbacks it sets off return early instead of writing settings back. Deadband edits set
 * m_NeedsReset, and OnDisable saves device settings and then resets the model at most once.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using System.Runtime.InteropServices;
using weldetro.json;
using UnityEngine.Events;
using System.Collections.Generic;

namespace weldetro
{
    public class InputSettingsPanel : UIDialog
    {
        [SerializeField] private Button m_BindButton;
        [SerializeField] private Dropdown m_AdapterDropDown;
        [SerializeField] private Dropdown m_DevicesDropDown;
        [SerializeField] private SettingsSwitch m_DirectInputSwitch;
        [SerializeField] private SettingsSlider m_CyclicDeadbandSlider;
        [SerializeField] private SettingsSlider m_GyroDeadbandSlider;

        /// <summary>
        /// True while SetupPages rewrites the controls. Setting a dropdown value from code can
        /// raise the same change callbacks a user edit does, so the dropdown and slider handlers
        /// check this first and return without sending anything.
        /// </summary>
        [SerializeField] private bool m_IsInitialising = false;
        public bool isInitialising { get { return m_IsInitialising;  } set { m_IsInitialising = value; } }
        /// <summary>
        /// Raised by the deadband sliders and consumed by OnDisable. However many slider changes
        /// happen, the model is reset once, when the panel closes. OnEnable clears it so each
        /// opening starts clean.
        /// </summary>
        [SerializeField] private bool m_NeedsReset = false;

        /// <summary>
        /// Read by GetModelTypeAsString and SetupTx to choose which tx-data event to send.
        /// OnPanelActivated sets it from the tab index.
        /// </summary>
        [SerializeField] private Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER; // Tab page

        [SerializeField] private TabButtonsUI m_Tab;

        /// <summary>
        /// The map used for import and save. A loaded file replaces it wholesale. Before a save it
        /// is cleared and rebuilt from the InputAssignItem children. GetFunctionData searches it.
        /// </summary>
        private json.joystick_map_data m_JoystickMapData = new weldetro.json.joystick_map_data();

        /// <summary>
        /// Set while the file dialog is open for this panel's import or save; the dialog's submit
        /// is heard by every panel, and only the one that asked acts on it.
        /// </summary>
        private bool m_AskedForFile = false;

        /// <summary>
        /// SetStatusFromJson forwards switch indicator data here.
        /// </summary>
        public SwitchIndicatorsPanel m_TxPanel = null;

        /// <summary>
        /// Hot-plug handlers. Connect and disconnect both rerun SetupPages, so the devices dropdown
        /// lists the joysticks present now.
        /// </summary>
        void JoystickConnected(StateChangedEventArgs args)
        {
            SetupPages();
        }

        void JoystickPreDisconnect(StateChangedEventArgs args)
        {
        }
        void JoystickDisconnected(StateChangedEventArgs args)
        {
            SetupPages();
        }

        void OnBecameVisible()
        {
            SetupPages();
        }

        /// <summary>
        /// Subscribes to the input manager's controller events. OnDisable removes the same three
        /// handlers, so each enable/disable pair leaves no subscription behind.
        /// </summary>
        void OnEnable()
        {
            try
            {
                m_NeedsReset = false;
                WeldetroInputManager.ControllerConnectedEvent += JoystickConnected;
                WeldetroInputManager.ControllerPreDisconnectEvent += JoystickPreDisconnect;
                WeldetroInputManager.ControllerDisconnectedEvent += JoystickDisconnected;
                SetupPages();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        void OnDisable() 
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;

                WeldetroInputManager.ControllerConnectedEvent -= JoystickConnected;
                WeldetroInputManager.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
                WeldetroInputManager.ControllerDisconnectedEvent -= JoystickDisconnected;
                // Device settings are saved on every close, but only when a Transmitter instance
                // exists.
                Transmitter sTx = weldetro.Transmitter.instance;
                if (sTx)
                {
                    sTx.SaveDeviceSettings();
                }

                // Applies any deadband change made while the panel was open, then clears the flag
                // so the next close doesn't reset again.
                if (m_NeedsReset)
                {
                    am.ResetModel();
                    m_NeedsReset = false;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        void OnMapUpdate()
        {
        }

        /// <summary>
        /// The file dialog handlers live for the whole life of the panel and are removed in
        /// OnDestroy. The controller handlers, by contrast, follow enable and disable.
        /// </summary>
        override public void Start()
        {
            try
            {
                base.Start();

                FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
                FileBrowserDialog.cancelClicked += ClickFileDialogCancel;

                if (m_Tab)
                {
                    m_Tab.panelActivated += OnPanelActivated;
                }

                Transmitter.transmitterMapUpdate += OnMapUpdate;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Maps the tab index to a model type: 0 helicopter, 1 plane, 2 multi-rotor, 3 car. Any
        /// other index leaves m_ModelType unchanged. For example, tab 2 makes GetModelTypeAsString
        /// return "drone" and SetupTx send "setTxDataDrone".
        /// </summary>
        private void OnPanelActivated(int val)
        {
            ApplicationManager am = ApplicationManager.instance;

            if (val == 0)
            {
                m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
            }
            else if (val == 1)
            {
                m_ModelType = Model.ModelType.E_MODEL_TYPE_PLANE;
            }
            else if (val == 2)
            {
                m_ModelType = Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR;
            }
            else if (val == 3)
            {
                m_ModelType = Model.ModelType.E_MODEL_TYPE_CAR;
            }
        }

        override public void OnDestroy()
        {
            FileBrowserDialog.submitClicked -= ClickFileDialogSubmit;
            FileBrowserDialog.cancelClicked -= ClickFileDialogCancel;
        }

        /// <summary>
        /// Adds back the same two file dialog handlers that Start adds and OnDestroy removes.
        /// </summary>
        override public void OnScriptsReloaded()
        {
            FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
            FileBrowserDialog.cancelClicked += ClickFileDialogCancel;
        }

        /// <summary>
        /// Builds one map entry per InputAssignItem found under the input configuration object.
        /// ApplySettings and Setup run first, so the recorded values are the item's applied state.
        /// The entry's id takes the item's channel, and its channel takes the item's cmap.
        /// Setup(data) relies on this mapping when it copies f.channel back into itm.cmap.
        /// </summary>
        void RebuildJoystickData()
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                WeldetroState state = am.weldetroState;
                WeldetroPlayerInputState input_state = state.playerInputState;

                UIManager ui = UIManager.instance;

                // Clearing first keeps repeated saves from stacking entries for the same function.
                m_JoystickMapData.functions.Clear();

                GameObject g = ui.inputConfiguration.gameObject;
                var all_children = Util.GetAllChildren(g);

                foreach (GameObject child in all_children)
                {
                    InputAssignItem itm = child.GetComponent<InputAssignItem>();
                    if (itm)
                    {
                        itm.ApplySettings();

                        itm.Setup();

                        weldetro.json.joystick_function_data f = new weldetro.json.joystick_function_data();
                        f.modelType = itm.GetModelTypeAsString();
                        f.function = itm.function;
                        f.id = itm.channel;
                        f.channel = itm.cmap;
                        f.button = itm.buttonIndex;
                        f.reverse = itm.reversed;

                        m_JoystickMapData.functions.Add(f);
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Each frame, enables Bind only when the selected adapter value contains "dsm2" or "dsmx",
        /// the same test ClickBind uses. Any other value disables it. The length check skips the
        /// lookup while the dropdown index has no matching option.
        /// </summary>
        override public void Update()
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                if (am)
                {
                    if (m_AdapterDropDown)
                    {
                        if (m_AdapterDropDown.value < am.adapterModeOptions.Length)
                        {
                            string val = am.adapterModeOptions[m_AdapterDropDown.value].value;

                            string alert_message = string.Empty;
                            if (val.Contains("dsm2"))
                            {
                                m_BindButton.interactable = true;
                            }
                            else if (val.Contains("dsmx"))
                            {
                                m_BindButton.interactable = true;
                            }
                            else
                            {
                                m_BindButton.interactable = false;
                            }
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
        /// Linear search that returns the first entry whose function name and model type both
        /// match. It returns null when nothing matches, and Setup then leaves that item's current
        /// values alone.
        /// </summary>
        public json.joystick_function_data GetFunctionData(string functionName, string modelType)
        {
            foreach (json.joystick_function_data f in m_JoystickMapData.functions)
            {
                if (f.function == functionName && f.modelType == modelType)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies a loaded map to every InputAssignItem under the input configuration object. For
        /// each item with a matching entry, channel, button and reverse are copied in. The item
        /// then runs ApplySettings and Setup again so the new values take effect. A second pass
        /// runs Setup on every item only after all of them hold their new values. Finally SetupTx
        /// sends the tx data for the current tab.
        /// </summary>
        public void Setup(json.joystick_map_data data)
        {
            UIManager ui = UIManager.instance;

            GameObject g = ui.inputConfiguration.gameObject;
            var all_children = Util.GetAllChildren(g);

            // first set up initial values
            foreach (GameObject child in all_children)
            {
                InputAssignItem itm = child.GetComponent<InputAssignItem>();
                if (itm)
                {
                    itm.Setup();

                    // The lookup key uses the item's own model type, not the panel's current tab,
                    // so items of every tab pick up their own entries from one file.
                    string modelType = itm.GetModelTypeAsString();
                    json.joystick_function_data f = GetFunctionData(itm.function, modelType);
                    if (f != null)
                    {
                        itm.cmap = f.channel;
                        itm.buttonIndex = f.button;
                        itm.SetReversed(f.reverse);
                    }


                    itm.ApplySettings();
                    itm.Setup(); // again...
                }
            }

            // disable all duplicated items
            foreach (GameObject child in all_children)
            {
                InputAssignItem itm = child.GetComponent<InputAssignItem>();
                if (itm)
                {
                    itm.Setup();
                }
            }

            // Only the tab in m_ModelType is sent to the transmitter here.
            SetupTx();
        }

        // A cancelled file dialog leaves no submit to wait for.
        public void ClickFileDialogCancel(string fileName)
        {
            m_AskedForFile = false;
        }

        // Config wizard version stuff
        public void ClickFileDialogSubmit(string filePath)
        {
            UIManager ui = UIManager.instance;
            if (!m_AskedForFile)
            {
                return;
            }
            m_AskedForFile = false;
            if (!ui.inputConfiguration)
            {
                return;
            }

            if (!ui.inputConfiguration.dialog.visible)
            {
                return;
            }

            FileBrowserDialog fb = ui.fileBrowser;

            if (fb)
            {
                if (fb.mode == FileBrowserDialog.Mode.Open)
                {
                    string json = System.IO.File.ReadAllText(filePath);
                    m_JoystickMapData = JsonUtility.FromJson<json.joystick_map_data>(json);

                    Setup(m_JoystickMapData);
                }
                else if (fb.mode == FileBrowserDialog.Mode.Save)
                {
                    RebuildJoystickData();
                    string json = JsonUtility.ToJson(m_JoystickMapData, true);

                    string saveFilePath = filePath;
                    string ext = ".accurcmap";
                    if (!saveFilePath.Contains(ext))
                    {
                        saveFilePath += ext;
                    }

                    System.IO.File.WriteAllText(saveFilePath, json);
                }
            }
        }

        // end config wizard version stuff

        public void ClickSave()
        {
            try
            {
                ApplicationManager m_AppMgr = ApplicationManager.instance;
                string filePath = m_AppMgr.pathData.mydocumentsPath;

                UIStateManager m_State = UIStateManager.instance;
                if (m_State)
                {
                    m_AskedForFile = true;
                    m_State.ShowFileSaveDialog(filePath, "*.accurcmap");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Same as ClickSave, but opens the dialog in Open mode, so the submit loads the file
        /// instead of writing it.
        /// </summary>
        public void ClickImport()
        {
            try
            {
                ApplicationManager m_AppMgr = ApplicationManager.instance;
                string filePath = m_AppMgr.pathData.mydocumentsPath;

                UIStateManager m_State = UIStateManager.instance;
                if (m_State)
                {
                    m_AskedForFile = true;
                    m_State.ShowFileOpenDialog(filePath, "*.accurcmap");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Reads the adapter from the dropdown's current index rather than from val, and sends it
        /// as "txMode". It then reruns Setup on every active InputAssignItem; FindObjectsOfType
        /// skips inactive objects.
        /// </summary>
        public void OnTxModeDropDown(int val)
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                if (m_AdapterDropDown)
                {
                    ApplicationManager am = ApplicationManager.instance;
                    string adapter = am.adapterModeOptions[m_AdapterDropDown.value].value;

                    PluginEvent pe = new PluginEvent();
                    pe.arg1 = adapter;

                    am.SendPluginEvent("txMode", pe);

                    InputAssignItem[] itms = FindObjectsOfType<InputAssignItem>();
                    foreach (InputAssignItem itm in itms)
                    {
                        itm.Setup();
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Stores the chosen adapter as am.inputMode and announces it with an "adapterMode" event.
        /// It then refreshes the active assignment items. In the Windows player, when inputModeHash
        /// is not -1, it shows the calibration notice for 10 seconds.
        /// </summary>
        public void OnAdapterDropDown(int val)
        {
            if (isInitialising)
            {
                return;
            }

            if (m_AdapterDropDown)
            {
                ApplicationManager am = ApplicationManager.instance;
                string adapter = am.adapterModeOptions[m_AdapterDropDown.value].value;

                am.inputMode = adapter;

                PluginEvent pe = new PluginEvent();
                pe.arg1 = adapter;

                am.SendPluginEvent("adapterMode", pe);

                InputAssignItem[] itms = FindObjectsOfType<InputAssignItem>();
                foreach (InputAssignItem itm in itms)
                {
                    itm.Setup();
                }

                if (am.inputModeHash != -1)
                {
                    // Show instructions.
                    if (Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        UIManager.instance.ShowInformation("In order for your USB controller to work properly with AccuRC, you'll need to calibrate it in Windows first.", 10f);
                    }
                }
            }
        }


        /// <summary>
        /// Stores the slider value as an integer setting. The model reset is deferred to OnDisable
        /// through m_NeedsReset, so live dragging never resets the model.
        /// </summary>
        public void OnCyclicDeadbandSlider()
        {
            if (isInitialising)
            {
                return;
            }

            ApplicationManager am = ApplicationManager.instance;
            m_NeedsReset = true;
            am.SetSettingAsInt("cyclicDeadband", m_CyclicDeadbandSlider.GetValueAsInt());
        }

        public void OnGyroDeadbandSlider()
        {
            if (isInitialising)
            {
                return;
            }

            ApplicationManager am = ApplicationManager.instance;
            m_NeedsReset = true;
            am.SetSettingAsInt("gyroDeadband", m_GyroDeadbandSlider.GetValueAsInt());
        }

        /// <summary>
        /// Stores both the device name and its index, then rebuilds the player controllers.
        /// SetupPages prefers a name match over the stored index, so a saved choice follows the
        /// joystick if its position in the list changes.
        /// </summary>
        public void OnDevicesDropDown(int val)
        {
            if (isInitialising)
            {
                return;
            }
            if (m_DevicesDropDown)
            {
                ApplicationManager am = ApplicationManager.instance;
                WeldetroInputManager imgr = WeldetroInputManager.instance;
                string val_str = m_DevicesDropDown.options[m_DevicesDropDown.value].text;
                am.SetSetting("selectedJoystick", val_str);
                am.SetSetting("selectedJoystickIdx", m_DevicesDropDown.value.ToString());

                imgr.SetupPlayerControllers();
            }
        }

        /// <summary>
        /// For the "adapter_mode" tag, parses the result rows and selects the option whose value
        /// equals each row's value. If several rows match, the last one decides the selection.
        /// </summary>
        override public void OnQueryResult(string tag, string queryStr)
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;

                List<string> makes = am.GetTxMakes();

                if (tag == "txmake")
                {
                }
                if (tag == "adapter_mode")
                {
                    query qry = JsonUtility.FromJson<query>(queryStr);
                    foreach (rows r in qry.rows)
                    {
                        string val = r.GetFieldValue("value");

                        for (int i = 0; i < am.adapterModeOptions.Length; ++i)
                        {
                            weldetro.json.option o = am.adapterModeOptions[i];
                            if (o.value == val)
                            {
                                m_AdapterDropDown.captionText.text = o.text;
                                m_AdapterDropDown.value = i;
                            }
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
        /// Each adapter source overrides the one before it. The first option is the base; saved
        /// wizard data replaces it; a settings row replaces that. For example, if the wizard saved
        /// option 2 and the settings table holds option 4, the dropdown ends on 4, and only that
        /// last step sends "adapterMode". Deadbands default to 15 when unset. Direct input is on
        /// only when the stored string is exactly "true".
        /// </summary>
        public void SetupPages()
        {
            m_IsInitialising = true;

            try
            {
                ApplicationManager am = ApplicationManager.instance;
                if (am)
                {
                    if (m_AdapterDropDown)
                    {
                        m_AdapterDropDown.options.Clear();
                        foreach (weldetro.json.option o in am.adapterModeOptions)
                        {
                            m_AdapterDropDown.options.Add(new Dropdown.OptionData(o.text));
                        }
                        int first_one = 0;
                        m_AdapterDropDown.captionText.text = am.adapterModeOptions[first_one].text;
                        m_AdapterDropDown.value = first_one;
                    }

                    if (m_DirectInputSwitch)
                    {
                        m_DirectInputSwitch.isOn = (am.GetSetting("directinput", string.Empty) == "true") ? true : false;
                    }

                    if (m_CyclicDeadbandSlider)
                    {
                        int val = am.GetSettingAsInt("cyclicDeadband", 15);
                        m_CyclicDeadbandSlider.SetValue((float)val);
                    }

                    if (m_GyroDeadbandSlider)
                    {
                        int val = am.GetSettingAsInt("gyroDeadband", 15);
                        m_GyroDeadbandSlider.SetValue((float)val);
                    }

                    if (m_DevicesDropDown)
                    {
                        m_DevicesDropDown.ClearOptions();

                        // The stored index is the fallback. It is replaced by the position of any
                        // device whose name equals the saved name, and if several names match, the
                        // last one wins.
                        int devIndex = am.GetSettingAsInt("selectedJoystickIdx", -1);
                        string selectedJoystick = am.GetSetting("selectedJoystick", string.Empty);

                        int i = 0;
                        List<string> devNames = WeldetroInputManager.instance.GetJoystickNames();
                        foreach (string devName in devNames)
                        {
                            m_DevicesDropDown.options.Add(new Dropdown.OptionData(devName));

                            if (devName == selectedJoystick)
                            {
                                devIndex = i;
                            }

                            ++i;
                        }

                        m_DevicesDropDown.value = devIndex;
                        m_DevicesDropDown.RefreshShownValue();
                    }
                }

                string wizdata = string.Empty;
                {
                    // PlayerPrefs returns the empty default when the key is absent, so the wizard
                    // JSON is parsed only when something was saved.
                    string sData = PlayerPrefs.GetString("setup_wizard_data", wizdata);
                    if (sData != wizdata)
                    {
                        json.setup_wizard_data wiz = JsonUtility.FromJson<json.setup_wizard_data>(sData);
                        if (m_AdapterDropDown)
                        {
                            for (int i = 0; i < am.adapterModeOptions.Length; ++i)
                            {
                                weldetro.json.option o = am.adapterModeOptions[i];
                                if (o.value == wiz.adapter)
                                {
                                    m_AdapterDropDown.captionText.text = o.text;
                                    m_AdapterDropDown.value = i;
                                    break;
                                }
                            }
                        }
                    }

                    if (m_AdapterDropDown)
                    {
                        // Old way, query the device
                        string queryStr = "SELECT value FROM settings WHERE param = 'adapter_mode'";
                        query qry = am.ExecuteQuery(queryStr);
                        foreach (rows r in qry.rows)
                        {
                            string val = r.GetFieldValue("value");

                            for (int i = 0; i < am.adapterModeOptions.Length; ++i)
                            {
                                weldetro.json.option o = am.adapterModeOptions[i];
                                if (o.value == val)
                                {
                                    m_AdapterDropDown.captionText.text = o.text;
                                    m_AdapterDropDown.value = i;

                                    // The dropdown callbacks return early while isInitialising is
                                    // set, so this explicit event is the only adapter announcement
                                    // SetupPages makes.
                                    PluginEvent pe = new PluginEvent();
                                    pe.arg1 = val;
                                    am.SendPluginEvent("adapterMode", pe);
                                }
                            }
                        }
                    }

                    {
                        InputAssignItem[] itms = FindObjectsOfType<InputAssignItem>();
                        foreach (InputAssignItem itm in itms)
                        {
                            itm.Setup();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            // Cleared outside the try block, so an exception during the refresh doesn't leave the
            // change handlers blocked.
            m_IsInitialising = false;
        }

        /// <summary>
        /// Maps the adapter to "bind_dsm2" or "bind_dsmx" and sends it as setAdapterMode. The dsm2
        /// test runs first, so a value containing both picks dsm2. Any other adapter sends nothing.
        /// </summary>
        public void ClickBind()
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                string adapter = am.adapterModeOptions[m_AdapterDropDown.value].value;

                string bind = string.Empty;
                if (adapter.Contains("dsm2"))
                {
                    bind = "bind_dsm2";
                }
                else if (adapter.Contains("dsmx"))
                {
                    bind = "bind_dsmx";
                }

                if (!string.IsNullOrEmpty(bind))
                {
                    PluginEvent pe = new PluginEvent();
                    pe.arg1 = bind;
                    am.SendPluginEvent("setAdapterMode", pe);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Returns "heli" for any model type not listed, since that is the initial value. These
        /// strings are the model-type keys SetupTx compares against.
        /// </summary>
        public string GetModelTypeAsString()
        {
            string modelType = "heli";
            switch (m_ModelType)
            {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                    modelType = "heli";
                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    modelType = "plane";
                    break;
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    modelType = "drone";
                    break;
                case Model.ModelType.E_MODEL_TYPE_CAR:
                    modelType = "car";
                    break;
                case Model.ModelType.E_MODEL_TYPE_MISC:
                    modelType = "misc";
                    break;
            }

            return modelType;
        }


        /// <summary>
        /// Chooses the tx-data command for the current tab and sends it through setAdapterMode.
        /// "misc" and anything unrecognised fall back to the helicopter command.
        /// </summary>
        public void SetupTx()
        {
            ApplicationManager app = ApplicationManager.instance;
            string modelType = GetModelTypeAsString();
            
            PluginEvent pe = new PluginEvent();

            if (modelType == "heli")
            {
                pe.arg1 = "setTxDataHeli";
            }
            else if (modelType == "plane")
            {
                pe.arg1 = "setTxDataPlane";
            }
            else if (modelType == "drone")
            {
                pe.arg1 = "setTxDataDrone";
            }
            else if (modelType == "car")
            {
                pe.arg1 = "setTxDataCar";
            }
            else
            {
                pe.arg1 = "setTxDataHeli";
            }

            app.SendPluginEvent("setAdapterMode", pe);
        }

        /// <summary>
        /// Stores the switch as "true" or "false", which is the exact form SetupPages reads back.
        /// It then sends "directinput" through setAdapterMode.
        /// </summary>
        public void OnDirectInputSwitch()
        {
            ApplicationManager app = ApplicationManager.instance;
            bool val = m_DirectInputSwitch.isOn;
            string str = val == false ? "false" : "true";
            app.SetSetting("directinput", str);

            PluginEvent pe = new PluginEvent();
            pe.arg1 = "directinput";
            app.SendPluginEvent("setAdapterMode", pe);
        }

        /// <summary>
        /// Reloads the default mapping for the stored transmitter make. The make comes from the
        /// last matching settings row; with no row, the built-in default is kept. All rx_map rows
        /// are deleted, then the reference rows for that make are copied in for each of the five
        /// model types. Deleting first keeps the copies from sitting beside old rows. A type with
        /// no reference rows for the make ends up empty. The active items are refreshed afterwards.
        /// </summary>
        public void OnResetClick()
        {
            try {
                ApplicationManager app = ApplicationManager.instance;

                string makeName = "Spektrum";
                string queryStr = "select * from settings where param = 'txmake'";
                json.query qry = app.ExecuteQuery(queryStr);
                foreach (rows r in qry.rows)
                {
                    makeName = r.GetFieldValue("value");
                }

                // A null field value becomes empty. Single quotes are doubled so the name stays
                // inside its quoted SQL literal: A'B becomes A''B.
                makeName = (makeName ?? string.Empty).Replace("'", "''");

                // Copy from refdb into "user db"

                string deletestr = "DELETE FROM rx_map";
                app.ExecuteQuery(deletestr);

                string helistr = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'heli' AND `emulation` = '" + makeName + "'";
                app.ExecuteQuery(helistr);

                string planestr = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'plane' AND `emulation` = '" + makeName + "'";
                app.ExecuteQuery(planestr);

                string droneStr = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'drone' AND `emulation` = '" + makeName + "'";
                app.ExecuteQuery(droneStr);

                string carstr = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'car' AND `emulation` = '" + makeName + "'";
                app.ExecuteQuery(carstr);

                string miscstr = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'misc' AND `emulation` = '" + makeName + "'";
                app.ExecuteQuery(miscstr);

                InputAssignItem[] itms = FindObjectsOfType<InputAssignItem>();
                foreach (InputAssignItem itm in itms)
                {
                    itm.Setup();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Forwards indicator status to m_TxPanel. Any exception, including an unset panel, is
        /// logged rather than thrown.
        /// </summary>
        public void SetStatusFromJson(json.switch_indicators_data data)
        {
            try
            {
                m_TxPanel.SetStatusFromJson(data);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
}
