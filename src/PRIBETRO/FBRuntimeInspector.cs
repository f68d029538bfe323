/*
 * Component with empty Start and Update methods; it adds no behaviour of its own.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using PRIBETRO;

namespace PRIBETRO {
public class FBRuntimeInspector : SerializedMonoBehaviour {
  
    void Start () {
    }
	
    void Update () {
	}
}

} // end namespace
