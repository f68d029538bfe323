// Stand-in for Houdini Engine for Unity's asset component and accessor (HoudiniAsset, HoudiniAssetAccessor, HAPI_Transform); the Houdini engine is not in this repository.
using System.Collections.Generic;
using UnityEngine;

// A Houdini digital asset in the scene, with its parameter values.
public class HoudiniAsset : MonoBehaviour
{
	internal readonly Dictionary<string, float[]> m_FloatParms = new Dictionary<string, float[]>();
	internal readonly Dictionary<string, int[]> m_IntParms = new Dictionary<string, int[]>();
}

// Sets the parameters of the Houdini asset on a GameObject.
public class HoudiniAssetAccessor
{
	private readonly HoudiniAsset m_Asset;

	private HoudiniAssetAccessor(HoudiniAsset asset)
	{
		m_Asset = asset;
	}

	// The accessor of the asset on the object; null when it has none.
	public static HoudiniAssetAccessor getAssetAccessor(GameObject obj)
	{
		HoudiniAsset asset = obj ? obj.GetComponent<HoudiniAsset>() : null;
		return asset ? new HoudiniAssetAccessor(asset) : null;
	}

	public void setParmFloatValue(string name, int index, float value)
	{
		Set(m_Asset.m_FloatParms, name, index, value);
	}

	public void setParmIntValue(string name, int index, int value)
	{
		Set(m_Asset.m_IntParms, name, index, value);
	}

	private static void Set<T>(Dictionary<string, T[]> parms, string name, int index, T value)
	{
		T[] values;
		if (!parms.TryGetValue(name, out values) || values.Length <= index)
		{
			var grown = new T[index + 1];
			if (values != null)
			{
				values.CopyTo(grown, 0);
			}
			values = grown;
			parms[name] = values;
		}
		values[index] = value;
	}
}

// A transform as the Houdini Engine API passes it.
public struct HAPI_Transform
{
}
