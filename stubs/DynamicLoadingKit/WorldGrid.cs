// Stand-in for Dynamic Loading Kit's WorldGrid component (the grid the streamed world is cut into).
using UnityEngine;

namespace DynamicLoadingKit
{
	public class WorldGrid : MonoBehaviour
	{
	}
}
