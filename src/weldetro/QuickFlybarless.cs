/*
 * Loads, edits and stores flybarless and VBar response-mode settings held as rows of the attribs
 * table. Setup, run from OnEnable, OnBecameVisible and Start, starts a coroutine that clears
 * unapplied rows, feeds stored VBar mode values into the FlEqHelperService on this GameObject,
 * fills the mode dropdown and sends tagged queries answered through OnQueryResult, which sets the
 * dropdown and sliders. Picking a mode pushes that mode's values to the helper, the applied rows
 * and the sliders; ClickApply writes every slider in one batch, sends a plugin event, hides the
 * dialog and resets the model. The shared isInitialising flag makes change handlers return while
 * code sets control values.
 */
namespace weldetro
{
    using System.Collections;
    using System.Collections.Generic;
    using System;
    using System.Data;
    using System.Globalization;
    using UnityEngine;
    using UnityEngine.UI;
    using weldetro.json;

    public class QuickFlybarless : UIDialog
    {
        //Slider Key UI object
        [UnityEngine.SerializeField]
        Dropdown m_FlybarlessMode;

        //Configurable sliders dialogframe.Sliders[x]:
        //  CyclicAgility = 0;
        //  StickExponential = 1;
        //  FlybarEmulation  = 2;
        //  CyclicMixing = 3;
        //  AileronGain  = 4;
        //  ElevatorGain = 5;
        //  AileronStopDamping= 6;
        //  ElevatorStopDamping= 7;
        //  CyclicDeadband= 8;
        //  CollectiveManagement  = 9;
        [UnityEngine.SerializeField]
        SettingsSlider[] m_Sliders;

        [UnityEngine.SerializeField]
        FlybarlessDialog m_FlybarlessDialog;

        /// <summary>
        /// True while code is filling controls; OnSliderChanged and OnFlybarlessModeValueChanged
        /// return at once when it is set, so values placed by setup, query callbacks or
        /// SetCurrentResponseMode are not treated as user edits.
        /// </summary>
        [UnityEngine.SerializeField]
        bool m_IsInitialising;

        /// <summary>
        /// Holds the 1-based response mode read from the ResponseMode column in OnQueryResult; the
        /// dropdown index is this value minus one.
        /// </summary>
        [UnityEngine.SerializeField]
        int m_CurrentResponseMode;

        //Must match the order in ApplicationManger Spnner
        [UnityEngine.SerializeField]
        string[] _VBarModeValues = new[] { "VBarSportMode", "VBarExpertMode", "VBarProMode", "VBarCustomMode" };

        //Sorted in the order of the Push buttons
        public enum SilderEnum
        {
            CyclicAgility,
            StickExponential,
            FlybarEmulation,
            CyclicMixing,
            AileronGain,
            ElevatorGain,
            AileronStopDamping,
            ElevatorStopDamping,
            CyclicDeadband,
            CollectiveManagement,
            /// <summary>
            /// Count is not a slider: it equals the ten entries before it and bounds the index loop
            /// in SetupDialog, which reads m_Sliders[0] to m_Sliders[9], so the array needs at
            /// least ten entries there.
            /// </summary>
            Count
        }

