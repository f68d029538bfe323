/*
 * Shows live stick input and edits the general transmitter settings of the current model. Update
 * polls the player input state about 15 times a second and drives up to eight input sliders. Setup
 * reads the model's virtual_tx rows into the two dropdowns, the trim buttons and a per-channel
 * reverse list that Update uses. The handlers send dropdown and trim changes to UpdateProperty
 * unless isInitialising is set.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro.json;
using System;
using Sirenix.OdinInspector;
namespace weldetro
{
    public class VtxGeneralPanel : VtxPanel
    {
        [SerializeField]
        private SettingsSlider[] m_InputSliders;

        [SerializeField]
        private TrimButtons[] m_TrimButtons;

        [SerializeField]
        private Dropdown m_TxTypeDropdown;

        [SerializeField]
        private Dropdown m_RealTxTypeDropdown;

        [ShowInInspector]
        private float m_NextSliderUpdateTime;

        [SerializeField]
        List<bool> m_ReverseInputs = new List<bool>();

        

        /// <summary>
        /// Setup replaces both lists with fixed values, so Inspector edits to them last only until
        /// it runs.
        /// </summary>
        [SerializeField]
        List<string> m_FunctionNames = new List<string>{"Throttle", "Rudder", "Elevator", "Aileron", "Gyro", "Throttle", "Aux2", "Aux3"};

        [SerializeField]
        List<string> m_FunctionRevNames = new List<string>{"throttleRev", "aileronRev", "elevatorRev", "rudderRev", "gearRev", "throttleRev", "aux2Rev", "aux3Rev"};

        private void Update()
        {
            try
            {
                if (m_NextSliderUpdateTime < Time.time)
                {
                    ApplicationManager applicationManager = ApplicationManager.instance;
                    WeldetroState weldetroState = applicationManager.weldetroState;

                    // At most eight channels, and never more than there are sliders.
                    for(int i = 0; i < 8 && i < m_InputSliders.Length; ++i)
                    {
                        // Scales each function by 125; for example, 0.4 gives 50.
                        float val = weldetroState.playerInputState.functions[i] * 125.0f;
                        bool rev = weldetroState.playerInputState.reversed[i] == 1;
                        if (rev)
                        {
                    
                            val *= -1.0f;
                        }


                        // Two independent flips apply: 50 with the input state's reversed flag set
                        // becomes -50, and a true entry here turns it back to 50. Channels beyond
                        // the end of m_ReverseInputs get no second flip.
                        if(i < m_ReverseInputs.Count)
                        {
                            if(m_ReverseInputs[i])
                            {
                                val *= -1.0f;
                            }
                        }

                        SettingsSlider slider = m_InputSliders[i];
                        if(slider)
                        {
                            slider.SetValue(val);
                        }
                    }


                    // Roughly a fifteenth of a second between refreshes.
                    m_NextSliderUpdateTime = Time.time + 0.06666667f;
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

                m_FunctionNames = new List<string>{"Throttle", "Rudder", "Elevator", "Aileron", "Gyro", "Collective", "Aux2", "Aux3"};
                // Position 5 holds the literal "null", so Collective is only reversed if a row is
                // named exactly that. Positions here line up with slider indices in Update, not
                // with m_FunctionNames.
                m_FunctionRevNames = new List<string>{"throttleRev", "aileronRev", "elevatorRev", "rudderRev", "gearRev", "null", "aux2Rev", "aux3Rev"};
                bool[] currrentRev = new bool[m_FunctionRevNames.Count];
                for(int i = 0; i < currrentRev.Length; ++i)
                {
                    currrentRev[i] = false;
                }

                string sql = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
                var query = applicationManager.ExecuteQuery(sql);

                foreach (rows param in query.rows)
                {
                    string paramName = Util.GetFieldValue(param, "param");
                    string paramValue = Util.GetFieldValue(param, "value");




                    if (paramName == "txMode")
                    {
                        // txMode is stored 1-based, so a stored 2 selects option index 1, and the
                        // caption is set by hand to that option's text. A non-numeric value
                        // throws, is logged, and stops the remaining rows.
                        m_TxTypeDropdown.value = int.Parse(paramValue) - 1;
                        m_TxTypeDropdown.captionText.text = m_TxTypeDropdown.options[m_TxTypeDropdown.value].text;
                    }
                    if (paramName == "txType")
                    {
                        // txType is stored as the option index itself, with no offset.
                        m_RealTxTypeDropdown.value = int.Parse(paramValue);
                        m_RealTxTypeDropdown.captionText.text = m_RealTxTypeDropdown.options[m_RealTxTypeDropdown.value].text;
                    }
                    




                    foreach (TrimButtons tb in m_TrimButtons)
                    {
                        if (paramName == tb.data)
                        {
                            tb.value = int.Parse(paramValue);
                        }
                    }

                    {
                        // IndexOf takes the first match, and only the exact text "1" counts as
                        // reversed.
                        int val = m_FunctionRevNames.IndexOf(paramName);
                        if(val != -1)
                        {
                            currrentRev[val] = paramValue == "1";
                        }
                    }
                    

                }

                // Built after all rows are read, so channels with no row become false; if an
                // exception stops the loop, the previous list is kept.
                m_ReverseInputs = new List<bool>(currrentRev);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                isInitialising = false;
            }
        }

        public void OnTxModeValueChanged(int val)
        {
            try
            {
                if (isInitialising) return;

                string value;
                // Written back 1-based to match Setup, so option 0 is sent as "1".
                value = (m_TxTypeDropdown.value + 1).ToString();
                UpdateProperty("txMode", value);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnRealTxModeValueChanged(int val)
        {
            try
            {
                if (isInitialising) return;

                string value;
                value = m_RealTxTypeDropdown.value.ToString();
                UpdateProperty("txType", value);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnTrimClick()
        {
            try
            {
                if (isInitialising) return;

                // Every trim button's value is sent on each click, not just the one pressed.
                foreach (TrimButtons tb in m_TrimButtons)
                {
                    string value;
                    value = tb.value.ToString();
                    UpdateProperty(tb.data, value);
                }


            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
