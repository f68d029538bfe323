using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// Sends a clone request for the source model, under the target name, to the plugin.
    /// </summary>
    public class ModelManagerDialog : MonoBehaviour
    {

        [SerializeField]
        private InputField m_SourceModelText = null;
        [SerializeField]
        private InputField m_TargetModelText = null;
        [SerializeField]
        private Button m_CloneModelButton = null;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void OnClickClone()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            PluginEvent pluginEvent = new PluginEvent();
            // The source name goes into the first argument, the target name into the second.
            pluginEvent.arg1 = m_SourceModelText.text;
            pluginEvent.arg2 = m_TargetModelText.text;
            if(applicationManager)
            {
                applicationManager.SendPluginEvent("cloneModel", pluginEvent);
            }
        }
    }
}
