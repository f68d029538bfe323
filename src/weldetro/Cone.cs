/*
 * Component with no members of its own; ConeGroup finds cones by this type.
 */
using UnityEngine;

namespace weldetro {
    public class Cone : MonoBehaviour
    {
    }
}
