/*
 * Gives the transmitter window access to its dialog and its Transmitter2d. The settings tab sets
 * transmitter.mode and toggles this object's active state, while CloseWindow and ShowSettings pass
 * straight on to the dialog.
 */
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace weldetro
{
    public class VisualTransmitterWindow : MonoBehaviour
    {
        [SerializeField]
        private VisualTransmitterDialog m_VisualTransmitterDialog;

        [SerializeField]
        private Transmitter2d m_Transmitter;

        public VisualTransmitterDialog visualTransmitterDialog
        {
            get { return m_VisualTransmitterDialog; }
            set { m_VisualTransmitterDialog = value; }
        }

        public Transmitter2d transmitter
        {
            get { return m_Transmitter; }
            set { m_Transmitter = value; }
        }

        void Start()
        {

        }

        void Update()
        {

        }

        public void CloseWindow()
        {
            visualTransmitterDialog.ClickClose();
        }

        public void ShowSettings()
        {
            // Only activates the dialog's settings object; nothing here hides it again.
            visualTransmitterDialog.settings.gameObject.SetActive(true);
        }


    }
}
