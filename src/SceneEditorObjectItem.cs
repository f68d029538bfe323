using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component with no behaviour; it only marks objects it is attached to.
/// </summary>
public class SceneEditorObjectItem : MonoBehaviour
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
