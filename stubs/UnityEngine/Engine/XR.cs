// Stand-in for Unity's UnityEngine.XR (engine not in this repository): no headset is present.

namespace UnityEngine.XR
{
	public enum XRNode
	{
		LeftEye = 0,
		RightEye = 1,
		CenterEye = 2,
		Head = 3,
		LeftHand = 4,
		RightHand = 5
	}

	public static class XRSettings
	{
		public static bool enabled { get; set; }
	}

	public static class XRDevice
	{
		public static void DisableAutoXRCameraTracking(Camera camera, bool disabled)
		{
		}
	}

	// Tracked poses: without a device every node stays at the tracking origin.
	public static class InputTracking
	{
		public static Vector3 GetLocalPosition(XRNode node)
		{
			return Vector3.zero;
		}

		public static Quaternion GetLocalRotation(XRNode node)
		{
			return Quaternion.identity;
		}

		public static void Recenter()
		{
		}
	}
}
