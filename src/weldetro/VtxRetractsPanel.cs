/*
 * Fills the retracts panel from the virtual_tx rows of the current model and writes dropdown
 * changes back through UpdateProperty. The model id is read from sim_states inside the same query.
 * Each row's param selects the inherited switches, dropdowns and sliders whose data equals it, and
 * the row's value sets them. isInitialising is raised during the load, so the change handlers
 * ignore it.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;
using System.Linq;

namespace weldetro
{
    public class VtxRetractsPanel : VtxPanel
    {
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

                foreach (var x in m_SwitchesList) 
                {                                                                                                            
                    if (x.data == param)
                    {                                    
                        // A stored "0" turns the switch on, and any other value turns it off.
                        x.isOn = (value == "0") ? true : false;                        
                    }
                }

                foreach (var x in m_DropdownList) 
                {                                              
                    
                    // gearChannel is stored offset by 5 from its dropdown index. A stored 7
                    // selects index 2, and OnDropdownChanged adds the 5 back.
                    if (x.data == param && x.data == "gearChannel")
                    {          
                        int v = int.Parse(value);                                                                      
                        x.dropdown.value = v-5;                        
                        // The caption text is also set from the option at the new index, so the
                        // label shows the loaded selection.
                        x.dropdown.captionText.text = x.dropdown.options[x.dropdown.value].text;
                    }
                    else if (x.data == param)
                    {                                                                                     
                        int v = int.Parse(value);                                                
                        x.dropdown.value = v;
                        x.dropdown.captionText.text = x.dropdown.options[x.dropdown.value].text;                        
                    }
                }
                
                foreach (var x in m_SlidersList)
                {
                    if (x.data == param)
                    {
                        x.SetValue(value);
                    }
                }
            }                         
            isInitialising = false;
        }            

        public override void OnDropdownChanged(int val)
        {
            if (isInitialising)
            {
                return;
            }                        
            
            // Every dropdown is resent whenever any one changes, each under its own data key.
            foreach (var x in m_DropdownList)
            {
                if (x.data == "gearChannel")
                {                                                         
                    
                    string val_s = (x.dropdown.value+5).ToString();
                    UpdateProperty(x.data, val_s);                    
                }
                else
                {
                    string val_s = x.dropdown.value.ToString();
                    UpdateProperty(x.data, val_s);                    
                }
                
            }
        }               
    }
}
