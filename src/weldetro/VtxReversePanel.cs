/*
 * Maps reverse switches to the virtual_tx rows of the current model. Setup turns a switch on when
 * its row's value is "1". Any switch change writes every switch back through UpdateProperty, "1"
 * for on and "0" for off. isInitialising is raised during Setup, so these writes are skipped while
 * loading.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;

namespace weldetro
{
    public class VtxReversePanel : VtxPanel
    {
        [SerializeField]
        private SettingsSwitch[] m_SettingsSwitches;        
        
        
        public override void Start ()
        {                        
            // Each switch's valueChanged event goes to the same handler, which ignores its
            // argument.
            foreach (var x in m_SettingsSwitches)
            {
                x.valueChanged += OnSettingsSliderValueChanged;
            }                                    
        }

        public override void Setup ()
        {
            isInitialising = true;
            ApplicationManager am = ApplicationManager.instance;   
            string query_str = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
            query q = am.ExecuteQuery(query_str);
            foreach (var r in q.rows)
            {
                string param = Util.GetFieldValue (r, "param");
                string value = Util.GetFieldValue (r, "value");
                
                // A row whose param matches no switch leaves the switches untouched.
                foreach (var x in m_SettingsSwitches)
                {
                    if (x.data == param)
                    {
                        x.isOn = value == "1";                        
                    }
                }                                               
            }                        
            isInitialising = false;
        }
        
        public void OnSettingsSliderValueChanged(int val)
        {            
            if (isInitialising)
            {
                return;
            }
            
            foreach (var x in m_SettingsSwitches)
            {
                string val_s = (!x.isOn) ? "0" : "1";
                UpdateProperty(x.data, val_s);
            }
        }                       
    }
}
