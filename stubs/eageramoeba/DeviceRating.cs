// Stand-in for the DeviceRating package's components (eageramoeba.DeviceRating: AutoQuality, DeviceRating).
using UnityEngine;

namespace eageramoeba.DeviceRating
{
	public class DeviceRating : MonoBehaviour
	{
	}

	// Picks quality settings from the device's rating; there is no GPU here to rate, so it changes nothing.
	public class AutoQuality : MonoBehaviour
	{
		public void runAll()
		{
		}
	}
}
