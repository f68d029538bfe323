/*
 * Base component for the editor's panels: it stores the name and the object type that
 * SceneEditorManagerGUI uses to find a panel, plus two flags that decide whether the shared
 * object-select row and transform panel appear when the panel is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using colorpicker;

namespace weldetro
{
    public class SceneEditorPanel : MonoBehaviour
    {
        #region Overrides
        void Start()
        {

        }

        void Update()
        {

        }

        #endregion

        #region Accessors
        public string panelName
        {
            get
            {
                return m_PanelName;
            }

            set
            {
                m_PanelName = value;
            }
        }

        public bool isSelectButtonEnabled
        {
            get
            {
                return m_IsSelectButtonEnabled;
            }

            set
            {
                m_IsSelectButtonEnabled = value;
            }
        }

        public bool isTranslatePanelEnabled
        {
            get
            {
                return m_IsTranslatePanelEnabled;
            }

            set
            {
                m_IsTranslatePanelEnabled = value;
            }
        }

        /// <summary>
        /// Compared with SceneEditorManager.selectedType to pick a panel, and copied into
        /// selectedType when an edit icon opens this panel.
        /// </summary>
        public SceneEditorObject.SceneEditorObjectType type
        {
            get
            {
                return m_Type;
            }

            set
            {
                m_Type = value;
            }
        }
        #endregion

        #region Private Fields
        [SerializeField]
        private SceneEditorObject.SceneEditorObjectType m_Type;

        [SerializeField]
        private string m_PanelName = string.Empty;

        /// <summary>
        /// Both flags default to true, so a panel shows the select row and the transform panel
        /// unless they are turned off in the inspector.
        /// </summary>
        [SerializeField]
        private bool m_IsSelectButtonEnabled = true;

        [SerializeField]
        private bool m_IsTranslatePanelEnabled = true;
        #endregion
    }
} // namespace weldetro
