using UnityEngine;

namespace PRIBETRO {
public class FBRuntimeHierarchy : MonoBehaviour {
  
    void Start () {
	}
	
    /// <summary>
    /// Both methods are empty, yet Unity still calls Update every frame.
    /// </summary>
    void Update () {
	}
} // end class
} // end namespace
