// Stand-in for the DeviceRating package's components (eageramoeba.DeviceRating: AutoQuality, DeviceRating).
using UnityEngine;

namespace eageramoeba.DeviceRating
{
	// Rates the device from its hardware.
	public class DeviceRating : MonoBehaviour
	{
		// The facts the rating is made from, one per line; there is no graphics device here to list.
		public string GetDataText()
		{
			long memoryMB = System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024);
			return "Processors: " + System.Environment.ProcessorCount + "\n"
				+ "Memory: " + memoryMB + " MB\n"
				+ "Operating system: " + System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		}
	}

	// Picks quality settings from the device's rating; there is no GPU here to rate, so it changes nothing.
	public class AutoQuality : MonoBehaviour
	{
		public void runAll()
		{
		}
	}
}
