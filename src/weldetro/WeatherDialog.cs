/*
 * Edits the simulator's weather in a dialog. Each time the dialog is enabled it asks for five
 * sim_states values (wind direction, wind strength, wind turbulence, temperature and pressure) and
 * shows them on sliders. Apply writes the slider values back and announces the change. Reads and
 * writes go through ApplicationManager.ExecuteQuery with a tag and the OnQueryResult callback, and
 * the tag alone decides which slider a result feeds. Two values are scaled between their stored
 * and displayed forms, and the write reverses the same factors.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;

namespace weldetro
{
    public class WeatherDialog : UIDialog
    {
     
        #region public / editor-visible variables
        [SerializeField]
        private SettingsSlider m_WindDirectionSlider;
        [SerializeField]
        private SettingsSlider m_WindStrengthSlider;
        [SerializeField]
        private SettingsSlider m_WindTurbulenceSlider;
        [SerializeField]
        private SettingsSlider m_TemperatureSlider;
        [SerializeField]
        private SettingsSlider m_AtmosphericPressureSlider;
        /// <summary>
        /// Raised while Setup sends its queries; OnWeatherSliderChanged returns early while it is
        /// set.
        /// </summary>
        [SerializeField]
        private bool m_IsInitialising;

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
        #endregion
        #region instance methods                

        void OnBecameVisible()
        {        }        

        /// <summary>
        /// Setup runs on every enable, so reopening the dialog reloads the values from sim_states.
        /// </summary>
        private void OnEnable()
        {
            Setup();
        }

        public override void Start ()
        {
            base.Start();
        }

        public override void Update ()
        {        
                
        }

        private void Setup()
        {            
            try
            {
                // Each read uses the parameter name as its tag, which is what OnQueryResult
                // matches on.
                isInitialising = true;
                ApplicationManager am = ApplicationManager.instance;    
                string query_str = "SELECT value FROM sim_states WHERE param = 'wind_direction'";
                am.ExecuteQuery("wind_direction", query_str, OnQueryResult);
                
                query_str = "SELECT value FROM sim_states WHERE param = 'wind_strength'";
                am.ExecuteQuery("wind_strength", query_str, OnQueryResult);

                query_str = "SELECT value FROM sim_states WHERE param = 'wind_turbulence'";
                am.ExecuteQuery("wind_turbulence", query_str, OnQueryResult);                              

                query_str = "SELECT value FROM sim_states WHERE param = 'temperature'";
                am.ExecuteQuery("temperature", query_str, OnQueryResult);     

                query_str = "SELECT value FROM sim_states WHERE param = 'pressure'";
                am.ExecuteQuery("pressure", query_str, OnQueryResult);                                          
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // The finally block clears the flag even when sending a query throws.
                isInitialising = false;
            }
        }

        /// <summary>
        /// queryStr is the JSON text of a query object. A tag that matches none of the five
        /// branches, such as the set_ tags sent by OnClickApply, is ignored.
        /// </summary>
        public override void OnQueryResult (string tag, string queryStr)
        {
            try
            {                
                ApplicationManager am = ApplicationManager.instance;    
                if (tag == "wind_direction")
                {
                    // A result may hold several rows, and each one sets the slider in turn, so the
                    // last row wins.
                    query q = JsonUtility.FromJson<query>(queryStr);                    
                    foreach(var r in q.rows)
                    {
                        string value = Util.GetFieldValue (r, "value");
                        // Values are parsed with the invariant culture, so the stored text must
                        // use a period as its decimal separator whatever the user's locale.
                        m_WindDirectionSlider.SetValue(float.Parse(value, CultureInfo.InvariantCulture));
                    }
                }
                else if (tag == "wind_strength")
                {
                    query q = JsonUtility.FromJson<query>(queryStr);                    
                    foreach(var r in q.rows)
                    {
                        string value = Util.GetFieldValue (r, "value");
                        // The stored strength is divided by 0.44704 for display, so a stored
                        // 4.4704 shows as 10.
                        m_WindStrengthSlider.SetValue(float.Parse(value, CultureInfo.InvariantCulture)/0.44704f);
                    }
                }
                else if (tag == "wind_turbulence")
                {
                    query q = JsonUtility.FromJson<query>(queryStr);                    
                    foreach(var r in q.rows)
                    {
                        string value = Util.GetFieldValue (r, "value");
                        // Turbulence is shown at ten times its stored value, so a stored 0.5 shows
                        // as 5.
                        m_WindTurbulenceSlider.SetValue(float.Parse(value, CultureInfo.InvariantCulture)*10.0f);
                    }
                }
                else if (tag == "temperature")
                {
                    query q = JsonUtility.FromJson<query>(queryStr);                    
                    foreach(var r in q.rows)
                    {
                        string value = Util.GetFieldValue (r, "value");
                        m_TemperatureSlider.SetValue(float.Parse(value, CultureInfo.InvariantCulture));
                    }
                }
                else if (tag == "pressure")
                {
                    query q = JsonUtility.FromJson<query>(queryStr);                    
                    foreach(var r in q.rows)
                    {
                        string value = Util.GetFieldValue (r, "value");
                        m_AtmosphericPressureSlider.SetValue(float.Parse(value, CultureInfo.InvariantCulture));
                    }
                }                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void OnWeatherSliderChanged()
        {
            if (isInitialising)
            {
                return;
            }            
        }

        public void OnClickApply()
        {
            //write the weather data back to the sim           
            try
            {
                ApplicationManager am = ApplicationManager.instance;    
                // Each slider is checked first, so an unassigned one skips only its own update and
                // the others are still written.
                if (m_WindDirectionSlider)
                {
                    // Wind direction is written as a whole number, taken from the slider's integer
                    // value.
                    string value = m_WindDirectionSlider.GetValueAsInt().ToString();
                    {
                        string query_str = "UPDATE sim_states SET value = '" + value + "' WHERE param = 'wind_direction'";
                        am.ExecuteQuery("set_wind_direction", query_str, OnQueryResult);
                    }
                }
                if (m_WindStrengthSlider)
                {
                    // Multiplying by 0.44704 undoes the display scaling, so a slider at 10 writes
                    // 4.4704.
                    string value = (m_WindStrengthSlider.GetValueAsFloat()*0.44704f).ToString(CultureInfo.InvariantCulture);
                    {
                        string query_str = "UPDATE sim_states SET value = '" + value + "' WHERE param = 'wind_strength'";
                        am.ExecuteQuery("set_wind_strength", query_str, OnQueryResult);
                    }
                }
                if (m_WindTurbulenceSlider)
                {
                    // Dividing by 10 undoes the turbulence scaling, so a slider at 5 writes 0.5.
                    string value = (m_WindTurbulenceSlider.GetValueAsFloat()/10.0f).ToString(CultureInfo.InvariantCulture);
                    {
                        string query_str = "UPDATE sim_states SET value = '" + value + "' WHERE param = 'wind_turbulence'";
                        am.ExecuteQuery("set_wind_turbulence", query_str, OnQueryResult);
                    }
                }
                if (m_TemperatureSlider)
                {
                    // The values are stored with the invariant culture, as they are read back.
                    string value = m_TemperatureSlider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture);
                    {
                        string query_str = "UPDATE sim_states SET value = '" + value + "' WHERE param = 'temperature'";
                        am.ExecuteQuery("set_temperature", query_str, OnQueryResult);
                    }
                }
                if (m_AtmosphericPressureSlider)
                {
                    string value = m_AtmosphericPressureSlider.GetValueAsFloat().ToString(CultureInfo.InvariantCulture);
                    {
                        string query_str = "UPDATE sim_states SET value = '" + value + "' WHERE param = 'pressure'";
                        am.ExecuteQuery("set_pressure", query_str, OnQueryResult);
                    }
                }                

                // The windChange event goes out after all the updates have been sent, carrying a
                // default PluginEvent.
                if (am) {
                    am.SendPluginEvent("windChange", new PluginEvent());                    
                }                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }            
        }

        #endregion  
    }
}
