/*
 * Confirm/cancel message box that hides its own GameObject when either button handler runs, then
 * raises a static event, so every subscriber hears the choice from any instance. SetMessageText
 * fills in the prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace weldetro
{
    public class MessageBoxConfirm : MonoBehaviour
    {

        [SerializeField] UnityEngine.UI.Button m_ConfirmButton = null;
        [SerializeField] UnityEngine.UI.Button m_CancelButton = null;
        [SerializeField] UnityEngine.UI.Text m_ConfirmText = null;
        [SerializeField] UnityEngine.UI.Text m_CancelText = null;
        [SerializeField] UnityEngine.UI.Text m_MessageText = null;
        /// <summary>
        /// These events are static, so handlers added here get clicks from every MessageBoxConfirm
        /// and stay subscribed until they remove themselves.
        /// </summary>
        public static event UnityAction ConfirmEvent;
        public static event UnityAction CancelEvent;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }


        void Show()
        {

        }

        void Hide()
        {

        }

        public void OnComfirmButton()
        {
            // The box is deactivated before the event is raised, so a handler can open it again
            // without the deactivation undoing that.
            gameObject.SetActive(false);
            if (ConfirmEvent != null)
            {
                ConfirmEvent();
            }
        }

        public void OnCancelButton()
        {
            gameObject.SetActive(false);
            if (CancelEvent != null)
            {
                CancelEvent();
            }
        }


        public void SetMessageText(string text)
        {
            m_MessageText.text = text;
        }
    }
}
