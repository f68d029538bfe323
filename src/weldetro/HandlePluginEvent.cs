using UnityEngine;

namespace weldetro {
    /// <summary>
    /// Component with empty Start and Update; no plugin events are handled here yet.
    /// </summary>
    public class HandlePluginEvent : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
