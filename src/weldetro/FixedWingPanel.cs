using UnityEngine;

using weldetro.json;


namespace weldetro
{
    /// <summary>
    /// Base class for the fixed-wing engine and wing panels.
    /// </summary>
    public class FixedWingPanel : MonoBehaviour
    {
		// Use this for initialization
		void Start () {
		
	    }
	
	    // Update is called once per frame
	    void Update () {
		
	    }
    }    
}
