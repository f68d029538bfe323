/*
 * Hides the edit panel at start and sends plugin events that show the pitch gauge or the text
 * pitch gauge when their buttons are clicked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigMainBlades : ComponentConfigPanel
    {
        [SerializeField]
        GameObject m_EditPanel;

        /// <summary>
        /// Overrides Start without calling the base, and hides m_EditPanel only if it is assigned.
        /// </summary>
        public override void Start()
        {
            if (m_EditPanel)
            { 
                m_EditPanel.SetActive(false);
            }
        }

        public override void Update()
        {
        }

        public void OnClickShowPitchGauge()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            // Nothing is sent if no ApplicationManager instance exists; arg1 is always "true".
            if (appManager)
            {
                PluginEvent pluginEvent         = new PluginEvent();

                pluginEvent.arg1                = "true";

                appManager.SendPluginEvent("showPitchGauge", pluginEvent);
            }
        }

        public void OnClickShowTextPitchGauge()
        {

            ApplicationManager appManager = ApplicationManager.instance;

            if (appManager)
            {
                PluginEvent pluginEvent = new PluginEvent();

                pluginEvent.arg1 = "true";

                appManager.SendPluginEvent("showTextPitchGauge", pluginEvent);
            }
        }
    }

}
