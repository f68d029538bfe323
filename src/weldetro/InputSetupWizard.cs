/*
 * Runs input setup in two stages. Each enable shows the setup wizard and hides the tx mapping
 * wizard. Finishing the first stage opens the mapping wizard only when the stored txmake is
 * "Custom" or "Game Controller". Any other make saves the current transmitter profile and hides
 * the input wizard at once. Closing either stage hides it through
 * inputConfiguration.ClickHideInputWizard, and finishing the mapping stage saves the profile
 * before hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Rewired;

namespace weldetro
{
    public class InputSetupWizard : MonoBehaviour
    {
        [SerializeField] private TxWizardDialog m_Wizard;
        [SerializeField] private SetupWizardDialog m_SetupWizard;

        /// <summary>
        /// Hooks both dialogs' close and finish events. A dialog left unassigned is skipped here,
        /// though OnEnable still expects both.
        /// </summary>
        void Start()
        {
            if (m_SetupWizard)
            {
                m_SetupWizard.onClose += OnSetupWizardClose;
                m_SetupWizard.onFinish += OnSetupWizardFinish;
            }

            if (m_Wizard)
            {
                m_Wizard.onClose += OnWizardClose;
                m_Wizard.onFinish += OnWizardFinish;
            }
        }

        void Update()
        {
        }

        /// <summary>
        /// Every enable restarts at the first stage, whatever stage was showing when the object was
        /// last disabled.
        /// </summary>
        void OnEnable()
        {
            m_SetupWizard.gameObject.SetActive(true);
            m_Wizard.gameObject.SetActive(false);
        }

        public void OnSetupWizardClose()
        {
            try
            {
                m_SetupWizard.gameObject.SetActive(false);
                m_Wizard.gameObject.SetActive(false);
                UIManager ui = UIManager.instance;
                ui.inputConfiguration.ClickHideInputWizard();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void OnSetupWizardFinish()
        {

            try
            {
                // Shut down the setup wizard
                m_SetupWizard.gameObject.SetActive(false);

                ApplicationManager am = ApplicationManager.instance;
                Transmitter sTx = Transmitter.instance;

                #region Skip TX mapping
                string make = am.GetSetting("txmake", string.Empty);
                // Only these two makes need manual mapping. Every other make goes straight to
                // saving the profile.
                if (make == "Custom" || make == "Game Controller")
                {
                    m_Wizard.gameObject.SetActive(true);
                }
                else
                {
                    sTx.SaveCurrentProfile();
                    UIManager ui = UIManager.instance;
                    ui.inputConfiguration.ClickHideInputWizard();
                }
                #endregion
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void OnWizardClose()
        {
            try
            {
                m_Wizard.gameObject.SetActive(false);
                UIManager ui = UIManager.instance;
                ui.inputConfiguration.ClickHideInputWizard();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void OnWizardFinish()
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                Transmitter sTx = Transmitter.instance;

                m_Wizard.gameObject.SetActive(false);
                // The profile is saved before the wizard is hidden.
                sTx.SaveCurrentProfile();
                UIManager ui = UIManager.instance;
                ui.inputConfiguration.ClickHideInputWizard();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

}// namespace Weldetro Application
