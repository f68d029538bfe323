/*
 * Copies ApplicationManager.loadingStatusMessage into a Text every frame. On enable or on becoming
 * visible it resets that message to "Loading Scene", so the text starts from it instead of from
 * whatever an earlier load left.
 */
using UnityEngine;
using UnityEngine.UI;



namespace weldetro {
    public class LoadingStatus : MonoBehaviour
    {
        public Text m_LoadingMessageText = null;

        private void Update()
        {
            ApplicationManager app = ApplicationManager.instance;
            if (app && m_LoadingMessageText)
            {
                m_LoadingMessageText.text = app.loadingStatusMessage;
            }
        }

        void OnBecameVisible()
        {
            ApplicationManager am = ApplicationManager.instance;
            if (am)
            {
                am.loadingStatusMessage = "Loading Scene";
            }
        }

        void OnEnable()
        {
            ApplicationManager am = ApplicationManager.instance;
            if (am)
            {
                am.loadingStatusMessage = "Loading Scene";
            }
        }
    }
}
