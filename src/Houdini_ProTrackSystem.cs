/*
 * A scene component holds the parts of a generated track: terrain, road, road path, sky dome and
 * camera objects, the active preset, a resolution value, and three lists of prop containers. Its
 * Start, Update and OnDrawGizmos bodies are empty, so it runs no logic of its own and only stores
 * references for other code. The two container classes match, except that only AssetContainer has
 * a path object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Houdini_ProTrackSystem : MonoBehaviour 
{
	/// <summary>
	/// Initialised at declaration so a newly added component starts with empty lists rather than
	/// null.
	/// </summary>
	public List<AssetContainer> m_PathProps = new List<AssetContainer>();
	public List<AssetContainer> m_AreaProps = new List<AssetContainer>();
	public List<RoadPropContainer> m_RoadProps = new List<RoadPropContainer>();

	public GameObject m_Terrain;
	public GameObject m_Road;
	public GameObject m_RoadPath;
	public GameObject m_SkyDome;

	public GameObject m_SystemCamera;
	public Houdini_ProTrackFlyCam curFlyCam;

	public Houdini_ProTrackPreset curPreset;

	public int systemResolution;

	void Start () 
	{
	}
	
	void Update ()
	{
	    
	}

    void OnDrawGizmos() 
    {
		
    }

    //CLASSES ----------------
	[System.Serializable]
    public class AssetContainer
    {
	    public bool showInfo;
	    public PropType propType;
	    public GameObject asset;
	    public GameObject path;
	    public Texture2D thumb;
	    public Material propMat;
	    public Shader propShader;

	    public Houdini_ProTrack_AssetValues curAssetValues;
    }

    [System.Serializable]
    public class RoadPropContainer
    {
	    public bool showInfo;
	    public PropType propType;
	    public GameObject asset;
	    public Texture2D thumb;
	    public Material propMat;
	    public Shader propShader;

	    public Houdini_ProTrack_AssetValues curAssetValues;
    }
}
