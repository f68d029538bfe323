using UnityEngine;

/// <summary>
/// Has no behaviour of its own; it only marks the windsock object.
/// </summary>
public class Windsock : MonoBehaviour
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
