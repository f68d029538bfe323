/*
 * Keeps min and max endpoint sliders, one pair per EndPointSetting, in step with the current
 * model's virtual_tx rows. Setup loads row values into the sliders. Slider changes only queue the
 * setting's index and mark the panel dirty, and Update sends the queued pairs to UpdateProperty at
 * most once per second. The positions given as eventValue in Start and Setup are the same
 * positions Update uses to index m_EndPointSettings.
 */
using System.Linq;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using weldetro.json;
using static UnityEngine.EventSystems.EventTrigger;
using System;

namespace weldetro
{
    public class VtxEndpointsPanel : VtxPanel
    {
        [SerializeField]
        private EndPointSetting[] m_EndPointSettings;

        public void Update()
        {
            // Checked at most once a second: nextUpdateTime moves 1 second ahead whether or not
            // anything was sent, so a change can wait up to about a second.
            if (nextUpdateTime < Time.time)
            {
                if (isDirty)
                {
                    ApplicationManager applicationManager = ApplicationManager.instance;

                    // Duplicates are removed first so a setting dragged many times is sent once;
                    // for example, a queue of 2, 2, 0 becomes 2, 0.
                    m_UpdateSliderQueue = m_UpdateSliderQueue.Distinct().ToList();

                    foreach (int event_val in m_UpdateSliderQueue)
                    {
                        EndPointSetting endPointSetting = m_EndPointSettings[event_val];

                        // Slider 0 is the minimum and slider 1 the maximum, and both are sent even
                        // if only one moved.
                        SettingsSlider minSlider = endPointSetting.GetSettingsSlider(0);
                        SettingsSlider maxSlider = endPointSetting.GetSettingsSlider(1);
                        string value;
                        value = minSlider.GetValueAsInt().ToString();
                        UpdateProperty(minSlider.data, value);

                        value = maxSlider.GetValueAsInt().ToString();
                        UpdateProperty(maxSlider.data, value);
                    }

                    isDirty = false;
                }

                nextUpdateTime = Time.time + 1.0f;
            }
        }


        public override void Setup()
        {
            try
            {
                isInitialising = true;
                ApplicationManager applicationManager = ApplicationManager.instance;


                string sql = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
                var query = applicationManager.ExecuteQuery(sql);

                foreach (rows param in query.rows)
                {
                    string paramName = Util.GetFieldValue(param, "param");
                    string paramValue = Util.GetFieldValue(param, "value");

                    int i = 0;
                    foreach (EndPointSetting eps in m_EndPointSettings)
                    {
                        SettingsSlider minSlider = eps.GetSettingsSlider(0);
                        SettingsSlider maxSlider = eps.GetSettingsSlider(1);

                        // Min and max are matched separately, so a row sets whichever slider
                        // carries its param name.
                        if (minSlider.data == paramName)
                        {
                            minSlider.SetValue(paramValue);
                        }

                        if (maxSlider.data == paramName)
                        {
                            maxSlider.SetValue(paramValue);
                        }

                        // Reassigns the same array positions Start gave, once for every row read.
                        eps.eventValue = i;
                        ++i;
                    }
                }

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

        public override void Start()
        {
            try
            {
                base.Start();



                if (m_EndPointSettings != null)
                {
                    for (int i = 0; i < m_EndPointSettings.Length; ++i)
                    {
                        EndPointSetting eps = m_EndPointSettings[i];
                        eps.eventValue = i;
                        eps.valueChanged += OnSliderChanged;
                    }
                }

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

                // Only records the index; the write happens later in Update. Changes made while
                // isInitialising is set are not queued.
                m_UpdateSliderQueue.Add(val);
                isDirty = true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
