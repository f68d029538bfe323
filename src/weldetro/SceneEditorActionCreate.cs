/*
 * Create action with no behaviour of its own; both of its methods are empty.
 */
using UnityEngine;

namespace weldetro {
    public class SceneEditorActionCreate : SceneEditorAction
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
