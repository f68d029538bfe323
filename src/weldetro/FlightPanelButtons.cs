using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// The button set of one vehicle type (heli, plane, drone, car) on the flight panel;
	/// FlightPanel shows the set that matches the loaded model and hides the others.
	/// </summary>
	public class FlightPanelButtons : MonoBehaviour
	{
	}
}
