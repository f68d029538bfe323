using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Renders an object through its own camera into a texture of m_Width by m_Height, for a UI
    /// image (the visual transmitter). The texture is remade when the size changes, and the camera
    /// runs only while this component is enabled.
    /// </summary>
    public class RenderObjectToTexture : MonoBehaviour
    {
        public Camera m_Camera;
        public int m_Width = 256;
        public int m_Height = 256;
        public RenderTexture m_RenderTexture;

        void OnEnable()
        {
            if (m_Camera)
            {
                m_Camera.enabled = true;
            }
        }

        void OnDisable()
        {
            if (m_Camera)
            {
                m_Camera.enabled = false;
            }
        }

        void LateUpdate()
        {
            if (m_Width <= 0 || m_Height <= 0)
                return;

            if (m_RenderTexture == null || m_RenderTexture.width != m_Width || m_RenderTexture.height != m_Height)
            {
                if (m_RenderTexture != null)
                {
                    m_RenderTexture.Release();
                }
                m_RenderTexture = new RenderTexture(m_Width, m_Height, 24);
            }

            if (m_Camera)
            {
                m_Camera.targetTexture = m_RenderTexture;
            }
        }

        void OnDestroy()
        {
            if (m_RenderTexture != null)
            {
                m_RenderTexture.Release();
            }
        }
    }
}
