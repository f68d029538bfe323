/*
 * Holds a static handle to the last instance to run Awake, and flips XR rendering on or off each
 * time V is pressed.
 */
using UnityEngine;
using UnityEngine.XR;

// ------------------------------------------------------------
//
// ------------------------------------------------------------
public class VRManager : MonoBehaviour
{
	private static VRManager s_instance;

	public static VRManager instance
	{
		get
		{
			return s_instance;
		}
	}

	void Awake ()
	{
		s_instance = this;
	}

	void Update () 
	{						
		// Basic be enable VR mode check
		if (Input.GetKeyDown (KeyCode.V))
		{
			XRSettings.enabled = !XRSettings.enabled;
			Debug.Log ("Changed VRSettings.enabled to:" + XRSettings.enabled);
		}
		
	}	
	
}
