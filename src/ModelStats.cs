using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placeholder behaviour with no logic yet.
/// </summary>
public class ModelStats : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
