// Stand-in for Unity Standard Assets' UnityStandardAssets.CrossPlatformInput (package not in this repository):
// on a desktop it reads the engine's Input.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class CrossPlatformInputManager
	{
		public static float GetAxis(string name)
		{
			return Input.GetAxis(name);
		}

		// No virtual buttons are registered and the stand-in Input defines no named buttons.
		public static bool GetButtonDown(string name)
		{
			return false;
		}
	}
}
