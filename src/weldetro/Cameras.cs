/*
 * Holds one camera per quality level plus a workbench camera and flag; on Start, it marks the
 * camera manager dirty when one exists.
 */
using UnityEngine;

namespace weldetro
{
    public class Cameras : MonoBehaviour
    {
        public Camera m_UltraLowCamera;
        public Camera m_LowCamera;
        public Camera m_MediumCamera;
        public Camera m_HighCamera;
        public Camera m_UltraHighCamera;
        public Camera m_WorkbenchCamera;

        public bool m_IsWorkbench = false;

        void Start()
        {
            CameraManager manager = CameraManager.instance;
            if(manager)
            {
                manager.isDirty = true;
            }
        }
    }
}
