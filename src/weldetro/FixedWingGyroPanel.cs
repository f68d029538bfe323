/*
 * Edits a fixed-wing gyro configuration held as attribs rows. Setup loads the applied values for
 * the selected component and the simulator's current model into one switch and a list of sliders.
 * OnClickApply writes the controls' current values back through updateAttribs. Each control is
 * matched to its row by its data string, which must equal the row's title. Loading is wrapped in
 * isInitialising on the panel, and on each slider while its value is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Globalization;

namespace weldetro
{
    public class FixedWingGyroPanel : ComponentConfigPanel
    {
        [SerializeField]
        SettingsSwitch m_PropStabSwitch;

        [SerializeField]
        List<SettingsSlider> m_Sliders = new List<SettingsSlider>();

        public override void OnClickApply()
        {
            try
            {    
                updateAttribs(m_PropStabSwitch.data, m_PropStabSwitch.GetValueAsString(), "true");

                foreach (var slider in m_Sliders)
                {
                    // Formatted with the invariant culture, the culture Setup parses with. A value
                    // such as 0.5 therefore round-trips as "0.5" under any system locale.
                    var value = slider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture);

                    updateAttribs(slider.data, value, "true");
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        void SliderUpdated(int val)
        {

        }

        public override void Start()
        {
            base.Start();

            foreach (var slider in m_Sliders)
            {
                slider.valueChanged += SliderUpdated;
            }
        }

        public override void Setup()
        {
            try
            {
                isInitialising = true;

                var app = ApplicationManager.instance;

                var configuredModelRow = app.selectedComponentRowId;

                var configuredModelId = configuredModelRow.ToString();
                
                // Reads only rows marked applied. model_id comes from the sim_states row whose
                // param is 'model_id'.
                var query =
                    "SELECT * FROM attribs " +
                    "WHERE applied = 'true' " +
                    "AND configured_model_id = '" + configuredModelId + "' " +
                    "AND model_id = (select value from sim_states where param = 'model_id')";

                var results = app.ExecuteQuery(query);

                foreach (var row in results.rows)
                {
                    var title = Util.GetFieldValue(row, "title");
                    var val = Util.GetFieldValue(row, "value");

                    if(m_PropStabSwitch.data == title)
                    {
                        m_PropStabSwitch.SetValueAsString(val);
                    }

                    // Every slider is checked against each row, so two sliders with the same data
                    // both take the value.
                    foreach (var slider in m_Sliders)
                    {
                        if (slider.data == title)
                        {
                            slider.isInitialising = true;

                            float outVal = 0.0f;
                            // A value that does not parse leaves the slider at its current
                            // position, though isInitialising is still set and cleared around it.
                            if(float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out outVal))
                            {
                                slider.SetValue(outVal);
                            }

                            slider.isInitialising = false;
                        }
                    }
                }

                isInitialising = false;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }
    }
}
