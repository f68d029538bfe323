/*
 * A serializable ScriptableObject asset holds one saved track setup: terrain generation values,
 * sky dome values, road control points and props laid along paths. When Unity enables the asset,
 * OnEnable loads a fallback icon from Resources if none is set. It also replaces null road-point
 * and prop lists with empty ones, so code that reads them can iterate without null checks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Houdini_ProTrackPreset : ScriptableObject
{
	public Texture2D presetIcon;
	public string presetName = "Unamed";

	//Terrain Values
	public float terrainRes;
	public float terrainSize;
	public int quadXCount;
	public int quadYCount;
	public float pathWidth;

	public bool smoothTerrain;
	public bool reduceTerrain;
	public float reductionAmount;
	public float heightMod;
	public float scale;
	public int terraceACount;
	public int terraceBCount;
	public float erosionAAmount;
	public float erosionBAmount;
	public float earthShape;
	public float earthAmp;
	public float earthRough;
	public int earthTurb;

	//Cloud / Skybox Values
	public float patchScale;
	public float skyScale;
	public float skyYOffset;
	public float skyBGHeight;

	public float skyBGRadius;
	public float skyBGUVScale;
	public string creationDate;

	//Road Values
	public List<Vector3> roadPoints;
	public float roadWidth;
	public float edgeWidth;
	public float yOffset;
	public bool closeRoad;

	//Props
	public List<PathProp> pathProps;

	//METHODS -------------------------------
	private void OnEnable()
	{
		//Super-Failsafe
		if(presetIcon == null)
		{
			// Resources.Load returns null when nothing exists at this path, so the icon can still
			// be null afterwards.
			presetIcon = (Texture2D)Resources.Load("GT_EditorGUI/track_preset_temp_thumb");
		}
		
		//Dont mess with this
		if(roadPoints == null)
		{
			roadPoints = new List<Vector3>();
		}

		if(pathProps == null)
		{
			pathProps = new List<PathProp>();
		}
	}

	[System.Serializable]
	public class PathProp
	{
		public List<Vector3> pathPoints;
		public string otlName;

		public PathProp(List<Vector3> wantedPoints, string otl)
		{
			// The list reference is stored, not copied, so later changes to the caller's list show
			// up here.
			pathPoints = wantedPoints;
			otlName = otl;
		}
	}
}
