// Stand-in for Unity's UnityEngine.Space (engine not in this repository).
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