        public int currentResponseMode
        {
            get
            {
                return m_CurrentResponseMode;
            }
            set
            {
                m_CurrentResponseMode = value;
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

        void OnBecameVisible()
        {
            Setup();
        }

        /// <summary>
        /// Setup may run from OnEnable, OnBecameVisible and Start, so the coroutine can be started
        /// more than once; every run repeats the deletes and all queries.
        /// </summary>
        void OnEnable()
        {
            Setup();
        }

        // Use this for initialization
        public override void Start() 
        {
            try
            {
                // base.Start runs before Setup; an exception from either is logged and not
                // rethrown.
                base.Start();
                Setup();

            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        //Escape single quotes for values placed inside SQL string literals
        static string EscapeSql(string text)
        {
            // Doubling each single quote keeps a value inside one quoted SQL literal, so it's
            // becomes it''s; null stays null, and concatenating null into the query yields an
            // empty literal ''.
            return text == null ? null : text.Replace("'", "''");
        }

        //This dialog is created dynamically so Start is not called
        //Use Setup() to initialises the dialog and read any settings from the database
        void SetupDialog()
        {
            // Same steps as SetupDialogCoroutine, done in one frame, with three differences:
            // ResponseMode is parsed without an empty check, the dropdown index is clamped from
            // the stored mode, and sliders are read by index without a null check.
            try
            {
                isInitialising = true;

                //Clean up everytthing from base
                removeUnappliedAttribs();

                //get helper service
                ApplicationManager am = ApplicationManager.instance;

                
                // FlEqHelperService is taken from this same GameObject, and the VBar rows below
                // store their mode values in it.
                FlEqHelperService helperService = GetComponent<FlEqHelperService>();
                //default response mode if we can't get it from queries.
                int tempResponseMode = 0;

                //Extra attribs that we will accept even the are not in the configured_model_id
                List<string> existingAttribs = new List<string>();
                // Only rows whose title is in this list are handled; every other row returned by
                // the query falls through the IndexOf check and is ignored in this loop.
                existingAttribs.Add("ResponseMode");
                existingAttribs.Add("VBarSportMode");
                existingAttribs.Add("VBarExpertMode");
                existingAttribs.Add("VBarProMode");
                existingAttribs.Add("VBarCustomMode");



                //Get the values of all attribs for the dialog then put the values where they belong in the dialog
                int configuredModelId = am.selectedComponentRowId;
                // configuredModelId comes from selectedComponentRowId and modelId from
                // modelConfigId; the query returns applied rows of that configured model plus the
                // four applied VBar mode rows of that model. configured_model_id is compared as a
                // quoted text literal, model_id as a bare number.
                int modelId = am.modelConfigId;

                //Select all attribs for the current configuredModelId and all VBar values for this model
                string queryText = "SELECT * FROM attribs WHERE applied = 'true' AND (configured_model_id = '" + configuredModelId + "' OR (title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode') AND applied = 'true' AND model_id = " + modelId + "))";

                query query_att = am.ExecuteQuery(queryText);
                foreach (rows rows_att in query_att.rows)
                {
                    string title = Util.GetFieldValue(rows_att, "title");
                    string value = Util.GetFieldValue(rows_att, "value");

                    //accept all attribs but take special care on some of them.
                    if (existingAttribs.IndexOf(title) != -1)
                    {
                        switch (title)
                        {
                            case "ResponseMode":
                                //process after loop
                                tempResponseMode = int.Parse(value);
                                break;
                            case "VBarSportMode":
                                // The keys "1" to "4" number Sport, Expert, Pro and Custom in that
                                // order, the same 1-based numbering SetCurrentResponseMode uses
                                // when it adds one to the dropdown index.
                                helperService.SetVBarModeValues(value, "1");
                                break;
                            case "VBarExpertMode":
                                helperService.SetVBarModeValues(value, "2");
                                break;
                            case "VBarProMode":
                                helperService.SetVBarModeValues(value, "3");
                                break;
                            case "VBarCustomMode":
                                helperService.SetVBarModeValues(value, "4");
                                break;
                        }
                    }
                }

                // With no ResponseMode row the cast receives the default 0.
                helperService.currentResponseMode = (FlEqHelperService.ResponseModes)tempResponseMode;

                //dropdown menu for VBar response modes
                if (m_FlybarlessMode)
                {
                    m_FlybarlessMode.options.Clear();
                    //Populate response mode dropdown
                    foreach (string item in am.flybarlessOptions)
                    {
                        m_FlybarlessMode.options.Add(new Dropdown.OptionData(item));
                    }
                    // The stored mode is 1-based and the index 0-based: mode 3 gives index 2, a
                    // missing mode (0) gives -1, clamped to 0, and with four options a mode of 9
                    // clamps to 3.
                    int tempIndex = Mathf.Clamp(tempResponseMode - 1, 0, am.flybarlessOptions.Length - 1);
                    m_FlybarlessMode.captionText.text = am.flybarlessOptions[tempIndex];
                    m_FlybarlessMode.value = tempIndex;
                }

                // The answer comes back through OnQueryResult under the tag getVBarSettings, which
                // sets the dropdown again from the ResponseMode column.
                getDialogDetails("true");

                //convert SettingsSlider[x]:
                //  CyclicAgility = 0;
                //  StickExponential = 1;
                //  FlybarEmulation  = 2;
                //  CyclicMixing = 3;
                //  AileronGain  = 4;
                //  ElevatorGain = 5;
                //  AileronStopDamping= 6;
                //  ElevatorStopDamping= 7;
                //  CyclicDeadband= 8;
                //  CollectiveManagement  = 9;
                for (int index = 0; index < (int)SilderEnum.Count; ++index)
                {
                    SettingsSlider slider = m_Sliders[index];

                    float val = slider.GetValueAsFloat();
                    string attribName = slider.data;
                    float convertedValue = 0.0f;
                    string data = convertedValue.ToString();
                    // One query per slider, tagged getValue_ plus the slider's data string, so
                    // OnQueryResult can tell which slider an answer belongs to; getAttribs builds
                    // its query from title and applied only, so the "0" passed as value does not
                    // affect it.
                    getAttribs(attribName, data, "true", "getValue_" + attribName);
                }//for (int i=0;i< SettingsSlider.Count;++i)

                isInitialising = false;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
          
        }
        //This dialog is created dynamically so Start is not called
        //Use Setup() to start the coroutine
        IEnumerator SetupDialogCoroutine()
        {
            // Coroutine form of SetupDialog: the yields spread the work over frames, an empty
            // ResponseMode keeps the default 0, null sliders are skipped, and the dropdown starts
            // at index 0 until the getVBarSettings answer sets the stored mode.
            isInitialising = true;

            //Clean up any unapplied attribs first
            removeUnappliedAttribs();

            ApplicationManager am = ApplicationManager.instance;
            FlEqHelperService helperService = GetComponent<FlEqHelperService>();
            //default response mode if we can't get it from queries.
            int tempResponseMode = 0;

            //Extra attribs that we will accept even the are not in the configured_model_id
            List<string> existingAttribs = new List<string>();
            existingAttribs.Add("ResponseMode");
            existingAttribs.Add("VBarSportMode");
            existingAttribs.Add("VBarExpertMode");
            existingAttribs.Add("VBarProMode");
            existingAttribs.Add("VBarCustomMode");

            int configuredModelId = am.selectedComponentRowId;
            int modelId = am.modelConfigId;

            //Select all attribs for the current configuredModelId and all VBar values for this model
            string queryText = "SELECT * FROM attribs WHERE applied = 'true' AND (configured_model_id = '" + configuredModelId + "' OR (title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode') AND applied = 'true' AND model_id = " + modelId + "))";

            query query_att = am.ExecuteQuery(queryText);
            foreach (rows rows_att in query_att.rows)
            {
                string title = Util.GetFieldValue(rows_att, "title");
                string value = Util.GetFieldValue(rows_att, "value");

                // Titles outside existingAttribs are ignored, as in SetupDialog.
                if (existingAttribs.IndexOf(title) != -1)
                {
                    switch (title)
                    {
                        case "ResponseMode":
                            if (!string.IsNullOrEmpty(value))
                            {
                                tempResponseMode = int.Parse(value);
                            }
                            break;
                        case "VBarSportMode":
                            helperService.SetVBarModeValues(value, "1");
                            break;
                        case "VBarExpertMode":
                            helperService.SetVBarModeValues(value, "2");
                            break;
                        case "VBarProMode":
                            helperService.SetVBarModeValues(value, "3");
                            break;
                        case "VBarCustomMode":
                            helperService.SetVBarModeValues(value, "4");
                            break;
                    }
                }
            }
            // yield return null resumes on the next frame, so reading the database and filling the
            // dropdown happen in different frames.
            yield return null;

            helperService.currentResponseMode = (FlEqHelperService.ResponseModes)tempResponseMode;

            //dropdown menu for VBar response modes
            if (m_FlybarlessMode)
            {
                m_FlybarlessMode.options.Clear();
                foreach (string item in am.flybarlessOptions)
                {
                    m_FlybarlessMode.options.Add(new Dropdown.OptionData(item));
                }
                // Index 0 is a placeholder; if the dropdown's change event reaches
                // OnFlybarlessModeValueChanged, it returns at once because isInitialising is still
                // true, and the real mode arrives later in OnQueryResult.
                int tempIndex = 0;
                m_FlybarlessMode.captionText.text = am.flybarlessOptions[tempIndex];
                m_FlybarlessMode.value = tempIndex;
            }
            yield return null;

            getDialogDetails("true");

            foreach (SettingsSlider slider in m_Sliders)
            {
                if (slider)
                {
                    float val = slider.GetValueAsFloat();
                    string attribName = slider.data;
                    float convertedValue = 0.0f;
                    string data = convertedValue.ToString();
                    getAttribs(attribName, data, "true", "getValue_" + attribName);
                }
            }

            // The flag is cleared once the requests are sent; OnQueryResult raises it again itself
            // around each slider update it makes.
            isInitialising = false;
        }

        //This dialog is created dynamically so Start is not called
        //Use Setup() to initialises the dialog and read any settings from the database
        void Setup()
        {
            try
            {
                // Setup only starts the coroutine; the catch covers the start, and work after the
                // first yield runs in later frames outside this try.
                StartCoroutine(SetupDialogCoroutine());
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnSliderChanged()
        {
            try
            {
                // Apart from the initialising check this handler writes nothing; slider values are
                // stored by the apply coroutine.
                if (isInitialising)
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        //Flybarless specific functions
        public void removeUnappliedAttribs()
        {
            try
            {
                //Get the applicaton manager instance
                ApplicationManager am = ApplicationManager.instance;

                if (am)
                {
                    // The current model comes from the sim_states row with param model_id, and the
                    // flybarless configured model is the configured_model_id of that model's
                    // attrib whose value is 'flybarctrl'; only unapplied rows of that pair are
                    // removed.
                    string deleteUnappliedAttribs = "DELETE FROM attribs WHERE applied = 'false' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id')) AND model_id = (select value from sim_states where param = 'model_id')";
                    am.ExecuteQuery("deleteUnappliedAttribs", deleteUnappliedAttribs, OnQueryResult);

                    //Remove any uapplied response mode attribs not associated with a model_id
                    deleteUnappliedAttribs = "DELETE FROM attribs WHERE applied = 'false' AND model_id = (select value from sim_states where param = 'model_id') AND title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode')";
                    // A second delete removes the unapplied VBar mode rows of the current model
                    // whatever their configured_model_id; neither tag has a branch in
                    // OnQueryResult, so the results are not read.
                    am.ExecuteQuery("deleteUnappliedAttribsVBar", deleteUnappliedAttribs, OnQueryResult);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        //Flybarless specific functions
        public void addUnappliedAttribs()
        {
            try
            {
                //Get the applicaton manager instance
                ApplicationManager am = ApplicationManager.instance;

                //Delete ALL unapplied attribs for all models and configured_models
                string deleteUnappliedAttribs = "DELETE FROM attribs WHERE applied = 'false'";
                // Unlike removeUnappliedAttribs, this delete covers every model; it is issued
                // first, so once all three queries have run the copies below are the only
                // unapplied rows.
                am.ExecuteQuery("deleteAllUnappliedAttribs", deleteUnappliedAttribs, OnQueryResult);

                //And create copies of the currently applied flybarless attribs where the configured model_id matches the right model in the simulator
                deleteUnappliedAttribs = "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) SELECT title, value, ref_component_id, model_id, configured_model_id, 'false' FROM attribs WHERE applied = 'true' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id')) AND model_id = (select value from sim_states where param = 'model_id')";
                // Gives an unapplied duplicate of each applied flybarless row of the current
                // model; title, value and ids are copied unchanged and only applied becomes
                // 'false'.
                am.ExecuteQuery("addUnappliedAttribs", deleteUnappliedAttribs, OnQueryResult);

                //And create copies of any ResponseMode attribs for the current model_id
                deleteUnappliedAttribs = "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) SELECT title, value, ref_component_id, model_id, configured_model_id, 'false' FROM attribs WHERE applied = 'true' AND model_id = (select value from sim_states where param = 'model_id') AND title IN ('VBarSportMode','VBarExpertMode','VBarProMode','VBarCustomMode')";
                // The VBar mode rows are copied by model_id and title alone, matching the second
                // delete in removeUnappliedAttribs.
                am.ExecuteQuery("addUnappliedAttribsVBar", deleteUnappliedAttribs, OnQueryResult);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        //Request the dialog settings
        public void getDialogDetails(string applied)
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                applied = EscapeSql(applied);
                // One result row of five columns, each a scalar subquery returning the value of
                // that title for the current model with the given applied flag; a title with no
                // matching row yields NULL in that column.
                string query = "SELECT (SELECT value FROM attribs WHERE title = 'ResponseMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as ResponseMode, (SELECT value FROM attribs WHERE title = 'VBarSportMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarSportMode, (SELECT value FROM attribs WHERE title = 'VBarExpertMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarExpertMode, (SELECT value FROM attribs WHERE title = 'VBarProMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarProMode, (SELECT value FROM attribs WHERE title = 'VBarCustomMode' AND applied = '" + applied + "' AND model_id = (select value from sim_states where param = 'model_id')) as VBarCustomMode";
                am.ExecuteQuery("getVBarSettings", query, OnQueryResult);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        //Flybarless specific functions
        void getAttribs(string title, string value, string applied, string tag)
        {
            ApplicationManager am = ApplicationManager.instance;

            // The value argument is not used in this select; rows are chosen by title and applied
            // inside the flybarless configured model of the current sim_states model.
            string query = "select * from attribs where title='" + EscapeSql(title) + "' AND applied = '" + EscapeSql(applied) + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id'))";
            am.ExecuteQuery(tag, query, OnQueryResult);
        }

        void updateAttribs(string title, string value, string applied, string tag)
        {
            ApplicationManager am = ApplicationManager.instance;

            // Example: title "X", value "12.5", applied "true" sets value to '12.5' on every
            // applied row titled X in the flybarless configured model; each argument passes
            // through EscapeSql first.
            string query = "update attribs set value = '" + EscapeSql(value) + "' where applied = '" + EscapeSql(applied) + "' AND title = '" + EscapeSql(title) + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = (select value from sim_states where param = 'model_id'))";

            am.ExecuteQuery(tag, query, OnQueryResult);
        }

        void updateAttribsVBarMode(string applied)
        {
        }

        //Flybarless specific functions
        public override void OnQueryResult(string tag, string queryStr)
        {
            // Every tagged query of this class lands here; the first block answers getValue_ tags
            // for sliders and the second the getVBarSettings tag, while delete, insert and update
            // tags match neither and are ignored.
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                FlEqHelperService helperService = GetComponent<FlEqHelperService>();
                if (helperService)
                {
                    //convert SettingsSlider[x]:
                    //  CyclicAgility = 0;
                    //  StickExponential = 1;
                    //  FlybarEmulation  = 2;
                    //  CyclicMixing = 3;
                    //  AileronGain  = 4;
                    //  ElevatorGain = 5;
                    //  AileronStopDamping= 6;
                    //  ElevatorStopDamping= 7;
                    //  CyclicDeadband= 8;
                    //  CollectiveManagement  = 9;
                    foreach (SettingsSlider slider in m_Sliders)
                    {
                        if (slider)
                        {
                            float val = slider.GetValueAsFloat();
                            string attribName = slider.data;
                            float convertedValue = helperService.convertDialogToFlEq(attribName, val);
                            string data = convertedValue.ToString();
                            // Only the slider whose data string matches the tag is set; if several
                            // rows come back, the last non-empty value wins.
                            if (tag == ("getValue_" + attribName))
                            {
                                query _q = JsonUtility.FromJson<query>(queryStr);
                                foreach (rows rows in _q.rows)
                                {
                                    string value = Util.GetFieldValue(rows, "value");
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        // Parsing with the invariant culture reads "0.5" the same
                                        // under any system locale, matching the invariant writes
                                        // in SetCurrentResponseMode and the apply code;
                                        // convertFlEqToDialog then turns the stored value into the
                                        // slider's scale.
                                        convertedValue = float.Parse(value, CultureInfo.InvariantCulture);
                                        convertedValue = helperService.convertFlEqToDialog(attribName, convertedValue);

                                    }
                                }
                                // Raising the flag around SetValue means that if the slider
                                // reports the change to OnSliderChanged, that handler returns
                                // early, so loading a value does not count as an edit.
                                isInitialising = true;
                                slider.SetValue(convertedValue);
                                isInitialising = false;
                            }
                        }//if (slider)
                    }//foreach (SettingsSlider slider in m_Sliders)
                }//if (helperService)

                //Flybarless specific functions
                if (tag == "getVBarSettings")
                {
                    try
                    {

                        // The result holds one row whose fields are named after the five column
                        // aliases in getDialogDetails.
                        query _q = JsonUtility.FromJson<query>(queryStr);
                        foreach (rows rows in _q.rows)
                        {
                            foreach (field field in rows.fieldPairs)
                            {
                                string fieldName = field.name;
                                string fieldVal = field.value;
                                if (fieldName == "ResponseMode")
                                {
                                    // Stored modes are 1-based with 1 as the default: mode 1 maps
                                    // to dropdown index 0, mode 3 to index 2, and a mode past the
                                    // option count leaves the dropdown unchanged.
                                    int tempResponseMode = 1;//Default is Sport mode(OFF)
                                    if (!string.IsNullOrEmpty(fieldVal))
                                    {
                                        tempResponseMode = int.Parse(fieldVal);
                                    }
                                    //dropdown menu for VBar response modes
                                    currentResponseMode = tempResponseMode;

                                    if (m_FlybarlessMode)
                                    {

                                        int tempIndex = tempResponseMode - 1;
                                        if (tempIndex < am.flybarlessOptions.Length)
                                        {
                                            m_FlybarlessMode.captionText.text = am.flybarlessOptions[tempIndex];
                                            m_FlybarlessMode.value = tempIndex;
                                            // RefreshShownValue redraws the caption for the new
                                            // value.
                                            m_FlybarlessMode.RefreshShownValue();
                                        }
                                    }

                                }
                                else if (fieldName == "VBarSportMode")
                                {
                                    // Each mode value is a comma-separated list such as "1.5,2,30"
                                    // read with the invariant culture; an empty or NULL column or
                                    // a non-numeric entry throws, and the inner catch logs it and
                                    // stops reading the remaining fields of this result.
                                    string[] sportMode = fieldVal.Split(',');
                                    List<Property> fl = new List<Property>();
                                    foreach (string item in sportMode)
                                    {
                                        float value = float.Parse(item, CultureInfo.InvariantCulture);
                                    }
                                }
                                else if (fieldName == "VBarExpertMode")
                                {
                                    string[] expertMode = fieldVal.Split(',');
                                    List<float> fl = new List<float>();
                                    foreach (string item in expertMode)
                                    {
                                        float value = float.Parse(item, CultureInfo.InvariantCulture);
                                        fl.Add(value);
                                    }
                                }
                                else if (fieldName == "VBarProMode")
                                {
                                    string[] proMode = fieldVal.Split(',');
                                    List<float> fl = new List<float>();
                                    foreach (string item in proMode)
                                    {
                                        float value = float.Parse(item, CultureInfo.InvariantCulture);
                                        fl.Add(value);
                                    }
                                }
                                else if (fieldName == "VBarCustomMode")
                                {
                                    string[] customMode = fieldVal.Split(',');
                                    List<float> fl = new List<float>();
                                    foreach (string item in customMode)
                                    {
                                        float value = float.Parse(item, CultureInfo.InvariantCulture);
                                        fl.Add(value);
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
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnFlybarlessModeValueChanged(int val)
        {
            try
            {
                // Returns while code is setting the dropdown itself; the val argument is not read,
                // and the index comes from m_FlybarlessMode.value.
                if (isInitialising)
                {
                    return;
                }

                if (m_FlybarlessMode)
                {
                    ApplicationManager am = ApplicationManager.instance;

                    string textValue = am.flybarlessOptions[m_FlybarlessMode.value];

                    SetCurrentResponseMode(m_FlybarlessMode.value);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }

        }

        void SetCurrentResponseMode(int value)
        {
            try
            {
                // The flag stays raised for the whole method so slider and dropdown changes made
                // here do not re-enter the handlers; the finally clears it even after an
                // exception.
                isInitialising = true;
                ApplicationManager am = ApplicationManager.instance;

                FlEqHelperService helperService = GetComponent<FlEqHelperService>();
                if (helperService)
                {
                    // Dropdown index to 1-based mode key: index 0 gives "1" (Sport), index 3 gives
                    // "4" (Custom); a key missing from _VBarModes throws KeyNotFoundException,
                    // which the catch logs, skipping the event below.
                    string tempKey = (value + 1).ToString();

                    Dictionary<string, float> dic = helperService._VBarModes[tempKey];
                    foreach (string fieldName in dic.Keys)
                    {
                        if (dic.ContainsKey(fieldName))
                        {
                            // For each field of the chosen mode, the value is sent to the helper,
                            // converted to the stored scale and written to the applied row, and
                            // any slider bound to the same field is moved.
                            var targetValue = dic[fieldName];

                            //Send event to update target values
                            helperService.SetDialogFlEqValue(fieldName, targetValue, true);
                            Debug.Log("setCurrentResponseMode: " + fieldName + " = " + targetValue);
                            float convertedValue = helperService.convertDialogToFlEq(fieldName, targetValue);
                            // Invariant formatting writes 12.5 as "12.5" under every locale, which
                            // the invariant float.Parse in OnQueryResult reads back.
                            string data = convertedValue.ToString(CultureInfo.InvariantCulture);

                            //Update the database for the target attribs(respctive to this VBar mode)
                            updateAttribs(fieldName, data, "true", "update" + fieldName);

                            //Update the sliders to the current target VBAr mode. This shouldn't send events we don't want.
                            if (m_Sliders != null)
                            {
                                foreach (SettingsSlider slider in m_Sliders)
                                {
                                    if (slider && slider.data == fieldName)
                                    {
                                        float newfieldvalue = helperService.convertFlEqToDialog(slider.data, targetValue);
                                        if (fieldName == "FlEqVBarStickSensitivity")
                                        {
                                            // Only FlEqVBarStickSensitivity is rescaled before
                                            // display: a target of 50 gives 50 × 0.861 + 0.5 =
                                            // 43.55, which Mathf.Round turns into 44; other fields
                                            // are set unchanged.
                                            slider.SetValue(Mathf.Round(targetValue * 0.861f + 0.5f));
                                        }
                                        else
                                        {
                                            slider.SetValue(targetValue);
                                        }
                                    }
                                }
                            }
                        }
                    }//foreach (string fieldName in dic.Keys)

                }//if (helperService)

                // The event is sent after the loop and outside the helper check, carrying only the
                // option text in arg1, while the apply code also sets arg2.
                string textValue = am.flybarlessOptions[m_FlybarlessMode.value];
                //Send plugin event
                PluginEvent family_name_changed_event = new PluginEvent();
                family_name_changed_event.arg1 = textValue;
                am.SendPluginEvent("updateResponseMode", family_name_changed_event);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                isInitialising = false;
            }

        }

        void ApplySettings()
        {
            // Builds one UPDATE per slider, joined by newlines, and runs them as a single
            // ExecuteQueryDML batch; the model in the subquery is am.modelConfigId rather than the
            // sim_states row used by the other queries.
            ApplicationManager am = ApplicationManager.instance;
            DatabaseManager db = DatabaseManager.instance;
            FlEqHelperService helperService = GetComponent<FlEqHelperService>();


            int configuredModelId = am.modelConfigId;
            string updateAttribs = string.Empty;

            foreach (SettingsSlider slider in m_Sliders)
            {
                float val = slider.GetValueAsFloat();
                float convertedVal = helperService.convertDialogToFlEq(slider.data, val);
                string data = convertedVal.ToString(CultureInfo.InvariantCulture);

                // Example: a slider with data X whose converted value is 40 adds "update attribs
                // set value = '40' where applied = 'true' AND title = 'X' AND ..."; each statement
                // ends with a semicolon so the batch holds separate statements.
                string update = "update attribs set value = '" + EscapeSql(data) + "' where applied = 'true' AND title = '" + EscapeSql(slider.data) + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = " + configuredModelId + ");";
                updateAttribs += update + "\n";

            }

            db.ExecuteQueryDML(updateAttribs);

            //Send plugin event
            PluginEvent family_name_changed_event = new PluginEvent();
            // arg1 gets the option text and arg2 the 1-based mode, so dropdown index 1 sends the
            // second option's text and "2".
            string responseMode = am.flybarlessOptions[m_FlybarlessMode.value];
            family_name_changed_event.arg1 = responseMode;
            //this+1 for match against value in Database
            family_name_changed_event.arg2 = (m_FlybarlessMode.value + 1).ToString();
            am.SendPluginEvent("updateResponseMode", family_name_changed_event);


            //close dialog
            this.dialog.Hide();

            //Reset the model so that it revides the run_simulation value in the database
            am.ResetModel();
        }

        IEnumerator ApplySettingsCoroutine()
        {
            // The coroutine yields one frame before starting and after each stage (building the
            // batch, running it, sending the event), so the work spans several frames before the
            // dialog hides and the model resets.
            yield return null;

            ApplicationManager am = ApplicationManager.instance;
            DatabaseManager db = DatabaseManager.instance;
            FlEqHelperService helperService = GetComponent<FlEqHelperService>();

            int configuredModelId = am.modelConfigId;
            string updateAttribs = string.Empty;

            // Unlike the loop in SetupDialogCoroutine, this one has no null check, so every entry
            // of m_Sliders must be assigned.
            foreach (SettingsSlider slider in m_Sliders)
            {
                float val = slider.GetValueAsFloat();
                float convertedVal = helperService.convertDialogToFlEq(slider.data, val);
                string data = convertedVal.ToString(CultureInfo.InvariantCulture);

                string update = "update attribs set value = '" + EscapeSql(data) + "' where applied = 'true' AND title = '" + EscapeSql(slider.data) + "' AND configured_model_id = (select configured_model_id from attribs where value = 'flybarctrl' and model_id = " + configuredModelId + ");";
                updateAttribs += update + "\n";
            }
            yield return null;

            db.ExecuteQueryDML(updateAttribs);
            yield return null;

            //Send plugin event
            PluginEvent family_name_changed_event = new PluginEvent();
            string responseMode = am.flybarlessOptions[m_FlybarlessMode.value];
            family_name_changed_event.arg1 = responseMode;
            //this+1 for match against value in Database
            family_name_changed_event.arg2 = (m_FlybarlessMode.value + 1).ToString();
            am.SendPluginEvent("updateResponseMode", family_name_changed_event);
            yield return null;

            //close dialog
            this.dialog.Hide();

            // ResetModel comes after the dialog is hidden and after the batch has run.
            am.ResetModel();
        }
        public void ClickApply()
        {
            try
            {
                // The catch covers only starting the coroutine; an exception in a later frame of
                // ApplySettingsCoroutine is not caught here.
                StartCoroutine(ApplySettingsCoroutine());
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
