/*
 * A Unity component whose Start method is empty, so it does nothing at runtime.
 */
using UnityEngine;

public class WeldetroPhysicsManager : MonoBehaviour
{
	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	// Use this for initialization
	void Start ()
	{
	
	}
}
