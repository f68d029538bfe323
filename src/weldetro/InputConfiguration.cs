/*
 * A transmitter input configuration dialog. Enabling it loads every transmitter profile. Disabling
 * it saves the current profile and then all profiles, and hides the message box. Each frame,
 * Update writes the current profile's name into every registered value text. ClickClose sends a
 * generic adapter mode or asks the plugin to show a menu, depending on the UI and application
 * state, then has the avatar set up its input again. The wizard methods show or hide the
 * calibration and input wizards by toggling their GameObjects. Hiding a wizard returns the user to
 * the transmitters toggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class InputConfiguration : UIDialog
    {
        /// <summary>
        /// This button is reselected whenever either wizard is hidden.
        /// </summary>
        [SerializeField]
        [InlineEditor(InlineEditorModes.GUIAndPreview)]
        ToggleButton m_TransmittersToggleButton;
        [SerializeField]
        [InlineEditor(InlineEditorModes.GUIAndPreview)]
        ToggleButton m_SettingsToggleButton;
        [SerializeField]
        [InlineEditor(InlineEditorModes.GUIAndPreview)]
        InputSettingsPanel m_InputSettingsPanel;
        /// <summary>
        /// The two wizards are shown and hidden only by activating or deactivating their
        /// GameObjects.
        /// </summary>
        [SerializeField]
        [InlineEditor(InlineEditorModes.GUIAndPreview)]
        InputCalibrationPanel m_CalibrationWizard;
        [SerializeField]
        [InlineEditor(InlineEditorModes.GUIAndPreview)]
        InputSetupWizard m_InputWizard;
        [SerializeField]
        bool m_IsInitialising = false;

        /// <summary>
        /// Name/text pairs whose valueText is overwritten with the current profile's name every
        /// frame. Null entries, and entries without a value text, are skipped.
        /// </summary>
        [SerializeField]
        List<NameTextPair> m_CurrentTx = new List<NameTextPair>();

        public bool isInitialising
        {
            get
            {
                return m_IsInitialising;
            }
            set
            {
                m_IsInitialising = value;
            }
        }

        /// <summary>
        /// Overrides the base Start with an empty body and does not call base, so the base Start
        /// logic does not run for this dialog.
        /// </summary>
        public override void Start()
        {   
        }

        /// <summary>
        /// Polls the profile name every frame instead of reacting to changes. With no transmitter
        /// instance or no current profile, the texts keep whatever they showed last.
        /// </summary>
        public override void Update()
        {
            var transmitter = Transmitter.instance;
            if (transmitter != null)
            {
                var currentTx = transmitter.currentProfile;
                if (currentTx != null)
                {
                    string text = currentTx.name;

                    foreach (var nameTextPair in m_CurrentTx)
                    {
                        if (nameTextPair != null && nameTextPair.valueText != null )
                        {
                            nameTextPair.valueText.text = text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loading runs on every enable, so the dialog opens on stored profiles. A failure is
        /// logged and does not block enabling.
        /// </summary>
        private void OnEnable()
        {
            try
            {
                var transmitter = Transmitter.instance;
                if (transmitter != null)
                {
                    transmitter.LoadAll();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The current profile is saved before SaveAll, then the message box is hidden. Any
        /// exception is logged and does not escape.
        /// </summary>
        private void OnDisable()
        {
            try
            {
                var transmitter = Transmitter.instance;
                if (transmitter != null)
                {
                    transmitter.SaveCurrentProfile();
                    transmitter.SaveAll();
                }

                UIManager uiManager = UIManager.instance;
                uiManager.HideMessageBox();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Each branch has its own try block, so a failure while hiding or navigating still reaches
        /// the avatar input setup at the end.
        /// </summary>
        public override void ClickClose()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                UIManager uiManager = UIManager.instance;

                if (uiManager.isStartMenu)
                {
                    try
                    {
                        PluginEvent pluginEvent = new PluginEvent();
                        // From the start menu, the plain "setTxData" mode is sent without a
                        // vehicle suffix, before the dialog is hidden and the start menu is shown
                        // again.
                        pluginEvent.arg1 = "setTxData";
                        applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);

                        dialog.Hide();

                        UIStateManager uiStateManager = UIStateManager.instance;
                        if (uiStateManager != null)
                        {
                            uiStateManager.ShowStartMenu();
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                else
                {
                    try
                    {
                        if (dialog != null)
                        {
                            dialog.Hide();
                        }

                        if (applicationManager != null)
                        {
                            // Only the workbench and flight states trigger navigation. Each shows
                            // the start menu and asks the plugin to hide all dialogs and show
                            // "menu_workbench" or "menu_flightmode". Other states only hide the
                            // dialog.
                            if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                            {
                                UIStateManager uiStateManager = UIStateManager.instance;
                                if (uiStateManager != null)
                                {
                                    uiStateManager.ShowStartMenu();
                                }

                                PluginEvent pluginEvent = new PluginEvent();
                                pluginEvent.arg1 = "menu_workbench";
                                applicationManager.SendPluginEvent("showDialogHideAll", pluginEvent);
                            }
                            else if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                            {
                                UIStateManager uiStateManager = UIStateManager.instance;
                                if (uiStateManager != null)
                                {
                                    uiStateManager.ShowStartMenu();
                                }

                                PluginEvent pluginEvent = new PluginEvent();
                                pluginEvent.arg1 = "menu_flightmode";
                                applicationManager.SendPluginEvent("showDialogHideAll", pluginEvent);

                            }
                        }
               
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                // Runs after either branch, so the avatar picks up any assignment changes made
                // while the dialog was open.
                var modelController = applicationManager.modelController;
                if (modelController != null)
                {
                    var avatar = modelController.modelAvatar;
                    if (avatar != null)
                    {
                        avatar.SetupInput();
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ClickShowCalibrationWizard()
        {
            if(m_CalibrationWizard != null)
            {
                m_CalibrationWizard.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the calibration wizard and reselects the transmitters toggle. The toggle check
        /// uses Unity's object truth test, so a destroyed button is skipped.
        /// </summary>
        public void ClickHideCalibrationWizard()
        {
            if (m_CalibrationWizard != null)
            {
                m_CalibrationWizard.gameObject.SetActive(false);
            }

            if (m_TransmittersToggleButton)
            {
                m_TransmittersToggleButton.SetActive();
            }
        }

        public void ClickShowInputWizard()
        {
            if(m_InputWizard != null)
            {
                m_InputWizard.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Mirrors ClickHideCalibrationWizard for the input wizard.
        /// </summary>
        public void ClickHideInputWizard()
        {
            if (m_InputWizard != null)
            {
                m_InputWizard.gameObject.SetActive(false);
            }

            if (m_TransmittersToggleButton)
            {
                m_TransmittersToggleButton.SetActive();
            }
        }
    }
}
