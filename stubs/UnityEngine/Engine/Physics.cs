// Stand-in for Unity's UnityEngine.Physics scene queries (engine not in this repository). There is no physics world
// here: queries find nothing.

namespace UnityEngine
{
	// The scene queries of an empty physics world.
	public class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
		{
			return false;
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
		{
			return false;
		}

		/// <summary>
		/// Always false here; Unity reports whether collisions between the two layers are ignored.
		/// </summary>
		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return false;
		}

		/// <summary>
		/// Empty; Unity advances its physics by step.
		/// </summary>
		public static void Simulate(float step)
		{
		}
	}
}
