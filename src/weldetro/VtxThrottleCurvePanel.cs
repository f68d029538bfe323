/*
 * Shows the throttle curve settings: a switch that turns curves on or off, a curve type dropdown,
 * and two graphs of which only one is visible at a time. Update reads the mode from the
 * application's switch indicator data every frame and picks the graph to show. Setup reads
 * useThrCurves and thrCurveType from the current model's virtual_tx rows. The two change handlers
 * write those settings back through UpdateProperty unless isInitialising is raised.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;
using System;

namespace weldetro
{
    public class VtxThrottleCurvePanel : VtxPanel
    {
        [SerializeField]
        private SettingsSwitch m_UseCurveSwitch;
        [SerializeField]
        private Dropdown m_CurveType;
        [SerializeField]
        private VtxGraph m_NormalGraph;
        [SerializeField]
        private VtxGraph m_RpmGraph;        

        public override void Start ()
        {                                              
        }

        void Update()
        {
            ApplicationManager am = ApplicationManager.instance;                        
            WeldetroSwitchIndicatorsData sid = am.weldetroState.switchIndicatorsData;
            // Mode 0 shows the RPM graph and any other mode shows the normal graph. SetActive is
            // called only when a graph's state has to change.
            if (sid.mode == 0) 
            {                
                if (m_NormalGraph.gameObject.GetActive())
                {
                    m_NormalGraph.gameObject.SetActive(false);
                }

                if (!m_RpmGraph.gameObject.GetActive())
                {
                    m_RpmGraph.gameObject.SetActive(true);
                }                                     
            }
            else 
            {                
                if (!m_NormalGraph.gameObject.GetActive())
                {
                    m_NormalGraph.gameObject.SetActive(true);
                }

                if (m_RpmGraph.gameObject.GetActive())
                {
                    m_RpmGraph.gameObject.SetActive(false);
                }
            }            
        }

        public override void Setup ()
        {
            isInitialising = true;
            try
            {
                ApplicationManager am = ApplicationManager.instance;   
                string query_str = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
                query q = am.ExecuteQuery(query_str);
                foreach (var r in q.rows)
                {
                    string param = Util.GetFieldValue (r, "param");
                    string value = Util.GetFieldValue (r, "value");

                    if (param == "useThrCurves")
                    {
                        // A stored "0" turns the curve switch on, matching the inverted write in
                        // OnUseThrottleCurveChanged.
                        m_UseCurveSwitch.isOn = (value == "0") ? true  : false ; 
                    }

                    if (param == "thrCurveType")
                    {
                        // The stored curve type is used as the dropdown index as it is.
                        m_CurveType.value = int.Parse(value);
                    }
                    
                }                         
            }
            catch (Exception e)
            {
                // A failed query or parse is logged, and isInitialising is still cleared after the
                // catch.
                Debug.LogException(e);
            }
            
            isInitialising = false;
        }

        public void  OnCurveTypeChanged(int val)
        {
            if (isInitialising)
            {
                return;
            }                        
            
            // The index is read from the dropdown itself rather than from val.
            string val_s = m_CurveType.value.ToString();
            UpdateProperty("thrCurveType", val_s);       
        }
        
        public void OnUseThrottleCurveChanged()
        {
            if (isInitialising)
            {
                return;
            }
            
            string val_s = (!m_UseCurveSwitch.isOn) ? "1" : "0";
            UpdateProperty(m_UseCurveSwitch.data, val_s);
        }
    }
}
