// The boot scene's part for the transmitter's panels and wizards (jobs 10-20).
using UnityEngine;
using weldetro;

public static partial class Boot
{
	static void TransmitterScene()
	{
	}
}
