// Stand-in for Concave Collider's component (its convex decomposition runs as an editor tool and is not in this repository).
using System.Collections.Generic;
using UnityEngine;

public class ConcaveCollider : MonoBehaviour
{
	// Decomposition settings: at most MaxHulls convex hulls of at most MaxHullVertices vertices each,
	// optionally saved as mesh assets under strMeshAssetPath.
	public int MaxHullVertices;
	public int MaxHulls;
	public bool CreateMeshAssets;
	public string strMeshAssetPath = string.Empty;

	// The hull objects (children with one convex collider each) that a decomposition made.
	private readonly List<GameObject> m_Hulls = new List<GameObject>();

	public void DestroyHulls()
	{
		foreach (GameObject hull in m_Hulls)
		{
			if (hull)
			{
				DestroyImmediate(hull);
			}
		}
		m_Hulls.Clear();
	}
}
