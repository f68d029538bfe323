/*
 * Binds two switches and a list of sliders to rows of the virtual_tx table for the model currently
 * named in sim_states. Start subscribes the handlers, and Setup copies matching row values into
 * the controls while isInitialising is set. Each handler then sends every control of its kind to
 * UpdateProperty, keyed by that control's data string.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro.json;
using System;

namespace weldetro
{
    public class VtxDRandEXPPanel : VtxPanel
    {
        [SerializeField]
        private SettingsSwitch m_DualRatesSwitch;

        [SerializeField]
        private SettingsSwitch m_ExponentialSwitch;

        [SerializeField]
        private List<SettingsSlider> m_Sliders = new List<SettingsSlider>();

        public override void Start()
        {
            try
            {
                base.Start();

                if(m_DualRatesSwitch)
                {
                    m_DualRatesSwitch.valueChanged += OnSwitchChanged;
                }

                if(m_ExponentialSwitch)
                {
                    m_ExponentialSwitch.valueChanged += OnSwitchChanged;

                }
                foreach(SettingsSlider slider in m_Sliders)
                {
                    if(slider)
                    {
                        slider.valueChanged += OnSliderChanged;
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

        }




        public override void Setup()
        {
            try
            {
                isInitialising = true;
                ApplicationManager applicationManager = ApplicationManager.instance;


                // The inner select picks the current model_id from sim_states, so only that
                // model's rows are read.
                string sql = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
                var query = applicationManager.ExecuteQuery(sql);

                foreach (rows param in query.rows)
                {
                    string paramName = Util.GetFieldValue(param, "param");
                    string paramValue = Util.GetFieldValue(param, "value");


                    if (m_DualRatesSwitch.data == paramName)
                    {
                         // A stored "0" turns a switch on; any other value, including a null one,
                         // turns it off.
                         m_DualRatesSwitch.isOn = paramValue == "0" ? true : false;
                    }
                    if (m_ExponentialSwitch.data == paramName)
                    {
                        m_ExponentialSwitch.isOn = paramValue == "0" ? true : false;
                    }


                    foreach (SettingsSlider slider in m_Sliders)
                    {
                        // One row can fill several sliders if they share the same data string.
                        if (slider.data == paramName)
                        {
                            slider.SetValue(paramValue);
                        }
                    }




                }

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // Reset in finally so that an exception part way through the rows still re-enables
                // the handlers.
                isInitialising = false;
            }
        }

        public override void OnSwitchChanged(int val)
        {
            try
            {
                if (isInitialising) return;
                // Both switches are written whichever one fired, using the inverse of Setup's
                // mapping: on sends "0" and off sends "1".
                string value = m_DualRatesSwitch.isOn ? "0" : "1";
                UpdateProperty(m_DualRatesSwitch.data, value);

                value = m_ExponentialSwitch.isOn ? "0" : "1";
                UpdateProperty(m_ExponentialSwitch.data, value);

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public override void OnSliderChanged(int val)
        {
            try
            {
                if (isInitialising) return;

                // Every slider is sent on each change, not just the one that moved, and values go
                // out as whole numbers through GetValueAsInt.
                foreach (SettingsSlider slider in m_Sliders)
                {
                    string value = slider.GetValueAsInt().ToString();
                    UpdateProperty(slider.data, value);
                }

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
