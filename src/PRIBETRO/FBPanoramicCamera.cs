/*
 * Turns this object each frame to face m_Target, which must be assigned.
 */
using UnityEngine;

namespace PRIBETRO {
public class FBPanoramicCamera : MonoBehaviour {
    [SerializeField] private GameObject m_Target;

	void Start () {	
	}
	
	void Update () {
        transform.LookAt(m_Target.transform);
	}
}

} // end namespace
