using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Has only empty lifecycle hooks, so it holds no achievement state yet.
    /// </summary>
    public class AcheivementManager : MonoBehaviour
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
