/*
 * Runs a setup wizard page whose dropdowns collect language, response mode, transmitter make and
 * mode, adapter mode and input device, then saves the choices. SetupPages fills the assigned
 * dropdowns from ApplicationManager lists and database tables and picks fixed defaults. It then
 * overrides them with the JSON saved under setup_wizard_data in PlayerPrefs and with rows in the
 * settings table, while isInitialising makes the dropdown callbacks ignore these changes. Joystick
 * connect and disconnect events, subscribed in OnEnable and removed in OnDisable, rebuild the
 * device list. ClickFinish reads each assigned dropdown, writes settings, PlayerPrefs and plugin
 * events, then applies the chosen response mode preset to the current model through
 * SetupResponseMode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.EventSystems;
using PRIBETRO;
using Rewired;
using weldetro.json;


namespace weldetro
{
    public class SetupWizardDialog : PRIBETRO.FBWizardBase
    {
        /// <summary>
        /// Set true for the whole of SetupPages. OnLanguageDropDown and OnDeviceDropDown do nothing
        /// while it is true, so values set from code are not treated as user choices.
        /// </summary>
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
        [SerializeField]
        private TransmitterSelect m_TransmitterSelect;
        /// <summary>
        /// Filled by SetupPages with one entry per enabled language row. OnLanguageDropDown and
        /// ClickFinish look an entry up by the language dropdown's current position.
        /// </summary>
        [SerializeField]
        private List<LanguageOption> m_LanguageOptions = new List<LanguageOption>();
        [SerializeField]
        private Dropdown m_LanguageDropDown;
        /// <summary>
        /// Its position plus one is stored as the response mode, so the first option is mode 1.
        /// </summary>
        [SerializeField]
        private Dropdown m_FlybarlessSettingDropDown;
        [SerializeField]
        private Dropdown m_TxMakeDropDown;
        /// <summary>
        /// The selected option's value goes only into the saved wizard data and its plugin event,
        /// not into the settings table.
        /// </summary>
        [SerializeField]
        private Dropdown m_TxModeDropDown;
        [SerializeField]
        private Dropdown m_AdapterDropDown;
        /// <summary>
        /// Lists the names returned by the input manager. Its selected text decides whether the
        /// adapter dropdown is locked.
        /// </summary>
        [SerializeField]
        private Dropdown m_DevicesDropDown;
        [SerializeField]
        private bool m_IsInitialising;

        public SetupWizardDialog()
        {
        }

        /// <summary>
        /// Rebuilds the assigned dropdowns and restores earlier choices. Order matters: fixed
        /// defaults come first, then the saved wizard JSON, then the settings table for transmitter
        /// make and adapter, and last UpdateAdapterDropDownState. Each later source wins where it
        /// finds a matching option. Any exception is logged and skips the remaining steps, but the
        /// adapter state update still runs and isInitialising is still reset.
        /// </summary>
        public override void SetupPages()
        {
            isInitialising = true;
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;
                if (appManager)
                {
                    if (m_LanguageDropDown)
                    {
                        string query = "select * from languages";
                        weldetro.json.query result = appManager.ExecuteQuery(query);
                        {
                            Dropdown dropDown = m_LanguageDropDown;
                            dropDown.options.Clear();
                            // The stored language code, with "en" as the fallback, decides which
                            // option starts selected.
                            string selectedLanguageCode = databaseManager.GetSetting("language", "en");
                            // A stored empty value is replaced by "en" and written back, so later
                            // reads find a real code.
                            if (string.IsNullOrEmpty(selectedLanguageCode))
                            {
                                selectedLanguageCode = "en";
                                databaseManager.SetSetting("language", selectedLanguageCode);
                            }
                            int index = 0;
                            // The index counts only enabled rows, the ones that get an option, so
                            // it stays the dropdown position of the row's option.
                            foreach (weldetro.json.rows row in result.rows)
                            {
                                string isoCode = Util.GetFieldValue(row, "iso_code");
                                string displayName = Util.GetFieldValue(row, "display_name");
                                string englishName = Util.GetFieldValue(row, "english_name");
                                bool enabled = Util.GetFieldValueAsInt(row, "enabled") == 1;
                                if (enabled)
                                {
                                    LanguageOption lo = new LanguageOption();
                                    lo.language = englishName;
                                    lo.code = isoCode;
                                    lo.displayName = displayName;
                                    lo.enabled = enabled;
                                    m_LanguageOptions.Add(lo);
                                    dropDown.options.Add(new Dropdown.OptionData(lo.language));
                                    // Only a row whose code equals the stored code becomes
                                    // selected. If none matches, the dropdown keeps its current
                                    // value.
                                    if (lo.code == selectedLanguageCode)
                                    {
                                        // The caption shows the display name while the list
                                        // options hold the English name. RefreshShownValue in
                                        // MakePageActive later redraws the caption from the option
                                        // text.
                                        dropDown.captionText.text = m_LanguageOptions[index].displayName;
                                        dropDown.value = index;
                                    }
                                    ++index;
                                }
                            }
                        }
                    }

                    if (m_FlybarlessSettingDropDown)
                    {
                        {
                            m_FlybarlessSettingDropDown.options.Clear();
                            // The default is the first response mode option. flybarlessOptions
                            // must not be empty, or the indexing below throws.
                            foreach (string option in appManager.flybarlessOptions)
                            {
                                m_FlybarlessSettingDropDown.options.Add(new Dropdown.OptionData(option));
                            }

                            int index = 0;
                            m_FlybarlessSettingDropDown.captionText.text = appManager.flybarlessOptions[index];
                            m_FlybarlessSettingDropDown.value = index;
                        }
                    }
                    if (m_TxMakeDropDown)
                    {
                        {
                            m_TxMakeDropDown.options.Clear();
                            List<string> opts = appManager.GetTxMakes();
                            foreach (string option in opts)
                            {
                                m_TxMakeDropDown.options.Add(new Dropdown.OptionData(option));
                            }
                            // The default make is the option at position 10, so GetTxMakes must
                            // return at least eleven entries. With fewer, the indexing throws and
                            // the outer catch skips everything after it, including device setup
                            // and restoring.
                            int index = 10;
                            m_TxMakeDropDown.captionText.text = opts[index];
                            m_TxMakeDropDown.value = index;
                        }
                    }
                    if (m_TxModeDropDown)
                    {
                        {
                            m_TxModeDropDown.options.Clear();
                            foreach (json.option option in appManager.txModeOptions)
                            {
                                m_TxModeDropDown.options.Add(new Dropdown.OptionData(option.text));
                            }
                            // The default transmitter mode is the second option, which needs at
                            // least two entries.
                            int index = 1;
                            m_TxModeDropDown.captionText.text = appManager.txModeOptions[index].text;
                            m_TxModeDropDown.value = index;
                        }
                    }
                    if (m_AdapterDropDown)
                    {
                        {
                            m_AdapterDropDown.options.Clear();
                            foreach (json.option option in appManager.adapterModeOptions)
                            {
                                m_AdapterDropDown.options.Add(new Dropdown.OptionData(option.text));
                            }
                            int index = 0;
                            m_AdapterDropDown.captionText.text = appManager.adapterModeOptions[index].text;
                            m_AdapterDropDown.value = index;
                        }
                    }

                    // Runs only when the application manager exists, like the dropdown fills above
                    // it.
                    SetupInputDevices();
                }

                {
                    string defaultValue = string.Empty;

                    {
                        // These are the choices saved by an earlier ClickFinish. The empty default
                        // means nothing was saved; then only the settings table below can change
                        // the defaults.
                        string json = PlayerPrefs.GetString("setup_wizard_data", defaultValue);
                        if (json != defaultValue)
                        {
                            setup_wizard_data data = JsonUtility.FromJson<setup_wizard_data>(json);

                            // Flybarless and transmitter make are matched by option text, while
                            // mode and adapter below are matched by option value, the same fields
                            // ClickFinish writes into the JSON. A saved choice with no matching
                            // option leaves the default in place.
                            if (m_FlybarlessSettingDropDown)
                            {
                                for (int i = 0; i < appManager.flybarlessOptions.Length; ++i)
                                {
                                    string option = appManager.flybarlessOptions[i];
                                    if (option == data.flybarlessSetting)
                                    {
                                        m_FlybarlessSettingDropDown.captionText.text = option;
                                        m_FlybarlessSettingDropDown.value = i;
                                        break;
                                    }
                                }
                            }

                            if (m_TxMakeDropDown)
                            {
                                {
                                    List<string> opts = appManager.GetTxMakes();
                                    for (int i = 0; i < opts.Count; ++i)
                                    {
                                        string option = opts[i];
                                        if (option == data.txMake)
                                        {
                                            m_TxMakeDropDown.captionText.text = option;
                                            m_TxMakeDropDown.value = i;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (m_TxModeDropDown)
                            {
                                for (int i = 0; i < appManager.txModeOptions.Length; ++i)
                                {
                                    weldetro.json.option option = appManager.txModeOptions[i];
                                    if (option.value == data.txMode)
                                    {
                                        m_TxModeDropDown.captionText.text = option.text;
                                        m_TxModeDropDown.value = i;
                                        break;
                                    }
                                }
                            }

                            if (m_AdapterDropDown)
                            {
                                for (int i = 0; i < appManager.adapterModeOptions.Length; ++i)
                                {
                                    weldetro.json.option option = appManager.adapterModeOptions[i];
                                    if (option.value == data.adapter)
                                    {
                                        m_AdapterDropDown.captionText.text = option.text;
                                        m_AdapterDropDown.value = i;
                                        break;
                                    }
                                }
                            }
                        }

                        // Runs whether or not saved JSON exists, and after it, so a txmake row in
                        // the settings table overrides the make restored from JSON.
                        if (m_TxMakeDropDown)
                        {
                            List<string> opts = appManager.GetTxMakes();

                            string tmQuery = "SELECT value FROM settings WHERE param = 'txmake'";
                            weldetro.json.query txmQuery = appManager.ExecuteQuery(tmQuery);
                            foreach (weldetro.json.rows row in txmQuery.rows)
                            {
                                string val = Util.GetFieldValue(row, "value");
                                // The loop has no break, so with duplicate option texts the last
                                // match is selected. With several rows, the last row wins.
                                for (int j = 0; j < opts.Count; ++j)
                                {
                                    string option = opts[j];
                                    if (option == val)
                                    {
                                        m_TxMakeDropDown.captionText.text = option;
                                        m_TxMakeDropDown.value = j;
                                    }
                                }
                            }

                        }

                        // The same override is applied to the adapter from the adapter_mode
                        // setting, matched by option value instead of text.
                        if (m_AdapterDropDown)
                        {
                            string amQuery = "SELECT value FROM settings WHERE param = 'adapter_mode'";
                            weldetro.json.query adapterQuery = appManager.ExecuteQuery(amQuery);
                            foreach (weldetro.json.rows row in adapterQuery.rows)
                            {

                                string val = Util.GetFieldValue(row, "value");
                                for (int j = 0; j < appManager.adapterModeOptions.Length; ++j)
                                {
                                    weldetro.json.option option = appManager.adapterModeOptions[j];
                                    if (option.value == val)
                                    {
                                        m_AdapterDropDown.captionText.text = option.text;
                                        m_AdapterDropDown.value = j;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            // Runs after all restoring, so the device selection can replace the restored adapter
            // choice with the game controller or buddy box option.
            UpdateAdapterDropDownState();
            isInitialising = false;
        }

        /// <summary>
        /// Fills the device dropdown with the current joystick names and selects the stored device.
        /// A stored name match wins over the stored index, so the choice follows a device whose
        /// position changed. Example: devices A and B, stored name B and stored index 0 give
        /// selection 1. With no name match, the stored index is applied, or -1 when none was
        /// stored.
        /// </summary>
        private void SetupInputDevices()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            DatabaseManager databaseManager = DatabaseManager.instance;
            if (m_DevicesDropDown)
            {
                try
                {
                    m_DevicesDropDown.ClearOptions();
                    int selectedIdx = databaseManager.GetSettingAsInt("selectedJoystickIdx", -1);
                    string selectedJoystick = databaseManager.GetSetting("selectedJoystick", string.Empty);

                    int index = 0;
                    List<string> devices = WeldetroInputManager.instance.GetJoystickNames();
                    foreach (string d in devices)
                    {
                        m_DevicesDropDown.options.Add(new Dropdown.OptionData(d));

                        // There is no break, so if two devices share the stored name, the later
                        // position is kept.
                        if (d == selectedJoystick)
                        {
                            selectedIdx = index;
                        }
                        ++index;
                    }
                    m_DevicesDropDown.value = selectedIdx;
                    m_DevicesDropDown.RefreshShownValue();
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
        /// <summary>
        /// Connect and disconnect both rebuild the device list so it matches the connected
        /// controllers; the pre-disconnect handler does nothing.
        /// </summary>
        private void JoystickConnected(StateChangedEventArgs args)
        {
            SetupInputDevices();
        }
        private void JoystickPreDisconnect(StateChangedEventArgs args)
        {
        }

        private void JoystickDisconnected(StateChangedEventArgs args)
        {
            SetupInputDevices();
        }

        /// <summary>
        /// Subscribes to the three controller events, which OnDisable removes again, so each enable
        /// adds each handler once. SetupPages runs before the base class OnEnable.
        /// </summary>
        public override void OnEnable()
        {
            try
            {
                WeldetroInputManager.ControllerConnectedEvent += JoystickConnected;
                WeldetroInputManager.ControllerPreDisconnectEvent += JoystickPreDisconnect;
                WeldetroInputManager.ControllerDisconnectedEvent += JoystickDisconnected;
                SetupPages();
                base.OnEnable();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Removes the handlers added in OnEnable, so a disabled dialog no longer rebuilds its
        /// device list on controller changes.
        /// </summary>
        void OnDisable()
        {
            try
            {
                WeldetroInputManager.ControllerConnectedEvent -= JoystickConnected;
                WeldetroInputManager.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
                WeldetroInputManager.ControllerDisconnectedEvent -= JoystickDisconnected;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the dropdowns each time the dialog becomes visible, so the device list and
        /// restored choices are current.
        /// </summary>
        public override void OnBecameVisible()
        {
            SetupPages();
            base.OnBecameVisible();
        }

        public override void Start()
        {
        }
        public override void Update()
        {
            base.Update();
        }
        /// <summary>
        /// Previews a language by applying the chosen code at once through the language text
        /// setter, without storing it. ClickFinish stores it, and ClickClose reverts to the stored
        /// code. The option argument is not used; the entry comes from the dropdown's current
        /// value.
        /// </summary>
        public void OnLanguageDropDown(int option)
        {
            if(!isInitialising)
            {
                LanguageOption lo = m_LanguageOptions[m_LanguageDropDown.value];
                UIManager uIManager = UIManager.instance;
                if (uIManager)
                {
                    if (lo != null)
                    {
                        string languageCode = lo.code;
                        uIManager.languageTextSetter.setLanguage(languageCode);
                    }
                }
            }
        }

        /// <summary>
        /// Ties the adapter dropdown to the selected device. A device whose name lacks the dongle
        /// name checked below locks the adapter dropdown on the first option whose text contains
        /// "Game Controller". A dongle unlocks it and moves it to the first option containing
        /// "Buddy Box". If no option text matches, the value stays as it was.
        /// </summary>
        void UpdateAdapterDropDownState()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                // Throws when the device dropdown has no options. The catch logs it, and the
                // adapter dropdown is left unchanged.
                string selectedDevice = m_DevicesDropDown.options[m_DevicesDropDown.value].text;
                if (!selectedDevice.Contains("AccuRC Dongle"))
                {
                    // disable the adapter drop down

                    m_AdapterDropDown.interactable = false;
                    for (int i = 0; i < appManager.adapterModeOptions.Length; ++i)
                    {
                        json.option option = appManager.adapterModeOptions[i];
                        if (option.text.Contains("Game Controller"))
                        {
                            m_AdapterDropDown.value = i;
                            m_AdapterDropDown.RefreshShownValue();
                            break;
                        }
                    }
                }
                else
                {
                    // enable the adapter drop down
                    m_AdapterDropDown.interactable = true;
                    for (int i = 0; i < appManager.adapterModeOptions.Length; ++i)
                    {
                        json.option option = appManager.adapterModeOptions[i];
                        if (option.text.Contains("Buddy Box"))
                        {
                            m_AdapterDropDown.value = i;
                            m_AdapterDropDown.RefreshShownValue();
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Skipped during SetupPages, which calls UpdateAdapterDropDownState once itself at the
        /// end.
        /// </summary>
        public void OnDeviceDropDown(int option)
        {
            if (!isInitialising)
            {
                UpdateAdapterDropDownState();
            }
        }

        /// <summary>
        /// Cancels the wizard by hiding it and putting back the language last stored by
        /// ClickFinish, which undoes any preview from the language dropdown. With no stored code,
        /// the previewed language stays. TriggerCloseEvent runs in finally, so the close event
        /// fires even when the restore throws.
        /// </summary>
        public override void ClickClose()
        {
            try
            {
                gameObject.SetActive(false);

                string languageCode = PlayerPrefs.GetString("languageCode");
                if (!string.IsNullOrEmpty(languageCode))
                {
                    UIManager uIManager = UIManager.instance;
                    if (uIManager)
                    {
                        uIManager.languageTextSetter.setLanguage(languageCode);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                TriggerCloseEvent();
            }
        }

        /// <summary>
        /// Writes the chosen response mode to the current model and copies the matching preset into
        /// its flight attributes. The mode is the flybarless dropdown position plus one, and modes
        /// 1 to 4 each read their own preset attribute. The preset is a comma list of at least 13
        /// numbers whose field 0 is not read. A single CASE update changes only the listed titles
        /// on rows with applied = 'true' for this model, leaving other titles as they are.
        /// </summary>
        void SetupResponseMode()
        {
            try
            {
                DatabaseManager db = DatabaseManager.instance;
                int modelId = db.GetStateValueAsInt("model_id");
                string query = string.Empty;

                string mode = string.Empty;
                string idx = string.Empty;
                if (m_FlybarlessSettingDropDown)
                {
                    // Example: the first option, position 0, gives mode "1". With no dropdown, the
                    // mode stays empty.
                    int val = m_FlybarlessSettingDropDown.value + 1;
                    idx = val.ToString();
                }
                // The mode is stored before the preset is read, so it is kept even if parsing the
                // preset fails later.
                query = "update attribs set value = '" + idx + "' where model_id = " + modelId + " and title = 'ResponseMode'";
                db.ExecuteQuery(query);

                string valuesStr = string.Empty;
                if (idx == "1")
                {
                    query = "select value from attribs where title = 'VBarSportMode' and model_id = " + modelId;
                }
                else if (idx == "2")
                {
                    query = "select value from attribs where title = 'VBarExpertMode' and model_id = " + modelId;
                }
                else if (idx == "3")
                {
                    query = "select value from attribs where title = 'VBarProMode' and model_id = " + modelId;
                }
                else if (idx == "4")
                {
                    query = "select value from attribs where title = 'VBarCustomMode' and model_id = " + modelId;
                }
                weldetro.json.query result = db.ExecuteQuery(query);
                // If several rows come back, the value of the last one is used.
                foreach (weldetro.json.rows row in result.rows)
                {
                    valuesStr = Util.GetFieldValue(row, "value");
                }
                // An empty preset splits into one empty field, fewer than the 13 needed, so
                // nothing further is written.
                List<string> values = new List<string>(valuesStr.Split(','));
                if(values.Count >= 13)
                {
                    string source = "VBAR Control";

                    // Fields are parsed with the invariant culture, so a dot is the decimal
                    // separator. Most are divided by 100, so a field of 80 gives 0.8. Decay is
                    // divided by 10, so 12 gives 1.2, and the offset field is divided by 50, so 25
                    // gives 0.5. A field that does not parse throws; the catch logs it and no
                    // preset values are written.
                    float ailIn = float.Parse(values[1], CultureInfo.InvariantCulture) / 100.0f;
                    float eleIn = float.Parse(values[2], CultureInfo.InvariantCulture) / 100.0f;
                    float decay = float.Parse(values[3], CultureInfo.InvariantCulture) / 10.0f;
                    float collectiveLow = float.Parse(values[4], CultureInfo.InvariantCulture) / 100.0f;
                    float collectiveHigh = float.Parse(values[5], CultureInfo.InvariantCulture) / 100.0f;
                    float expo = float.Parse(values[6], CultureInfo.InvariantCulture) / 100.0f;
                    float jiro = float.Parse(values[7], CultureInfo.InvariantCulture) / 100.0f;
                    float direct = float.Parse(values[8], CultureInfo.InvariantCulture) / 100.0f;
                    float ailLpf = float.Parse(values[9], CultureInfo.InvariantCulture) / 100.0f;
                    float eleLpf = float.Parse(values[10], CultureInfo.InvariantCulture) / 100.0f;
                    float deadband = float.Parse(values[11], CultureInfo.InvariantCulture) / 100.0f;
                    float offset = float.Parse(values[12], CultureInfo.InvariantCulture) / 50.0f;

                    // Used when the preset has exactly 13 fields. A 14th field replaces it,
                    // divided by 100.
                    float copyGain = 0.8f;
                    if(values.Count > 13)
                    {
                        copyGain = float.Parse(values[13], CultureInfo.InvariantCulture) / 100.0f;
                    }

                    // The floats are turned into text using the invariant culture, so the stored
                    // values keep a dot decimal separator whatever the system locale.
                    query = "UPDATE attribs SET value = CASE title"
                        + " WHEN 'FlEqVBarStickSensitivity' THEN '" + source + "'"
                        + " WHEN 'FlEqVBarDecayTime' THEN '" + decay.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarAilGain' THEN '" + ailIn.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarEleGain' THEN '" + eleIn.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarStickExponential' THEN '" + expo.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarStabGain' THEN '" + jiro.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlybarCtrlCollectiveLow' THEN '" + collectiveLow.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlybarCtrlCollectiveHigh' THEN '" + collectiveHigh.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarDirectMix' THEN '" + direct.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarAilStickFilter' THEN '" + ailLpf.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarEleStickFilter' THEN '" + eleLpf.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqVBarStickDeadband' THEN '" + deadband.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqGyroServoOffset' THEN '" + offset.ToString(CultureInfo.InvariantCulture) + "'"
                        + " WHEN 'FlEqRL40MainGain' THEN '" + copyGain.ToString(CultureInfo.InvariantCulture) + "'"
                        + " Else value END where applied = 'true' AND model_id = " + modelId;

                    result = db.ExecuteQuery(query);
                }


            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Commits the wizard. It hides the dialog and gathers each assigned dropdown's choice into
        /// setup_wizard_data, writing most of them to the settings table. It saves the data as JSON
        /// in PlayerPrefs for SetupPages to restore, sends it and the adapter value as plugin
        /// events, and finally applies the response mode preset. TriggerFinishEvent runs in
        /// finally, so it fires even when a step throws.
        /// </summary>
        public override void ClickFinish()
        {
            try
            {
                gameObject.SetActive(false);
                ApplicationManager appManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;
                WeldetroInputManager inputManager = WeldetroInputManager.instance;

                setup_wizard_data eventData = new setup_wizard_data();

                // An error while gathering choices is caught here, so the fields filled before it
                // are still saved and sent below.
                try
                {
                    if (m_LanguageDropDown)
                    {
                        LanguageOption lo = m_LanguageOptions[m_LanguageDropDown.value];

                        eventData.language = lo.language;
                        eventData.languageCode = lo.code;
                        // PlayerPrefs languageCode is what ClickClose restores, and the language
                        // setting is what SetupPages selects next time.
                        PlayerPrefs.SetString("languageCode", lo.code);
                        databaseManager.SetSetting("language", eventData.languageCode);
                    }

                    if (m_FlybarlessSettingDropDown)
                    {
                        eventData.flybarlessSetting = appManager.flybarlessOptions[m_FlybarlessSettingDropDown.value];
                        // Stored as position plus one, the same mode numbering SetupResponseMode
                        // uses.
                        databaseManager.SetSettingAsInt("defaultresponsemode", m_FlybarlessSettingDropDown.value + 1);
                    }

                    if (m_TxMakeDropDown)
                    {
                        List<string> opts = appManager.GetTxMakes();
                        string txMake = opts[m_TxMakeDropDown.value];
                        eventData.txMake = txMake;
                        databaseManager.SetSetting("txmake", txMake);
                    }

                    if (m_TxModeDropDown)
                    {
                        // The transmitter mode is kept only in the wizard data and its plugin
                        // event.
                        eventData.txMode = appManager.txModeOptions[m_TxModeDropDown.value].value;
                    }

                    if (m_AdapterDropDown)
                    {
                        eventData.adapter = appManager.adapterModeOptions[m_AdapterDropDown.value].value;
                        // The adapter value takes effect at once through inputMode and is also
                        // stored as adapter_mode.
                        appManager.inputMode = eventData.adapter;
                        databaseManager.SetSetting("adapter_mode", eventData.adapter);
                    }

                    if (m_DevicesDropDown)
                    {
                        string selectedDevice = m_DevicesDropDown.options[m_DevicesDropDown.value].text;
                        // Both name and index are stored, and SetupInputDevices prefers the name
                        // when the list is rebuilt. SetupPlayerControllers runs only after the new
                        // choice is saved.
                        databaseManager.SetSetting("selectedJoystick", selectedDevice);
                        databaseManager.SetSetting("selectedJoystickIdx", m_DevicesDropDown.value.ToString());
                        inputManager.SetupPlayerControllers();
                    }

                    // With no firstrun setting, this counts as a first run. In that case the blade
                    // slap frequency is set to 100 and a setDefaultModel plugin event is sent with
                    // the two fixed arguments.
                    bool firstRun = databaseManager.GetSettingAsBool("firstrun", true);
                    if (firstRun)
                    {
                        int blproze = 100;
                        databaseManager.SetSetting("bladeslapfrequency", blproze.ToString());

                        PluginEvent eventData2 = new PluginEvent();
                        eventData2.arg1 = "3912";
                        eventData2.arg2 = "LOGO 700";
                        appManager.SendPluginEvent("setDefaultModel", eventData2);
                    }

                }

                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }

                // Serialised after the inner catch, so a partial result is still kept.
                // PlayerPrefs.Save writes it out right away rather than when the application
                // quits.
                string json = JsonUtility.ToJson(eventData);
                PlayerPrefs.SetString("setup_wizard_data", json);
                PlayerPrefs.Save();

                PluginEvent aeventData = new PluginEvent();
                aeventData.arg1 = json;
                appManager.SendPluginEvent("setup_wizard_data", aeventData);

                // adapter
                aeventData.arg1 = eventData.adapter;
                // The same event object is reused, so arg1 now holds the adapter value instead of
                // the JSON.
                appManager.SendPluginEvent("adapterMode", aeventData);

                // Runs last, after the dialog is hidden. It reads the flybarless dropdown directly
                // rather than the saved data.
                SetupResponseMode();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                TriggerFinishEvent();
            }
        }
        /// <summary>
        /// Re-syncs each dropdown's caption with its value, since SetupPages sets some captions
        /// directly. Then, if the selected transmitter make contains any of four substrings, it
        /// moves the adapter dropdown to the first option whose text contains "Game Controller". If
        /// none contains it, the adapter value is unchanged.
        /// </summary>
        public override void MakePageActive()
        {
            try
            {
                base.MakePageActive();
                ApplicationManager appManager = ApplicationManager.instance;
                if (m_LanguageDropDown)
                {
                    m_LanguageDropDown.RefreshShownValue();
                }
                if (m_FlybarlessSettingDropDown)
                {
                    m_FlybarlessSettingDropDown.RefreshShownValue();
                }
                if (m_TxMakeDropDown)
                {
                    m_TxMakeDropDown.RefreshShownValue();
                }
                if (m_TxModeDropDown)
                {
                    m_TxModeDropDown.RefreshShownValue();
                }
                if (m_AdapterDropDown)
                {
                    m_AdapterDropDown.RefreshShownValue();
                }
                if (m_DevicesDropDown)
                {
                    m_DevicesDropDown.RefreshShownValue();
                }

                // when the page is made active we want to setup the tx/adapter drop downs based upon the detected controller

                if (m_TxMakeDropDown)
                {
                    List<string> opts = appManager.GetTxMakes();
                    string detectedController = opts[m_TxMakeDropDown.value];
                    if (detectedController.Contains("Game Controller") || 
                        detectedController.Contains("Xbox") ||
                        detectedController.Contains("Interlink") ||
                        detectedController.Contains("USB"))
                    {
                        // set it to game controller mode
                        for (int i = 0; i < appManager.adapterModeOptions.Length; ++i)
                        {
                            json.option option = appManager.adapterModeOptions[i];
                            if (option.text.Contains("Game Controller"))
                            {
                                m_AdapterDropDown.value = i;
                                m_AdapterDropDown.RefreshShownValue();
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
