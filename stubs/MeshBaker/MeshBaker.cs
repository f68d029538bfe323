// Stand-in for Mesh Baker's bakers (MB3_TextureBaker, MB3_MeshBakerCommon, MB3_MultiMeshBaker, MB2_TextureBakeResults, MeshBakerUtil); the atlas and mesh combining is not in this repository.
using System.Collections.Generic;
using UnityEngine;

// The atlases and material a texture bake produced.
public class MB2_TextureBakeResults : ScriptableObject
{
}

public class MB3_TextureBaker : MonoBehaviour
{
	public MB2_TextureBakeResults textureBakeResults;

	[SerializeField]
	private List<GameObject> objsToMesh = new List<GameObject>();

	public List<GameObject> GetObjectsToCombine()
	{
		return objsToMesh;
	}
}

public abstract class MB3_MeshBakerCommon : MonoBehaviour
{
	public MB2_TextureBakeResults textureBakeResults;
}

// Keeps the set of objects whose meshes go into the combined mesh.
public class MB3_MultiMeshBaker : MB3_MeshBakerCommon
{
	internal readonly List<GameObject> m_ObjectsInCombined = new List<GameObject>();

	public void ClearMesh()
	{
		m_ObjectsInCombined.Clear();
	}

	public bool AddDeleteGameObjects(GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource)
	{
		if (deleteGOs != null)
		{
			foreach (GameObject go in deleteGOs)
			{
				m_ObjectsInCombined.Remove(go);
			}
		}
		if (gos != null)
		{
			foreach (GameObject go in gos)
			{
				if (go != null && !m_ObjectsInCombined.Contains(go))
				{
					m_ObjectsInCombined.Add(go);
				}
			}
		}
		return true;
	}
}

public static class MeshBakerUtil
{
	// Builds the combined mesh from the objects added to the baker; success is false when it holds none.
	public static void BakeIntoCombined(MB3_MeshBakerCommon mom, out bool success)
	{
		var multi = mom as MB3_MultiMeshBaker;
		success = multi != null && multi.m_ObjectsInCombined.Count > 0;
	}
}
