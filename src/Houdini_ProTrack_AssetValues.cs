/*
 * Holds named float and int values for a Houdini asset and pushes them to it. The Get/Set helpers
 * edit the serialized lists by name, and SetAssetValues writes every entry through a
 * HoudiniAssetAccessor while tracking progress in barProgress and completedSet.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Houdini_ProTrack_AssetValues : MonoBehaviour {
	
	[System.Serializable]
	public class AssetParmBase
	{
	    public string valueName = string.Empty;
	}

	[System.Serializable]
	public class AssetFloatParm : AssetParmBase
	{
	    public float floatValue;
	}

	[System.Serializable]
	public class AssetIntParm : AssetParmBase
	{
	    public int intValue;
	}
	
	public float barProgress;
	public bool completedSet = true;
	int settingProgress;
	int parmCount;


    public List<AssetFloatParm> floatParms = new List<AssetFloatParm>();
    public List<AssetIntParm> intParms = new List<AssetIntParm>();
	
	/// <summary>
	/// Updates every entry whose name matches, so duplicates all receive the value; an unknown name
	/// changes nothing.
	/// </summary>
	public void SetFloatValue(string valueName, float wantedFloat)
    {
        if (floatParms.Count > 0)
        {
            foreach (AssetFloatParm floatParm in floatParms)
            {
                if (floatParm.valueName == valueName)
                {
                    floatParm.floatValue = wantedFloat;
                }
            }
        }

	}
	
	/// <summary>
	/// Returns the last matching entry's value, or -1 when none matches, which cannot be told apart
	/// from a stored -1.
	/// </summary>
	public float GetFloatValue(string valueName)
    {
        float floatValue = -1;
        if (floatParms.Count > 0)
        {
            foreach (AssetFloatParm floatParm in floatParms)
            {
                if (floatParm.valueName == valueName)
                {
                    floatValue = floatParm.floatValue;
                }
            }
        }
        return floatValue;
	}
	
	public void SetIntValue(string valueName, int wantedInt)
    {
        if (intParms.Count > 0)
        {
            foreach (AssetIntParm intParm in intParms)
            {
                if (intParm.valueName == valueName)
                {
                    intParm.intValue = wantedInt;
                }
            }
        }
	}
	
	/// <summary>
	/// Same lookup as GetFloatValue: last match wins, -1 when absent.
	/// </summary>
	public int GetIntValue(string valueName)
    {
        int intValue = -1;
        if (intParms.Count > 0)
        {
            foreach (AssetIntParm intParm in intParms)
            {
                if (intParm.valueName == valueName)
                {
                    intValue = intParm.intValue;
                }
            }
        }
        return intValue;
    }
	
	public void SetAssetValues(GameObject myAsset)
	{
		completedSet = false;
		barProgress = 0f;
		settingProgress = 0;
		// Both lists count toward the total; with 3 floats and 1 int, barProgress goes 0.25, 0.5,
		// 0.75, 1.
		parmCount = floatParms.Count + intParms.Count;
		
		
		HoudiniAssetAccessor pRef = HoudiniAssetAccessor.getAssetAccessor(myAsset);
		// If no accessor is found, or both lists are empty so parmCount is 0, no loop body runs
		// and completedSet stays false.
		if(pRef != null)
		{
		
			foreach (AssetFloatParm floatParm in floatParms)
		    {
		    	// Every value is written to component index 0 of its parameter.
		    	pRef.setParmFloatValue(floatParm.valueName, 0, floatParm.floatValue);
				settingProgress++;
				barProgress = (float)settingProgress / (float)parmCount;
				if (settingProgress == parmCount)
				{
					completedSet = true;
				}
		   	}
			
		    foreach (AssetIntParm intParm in intParms)
		    {
		    	pRef.setParmIntValue(intParm.valueName, 0, intParm.intValue);
				settingProgress++;
				barProgress = (float)settingProgress / (float)parmCount;
				if (settingProgress == parmCount)
				{
					completedSet = true;
				}
		    }
		}
	}
}
