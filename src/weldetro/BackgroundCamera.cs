using UnityEngine;

namespace weldetro
{
    public class BackgroundCamera : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            UIManager uIManager = UIManager.instance;
            if(uIManager)
            {
                // Points the background canvas at this object's camera. Nothing happens without a
                // UIManager.
                uIManager.bgCanvas.worldCamera = gameObject.GetComponent<Camera>();
            }
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
