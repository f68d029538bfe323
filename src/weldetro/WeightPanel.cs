/*
 * Edits a component's weight through one slider. Setup reads the applied 'default' attribute of
 * the selected component row for the current model and shows it on the slider. SliderChanged
 * stores the slider value back as that attribute through updateAttribs and sends a configChange
 * plugin event. Start subscribes SliderChanged after the base start. Each method logs exceptions
 * instead of throwing them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;

namespace weldetro
{
    public class WeightPanel : ComponentConfigPanel
    {
        #region public / editor-visible variables
        [SerializeField]
        private SettingsSlider m_WeightSlider;
        #endregion

        #region public methods
        public void SliderChanged (int val)
        {
            try
            {
                string val_s;
                float val_f = m_WeightSlider.GetValueAsFloat();
                val_s = val_f.ToString();
                updateAttribs("default", val_s, "true");

                ApplicationManager am = ApplicationManager.instance;
                PluginEvent pe = new PluginEvent();
                // arg1 names the attribute and arg2 carries the same string that was stored.
                pe.arg1 = "default";
                pe.arg2 = val_s;
                am.SendPluginEvent("configChange", pe);
            }
			catch (Exception ex)
			{        
				Debug.LogError(ex.ToString());			
			}	                  
        }
        
        public override void Start ()
        {               
            try
            {    
                base.Start();     
                m_WeightSlider.valueChanged += SliderChanged;                                         
            }
			catch (Exception ex)
			{        
				Debug.LogError(ex.ToString());			
			}	                  
        }
        
        public override void Setup ()
        {
            try
            {                
                isInitialising = true;
                ApplicationManager am = ApplicationManager.instance;   
                int tmp = am.selectedComponentRowId;
                string strSelectedComponentRowId = tmp.ToString();
                // The attribs lookup is a scalar subquery aliased as weight, so the outer SELECT
                // yields one row with a weight column.
                string query_str = "SELECT (SELECT value FROM attribs WHERE title = 'default' AND applied = 'true' AND configured_model_id = '" + strSelectedComponentRowId + "' AND model_id = (select value from sim_states where param = 'model_id')) as weight";            
                query q = am.ExecuteQuery (query_str);
                foreach (var r in q.rows) {
                    float value = Util.GetFieldValueAsFloat (r, "weight");
                    // The slider's own isInitialising flag is raised only around the SetValue call
                    // that loads the stored weight.
                    m_WeightSlider.isInitialising = true;
                    m_WeightSlider.SetValue (value);
                    m_WeightSlider.isInitialising = false;
                }            
                isInitialising = false;
            }
			catch (Exception ex)
			{        
				Debug.LogError(ex.ToString());			
			}	
        }        
        #endregion
    }
}
