/*
 * Starts extents calibration on the shared Transmitter instance when this wizard page is enabled,
 * and ends it when the page is disabled.
 */
using PRIBETRO;

namespace weldetro {
    public class TxWizardFindExtents : FBWizardPage {
        public override void OnPageEnable() {
            Transmitter transmitter = Transmitter.instance;

            transmitter.transmitterCalibration.StartExtents();
        }
        public override void OnPageDisable() {
            Transmitter transmitter = Transmitter.instance;

            transmitter.transmitterCalibration.EndExtents();
        }
    }
}
