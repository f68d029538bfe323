/*
 * A ScriptableObject asset stores terrain settings: quad layout, a height map, noise and erosion
 * material values, and road generation options. Its OnEnable is empty, so unlike the track preset
 * it sets no defaults on load.
 */
using UnityEngine;

[System.Serializable]
public class Houdini_ProTrackTerrainPreset : ScriptableObject 
{
	//Quad Values
	public float quadSize;
	public int quadXCount;
	public int quadYCount;
	public float quadRes;

	//Material Values
	public Texture2D heightMap;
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
	
	public float patchScale;

	//Road Gen Values
	public float pathWidth;
	public bool smoothTerrain;
	public bool polyReduce;
	public float smoothAmount;
	public float reduceAmt;

	private void OnEnable()
	{

	}
}
