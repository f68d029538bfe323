/*
 * Settings dialog for scenery saturation, brightness and contrast. Saturation and brightness are
 * stored as rows of a settings table. Setup queries both rows, and OnQueryResult sets each slider
 * from the returned value and gives the ApplicationManager the slider value divided by 100. The
 * slider handlers write a new value back with an UPDATE and apply it at once. Contrast uses the
 * manager's HasSetting, GetSetting and SetSetting store instead. Setup runs in OnEnable as well as
 * in Start, so values are reloaded each time the dialog is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class SceneryColour : UIDialog
    {
        #region Public Methods
        void OnBecameVisible()
        {
        }

        void OnEnable()
        {
            Setup();
        }

        // Use this for initialization
        public override void Start()
        {
            base.Start();
            Setup();
        }

        // Update is called once per frame
        public override void Update()
        {
        }

        void Setup()
        {
            ApplicationManager am = ApplicationManager.instance;

            // saturation
            string sql = "SELECT * FROM settings WHERE param = 'scenerysaturation'";
            // The rows come back through OnQueryResult under the tag given here, so this tag has
            // to match the one compared there.
            am.ExecuteQuery("getSaturationValue", sql, OnQueryResult);

            // gamma (brightness)
            sql = "SELECT * FROM settings WHERE param = 'sceneryGamma'";
            am.ExecuteQuery("getBrightnessValue", sql, OnQueryResult);

            // contrast
            if (am.HasSetting("contrast"))
            {
                string contrast = am.GetSetting("contrast", string.Empty);
                // The stored text is parsed as an integer, which throws FormatException on
                // non-numeric text; if the slider then reports 75, contrast becomes 0.75.
                m_ContrastSlider.SetValue(int.Parse(contrast));
                am.contrast = m_ContrastSlider.GetValueAsFloat() / 100f;
            }
        }

        public override void OnQueryResult(string tag, string queryStr)
        {
            ApplicationManager am = ApplicationManager.instance;

            // Any other tag, such as the ones passed with the UPDATE queries, is ignored.
            if(tag == "getSaturationValue")
            {
                json.query q = JsonUtility.FromJson<json.query>(queryStr);
                // Each returned row is applied in turn, so if several rows match the parameter,
                // the last one's value is the one that remains.
                foreach (json.rows row in q.rows)
                {
                    // The value column goes through int.Parse, which throws on text that is not a
                    // whole number.
                    string valueStr = Util.GetFieldValue(row, "value");

                    // update settings slider:
                    m_SaturationSlider.SetValue(int.Parse(valueStr));

                    // update application manager
                    am.saturation = m_SaturationSlider.GetValueAsFloat() / 100f;
                }
            }
            else if(tag == "getBrightnessValue")
            {
                json.query q = JsonUtility.FromJson<json.query>(queryStr);
                foreach (json.rows row in q.rows)
                {
                    string valueStr = Util.GetFieldValue(row, "value");

                    // update settings slider:
                    m_BrightnessSlider.SetValue(int.Parse(valueStr));

                    // update application manager
                    am.brightness = m_BrightnessSlider.GetValueAsFloat() / 100f;
                }
            }
        }

        public void OnSaturationSliderChanged()
        {
            ApplicationManager am = ApplicationManager.instance;

            // update the saturation
            string valueStr = m_SaturationSlider.GetValueAsInt().ToString();
            // The slider's integer value is built into the UPDATE text, and the manager gets the
            // new value right away rather than after the query.
            string sql = "UPDATE settings SET value = '" + valueStr + "' WHERE param = 'scenerysaturation'";
            am.ExecuteQuery("setBrightnessValue", sql, OnQueryResult);
            am.saturation = m_SaturationSlider.GetValueAsFloat() / 100f;
        }

        public void OnBrightnessSliderChanged()
        {
            ApplicationManager am = ApplicationManager.instance;

            // update the brightness
            string valueStr = m_BrightnessSlider.GetValueAsInt().ToString();
            // Brightness is stored under the sceneryGamma parameter, the same one Setup reads.
            string sql = "UPDATE settings SET value = '" + valueStr + "' WHERE param = 'sceneryGamma'";
            am.ExecuteQuery("setBrightnessValue", sql, OnQueryResult);
            am.brightness = m_BrightnessSlider.GetValueAsFloat() / 100f;
        }

        public void OnContrastSliderChanged()
        {
            ApplicationManager am = ApplicationManager.instance;
            string valueStr = m_ContrastSlider.GetValueAsInt().ToString();
            // Contrast is saved as integer text, which matches the int.Parse that Setup uses to
            // read it back.
            am.SetSetting("contrast", valueStr);
            am.contrast = m_ContrastSlider.GetValueAsFloat() / 100f;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Each slider's integer value is what gets stored, and its float value divided by 100 is
        /// what the manager receives.
        /// </summary>
        public SettingsSlider m_SaturationSlider = null;
        public SettingsSlider m_BrightnessSlider = null;
        public SettingsSlider m_ContrastSlider = null;
        #endregion
    } // class SceneryColour
} // namespace weldetro
