using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// The flight recorder dialog (UIManager.flightRecorder), opened with Shift+F1 during flight;
	/// its visibility follows UIStateManager.isRecorderVisible.
	/// </summary>
	public class FlightRecorder : UIDialog
	{
		/// <summary>
		/// Called just before the dialog is shown. Nothing in the code hands the recorder a list of
		/// recordings, so there is nothing to refresh.
		/// </summary>
		public void OnOpen()
		{
		}
	}
}
