using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// Renders its camera into a screen-sized texture shown on the workbench image and the screen
    /// quad. A new frame is rendered only after isDirty is set (see CameraManager.MakeViewDirty),
    /// so a still view costs nothing; disabling the component stops the pass.
    /// </summary>
    public class RenderToTexture : MonoBehaviour
    {
        [SerializeField] private RawImage m_DisplayImage;
        [SerializeField] private GameObject m_ScreenQuad;
        [SerializeField] private bool m_IsDirty = true;

        private Camera m_Camera;
        private RenderTexture m_RenderTexture;

        public RawImage displayImage { get { return m_DisplayImage; } set { m_DisplayImage = value; } }
        public GameObject screenQuad { get { return m_ScreenQuad; } set { m_ScreenQuad = value; } }
        public bool isDirty { get { return m_IsDirty; } set { m_IsDirty = value; } }

        void Awake()
        {
            m_Camera = GetComponent<Camera>();
        }

        /// <summary>
        /// The texture is remade when the screen size has changed since the last render.
        /// </summary>
        void LateUpdate()
        {
            if (!m_IsDirty || !m_Camera)
                return;

            if (m_RenderTexture == null || m_RenderTexture.width != Screen.width || m_RenderTexture.height != Screen.height)
            {
                if (m_RenderTexture != null)
                {
                    m_RenderTexture.Release();
                }
                m_RenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            }

            m_Camera.targetTexture = m_RenderTexture;
            m_Camera.Render();

            if (m_DisplayImage)
            {
                m_DisplayImage.texture = m_RenderTexture;
            }
            if (m_ScreenQuad)
            {
                Renderer quadRenderer = m_ScreenQuad.GetComponent<Renderer>();
                if (quadRenderer && quadRenderer.material)
                {
                    quadRenderer.material.mainTexture = m_RenderTexture;
                }
            }

            m_IsDirty = false;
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
