/*
 * Mirrors two per-transmitter settings, visibility and mode, between the settings store reached
 * through DatabaseManager and a switch and a dropdown. OnEnable runs Setup, which reads both keys
 * (built from visualTxId) into the controls while isInitialising is set. The two UI handlers then
 * write user changes back under the same keys and apply them to the VisualTransmitterWindow,
 * showing or hiding it and setting its transmitter's mode.
 */
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace weldetro
{
    public class VisualTransmitterSettingsTab : MonoBehaviour
    {
        [SerializeField]
        private SettingsSwitch m_SettingsSwitch;

        [SerializeField]
        private Dropdown m_DropDown;

        [SerializeField]
        private VisualTransmitterWindow m_Window;

        [SerializeField]
        private int m_VisualTxId;

        [SerializeField]
        private bool m_IsInitialising;

        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        public int visualTxId
        {
            get { return m_VisualTxId; }
            set { m_VisualTxId = value; }
        }
        public SettingsSwitch settingsSwitch
        {
            get { return m_SettingsSwitch; }
            set { m_SettingsSwitch = value; }
        }

        public Dropdown dropDown
        {
            get { return m_DropDown; }
            set { m_DropDown = value; }
        }
        public VisualTransmitterWindow window
        {
            get { return m_Window; }
            set { m_Window = value; }
        }


        void OnEnable()
        {
            Setup();
        }

        void OnDisable()
        {
        }

        void Setup()
        {
            // Raised while the controls are filled so that OnSettingsSwitch and OnDropdown return
            // early and do not write the loaded values straight back.
            isInitialising = true;

            DatabaseManager databaseManager = DatabaseManager.instance;

            bool visible = databaseManager.GetSettingAsBool("VisualTx_" + visualTxId + "_Visible", false);
            settingsSwitch.isOn = visible;

            int mode = databaseManager.GetSettingAsInt("VisualTx_" + visualTxId + "_Mode", 2);
            // Mode is stored 1-based and the dropdown is 0-based, so the default of 2 selects
            // option index 1.
            m_DropDown.value = mode - 1;
            m_DropDown.RefreshShownValue();

            isInitialising = false;
        }

        public void OnSettingsSwitch()
        {
            if (isInitialising) return;

            bool ison = settingsSwitch.isOn;

            DatabaseManager databaseManager = DatabaseManager.instance;

            databaseManager.SetSettingAsBool("VisualTx_" + visualTxId + "_Visible", ison);


            window.gameObject.SetActive(ison);
        }

        public void OnDropdown(int val)
        {
            if (isInitialising) return;

            // The val argument is ignored and the dropdown's own index is read and shifted
            // instead, so index 0 stores and applies mode 1.
            int value = dropDown.value + 1;

            DatabaseManager databaseManager = DatabaseManager.instance;
            databaseManager.SetSettingAsInt("VisualTx_" + visualTxId + "_Mode", value);

            window.transmitter.mode = value;
        }
    }
}
