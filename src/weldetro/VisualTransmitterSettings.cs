using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class VisualTransmitterSettings : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Deactivates only this GameObject, which hides it and its children.
        /// </summary>
        public void CloseWindow()
        {
            this.gameObject.SetActive(false);
        }

        

    }
}
