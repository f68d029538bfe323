/*
 * Lets the user pick the pinion tooth count from a dropdown built from the PinionSizes attrib,
 * then recomputes the governor's maximum head RPM. Setup fills the dropdown from the selected
 * component, or from the reference database when no component row is selected, and selects the
 * stored count. On a change, the count and a label are written, readInfo reloads the model's gear,
 * engine and electric values into rpms, and a nitro or electric formula writes FlEqGovMaxHeadRPM.
 * The component info panel is then refreshed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigPinion : ComponentConfigPanel
    {
        /// <summary>
        /// Working values for the maximum head RPM calculation; readInfo fills the inputs and the
        /// calculate methods fill gearing, maxRPM, overheadThreshold and maxRPMResult.
        /// </summary>
        public class RPMValues
        {
            public float FlEqMainGearTeeth                                      = 0;
            public float FlEqPinionGearTeeth                                    = 0;
            public float EngineMaxRPM                                           = 0;
            public float KV                                                     = 0;
            public float maxRPM                                                 = 0;
            public float FlightVoltage                                          = 0;
            public float overheadThreshold                                      = 0;
            public float gearing                                                = 0;
            public float maxRPMResult                                           = 0;
            public bool FlEqNitro                                               = false;
        }

        [SerializeField]
        Dropdown m_PinionTeethDropdown;

        /// <summary>
        /// Kept in step with the dropdown options and holding the raw tooth count strings, so a
        /// dropdown index maps back to the stored value.
        /// </summary>
        List<string> m_PinionTeethDropdownOptions                               = new List<string>();

        [SerializeField]
        RPMValues rpms                                                          = new RPMValues();

        /// <summary>
        /// Reads values for the current sim model, not only the selected component. FlightVoltage
        /// is the sum over all applied rows with that title, e.g. two rows of 11.1 give 22.2.
        /// </summary>
        void readInfo()
        {
            ApplicationManager appManager   = ApplicationManager.instance;

            string query = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqMainGearTeeth' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqMainGearTeeth,(SELECT value FROM attribs WHERE title = 'FlEqPinionGearTeeth' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqPinionGearTeeth,(SELECT value FROM attribs WHERE title = 'EngineMaxRPM' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as EngineMaxRPM, (SELECT value FROM attribs WHERE title = 'FlEqNitro' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqNitro, (SELECT sum(value) FROM attribs WHERE title = 'FlightVoltage' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlightVoltage, (SELECT value FROM attribs WHERE title = 'KV' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as KV";

            weldetro.json.query queryResult = appManager.ExecuteQuery(query);

            if (queryResult != null)
            {
                // Every field is overwritten from each row, so the last row wins.
                foreach (weldetro.json.rows r in queryResult.rows)
                {

                    rpms.FlEqMainGearTeeth          = Util.GetFieldValueAsFloat(r, "FlEqMainGearTeeth");
                    rpms.FlEqPinionGearTeeth        = Util.GetFieldValueAsFloat(r, "FlEqPinionGearTeeth");
                    rpms.EngineMaxRPM               = Util.GetFieldValueAsFloat(r, "EngineMaxRPM");
                    rpms.FlightVoltage              = Util.GetFieldValueAsFloat(r, "FlightVoltage");
                    rpms.KV                         = Util.GetFieldValueAsFloat(r, "KV");
                    rpms.FlEqNitro                  = Util.GetFieldValueAsBool(r, "FlEqNitro");
                }
            }
        }

        public override void Setup()
        {
            isInitialising = true;

            ApplicationManager appManager   = ApplicationManager.instance;

            ModelController mc              = appManager.modelController;

            Model model                     = mc.modelAvatar;

            int id                          = appManager.selectedComponentRowId;

            string s                        = id.ToString();

            string query                    = string.Empty;

            // An id of -1 means no component row is selected, so sizes and the tooth count come
            // from refdb for the model's reference id.
            if (id != -1)
            {
                query = "SELECT (SELECT value FROM attribs WHERE title = 'PinionSizes' AND applied = 'true' AND configured_model_id = '" + s + "') as PinionSizes, (SELECT value FROM attribs WHERE title = 'FlEqPinionGearTeeth' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqPinionGearTeeth";

            }
            else
            {
                query = "SELECT (SELECT value FROM refdb.attribs WHERE title = 'PinionSizes' AND applied = 'true' AND model_id = '" + model.referenceModelSetupData.referenceId + "') as PinionSizes, (SELECT value FROM refdb.attribs WHERE title = 'FlEqPinionGearTeeth' AND applied = 'true' AND model_id = '" + model.referenceModelSetupData.referenceId + "') as FlEqPinionGearTeeth";

            }

            weldetro.json.query queryResult  = appManager.ExecuteQuery(query);

            if (queryResult != null)
            {
                foreach (weldetro.json.rows r in queryResult.rows)
                {
                    string s2                   = Util.GetFieldValue(r, "PinionSizes");

                    if (!String.IsNullOrEmpty(s2))
                    {
                        // A list such as "10,11,12,--" yields options 10, 11 and 12, because "--"
                        // entries are dropped.
                        string[] values         = s2.Split(',');

                        // Both lists are cleared together so their indexes stay aligned.
                        m_PinionTeethDropdown.options.Clear();

                        m_PinionTeethDropdownOptions.Clear();

                        foreach (string v in values)
                        {
                            if (v != "--")
                            { 
                                m_PinionTeethDropdownOptions.Add(v);

                                m_PinionTeethDropdown.options.Add(new Dropdown.OptionData(v));
                            }
                        }

                        string s3                   = Util.GetFieldValue(r, "FlEqPinionGearTeeth");

                        // Matches the stored count exactly as text; if it is not in the list, no
                        // index is selected here.
                        int index                   = m_PinionTeethDropdownOptions.IndexOf(s3);

                        if (index >= 0)
                        {
                            // The caption is set directly as well, because the options were
                            // rebuilt and value may already equal index, in which case assigning
                            // value does not refresh the caption.
                            m_PinionTeethDropdown.captionText.text = m_PinionTeethDropdown.options[index].text;

                            m_PinionTeethDropdown.value = index;

                        }
                    }
                }
            }

            // Refreshes rpms for the current model after the dropdown is built.
            readInfo();

            isInitialising = false;
        }

        /// <summary>
        /// Computes the head RPM for a nitro model from the engine's maximum RPM and the gear
        /// ratio, and writes the rounded result synchronously to every FlEqGovMaxHeadRPM row of the
        /// current sim model.
        /// </summary>
        private void calculateNitroMaxRPM()
        {
            // Example: 150 main and 15 pinion teeth give gearing 10, so 30000 engine RPM gives
            // 3000 head RPM.
            rpms.gearing                    = rpms.FlEqMainGearTeeth / rpms.FlEqPinionGearTeeth;
            rpms.maxRPMResult               = rpms.EngineMaxRPM / rpms.gearing;

            string query                    = "update attribs set value='" + Mathf.Round(rpms.maxRPMResult) + "' where title='FlEqGovMaxHeadRPM' AND model_id = (select value from sim_states where param = 'model_id')";
            ApplicationManager appManager   = ApplicationManager.instance;
            appManager.ExecuteQuery(query);
        }

        /// <summary>
        /// Computes the head RPM for an electric model: motor RPM is FlightVoltage times KV,
        /// floored at 1, then divided by the gearing. For example, 22.2 V and 500 KV give 11100,
        /// and gearing 10 gives 1110, written rounded to FlEqGovMaxHeadRPM.
        /// </summary>
        private void calculateElectricMaxRPM()
        {
            rpms.maxRPM                     = rpms.FlightVoltage * rpms.KV;

            // Scales the voltage by 3.3/3.7 before applying KV: 22.2 V and 500 KV give 19.8 × 500
            // = 9900, later divided by gearing 10 to 990; this value stays in rpms only.
            rpms.overheadThreshold          = rpms.FlightVoltage / 3.7f * 3.3f * rpms.KV;

            // Keeps maxRPM at least 1 when voltage or KV read as 0.
            if (rpms.maxRPM < 1.0f)
            {
                rpms.maxRPM                 = 1.0f;
            }

            rpms.gearing                    = rpms.FlEqMainGearTeeth / rpms.FlEqPinionGearTeeth;


            rpms.overheadThreshold          = rpms.overheadThreshold / rpms.gearing;




            rpms.maxRPMResult               = rpms.maxRPM / rpms.gearing;

            string query                    = "update attribs set value='" + Mathf.Round(rpms.maxRPMResult) + "' where title='FlEqGovMaxHeadRPM' AND model_id = (select value from sim_states where param = 'model_id')";

            ApplicationManager appManager   = ApplicationManager.instance;

            appManager.ExecuteQuery(query);
        }


        /// <summary>
        /// Writes FlEqPinionGearTeeth and a Label such as "12T" for the chosen count, recomputes
        /// the maximum head RPM by the nitro or electric path according to FlEqNitro, then reruns
        /// the component info Setup. Any exception is logged.
        /// </summary>
        public void OnPinionTeethChanged(int val)
        {
            try
            {
                // Ignores the event raised when Setup sets the dropdown value.
                if (isInitialising)
                {
                    return;
                }

                ApplicationManager appManager       = ApplicationManager.instance;

                // Uses the dropdown's current value as the index into the raw option strings.
                string r                            = m_PinionTeethDropdownOptions[m_PinionTeethDropdown.value];

                string applied                      = "true";

                string title                        = "FlEqPinionGearTeeth";

                updateAttribs(title, r, applied);

                updateAttribs("Label", r + "T", applied);

                updateAttribs("FlEqPinionGearTeeth", r, applied);

                // Reads the model values before the calculation. updateAttribs queues its write
                // async, so the selected pinion count is applied directly.
                readInfo();

                float pinionTeeth;

                // If the text does not parse, the count that readInfo just loaded is kept.
                if (float.TryParse(r, out pinionTeeth))
                {
                    rpms.FlEqPinionGearTeeth        = pinionTeeth;
                }

                if (rpms.FlEqNitro)
                {
                    calculateNitroMaxRPM();
                }
                else
                {
                    calculateElectricMaxRPM();
                }

                // Reruns the component info Setup so the info panel reloads after the change.
                UIManager uiManager                                             = UIManager.instance;

                if (uiManager)
                {
                    ComponentInfo componentInfo                                 = uiManager.componentConfig.componentInfo;

                    if (componentInfo)
                    {
                        componentInfo.Setup();
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
