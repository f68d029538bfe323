using UnityEngine;
using weldetro.json;


namespace weldetro
{
    /// <summary>
    /// Holds no behaviour yet.
    /// </summary>
    public class SystemSettingsUserInterface : MonoBehaviour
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
