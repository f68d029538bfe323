using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// Sends a clone request for the source model to the plugin.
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
            // Only the source name goes into the event; the target field is not read.
            pluginEvent.arg1 = m_SourceModelText.text;
            if(applicationManager)
            {
                applicationManager.SendPluginEvent("cloneModel", pluginEvent);
            }
        }
    }
}
