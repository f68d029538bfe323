using UnityEngine;
using Sirenix.OdinInspector;

namespace weldetro
{
    /// <summary>
    /// Engine page of the fixed-wing panel; Setup can be run from the inspector button.
    /// </summary>
    public class FixedWingPanelEngine : FixedWingPanel
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        [Button]
        void Setup()
        {
            
        }
    }
}
