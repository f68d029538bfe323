/*
 * Icon for choosing scenery: clicking it stores its SceneSetup as the ApplicationManager's
 * selectedScenery, and each frame Update compares that selection with its own setup to show or
 * clear a highlight. Because every icon checks the shared selection itself, clicking one icon
 * un-highlights the others on their next frame without the icons notifying each other.
 * SetSceneSetup supplies the setup, id and label the icon works with.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


namespace weldetro
{ 
    public class SceneIcon : MonoBehaviour
    {
        #region GUI Behaviour
        public void ClickScenery()
        {
            ApplicationManager am = ApplicationManager.instance;
            if(am)
            {
                // Stores this icon's setup as the selection that every icon compares against in
                // Update.
                am.selectedScenery = scenerySetup;
            }
        }

        private void Update()
        {
            try
            {
                ApplicationManager am = ApplicationManager.instance;
                if (am)
                {
                    // If no setup has been assigned and nothing is selected, both sides are null,
                    // so the icon counts as selected.
                    if (am.selectedScenery == m_ScenerySetup)
                    {
                        // A highlight image takes precedence: when one is assigned, only its
                        // colour changes and m_HighlightObject is never toggled.
                        if (m_HighlightImage)
                        {
                            m_HighlightImage.color = m_HighlightColor;
                        }
                        else if (m_HighlightObject)
                        {
                            m_HighlightObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (m_HighlightImage)
                        {
                            m_HighlightImage.color = m_NormalColor;
                        }
                        else if (m_HighlightObject)
                        {
                            m_HighlightObject.SetActive(false);
                        }
                    }
                }

                // While active, the highlight object is re-centred on its parent every frame, so
                // it stays at local (0,0,0) even if the layout moves it.
                if(m_HighlightObject && m_HighlightObject.activeInHierarchy)
                {
                    RectTransform rt = m_HighlightObject.GetComponent<RectTransform>();
                    if(rt)
                    {
                        rt.localPosition = Vector2.zero;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged on every frame they occur instead of stopping the icon's
                // updates.
                Debug.LogException(ex);
            }
        }
        #endregion

        #region Accessors
        public int sceneId
        {
            get
            {
                return m_SceneId;
            }

            set
            {
                m_SceneId = value;
            }
        }

        public string sceneName
        {
            get
            {
                return m_SceneName;
            }

            set
            {
                m_SceneName = value;
            }
        }

        public Image thumb
        {
            get
            {
                return m_Thumb;
            }

            set
            {
                m_Thumb = value;
            }
        }

        public Text sceneNameText
        {
            get
            {
                return m_SceneNameText;
            }

            set
            {
                m_SceneNameText = value;
            }
        }

        /// <summary>
        /// The property has no setter; SetSceneSetup assigns the setup and also refreshes the id
        /// and the label text.
        /// </summary>
        public SceneSetup scenerySetup
        {
            get
            {
                return m_ScenerySetup;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies sceneId from the setup and writes its label into the name text; m_SceneName is
        /// not updated, so sceneName keeps its earlier value.
        /// </summary>
        public void SetSceneSetup(SceneSetup setup)
        {
            m_ScenerySetup = setup;
            m_SceneId = m_ScenerySetup.sceneId;
            m_SceneNameText.text = m_ScenerySetup.label;
        }

        public void SetSprite(Sprite sprite)
        {
            m_Thumb.sprite = sprite;
        }
        #endregion

        #region Private Fields
        public int m_SceneId = 0;
        public string m_SceneName = string.Empty;
        public Image m_Thumb = null; // thumb to display in icon
        public Text m_SceneNameText = null; // label to display in icon
        public SceneSetup m_ScenerySetup = null;

        [SerializeField]
        private GameObject m_HighlightObject = null;

        [SerializeField]
        private Image m_HighlightImage = null;

        /// <summary>
        /// Colours applied to m_HighlightImage for the selected and unselected states; both default
        /// to (0,0,0,0), which is fully transparent black.
        /// </summary>
        [SerializeField]
        private Color m_HighlightColor = new Color(0, 0, 0, 0);

        [SerializeField]
        private Color m_NormalColor = new Color(0, 0, 0, 0);
        #endregion
    } // class SceneIcon
} // namespace weldetro
