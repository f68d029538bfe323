/*
 * GetObjectFromRay returns null for any ray and object passed.
 */
using UnityEngine;

namespace PRIBETRO {
public class Collision {

    public GameObject  GetObjectFromRay(Ray ray, GameObject gameObject) {
        return null;
    }
}
} // end namespace
