/*
 * Copies the GameObject's starting position, component by component, into a local WeldetroVec
 * whose w stays zero.
 */
using UnityEngine;


public class WeldetroCamera : MonoBehaviour {

    private void Start() {
        Vector3 pos = gameObject.transform.position;
        WeldetroVec cameraPos = WeldetroVec.zero;
        cameraPos.x = pos.x;
        cameraPos.y = pos.y;
        cameraPos.z = pos.z;
    }

    void Update() {
    }
}
