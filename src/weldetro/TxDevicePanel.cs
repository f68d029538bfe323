/*
 * Drives the transmitter and input-device settings panel. It fills the transmitter make, adapter
 * mode and device dropdowns from application data and stored settings, and turns user changes into
 * stored settings, plugin events and a profile save. SetupPages runs on enable, on becoming
 * visible and on each controller connect or disconnect, and it raises isInitialising so the change
 * handlers return early while it assigns values. The InputAssignItem components under the input
 * configuration object are snapshotted into m_JoystickMapData, which the shared file dialog's
 * submit writes to or reads from an .accurcmap JSON file, and Setup pushes that data back to the
 * items. ClickSave or ClickImport must set m_AskedForFile before a submit is acted on, and the
 * active tab picks the model type that SetupTx sends as a plugin command.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


using Rewired;

using Controller = Rewired.Controller;
using System.IO;
using weldetro.json;


namespace weldetro
{
    public class TxDevicePanel : UIDialog
    {
        // Serializable data properties and fields.
        [SerializeField] private Button m_BindButton = null;
        /// <summary>
        /// Lists the names returned by GetTxMakes in their order; OnTxMakeDropDown uses its value
        /// as an index into that same list, so the options and the list must stay in step.
        /// </summary>
        [SerializeField] private Dropdown m_PresetsDropDown = null;
        /// <summary>
        /// Shows the text of each adapterModeOptions entry; Update, ClickBind and the change
        /// handlers use its value as an index into that same array to get the option's stored
        /// value.
        /// </summary>
        [SerializeField] private Dropdown m_AdapterDropDown = null;
        /// <summary>
        /// Filled with the current joystick names; OnDevicesDropDown persists both the chosen name
        /// and its index.
        /// </summary>
        [SerializeField] private Dropdown m_DevicesDropDown = null;
        /// <summary>
        /// Mirrors the rawinput setting, which is stored as the string true or false.
        /// </summary>
        [SerializeField] private SettingsSwitch m_DirectInputSwitch = null;
        [SerializeField] private SettingsSwitch m_XInputSwitch = null;

        /// <summary>
        /// True while SetupPages fills the controls; each handler that checks it returns at once,
        /// so filling the dropdowns writes no settings and sends no plugin events through them.
        /// </summary>
        [SerializeField] private bool m_IsInitialising = false;
        [SerializeField] private TabButtonsUI m_Tab = null;
        /// <summary>
        /// Set by the active tab and starting as helicopter; GetModelTypeAsString turns it into the
        /// name that picks SetupTx's command.
        /// </summary>
        [SerializeField] private Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
        /// <summary>
        /// Receives the switch status passed to SetStatusFromJson.
        /// </summary>
        public SwitchIndicatorsPanel m_TxPanel;

        public bool isInitialising
        { 
            get { return m_IsInitialising; }  
            set { m_IsInitialising = value; } 
        }

        /// <summary>
        /// Snapshot of every InputAssignItem's mapping: rebuilt before a save, replaced by a loaded
        /// file, and searched by GetFunctionData when Setup restores the items.
        /// </summary>
        private joystick_map_data m_JoystickMapData = new joystick_map_data();

        /// <summary>
        /// Set while the file dialog is open for this panel's import or save.
        /// </summary>
        private bool m_AskedForFile = false;

        /// <summary>
        /// Controller arrival and removal both rebuild the pages, so the device dropdown follows
        /// the connected joysticks.
        /// </summary>
        private void JoystickConnected(StateChangedEventArgs args)
        {
            SetupPages();
        }

        private void JoystickPreDisconnect(StateChangedEventArgs args)
        {
            
        }

        private void JoystickDisconnected(StateChangedEventArgs args)
        {
            SetupPages();
        }

        /// <summary>
        /// Unity calls this when a renderer on this object becomes visible; it rebuilds the pages
        /// the same way as enabling does.
        /// </summary>
        private void OnBecameVisible()
        {
            SetupPages();
        }

        /// <summary>
        /// Subscribes to the static controller events while the panel is enabled and then fills the
        /// pages; OnDisable removes the same three handlers, so repeated enable and disable cycles
        /// do not stack subscriptions.
        /// </summary>
        private void OnEnable()
        {
            try
            {
                WeldetroInputManager.ControllerConnectedEvent += JoystickConnected;
                WeldetroInputManager.ControllerPreDisconnectEvent += JoystickPreDisconnect;
                WeldetroInputManager.ControllerDisconnectedEvent += JoystickDisconnected;

                SetupPages();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnDisable()
        {
            try
            {
                WeldetroInputManager.ControllerConnectedEvent -= JoystickConnected;
                WeldetroInputManager.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
                WeldetroInputManager.ControllerDisconnectedEvent -= JoystickDisconnected;

                // The transmitter is tested before saving, so disabling the panel when there is
                // none only unsubscribes.
                var transmitter = Transmitter.instance;
                if (transmitter)
                {
                    transmitter.SaveDeviceSettings();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The file dialog events are static and shared by every file dialog, so from here on this
        /// panel sees every submit and relies on m_AskedForFile to filter them. Tab activation
        /// reaches OnPanelActivated only when a tab is assigned.
        /// </summary>
        public override void Start()
        {
            try
            {
                base.Start();

                FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
                FileBrowserDialog.cancelClicked += ClickFileDialogCancel;

                if(m_Tab)
                {
                    m_Tab.panelActivated += OnPanelActivated;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Maps the tab index to a model type: 0 helicopter, 1 plane, 2 multi rotor, 3 car. Any
        /// other index leaves m_ModelType unchanged, so misc is never chosen from the tabs. Nothing
        /// is sent here; the new type takes effect on the next SetupTx call, as made by Setup or
        /// OnTxMakeDropDown.
        /// </summary>
        private void OnPanelActivated(int val)
        {
            var appMan = ApplicationManager.instance;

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

        /// <summary>
        /// Removes the static file dialog handlers so the shared dialog keeps no reference to a
        /// destroyed panel.
        /// </summary>
        public override void OnDestroy()
        {
            FileBrowserDialog.submitClicked -= ClickFileDialogSubmit;
            FileBrowserDialog.cancelClicked -= ClickFileDialogCancel;
        }

        /// <summary>
        /// Re-adds the file dialog handlers after a script reload, pairing with the removal in
        /// OnDestroy.
        /// </summary>
        public override void OnScriptsReloaded()
        {
            FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
            FileBrowserDialog.cancelClicked += ClickFileDialogCancel;
        }

        /// <summary>
        /// Refills m_JoystickMapData with one entry for each InputAssignItem found among the input
        /// configuration object's children.
        /// </summary>
        private void RebuildJoystickData()
        {
            try
            {
                var weldetroApp = ApplicationManager.instance;
                var weldetroState = weldetroApp.weldetroState;
                var weldetroInput = weldetroState.playerInputState;
                var uiMan = UIManager.instance;

                // Clearing first means the snapshot holds only the items present now, with nothing
                // left from an earlier load or save.
                m_JoystickMapData.functions.Clear();

                var inputConfigGO = uiMan.inputConfiguration.gameObject;

                var inputChildren = Util.GetAllChildren(inputConfigGO);
                foreach (var child in inputChildren)
                {
                    var inputAssignItem = child.GetComponent<InputAssignItem>();
                    if (inputAssignItem)
                    {
                        // Each item applies its settings and is set up again before its fields are
                        // copied, so the snapshot holds the values that were just applied.
                        inputAssignItem.ApplySettings();
                        inputAssignItem.Setup();

                        joystick_function_data funcData = new joystick_function_data();
                        funcData.modelType = inputAssignItem.GetModelTypeAsString();
                        funcData.function = inputAssignItem.function;
                        // The field names cross over: id takes the item's channel and channel
                        // takes its cmap. Setup reads channel back into cmap, so a save followed
                        // by a load round-trips cmap, button and reverse, while id is written here
                        // but not read back.
                        funcData.id = inputAssignItem.channel;
                        funcData.channel = inputAssignItem.cmap;
                        funcData.button = inputAssignItem.buttonIndex;
                        funcData.reverse = inputAssignItem.reversed;

                        m_JoystickMapData.functions.Add(funcData);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Runs every frame. The bind button is enabled only when the chosen adapter mode value
        /// contains dsm2 or dsmx, which are the two cases for which ClickBind sends a command.
        /// </summary>
        public override void Update()
        {
            try
            {
                var weldetroApp = ApplicationManager.instance;
                var mode = weldetroApp.adapterModeOptions[m_AdapterDropDown.value].value;

                string statusStr = string.Empty;

                if (mode.Contains("dsm2"))
                {
                    m_BindButton.interactable = true;
                }
                else if (mode.Contains("dsmx"))
                {
                    m_BindButton.interactable = true;
                }
                else
                {
                    m_BindButton.interactable = false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Linear search for the first entry whose function and model type strings both match
        /// exactly. A later duplicate is never returned, and null means there is no stored mapping
        /// for that item.
        /// </summary>
        public joystick_function_data GetFunctionData(string functionName, string modelType)
        {
            foreach (var func in m_JoystickMapData.functions)
            {
                if (func.function == functionName && func.modelType == modelType)
                {
                    return func;
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes stored mappings onto every InputAssignItem under the input configuration object
        /// and then sends the model type command. The lookups go through GetFunctionData, so the
        /// values come from m_JoystickMapData.
        /// </summary>
        public void Setup(joystick_map_data data)
        {
            var uiMan = UIManager.instance;
            var inputConfigGO = uiMan.inputConfiguration.gameObject;
            var inputChildren = Util.GetAllChildren(inputConfigGO);

            // Pre store all data obj to prevent overriding values when setting it up.
            foreach (var child in inputChildren)
            {
                var inputAssignItem = child.GetComponent<InputAssignItem>();
                if (inputAssignItem)
                {
                    inputAssignItem.Setup();

                    // Items are matched by function name together with model type, so the same
                    // function under different model types keeps separate entries.
                    string modelType = inputAssignItem.GetModelTypeAsString();
                    var funcData = GetFunctionData(inputAssignItem.function, modelType);
                    // An item with no matching entry keeps its current cmap, button and reverse,
                    // but still has its settings applied below.
                    if (funcData != null)
                    {
                        inputAssignItem.cmap = funcData.channel;
                        inputAssignItem.buttonIndex = funcData.button;
                        inputAssignItem.SetReversed(funcData.reverse);
                    }

                    inputAssignItem.ApplySettings();
                    inputAssignItem.Setup();
                }
            }

            // The second pass sets up every item again only after the first pass has changed all
            // of them.
            foreach (var child in inputChildren)
            {
                var inputAssignItem = child.GetComponent<InputAssignItem>();
                if (inputAssignItem)
                {
                    inputAssignItem.Setup();
                }
            }

            // Sends the setTxData command for the current tab's model type after the items are
            // restored.
            SetupTx();
        }

        // A cancelled file dialog leaves no submit to wait for.
        public void ClickFileDialogCancel(string fileName)
        {
            m_AskedForFile = false;
        }

        /// <summary>
        /// Shared by every file dialog, so it ignores submits that it did not ask for, and those
        /// while the input configuration dialog is hidden. Load replaces the whole map data from
        /// the file; save rebuilds it first.
        /// </summary>
        public void ClickFileDialogSubmit(string filePath)
        {
            var uiMan = UIManager.instance;

            // The flag is cleared before the dialog checks, so a submit that arrives while the
            // configuration dialog is hidden still uses up the request, and save or import has to
            // be clicked again.
            if (!m_AskedForFile)
            {
                return;
            }
            m_AskedForFile = false;

            if (!uiMan.inputConfiguration)
            {
                return;
            }

            if (!uiMan.inputConfiguration.dialog.visible)
            {
                return;
            }

            var fileBrowser = uiMan.fileBrowser;
            if (fileBrowser)
            {
                // The file browser's mode decides the direction: Open parses the whole file as
                // JSON into a new map object that replaces the old one, and Save serialises a
                // freshly rebuilt snapshot with indentation.
                if (fileBrowser.mode == FileBrowserDialog.Mode.Open)
                {
                    string jsonStr = File.ReadAllText(filePath);
                    m_JoystickMapData = JsonUtility.FromJson<joystick_map_data>(jsonStr);

                    Setup(m_JoystickMapData);
                }
                else if(fileBrowser.mode == FileBrowserDialog.Mode.Save)
                {
                    // Rebuilding before serialising makes the file hold the items' current
                    // mappings rather than the last loaded ones.
                    RebuildJoystickData();
                    
                    string jsonStr = JsonUtility.ToJson(m_JoystickMapData, true);

                    string finalPath = filePath;
                    // The extension is appended only when the path does not contain it anywhere:
                    // heli becomes heli.accurcmap, heli.accurcmap stays as it is, and because the
                    // test is Contains, heli.accurcmap.old is also left unchanged.
                    string fileExt = ".accurcmap";
                    if (!finalPath.Contains(fileExt))
                    {
                        finalPath += fileExt;
                        
                    }
                    File.WriteAllText(finalPath, jsonStr);
                }
            }
        }

        /// <summary>
        /// Opens a save dialog in the documents path, filtered to .accurcmap files. The flag is set
        /// before the dialog shows, so its later submit is accepted.
        /// </summary>
        public void ClickSave()
        {
            try
            {
                var appMan = ApplicationManager.instance;
                var path = appMan.pathData.mydocumentsPath;

                var uiState = UIStateManager.instance;
                if (uiState)
                {
                    m_AskedForFile = true;
                    uiState.ShowFileSaveDialog(path, "*.accurcmap");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Like ClickSave, but it opens a file open dialog, whose submit loads a map.
        /// </summary>
        public void ClickImport()
        {
            try
            {
                var appMan = ApplicationManager.instance;
                var path = appMan.pathData.mydocumentsPath;

                var uiState = UIStateManager.instance;
                if (uiState)
                {
                    m_AskedForFile = true;
                    uiState.ShowFileOpenDialog(path, "*.accurcmap");
                }
            }  
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the selected make from the dropdown rather than from val and stores it as the
        /// txmake setting. It then tells the plugin, sets up all active InputAssignItem objects
        /// again, resends the model type command and saves the current profile.
        /// </summary>
        public void OnTxMakeDropDown(int val)
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                var appMan = ApplicationManager.instance;
                var dbMan = DatabaseManager.instance;

                // The dropdown index goes straight into GetTxMakes, which relies on SetupPages
                // having filled the options from that same list in the same order.
                var makes = appMan.GetTxMakes();
                var make = makes[m_PresetsDropDown.value];
                dbMan.SetSetting("txmake", make);

                PluginEvent evt = new PluginEvent();
                evt.arg1 = make;
                appMan.SendPluginEvent("txMake", evt);

                // Update all input fields.
                var inputAssignItems = FindObjectsOfType<InputAssignItem>();
                // FindObjectsOfType returns only active objects, so items on inactive objects are
                // not set up again here.
                foreach (var inputAssignItem in inputAssignItems)
                {
                    inputAssignItem.Setup();
                }

                SetupTx();

                var transmitter = Transmitter.instance;
                transmitter.SaveCurrentProfile();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Stores the chosen adapter mode's value as the adapter_mode setting, which SetupPages
        /// reads back, and sends it as a txMode plugin event before setting up the items and saving
        /// the profile.
        /// </summary>
        public void OnTxModeDropDown(int val)
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                var appMan = ApplicationManager.instance;
                var mode = appMan.adapterModeOptions[m_AdapterDropDown.value].value;

                appMan.SetSetting("adapter_mode", mode);

                // Send the event.
                PluginEvent evt = new PluginEvent();
                evt.arg1 = mode;
                appMan.SendPluginEvent("txMode", evt);

                // Update all input fields.
                var inputAssignItems = FindObjectsOfType<InputAssignItem>();
                foreach (var inputAssignItem in inputAssignItems)
                {
                    inputAssignItem.Setup();
                }

                var transmitter = Transmitter.instance;
                transmitter.SaveCurrentProfile();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Applies the chosen adapter mode to the application's inputMode and sends it as
        /// adapterMode. It does not write the adapter_mode setting that SetupPages restores from.
        /// </summary>
        public void OnAdapterDropDown(int val)
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                var appMan = ApplicationManager.instance;
                var mode = appMan.adapterModeOptions[m_AdapterDropDown.value].value;

                appMan.inputMode = mode;

                // Send the event.
                PluginEvent evt = new PluginEvent();
                evt.arg1 = mode;
                appMan.SendPluginEvent("adapterMode", evt);

                // Update all input fields.
                var inputAssignItems = FindObjectsOfType<InputAssignItem>();
                foreach (var inputAssignItem in inputAssignItems)
                {
                    inputAssignItem.Setup();
                }

                var transmitter = Transmitter.instance;
                transmitter.SaveCurrentProfile();

                // The calibration notice appears only in a Windows player build, and only when
                // inputModeHash is not -1 after the mode change.
                if (appMan.inputModeHash != -1 && Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    UIManager.instance.ShowInformation("In order for your USB controller to work properly with AccuRC, you'll need to calibrate it in Windows first.", 10f);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Persists both the device name and its index. SetupPages prefers the name and falls back
        /// to the index, so the choice survives a reordered device list. The player controllers are
        /// then set up again for the new selection.
        /// </summary>
        public void OnDevicesDropDown(int val)
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                var appMan = ApplicationManager.instance;
                var dbMan = DatabaseManager.instance;

                // Reads the option text at the current value, so an empty device list throws here
                // and the exception is logged.
                string selectedJoystick = m_DevicesDropDown.options[m_DevicesDropDown.value].text;
                dbMan.SetSetting("selectedJoystick", selectedJoystick);
                dbMan.SetSetting("selectedJoystickIdx", m_DevicesDropDown.value.ToString());

                var transmitter = Transmitter.instance;
                transmitter.SaveCurrentProfile();

                var weldetroInput = WeldetroInputManager.instance;
                weldetroInput.SetupPlayerControllers();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Handles the results of queries tagged txmake or adapter_mode; each result is a JSON
        /// query whose rows carry a value field. A row's value selects the entry with the same make
        /// text or option value. No match leaves the dropdown unchanged, and with several rows the
        /// last match wins.
        /// </summary>
        public override void OnQueryResult(string tag, string queryStr)
        {
            try
            {
                var appMan = ApplicationManager.instance;
                var makes = appMan.GetTxMakes();

                if (tag == "txmake")
                {
                    var r = JsonUtility.FromJson<query>(queryStr);
                    foreach (var row in r.rows)
                    {
                        string val = Util.GetFieldValue(row, "value");
                        for (int i = 0; i < makes.Count; i++)
                        {
                            var make = makes[i];
                            if (make == val)
                            {
                                m_PresetsDropDown.captionText.text = make;
                                m_PresetsDropDown.value = i;
                            }
                        }
                    }
                }

                if (tag == "adapter_mode")
                {
                    var r = JsonUtility.FromJson<query>(queryStr);
                    foreach (var row in r.rows)
                    {
                        string val = Util.GetFieldValue(row, "value");
                        for (int i = 0; i < appMan.adapterModeOptions.Length; i++)
                        {
                            var option = appMan.adapterModeOptions[i];
                            if (option.value == val)
                            {
                                m_AdapterDropDown.captionText.text = option.text;
                                m_AdapterDropDown.value = i;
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
        /// Fills every control from application data and stored settings. Defaults are set first
        /// and then overridden by the saved txmake and adapter_mode rows, so a missing row keeps
        /// the default.
        /// </summary>
        public void SetupPages()
        {
            // Raised before any control changes, so handlers that check it ignore the value
            // assignments. It is lowered after the catch, so an exception does not leave it set.
            isInitialising = true;

            try
            {
                var appMan = ApplicationManager.instance;

                if (appMan)
                {
                    if (m_PresetsDropDown)
                    {
                        m_PresetsDropDown.options.Clear();

                        var makes = appMan.GetTxMakes();
                        foreach (var make in makes)
                        {
                            m_PresetsDropDown.options.Add(new Dropdown.OptionData(make));
                        }

                        // The make list starts at index 10, so GetTxMakes must return at least 11
                        // entries; with fewer, this line throws, the exception is logged and the
                        // rest of the setup is skipped.
                        int indexDefault = 10;
                        m_PresetsDropDown.captionText.text = makes[indexDefault];
                        m_PresetsDropDown.value = indexDefault;
                    }

                    if (m_AdapterDropDown)
                    {
                        m_AdapterDropDown.options.Clear();

                        foreach (var option in appMan.adapterModeOptions)
                        {
                            m_AdapterDropDown.options.Add(new Dropdown.OptionData(option.text));
                        }

                        // The adapter mode defaults to the first option until the stored
                        // adapter_mode row is applied below.
                        int indexDefault = 0;
                        m_AdapterDropDown.captionText.text = appMan.adapterModeOptions[indexDefault].text;
                        m_AdapterDropDown.value = indexDefault;
                    }

                    if (m_DirectInputSwitch)
                    {
                        // Only the exact string true turns the switch on; a missing setting
                        // becomes the empty string and so leaves it off.
                        m_DirectInputSwitch.isOn = appMan.GetSetting("rawinput", string.Empty) == "true";
                    }

                    if (m_DevicesDropDown)
                    {
                        m_DevicesDropDown.ClearOptions();

                        // The stored index is the fallback, and the loop below replaces it with
                        // the position of the name equal to the stored name. For example, a stored
                        // name Pad B with stored index 0 and a current list of Pad A, Pad B gives
                        // index 1. With duplicate names the last match wins.
                        int selectedJoystickIdx = appMan.GetSettingAsInt("selectedJoystickIdx", -1);
                        string selectedJoystick = appMan.GetSetting("selectedJoystick", string.Empty);


                        int i = 0;
                        var joystickNames = WeldetroInputManager.instance.GetJoystickNames();
                        foreach (var joystickName in joystickNames)
                        {
                            m_DevicesDropDown.options.Add(new Dropdown.OptionData(joystickName));

                            if (joystickName == selectedJoystick)
                            {
                                selectedJoystickIdx = i;
                            }

                            ++i;
                        }

                        m_DevicesDropDown.value = selectedJoystickIdx;
                        m_DevicesDropDown.RefreshShownValue();
                    }
                }

                // Restores the saved make with a direct query. The loop runs over all makes
                // without stopping at a match, so the last match stays selected.
                var txMakes = appMan.GetTxMakes();

                string query = "SELECT value FROM settings WHERE param = 'txmake'";
                var qr = appMan.ExecuteQuery(query);
                foreach (var row in qr.rows)
                {
                    string val = Util.GetFieldValue(row, "value");
                    for (int i = 0; i < txMakes.Count; i++)
                    {
                        var make = txMakes[i];
                        if (make == val)
                        {
                            m_PresetsDropDown.captionText.text = make;
                            m_PresetsDropDown.value = i;
                            m_PresetsDropDown.RefreshShownValue();
                        }
                    }
                }

                // The change handlers return early during setup, so a restored adapter mode is
                // sent to the plugin here directly as adapterMode.
                query = "SELECT value FROM settings WHERE param = 'adapter_mode'";
                qr = appMan.ExecuteQuery(query);
                foreach (var row in qr.rows)
                {
                    string val = Util.GetFieldValue(row, "value");
                    for (int i = 0; i < appMan.adapterModeOptions.Length; i++)
                    {
                        var option = appMan.adapterModeOptions[i];
                        if (option.value == val)
                        {
                            m_AdapterDropDown.captionText.text = option.text;
                            m_AdapterDropDown.value = i;
                            m_AdapterDropDown.RefreshShownValue();

                            var evt = new PluginEvent();
                            evt.arg1 = val;
                            appMan.SendPluginEvent("adapterMode", evt);
                        }
                    }
                }

                // Update all input fields.
                var inputAssignItems = FindObjectsOfType<InputAssignItem>();
                foreach (var inputAssignItem in inputAssignItems)
                {
                    inputAssignItem.Setup();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            isInitialising = false;
        }

        /// <summary>
        /// Turns the chosen adapter mode into a bind command: a value containing dsm2 gives
        /// bind_dsm2, otherwise one containing dsmx gives bind_dsmx, and any other mode sends
        /// nothing. A value containing both counts as dsm2 because that test comes first.
        /// </summary>
        public void ClickBind()
        {
            try
            {
                var appMan = ApplicationManager.instance;
                var mode = appMan.adapterModeOptions[m_AdapterDropDown.value].value;

                string pluginEventArg = string.Empty;

                if (mode.Contains("dsm2"))
                {
                    pluginEventArg = "bind_dsm2";
                }
                else if (mode.Contains("dsmx"))
                {
                    pluginEventArg = "bind_dsmx";
                }

                if (!string.IsNullOrEmpty(pluginEventArg))
                {
                    var evt = new PluginEvent();
                    evt.arg1 = pluginEventArg;
                    appMan.SendPluginEvent("setAdapterMode", evt);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Returns the short name for m_ModelType; an enum value with no case keeps the heli
        /// default.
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
        /// Sends a setTxData command for the current model type through the setAdapterMode event.
        /// For example, misc has no branch of its own and falls to the else, so it sends
        /// setTxDataHeli, as any unmatched name does.
        /// </summary>
        public void SetupTx()
        {
            var appMan = ApplicationManager.instance;

            string modelType = GetModelTypeAsString();

            // Update the transmitter data.
            var evt = new PluginEvent();
            if (modelType == "heli")
            {
                evt.arg1 = "setTxDataHeli";
            }
            else if (modelType == "plane")
            {
                evt.arg1 = "setTxDataPlane";
            }
            else if (modelType == "drone")
            {
                evt.arg1 = "setTxDataDrone";
            }
            else if (modelType == "car")
            {
                evt.arg1 = "setTxDataCar";
            }
            else
            {
                evt.arg1 = "setTxDataHeli";
            }
            appMan.SendPluginEvent("setAdapterMode", evt);
        }


        /// <summary>
        /// Stores the switch state as the rawinput setting, as the same true or false string that
        /// SetupPages reads. It then applies the state to the input manager and saves the profile,
        /// and it returns early while this panel or the switch itself is initialising.
        /// </summary>
        public void OnDirectInputSwitch()
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                if (m_DirectInputSwitch.isInitialising)
                {
                    return;
                }

                if (m_DirectInputSwitch)
                {
                    var appMan = ApplicationManager.instance;
                    var dbMan = DatabaseManager.instance;

                    bool isDirectInput = m_DirectInputSwitch.isOn;

                    string val = isDirectInput ? "true" : "false";
                    dbMan.SetSetting("rawinput", val);

                    var weldetroInput = WeldetroInputManager.instance;
                    if (weldetroInput)
                    {
                        weldetroInput.SetRawInput(isDirectInput);
                    }

                    var transmitter = Transmitter.instance;
                    if (transmitter)
                    {
                        transmitter.SaveCurrentProfile();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Replaces the working rx_map table with the refdb.rx_map rows that match the stored
        /// transmitter make, for the five model types heli, plane, drone, car and misc.
        /// </summary>
        public void OnResetClick()
        {
            try
            {
                var appMan = ApplicationManager.instance;

                // Get the Emulation.
                string emulation = "Spektrum";
                // The stored txmake value is the emulation to copy. With several rows the last one
                // wins, and with none the literal default stays.
                string query = "select * from settings where param = 'txmake'";
                var qr = appMan.ExecuteQuery(query);
                foreach (var row in qr.rows)
                {
                    emulation = Util.GetFieldValue(row, "value");
                }
                // Single quotes are doubled so the value stays inside the quoted SQL literal it is
                // joined into, so a'b becomes a''b. A null field value becomes the empty string
                // first.
                emulation = (emulation ?? string.Empty).Replace("'", "''");

                // All existing mapping rows are deleted before the copies, so after a full run
                // rx_map holds only the reference rows for this emulation in the five listed
                // types.
                query = "DELETE FROM rx_map";
                appMan.ExecuteQuery(query);

                // Create the new tx map data.
                query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
                    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map " +
                    "WHERE `type` = 'heli' AND `emulation` = '" + emulation + "'";
                // Each model type is copied by its own statement. If one throws, the catch skips
                // the rest, and rx_map keeps only the types inserted so far.
                appMan.ExecuteQuery(query);

                query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
                    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map " +
                    "WHERE `type` = 'plane' AND `emulation` = '" + emulation + "'";
                appMan.ExecuteQuery(query);

                query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
                    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map " +
                    "WHERE `type` = 'drone' AND `emulation` = '" + emulation + "'";
                appMan.ExecuteQuery(query);

                query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
                    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map " +
                    "WHERE `type` = 'car' AND `emulation` = '" + emulation + "'";
                appMan.ExecuteQuery(query);

                query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) " +
                    "SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map " +
                    "WHERE `type` = 'misc' AND `emulation` = '" + emulation + "'";
                appMan.ExecuteQuery(query);

                // Active items are set up again after the reset.
                var inputAssignItems = FindObjectsOfType<InputAssignItem>();
                foreach (var inputAssignItem in inputAssignItems)
                {
                    inputAssignItem.Setup();
                }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Forwards the switch status to m_TxPanel; an exception from that call is logged and not
        /// passed on.
        /// </summary>
        public void SetStatusFromJson(switch_indicators_data data)
        {
            try
            {
                m_TxPanel.SetStatusFromJson(data);
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Starts joy.cpl, the Windows game controller settings, through the shell.
        /// </summary>
        public void ClickDeviceCalibration()
        {
            System.Diagnostics.Process.Start("joy.cpl");
        }
    }
}
