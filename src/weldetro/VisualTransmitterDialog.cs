using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class VisualTransmitterDialog : UIDialog
    {
        [SerializeField]
        VisualTransmitterSettings m_Settings;

        [SerializeField]
        Transmitter2d m_Transmitter;

        [SerializeField]
        List<VisualTransmitterWindow> m_Windows = new List<VisualTransmitterWindow>();

        [SerializeField]
        bool m_IsInitialising = false;

        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        public VisualTransmitterSettings settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }


        private void OnEnable()
        {
            Setup();

        }

        private void OnDisable()
        {
            try
            {
                var applicationManager = ApplicationManager.instance;
                PluginEvent evt = new PluginEvent();
                evt.arg1 = "false";
                applicationManager.SendPluginEvent("toggleVisibleTx", evt);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            
        }

        private void Setup()
        {
            try
            {
                isInitialising = true;
                var applicationManager = ApplicationManager.instance;
                var databaseManager = DatabaseManager.instance;
                if (m_Windows != null && m_Windows.Count > 0)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        var isVisible = databaseManager.GetSettingAsBool("VisualTx_" + i + "_Visible", false);
                        var visualtxMode = databaseManager.GetSettingAsInt("VisualTx_" + i + "_Mode", 2);
                        m_Windows[i].gameObject.SetActive(isVisible);
                        m_Windows[i].transmitter.mode = visualtxMode;
                    }

                    m_Windows[0].gameObject.SetActive(true);
                }

                PluginEvent evt = new PluginEvent();
                evt.arg1 = "true";
                applicationManager.SendPluginEvent("toggleVisibleTx", evt);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                isInitialising = false;
            }
        }

        public override void Update()
        {
            var applicationManager = ApplicationManager.instance;
            switch (applicationManager.applicationState)
            {
                
#if !WELDETRO_SDK
                case WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT:
                case WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH:
                    m_Transmitter.useStateForPositions = false;
                    break;
#endif

                default:
                    m_Transmitter.useStateForPositions = true;
                    break;
            }

            
        }



        
    }


}
