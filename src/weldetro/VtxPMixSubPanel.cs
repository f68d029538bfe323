/*
 * Ties one group of switch, dropdown and slider controls to a parent VtxPMixPanel. Setup loads a
 * single name and value pair into every control whose data matches the name. It raises
 * isInitialising while it does so, and the change handlers return without writing back. After a
 * user change, the handlers send values to the parent through UpdateProperty, each keyed by the
 * control's data string. Start subscribes the handlers, so it has to run before user changes can
 * reach them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;

namespace weldetro
{
    public class VtxPMixSubPanel : MonoBehaviour
    {
        [SerializeField] private VtxPMixPanel m_Parent;           
        [SerializeField] private SettingsSwitch m_Switch;
        [SerializeField] private bool m_IsInitialising;
        [SerializeField] private List<SettingsDropDown> m_Dropdowns = new List<SettingsDropDown> ();
        [SerializeField] private List<SettingsSlider> m_Sliders = new List<SettingsSlider> ();

        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        private void Start()
        {
            m_Switch.valueChanged += OnSwitchChanged;

            foreach (var x in m_Dropdowns)
            {
                x.dropdown.onValueChanged.AddListener(OnDropdownChanged);
            }
            
            foreach (var x in m_Sliders)
            {
                x.valueChanged += OnSliderChanged;
            }
        }

        public void Setup(string name, string value)
        {
            isInitialising = true;
            if (m_Switch.data == name)
            {
                // The switch shows on when the stored value is "0", and any other value turns it
                // off.
                m_Switch.isOn = (value == "0") ? true : false;
            }
            
            foreach (var x in m_Dropdowns)
            {
                if (x.data == name)
                {
                    // The stored value is used directly as the dropdown index, so it must parse as
                    // an integer.
                    x.dropdown.value = int.Parse(value);
                }
            }
            
            foreach (var x in m_Sliders)
            {
                if (x.data == name)
                {
                    x.SetValue(value);
                }
            }            
            isInitialising = false;
        }
        
        private void OnSwitchChanged(int val)
        {
            if (isInitialising) {
                return;
            }                                      

            // Keeps the inverted mapping used by Setup: an on switch is written as "0", an off
            // switch as "1".
            string val_s = (!m_Switch.isOn) ? "1" : "0";            
            m_Parent.UpdateProperty(m_Switch.data, val_s);                       
        }
        
        private void OnDropdownChanged(int val)
        {
            if (isInitialising) {
                return;
            }                        
            
            // A change in any dropdown resends the current value of every dropdown, not only the
            // one that moved.
            foreach (var x in m_Dropdowns)
            {
                string val_s = x.dropdown.value.ToString();
                m_Parent.UpdateProperty(x.data, val_s);            
            }
        }
        
        private void OnSliderChanged(int val)
        {
            if (isInitialising) {
                return;
            }                        
            
            // In the same way, every slider is resent as an integer on any slider change.
            foreach (var x in m_Sliders)
            {
                string val_s = x.GetValueAsInt().ToString();
                m_Parent.UpdateProperty(x.data, val_s);            
            }
        }               
    }

}
