/*
 * Picks scene objects under the mouse by color. On the frame the configured mouse button goes
 * down, UpdateBuffer renders the selection layers with a dedicated camera into a screen-sized
 * temporary render texture, notifying every Selectable before and after the render.
 * HandleLeftMouseButton then reads back the pixel under the cursor and looks its color up in a
 * dictionary keyed by the color's string form, which SetGameObject fills. A hit calls that
 * object's Selectable.HandleSelected, and a miss asks ApplicationManager to deselect. The
 * component is reachable through the static instance set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

namespace weldetro
{
    [ExecuteInEditMode]
    public class SelectionBuffer : MonoBehaviour
    {
        public RenderTexture m_SelectionRTT;
        public Camera m_SelectionCamera;
        public LayerMask m_SelectionLayers = -1;
        public Shader m_SelectionShader;
        public int m_SelectionMouseButton = 0;
        public bool m_MouseButtonClicked = false;
        public bool m_IsDirty = false;

        /// <summary>
        /// Set in Awake, so it stays null until a SelectionBuffer has woken, and the last one to
        /// wake replaces any earlier one.
        /// </summary>
        private static SelectionBuffer _instance = null;
        public bool isDirty { get { return m_IsDirty; } set { m_IsDirty = value; } }
        public bool mouseButtonClicked { get { return m_MouseButtonClicked; } set { m_MouseButtonClicked = value; } }
        public static SelectionBuffer instance {
            get {
                return _instance;
            }
        }

        public Dictionary<string, GameObject> m_GameObjects = new Dictionary<string, GameObject>();
        public Color32 m_CurrentColor = Color.white;

        /// <summary>
        /// Steps through colors one channel at a time: red rises first, then green once red is
        /// full, then blue. Starting from black, the first call gives (1,0,0), and the call after
        /// (255,0,0) gives (255,1,0); each result is also stored as the new current color.
        /// </summary>
        public Color GetNextColor() {
            Color32 col = m_CurrentColor;

            if (col.r < 255)
            {
                col.r += 1;
            }
            else if (col.g < 255)
            {
                col.g += 1;
            }
            else
            {
                col.b += 1;
            }

            m_CurrentColor = col;

            return col;
        }

        /// <summary>
        /// Keys are Color32.ToString text, which includes alpha, so a match needs all four channels
        /// equal; a picked pixel comes from an RGB24 texture and so carries alpha 255. Returns null
        /// when nothing is registered for the color.
        /// </summary>
        public GameObject GetGameObject(Color32 color) {
            try
            {
                GameObject go = null;

                if (m_GameObjects.TryGetValue(color.ToString(), out go))
                {
                    return go;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }

        public void SetGameObject(Color32 color, GameObject go) {
            try
            {
                // Dictionary.Add throws on a key that is already present; the exception is logged
                // and the first object stays mapped to that color.
                m_GameObjects.Add(color.ToString(), go);
            }
            catch (System.Exception e) {
                Debug.LogException(e);
            }
        }

        void Awake() {
            try
            {
                _instance = this;
            }
            catch (System.Exception ex) {
                Debug.Log(ex.Message + " trace: " + ex.StackTrace);
            }
        }

        void Start() {
           
        }

        public void UpdateBuffer() {
            if(m_SelectionCamera)
            {
                if(m_SelectionRTT)
                {
                    // A texture of the wrong size goes back to the temporary pool and is replaced,
                    // so the buffer matches the screen that the mouse position refers to.
                    if(m_SelectionRTT.width != Screen.width || m_SelectionRTT.height != Screen.height)
                    {
                        RenderTexture.ReleaseTemporary(m_SelectionRTT);
                        m_SelectionRTT = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
                    }
                }
                else
                {
                    m_SelectionRTT = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
                }

                // Clearing the map and restarting at black each time means colors and objects are
                // reassigned per render, so a lookup only matches against the render just made.
                m_GameObjects.Clear();
                m_CurrentColor = Color.black;
                m_SelectionCamera.gameObject.SetActive(true);

                // The camera's own culling mask is saved and restored after the render, so only
                // m_SelectionLayers draw into the buffer.
                int mask = m_SelectionCamera.cullingMask;
                m_SelectionCamera.cullingMask = m_SelectionLayers.value;
                RenderTexture currentTarget = m_SelectionCamera.targetTexture;
                m_SelectionCamera.targetTexture = m_SelectionRTT;

                Selectable[] selectables = FindObjectsOfType<Selectable>();
                foreach(Selectable sel in selectables)
                {
                    sel.OnManualRenderStart();
                }

                m_SelectionCamera.Render();

                foreach (Selectable sel in selectables)
                {
                    sel.OnManualRenderFinish();
                }

                m_SelectionCamera.targetTexture = null;
                m_SelectionCamera.cullingMask = mask;
                // The camera is active only around the manual Render call, so it draws the
                // selection view once per click.
                m_SelectionCamera.gameObject.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // GetMouseButtonDown is true only on the press frame, and the stored flag also skips a
            // press if the previous frame already reported one. The costly buffer render therefore
            // runs once per click, not every frame.
            bool mouse_button_clicked = Input.GetMouseButtonDown(m_SelectionMouseButton);
            if (mouse_button_clicked && !mouseButtonClicked)
            {
                UpdateBuffer();
                Vector3 mouse_pos = Input.mousePosition;
                HandleLeftMouseButton((int)mouse_pos.x, (int)mouse_pos.y);
            }

            mouseButtonClicked = mouse_button_clicked;
        }

        void HandleLeftMouseButton(int x, int y)
        {
            // ReadPixels copies from RenderTexture.active, so the selection texture is made active
            // for the read and the previous target is restored afterwards. Mouse and texture
            // coordinates both start at the bottom-left, so the cursor position indexes the pixel
            // directly.
            RenderTexture prev_rtt = RenderTexture.active;
            RenderTexture.active = m_SelectionRTT;

            Texture2D texture2D = new Texture2D(m_SelectionRTT.width, m_SelectionRTT.height, TextureFormat.RGB24, false);
            Rect rectReadPicture = new Rect(0, 0, m_SelectionRTT.width, m_SelectionRTT.height);

            texture2D.ReadPixels(rectReadPicture, 0, 0);

            var picked_color = (Color32)texture2D.GetPixel(x, y);

            // The readback texture is created per click and destroyed at once, so it does not
            // accumulate.
            DestroyImmediate(texture2D);

            RenderTexture.active = prev_rtt;

            var pickedGO = GetGameObject(picked_color);
            if (pickedGO)
            {
                var selectable = pickedGO.GetComponent<Selectable>();
                if(selectable)
                {
                    selectable.HandleSelected();
                }
            }
            else 
            {
                // Clicking a pixel whose color maps to no object clears the current selection, if
                // an ApplicationManager exists.
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    app.DeselectComponent();
                }
            }
        }
    }
}
