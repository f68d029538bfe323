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
			return "Processors: " + System.Environment.ProcessorCount + "\n"
				+ "Memory: " + MemoryMB() + " MB\n"
				+ "Operating system: " + System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		}

		// The device's rating from those facts: a point for every two processors, as far as the memory gives a point
		// for every 4 GB.
		public int GetRating()
		{
			return (int)System.Math.Min(System.Environment.ProcessorCount / 2, MemoryMB() / 4096);
		}

		static long MemoryMB()
		{
			return System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024);
		}
	}

	// Picks the quality level from the device's rating, a level for each point up to the highest, and sets it; while
	// on (enabled), it keeps the level so in its update.
	public class AutoQuality : MonoBehaviour
	{
		// The level the rating gives, found once: the device does not change while the program runs.
		int m_Level = -1;

		int level
		{
			get
			{
				if (m_Level < 0)
					m_Level = Mathf.Min(FindObjectOfType<DeviceRating>().GetRating(), QualitySettings.names.Length - 1);
				return m_Level;
			}
		}

		void Update()
		{
			if (QualitySettings.GetQualityLevel() != level)
				runAll();
		}

		public void runAll()
		{
			QualitySettings.SetQualityLevel(level, true);
		}
	}
}
