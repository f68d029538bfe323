/*
 * Edits side and down thrust for the selected component through two sliders. Setup loads the
 * applied FlEqPropSideThrust and FlEqPropDownThrust attribs into the sliders, and Start subscribes
 * handlers that write each slider's value back with updateAttribs. During loading, each slider's
 * own isInitialising flag is raised around its SetValue call. Every method logs and swallows its
 * exceptions.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigMotorMount : ComponentConfigPanel
    {
        [SerializeField]
        SettingsSlider m_SideThrustSlider;

        [SerializeField]
        SettingsSlider m_DownThrustSlider;

        public void SideThrustSliderChanged(int val)
        {
            try
            {
                // Formatted with the current culture, so the decimal separator in the stored text
                // follows the system locale.
                string s            = m_SideThrustSlider.GetValueAsFloat().ToString();

                updateAttribs("FlEqPropSideThrust", s, "true");
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void DownThrustSliderChanged(int val)
        {
            try
            {
                string s        = m_DownThrustSlider.GetValueAsFloat().ToString();

                updateAttribs("FlEqPropDownThrust", s, "true");

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public override void Start()
        {
            try
            {
                base.Start();

                // Subscribing in Start rather than OnEnable adds each handler once for the
                // component's lifetime.
                m_SideThrustSlider.valueChanged += new UnityAction<int>(SideThrustSliderChanged);

                m_DownThrustSlider.valueChanged += new UnityAction<int>(DownThrustSliderChanged);
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }

        public override void Setup()
        {
            try
            {
                isInitialising = true;

                ApplicationManager appManager       = ApplicationManager.instance;

                int id                              = appManager.selectedComponentRowId;

                string s                            = id.ToString();

                // Both values are read for the selected component row only, by title and applied
                // flag.
                string query                        = "SELECT (SELECT value FROM attribs WHERE title = 'FlEqPropSideThrust' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqPropSideThrust,(SELECT value FROM attribs WHERE title = 'FlEqPropDownThrust' AND applied = 'true' AND configured_model_id = '" + s + "') as FlEqPropDownThrust";

                weldetro.json.query queryResult      = appManager.ExecuteQuery(query);

                // Each row sets both sliders, so with several rows the last one's values remain.
                foreach (weldetro.json.rows r in queryResult.rows)
                {
                    float SideThrust                = Util.GetFieldValueAsFloat(r, "FlEqPropSideThrust");

                    float DownThrust                = Util.GetFieldValueAsFloat(r, "FlEqPropDownThrust");

                    m_SideThrustSlider.isInitialising = true;

                    m_SideThrustSlider.SetValue(SideThrust);

                    m_SideThrustSlider.isInitialising = false;

                    m_DownThrustSlider.isInitialising = true;

                    m_DownThrustSlider.SetValue(DownThrust);

                    m_DownThrustSlider.isInitialising = false;
                }

                // Cleared only after both sliders are set, so the panel's flag spans the whole
                // load.
                isInitialising = false;
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
