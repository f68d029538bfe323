// Stand-in for two helpers of the Photon chat sample that ChatHandler is based on (sample not in this repository).
using UnityEngine;

public static class Helper
{
	/// <summary>Returns the cached component, looking it up on the GameObject first when the cache is empty.</summary>
	public static T GetCachedComponent<T>(GameObject gameObject, ref T cached) where T : Component
	{
		if (cached == null && gameObject != null)
			cached = gameObject.GetComponent<T>();
		return cached;
	}
}

/// <summary>Keys of the custom properties of a Photon player.</summary>
public static class PlayerCustomProperty
{
	public const string name = "name";
}
