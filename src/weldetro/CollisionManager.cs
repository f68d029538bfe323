/*
 * Writes a collision file for each existing GameObject that FindObjectsOfType returns, then writes
 * terrain data; nothing runs until UpdateCache is called.
 */
namespace weldetro
{
	using UnityEngine;

	public class CollisionManager : MonoBehaviour
	{
		void Start () {
			
		}

		public void UpdateCache()
		{
		    GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		   	foreach (GameObject go in gameObjects)
		    {
		        if(go)
		        {
		            CollisionUtil.WriteGameObjectFile(go);
		        }
		    }
		    SceneryManager.WriteTerrainData();
		}

		void Update () {

		}
	}
}
