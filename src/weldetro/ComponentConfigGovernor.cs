/*
 * Shows and saves governor settings for the selected component: a requested head RPM slider, a
 * governor mode dropdown, a normal/RPM switch and three ESC RPM sliders. Setup reads applied
 * attribs, sizes the sliders from the current model's gear ratio and engine maximum RPM, and loads
 * stored values while isInitialising keeps the change handlers quiet. A mode change is written at
 * once and Setup then reruns. The RPM and switch handlers only set m_IsDirty, and OnDisable writes
 * those values when the panel is disabled. The escdata attrib holds the ESC values as JSON, and
 * the normalMode setting mirrors the switch.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigGovernor : ComponentConfigPanel
    {
        /// <summary>
        /// Setup fills the head RPM, gear teeth counts, EngineMaxRPM, gearing and maxRPMSlider
        /// here; maxRPMSlider sets the maximum of the RPM sliders.
        /// </summary>
        public class EscInfo
        {
            /// <summary>
            /// Default head RPM, kept until Setup reads a stored value; Setup also raises
            /// maxRPMSlider to at least this value.
            /// </summary>
            public float FlEqGovReqHeadRPM                              = 1500.0f;
            public float FlEqGovMode                                    = 0.0f;
            public bool FlEqESCBraking                                  = false;
            public float FlEqESCSlowRampTC                              = 2.0f;

            public float FlEqMainGearTeeth                              = 0;
            public float FlEqPinionGearTeeth                            = 0;
            public float EngineMaxRPM                                   = 0;
            public float FlightVoltage                                  = 0;
            public float KV                                             = 0;
            public float maxRPM                                         = 0;
            public float overheadThreshold                              = 0;
            public float gearing                                        = 0;
            public float maxRPMSlider                                   = 0;
        }

        /// <summary>
        /// On means normal mode: escdata mode 1 and the normal panel shown. Off means RPM mode:
        /// mode 0 and the RPM panel shown.
        /// </summary>
        [SerializeField]
        SettingsSwitch m_NormalSwitch;

        /// <summary>
        /// Its selected index is stored as FlEqGovMode and compared with EGovernorMode values.
        /// </summary>
        [SerializeField]
        Dropdown m_GovernorModeDropdown;

        /// <summary>
        /// Requested head RPM, saved as FlEqGovReqHeadRPM; Setup sets its maximum from maxRPMSlider
        /// before loading its value.
        /// </summary>
        [SerializeField]
        SettingsSlider m_GovernorRpmSlider;

        /// <summary>
        /// The three ESC sliders map to rpm1, rpm2 and rpm3 in the escdata JSON.
        /// </summary>
        [SerializeField]
        SettingsSlider m_GovernorRpmSlider0;

        [SerializeField]
        SettingsSlider m_GovernorRpmSlider1;

        [SerializeField]
        SettingsSlider m_GovernorRpmSlider2;

        [SerializeField]
        GameObject m_RpmPanel;

        [SerializeField]
        GameObject m_NormalPanel;

        [SerializeField]
        EscInfo esc                                                     = new EscInfo();

        /// <summary>
        /// Set by the RPM and switch handlers outside initialisation; OnDisable writes the pending
        /// values only when it is set, then clears it.
        /// </summary>
        [SerializeField]
        bool m_IsDirty                                                  = false;

        /// <summary>
        /// The base call starts the delayed Setup, so the controls reload from the database each
        /// time the panel is enabled.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// Saves pending edits in two separate try blocks, so an exception in the first, such as a
        /// failed query, still lets the slider values be written; each exception is only logged.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();

            // Nothing is written unless a handler marked the panel dirty; a governor mode change
            // on its own saves itself and does not set the flag.
            if (m_IsDirty)
            {
                try
                {
                    ApplicationManager appManager = ApplicationManager.instance;

                    int id = appManager.selectedComponentRowId;

                    string s = id.ToString();

                    // Starts from a default ESCData so the mode can still be saved when no escdata
                    // row exists.
                    ESCData escData = new ESCData();

                    // Unlike the queries in Setup, each subselect here also matches the current
                    // sim model_id. Only the escdata column is read below.
                    string query = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqGovMode' AND applied = 'true' AND configured_model_id = '" + s + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGovMode,(SELECT value FROM attribs WHERE title = 'FlEqGovReqHeadRPM' AND applied = 'true' AND configured_model_id = '" + s + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGovReqHeadRPM,(SELECT value FROM attribs WHERE title = 'FlEqESCSlowRampTC' AND applied = 'true' AND configured_model_id = '" + s + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqESCSlowRampTC,(SELECT value FROM attribs WHERE title = 'FlEqESCBraking' AND applied = 'true' AND configured_model_id = '" + s + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqESCBraking,(SELECT value FROM attribs WHERE title = 'escdata' AND applied = 'true' AND configured_model_id = '" + s + "' AND model_id = (select value from sim_states where param = 'model_id')) as escdata";


                    weldetro.json.query queryResult = appManager.ExecuteQuery(query);

                    if (queryResult != null)
                    {

                        // If several rows come back, the last non-empty escdata is the one kept.
                        foreach (weldetro.json.rows r in queryResult.rows)
                        {
                            string value = Util.GetFieldValue(r, "escdata");


                            if (!String.IsNullOrEmpty(value))
                            {
                                escData = JsonUtility.FromJson<ESCData>(value);
                            }

                        }
                    }

                    // Panel visibility follows the switch here as well, and the mode stored in
                    // escdata becomes 1 for normal or 0 for RPM.
                    if (m_NormalSwitch.isOn)
                    {
                        m_NormalPanel.SetActive(true);
                        m_RpmPanel.SetActive(false);

                        if (escData != null)
                        {
                            escData.mode = 1;
                        }
                    }
                    else
                    {
                        m_NormalPanel.SetActive(false);
                        m_RpmPanel.SetActive(true);

                        if (escData != null)
                        {
                            escData.mode = 0;
                        }
                    }

                    // Stored as the text "true" or "false", which Setup reads back with
                    // GetSettingAsBool and applies after the escdata mode.
                    appManager.SetSetting("normalMode", !m_NormalSwitch.isOn ? "false":"true");

                    if (escData != null)
                    {
                        string applied = "true";

                        string escJson = JsonUtility.ToJson(escData);

                        updateAttribs("escdata", escJson, applied);


                        // The plugin gets the new mode as text, "1" or "0", in arg1 of a
                        // setEscMode event.
                        PluginEvent pluginEvent = new PluginEvent();

                        pluginEvent.arg1 = escData.mode.ToString();

                        appManager.SendPluginEvent("setEscMode", pluginEvent);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                try
                {
                    ApplicationManager appManager = ApplicationManager.instance;

                    // Invariant culture keeps a decimal point in the stored text whatever the
                    // locale, so 1500.5 is written as "1500.5" and Setup parses it back the same
                    // way.
                    float val = m_GovernorRpmSlider.GetValueAsFloat();

                    string r = val.ToString(CultureInfo.InvariantCulture);

                    string applied = "true";

                    string  title = "FlEqGovReqHeadRPM";

                    updateAttribs(title, r, applied);



                    // A new ESCData is built here, so only the mode and rpm1..rpm3 are set, and
                    // other fields keep their defaults. This row replaces the escdata written
                    // by the block above.
                    ESCData escData = new ESCData();

                    escData.mode = m_NormalSwitch.isOn ? 1 : 0;

                    escData.rpm1 = m_GovernorRpmSlider0.GetValueAsFloat();

                    escData.rpm2 = m_GovernorRpmSlider1.GetValueAsFloat();

                    escData.rpm3 = m_GovernorRpmSlider2.GetValueAsFloat();

                    string escJson = JsonUtility.ToJson(escData);

                    updateAttribs("escdata", escJson, applied);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }


                // Cleared even when a write threw, since both blocks only log their exceptions.
                m_IsDirty = false;
            }


        }

        public void SliderChanged(int val)
        {
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Runs three reads in order: the stored head RPM, then the model's gear data to size the
        /// sliders, then mode, head RPM and escdata to fill the controls. Slider maximums are set
        /// before their values, and the panel matching the normalMode setting is shown last.
        /// isInitialising stays set throughout, so the change events raised here do not mark the
        /// panel dirty or write back.
        /// </summary>
        public override void Setup()
        {
            isInitialising = true;

            ApplicationManager appManager = ApplicationManager.instance;

            ESCData escData = null;

            int id = appManager.selectedComponentRowId;

            string s = id.ToString();

            // Matches the selected component only; rows are not narrowed to the current sim model.
            string query1 = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqGovMode' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqGovMode,(SELECT value FROM attribs WHERE title = 'FlEqGovReqHeadRPM' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqGovReqHeadRPM";

            weldetro.json.query queryResult1 = appManager.ExecuteQuery(query1);

            if (queryResult1 != null)
            {
                foreach (weldetro.json.rows r in queryResult1.rows)
                {
                    // With several rows, each overwrites the previous one, so the final row's
                    // value is kept.
                    float value = Util.GetFieldValueAsFloat(r, "FlEqGovReqHeadRPM");

                    esc.FlEqGovReqHeadRPM = value;
                }
            }

            // Gear and engine values come from the current sim model as a whole, not from the
            // selected component row.
            string query2 = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqMainGearTeeth' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqMainGearTeeth,(SELECT value FROM attribs WHERE title = 'FlEqPinionGearTeeth' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqPinionGearTeeth,(SELECT value FROM attribs WHERE title = 'EngineMaxRPM' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as EngineMaxRPM";

            weldetro.json.query queryResult2 = appManager.ExecuteQuery(query2);

            if (queryResult2 != null)
            {
                foreach (weldetro.json.rows r in queryResult2.rows)
                {
                    // Read as integers but kept in float fields, so the divisions below are float
                    // divisions: 150 and 16 teeth give a gearing of 9.375, not 9.
                    esc.FlEqMainGearTeeth = Util.GetFieldValueAsInt(r, "FlEqMainGearTeeth");
                    esc.FlEqPinionGearTeeth = Util.GetFieldValueAsInt(r, "FlEqPinionGearTeeth");
                    esc.EngineMaxRPM = Util.GetFieldValueAsInt(r, "EngineMaxRPM");
                    // A pinion count of 0 leaves the gearing and slider maximum at 0, and the
                    // clamp below then raises the maximum to the stored head RPM. Example: 150
                    // main teeth and 15 pinion teeth give gearing 10, and EngineMaxRPM 30000
                    // gives 3000, doubled to a slider maximum of 6000.
                    esc.gearing = esc.FlEqPinionGearTeeth != 0 ? esc.FlEqMainGearTeeth / esc.FlEqPinionGearTeeth : 0;
                    esc.maxRPMSlider = esc.gearing != 0 ? esc.EngineMaxRPM / esc.gearing : 0;
                    esc.maxRPMSlider *= 2.0f;
                }
            }

            // Keeps the stored head RPM inside the range: with no gear data maxRPMSlider is 0, and
            // a head RPM of 1500 raises the maximum to 1500.
            if (esc.maxRPMSlider < esc.FlEqGovReqHeadRPM)
            {
                esc.maxRPMSlider = esc.FlEqGovReqHeadRPM;
            }
 
            // Set before SetValue below applies the stored head RPM.
            m_GovernorRpmSlider.maxValue = esc.maxRPMSlider;

            string query = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqGovMode' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqGovMode,(SELECT value FROM attribs WHERE title = 'FlEqGovReqHeadRPM' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqGovReqHeadRPM,(SELECT value FROM attribs WHERE title = 'escdata' AND applied = 'true' AND configured_model_id = '" + s + "') as escdata";

            weldetro.json.query queryResult = appManager.ExecuteQuery(query);

            if (queryResult != null)
            {

                foreach (weldetro.json.rows r in queryResult.rows)
                {
                    // The stored mode is the dropdown index as text, as OnGovernorModeChanged
                    // writes it.
                    string value = Util.GetFieldValue(r, "FlEqGovMode");

                    if (!String.IsNullOrEmpty(value))
                    {
                        m_GovernorModeDropdown.value = int.Parse(value);
                    }

                    value = Util.GetFieldValue(r, "FlEqGovReqHeadRPM");

                    if (!String.IsNullOrEmpty(value))
                    {
                        // Parsed with invariant culture, matching how OnDisable and the mode
                        // handler format it.
                        float governorVal = float.Parse(value, CultureInfo.InvariantCulture);

                        m_GovernorRpmSlider.SetValue(governorVal);
                    }


                    value = Util.GetFieldValue(r, "escdata");


                    if (!String.IsNullOrEmpty(value))
                    {
                        // A later row with escdata replaces the earlier parse; an empty value
                        // leaves the previous one in place.
                        escData = JsonUtility.FromJson<ESCData>(value);
                    }

                    if (escData != null)
                    {
                        // Mode 0 turns the switch off for RPM mode; any other mode turns it on.
                        m_NormalSwitch.isOn = escData.mode == 0 ? false : true;

                        // The three ESC sliders get the new maximum only when escdata was found,
                        // before their values, so a stored rpm above the old maximum is not clamped.
                        m_GovernorRpmSlider0.maxValue = esc.maxRPMSlider;
                        m_GovernorRpmSlider1.maxValue = esc.maxRPMSlider;
                        m_GovernorRpmSlider2.maxValue = esc.maxRPMSlider;

                        m_GovernorRpmSlider0.SetValue(escData.rpm1);
                        m_GovernorRpmSlider1.SetValue(escData.rpm2);
                        m_GovernorRpmSlider2.SetValue(escData.rpm3);
                    }
                }
            }


            // Applied last, so the normalMode setting overrides the switch state taken from
            // escdata; a missing setting counts as false.
            bool value2 = appManager.GetSettingAsBool("normalMode", false);

            m_NormalSwitch.isOn = value2;

            if (m_NormalSwitch.isOn)
            {
                m_NormalPanel.SetActive(true);
                m_RpmPanel.SetActive(false);
            }
            else
            {
                m_NormalPanel.SetActive(false);
                m_RpmPanel.SetActive(true);
            }

            isInitialising = false;
        }

        /// <summary>
        /// Writes the chosen mode index at once, adjusts the head RPM slider and its stored value
        /// for that mode, then reruns Setup so the controls reflect the stored state.
        /// </summary>
        public void OnGovernorModeChanged(int val)
        {
            // Ignores the events raised while Setup sets the dropdown value.
            if (isInitialising)
            {
                return;
            }

            ApplicationManager appManager = ApplicationManager.instance;

            string r = m_GovernorModeDropdown.value.ToString();

            string applied = "true";

            string title = "FlEqGovMode";

            updateAttribs(title, r, applied);

            // OFF locks the head RPM slider and stores 0, ON unlocks it and stores its current
            // value, and SENSITIVITY locks it without touching the stored RPM. Any other index
            // only writes the mode.
            switch (m_GovernorModeDropdown.value)
            {
                case (int)EGovernorMode.OFF :
                    {
                        m_GovernorRpmSlider.slider.interactable = false;

                        updateAttribs("FlEqGovReqHeadRPM", "0", "true");
                    }
                    break;

                case (int)EGovernorMode.ON :
                    {
                        m_GovernorRpmSlider.slider.interactable = true;

                        float rpm = m_GovernorRpmSlider.GetValueAsFloat();

                        string s = rpm.ToString(CultureInfo.InvariantCulture);

                        updateAttribs("FlEqGovReqHeadRPM", s, "true");
                    }
                    break;

                case (int)EGovernorMode.SENSITIVITY :
                    {
                        m_GovernorRpmSlider.slider.interactable = false;
                    }
                    break;
            }

            // Reloads the panel, so the slider range and values reflect what was just written.
            // Unsaved ESC RPM slider edits are put back afterwards.
            float rpm0 = m_GovernorRpmSlider0.GetValueAsFloat();
            float rpm1 = m_GovernorRpmSlider1.GetValueAsFloat();
            float rpm2 = m_GovernorRpmSlider2.GetValueAsFloat();

            Setup();

            if (m_IsDirty)
            {
                m_GovernorRpmSlider0.SetValue(rpm0);
                m_GovernorRpmSlider1.SetValue(rpm1);
                m_GovernorRpmSlider2.SetValue(rpm2);
            }
        }

        public void OnEscStartMode(int val)
        {

        }

        /// <summary>
        /// Marks the panel dirty only; the slider values reach the database when OnDisable runs.
        /// </summary>
        public void OnGovernorRpmChanged()
        {
            if (isInitialising)
            {
                return;
            }

            m_IsDirty = true;
        }

        public void OnNormalSwitchChanged()
        {
            if (isInitialising)
            {
                return;
            }

            m_IsDirty = true;
        }
    }
}
