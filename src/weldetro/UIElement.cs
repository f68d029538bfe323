/*
 * An empty MonoBehaviour with no members, adding no behaviour of its own.
 */
using UnityEngine;

namespace weldetro {
    public class UIElement : MonoBehaviour {

    }
}
