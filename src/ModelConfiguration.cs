using UnityEngine;

/// <summary>
/// Empty MonoBehaviour; attaching it to an object has no effect.
/// </summary>
public class ModelConfiguration : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
