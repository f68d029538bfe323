using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// Component with empty Start and Update methods.
    /// </summary>
    public class StatsPanel : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
