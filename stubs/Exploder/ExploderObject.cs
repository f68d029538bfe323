// Stand-in for the Exploder package's ExploderObject and Explodable components (the mesh-cutting core is not in this repository).
using UnityEngine;

namespace Exploder
{
	public class ExploderObject : MonoBehaviour
	{
		// Objects with this tag explode even without an Explodable component.
		public const string Tag = "Exploder";

		// The real component cuts the object into flying fragments and hides the original; no fragments are
		// made here, the original goes away as it does there.
		public void ExplodeObject(GameObject obj)
		{
			if (obj)
			{
				obj.SetActive(false);
			}
		}
	}

	// Marks a GameObject as one the exploder may cut.
	public class Explodable : MonoBehaviour
	{
	}
}
