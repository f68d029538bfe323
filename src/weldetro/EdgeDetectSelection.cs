using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Outline of the selected model parts for the camera it sits on. The mask camera renders only
    /// the layers selected parts are moved to (Selectable.selectedLayer) into a screen-sized mask,
    /// which the outline material draws its edges from. The mask is redrawn only after isDirty is
    /// set, as with the render-to-texture of the same camera.
    /// </summary>
    public class EdgeDetectSelection : MonoBehaviour
    {
        public Camera m_MaskCamera;
        public LayerMask m_SelectionLayers = -1;
        public Material m_OutlineMaterial;
        public bool m_IsDirty = true;

        private RenderTexture m_Mask;

        public bool isDirty { get { return m_IsDirty; } set { m_IsDirty = value; } }

        void LateUpdate()
        {
            if (!m_IsDirty || !m_MaskCamera)
                return;

            if (m_Mask == null || m_Mask.width != Screen.width || m_Mask.height != Screen.height)
            {
                if (m_Mask != null)
                {
                    m_Mask.Release();
                }
                m_Mask = new RenderTexture(Screen.width, Screen.height, 24);
            }

            // Culling mask and target are swapped only for this render and put back afterwards.
            int mask = m_MaskCamera.cullingMask;
            RenderTexture currentTarget = m_MaskCamera.targetTexture;
            m_MaskCamera.cullingMask = m_SelectionLayers.value;
            m_MaskCamera.targetTexture = m_Mask;
            m_MaskCamera.Render();
            m_MaskCamera.targetTexture = currentTarget;
            m_MaskCamera.cullingMask = mask;

            if (m_OutlineMaterial)
            {
                m_OutlineMaterial.mainTexture = m_Mask;
            }

            m_IsDirty = false;
        }

        void OnDestroy()
        {
            if (m_Mask != null)
            {
                m_Mask.Release();
            }
        }
    }
}
