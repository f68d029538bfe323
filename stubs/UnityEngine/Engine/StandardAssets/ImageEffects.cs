// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects (package not in this repository).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	// Base of the image effects; nothing is drawn here.
	public class PostEffectsBase : MonoBehaviour
	{
	}
}
