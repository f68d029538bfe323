/*
 * Starts stick-centre calibration on the transmitter when this wizard page is enabled and ends it
 * when the page is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class TxWizardCenterSticks : PRIBETRO.FBWizardPage
    {
        public override void OnPageEnable()
        {
            var tx = Transmitter.instance;
            tx.transmitterCalibration.StartCenters();
        }

        public override void OnPageDisable()
        {
            var tx = Transmitter.instance;
            tx.transmitterCalibration.EndCenters();
        }
    }
}
