/*
 * Loads subtrim sliders from the current model's virtual_tx rows and writes them back at most once
 * per second. A slider change only marks the panel dirty. Update checks the inherited
 * nextUpdateTime. Once that time has passed and the panel is dirty, it sends every slider's
 * integer value through UpdateProperty and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;
using System;
using System.Linq;

namespace weldetro
{
    public class VtxSubtrimPanel : VtxPanel
    {
        [SerializeField]
        private SettingsSlider[] m_SettingsSliders;                        
        
        public void Update()
        {
            // The timer is reset to one second ahead whether or not anything was sent, so a change
            // can wait up to about a second before it is written.
            if (nextUpdateTime < Time.time)
            {                
                if (isDirty)
                {                    
                    ApplicationManager am = ApplicationManager.instance;                    
                    m_UpdateSliderQueue = m_UpdateSliderQueue.Distinct().ToList();
                    foreach (var x in m_SettingsSliders)
                    {                        
                        string val_s = x.GetValueAsInt().ToString();
                        UpdateProperty(x.data, val_s);                        
                    }
                    isDirty = false;
                }
                nextUpdateTime = Time.time + 1.0f;
            }
        }

        public override void Setup()
        {
            isInitialising = true;
            ApplicationManager am = ApplicationManager.instance;    
            string query_str = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
            
            query q = am.ExecuteQuery(query_str);
            
            foreach (var r in q.rows)
            {
                string param = Util.GetFieldValue (r, "param");
                string value = Util.GetFieldValue (r, "value");
                
                foreach (var x in m_SettingsSliders)
                {
                    // Unassigned entries in the slider array are skipped.
                    if (x && x.data == param)
                    {
                        x.SetValue(value);
                    }
                }
            }            
            isInitialising = false;
        }

        public void OnSettingsSliderValueChanged()
        {
            try
            {
                // Changes made by Setup's SetValue calls are ignored, so loading does not mark the
                // panel dirty.
                if (isInitialising)
                {
                    return;
                }
                isDirty = true;                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
