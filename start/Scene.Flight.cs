// The boot scene's part for flight: functions, debug view, the networked player (jobs 1-9).
using UnityEngine;
using weldetro;

public static partial class Boot
{
	static void FlightScene()
	{
	}
}
