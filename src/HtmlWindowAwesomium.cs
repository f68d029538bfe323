using UnityEngine;
using Event = UnityEngine.Event;

/// <summary>
/// No behaviour; it only occupies the component type.
/// </summary>
public class HtmlWindowAwesomium : MonoBehaviour 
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
