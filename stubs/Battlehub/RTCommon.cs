// Stand-in for Battlehub Runtime Editor's ExposeToEditor component (Battlehub.RTCommon).
using UnityEngine;

namespace Battlehub.RTCommon
{
	// Marks a GameObject as shown in the runtime editor's hierarchy.
	public class ExposeToEditor : MonoBehaviour
	{
		// Whether the editor gives the object colliders so it can be picked in the scene view.
		public bool AddColliders = true;
	}
}
