/*
 * One model thumbnail button. SetModelSetup binds a ModelSetupData: it takes the scene id from the
 * setup's reference id, loads the thumbnail sprite from LoadingManager's model thumbnail bundle
 * and shows the model name. Select and Deselect switch the highlight by colour when a highlight
 * image is set, and otherwise by activating a highlight object. ClickIcon records this icon's
 * setup and config id as the selection in ApplicationManager, notifies UIManager, then raises the
 * selected event with the config id.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace weldetro
{
    public class ModelIcon : MonoBehaviour
    {
        [SerializeField]
        private int m_SceneId = 0;
        [SerializeField]
        private string m_SceneName = string.Empty;
        [SerializeField]
        private Image m_Thumb = null;
        [SerializeField]
        private Text m_SceneNameText = null;
        [SerializeField]
        private ModelSetupData m_ModelSetup = null;
        [SerializeField]
        private GameObject m_HighlightObject = null;
        [SerializeField]
        private Image m_HighlightImage = null;
        /// <summary>
        /// The two colours are used only when m_HighlightImage is assigned. With only
        /// m_HighlightObject, they are ignored.
        /// </summary>
        [SerializeField]
        private Color m_HighlightColor;
        [SerializeField]
        private Color m_NormalColor;

        [SerializeField]
        private int m_ConfigModelId = 0;
        /// <summary>
        /// This value is stored and exposed, but no behaviour in this class depends on it.
        /// </summary>
        [SerializeField]
        private bool m_IsModelHanger = false;

        /// <summary>
        /// The attribute targets the event's backing delegate field.
        /// </summary>
        [field: SerializeField]
        public event UnityAction<int> selected;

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
        /// This property is read-only and changes only through SetModelSetup, which ignores a null
        /// argument and keeps the previous setup.
        /// </summary>
        public ModelSetupData modelSetup
        {

            get
            {
                return m_ModelSetup;
            }
        }

        public int configModelId
        {
            get
            {
                return m_ConfigModelId;
            }

            set
            {
                m_ConfigModelId = value;
            }
        }

        public bool isModelHanger
        {
            get
            {
                return m_IsModelHanger;
            }

            set
            {
                m_IsModelHanger = value;
            }
        }

        /// <summary>
        /// The image check decides the mode: an assigned image always takes precedence over the
        /// highlight object.
        /// </summary>
        public void Select()
        {
            if (m_HighlightImage)
            {
                m_HighlightImage.color = m_HighlightColor;
            }
            else
            {
                m_HighlightObject.SetActive(true);
            }
        }

        public void Deselect()
        {
            if (m_HighlightImage)
            {
                m_HighlightImage.color = m_NormalColor;
            }
            else
            {
                m_HighlightObject.SetActive(false);
            }
        }

        public void SetModelSetup(ModelSetupData setup)
        {
            try
            {
                // A null setup leaves the icon untouched, including its previous thumbnail and
                // name.
                if (setup)
                {
                    m_ModelSetup = setup;

                    m_SceneId = m_ModelSetup.referenceId;

                    // The inner try lets a thumbnail failure be logged while the name below is
                    // still set.
                    try
                    {
                        ApplicationManager applicationManager = ApplicationManager.instance;
                        LoadingManager loadingManager = LoadingManager.instance;

                        string imageName = System.IO.Path.GetFileName(setup.imageName);
                        Sprite sprite = null;
                        // imageName is tried first, and thumbResource only if the first gave no
                        // sprite; both need the bundle to be loaded. If neither is found, the
                        // thumb is set to null, which clears any older sprite.
                        if (!string.IsNullOrEmpty(setup.imageName))
                        {
                            AssetBundle thumbsBundle = loadingManager.thumbsModelsAssetBundle;
                            if (thumbsBundle)
                            {
                                sprite = thumbsBundle.LoadAsset<Sprite>(setup.imageName);
                            }
                        }

                        if (!sprite && !string.IsNullOrEmpty(setup.thumbResource))
                        {
                            AssetBundle thumbsBundle = loadingManager.thumbsModelsAssetBundle;
                            if (thumbsBundle)
                            {
                                sprite = thumbsBundle.LoadAsset<Sprite>(setup.thumbResource);
                            }
                        }

                        if (m_Thumb)
                        {
                            m_Thumb.sprite = sprite;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }

                    if (m_SceneNameText)
                    {
                        m_SceneNameText.text = m_ModelSetup.modelName;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SetModelName(string modelName)
        {
            try
            {
                m_SceneNameText.text = modelName;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// ApplicationManager is updated first, so UIManager and the selected subscribers read this
        /// icon's data when they run. If ApplicationManager is missing, UIManager and the event are
        /// still notified.
        /// </summary>
        public void ClickIcon()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager)
                {
                    applicationManager.selectedModelData = m_ModelSetup;
                    applicationManager.selectedModelId = this.configModelId;
                }

                UIManager uiManager = UIManager.instance;
                if(uiManager)
                {
                    uiManager.ClickModelIcon(this);
                }

                // Listeners get configModelId, not sceneId: an icon with config id 4 and reference
                // id 17 raises selected(4).
                if (selected != null)
                {
                    selected(configModelId);
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
