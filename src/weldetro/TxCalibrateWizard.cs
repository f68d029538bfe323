using UnityEngine;
using System.Diagnostics;
using PRIBETRO;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// TxCalibrateWizard
    /// </summary>
    public class TxCalibrateWizard : PRIBETRO.FBWizardBase
    {
        /// <summary>
        /// Called upon Initialization.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Called upon Updates.
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Callback called when the Finish button is clicked.
        /// </summary>
        public override void ClickFinish()
        {
            Transmitter trans = Transmitter.instance;
            if (trans)
            {
                // The transmitter reloads from the database before the base finish, so the
                // calibration that was just stored takes effect.
                trans.ReadDatabase();
            }

            // Call the parent's clickfinish.
            base.ClickFinish();
        }

        /// <summary>
        /// Callback called when the user clicks the calibration wizard.
        /// </summary>
        public void ClickDeviceCalibration()
        {
            // Launch the game controller calibration utility.
            System.Diagnostics.Process.Start("joy.cpl");
        }

        /// <summary>
        /// Called when the panel is enabled.
        /// </summary>
        public override void OnEnable()
        {
            ApplicationManager mgr = ApplicationManager.instance;

            // Only the Windows player can skip the first page. Every other platform always starts
            // on page 1.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // If an input mode has already been set, pop up the first page of the wizard.
                if (mgr.inputModeHash != -1)
                {
                    m_PageIdx = 0;
                    MakePageActive();
                }
                // Otherwise, pop up page 1 of the wizard.
                else
                {
                    m_PageIdx = 1;
                    MakePageActive();
                }
            }
            else
            {
                m_PageIdx = 1;
                MakePageActive();
            }            
        }
    }
}
