using UnityEngine;

/// <summary>
/// Has no behaviour of its own; it only marks the skybox camera.
/// </summary>
public class SkyboxCamera : MonoBehaviour
{
    // Methods
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
