using UnityEngine;

/// <summary>
/// Placeholder component; Start and Update are empty and add no behaviour.
/// </summary>
public class FBDialog : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
