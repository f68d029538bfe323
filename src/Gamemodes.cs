using UnityEngine;

/// <summary>
/// This component is separate from the Gamemode enum that MapQueueEntry uses.
/// </summary>
public class Gamemodes : MonoBehaviour
{
    public Gamemodes()
    {

    }
	// Use this for initialization
	void Start ()
    {
	    
	}
	
	// Update is called once per frame
	void Update ()
    {
	    
	}
}
