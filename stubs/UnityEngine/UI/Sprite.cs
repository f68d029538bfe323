// Stand-in for Unity's UnityEngine.Sprite (engine not in this repository).
namespace UnityEngine
{
	// Sprites come from asset bundles (LoadAsset<Sprite>); the callers only hand them on to images.
	public sealed class Sprite : Object
	{
	}
}
