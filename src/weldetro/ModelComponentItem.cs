/*
 * Holds one component entry in a list: its identifiers, thumbnail, label, type and data path, each
 * exposed through a plain get/set property. When the item is clicked, ClickComponentItem writes
 * its ids and type into the ApplicationManager and UIManager singletons. It then hands itself to
 * UIManager.ClickComponentItem, so the UI side can read any of these properties from the item it
 * receives. Any exception on that path is logged and does not propagate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ModelComponentItem : MonoBehaviour
    {
        [SerializeField]
        private string m_ConfigType = string.Empty;
        [SerializeField]
        private int m_ComponentId = 0;
        [SerializeField]
        private int m_ComponentReferenceId = 0;
        [SerializeField]
        private string m_ComponentReference = string.Empty;
        [SerializeField]
        private int m_HashName = 0;
        [SerializeField]
        private Image m_Thumb = null;
        [SerializeField]
        private Text m_Text = null;
        /// <summary>
        /// This value is copied to UIManager.selectedComponentType on click. No default is set
        /// here, so it starts as the enum's zero value.
        /// </summary>
        [SerializeField]
        private ModelComponent.EModelComponentType m_ComponentType;

        [SerializeField]
        private string m_ComponentDataPath = string.Empty;
        [SerializeField]
        private string m_ObjectName = string.Empty;
        [SerializeField]
        private string m_ObjectReference = string.Empty;

        public string configType
        {
            get
            {
                return m_ConfigType;
            }

            set
            {
                m_ConfigType = value;
            }
        }

        /// <summary>
        /// componentId and componentReferenceId are separate values, and only the click handler
        /// decides which manager gets which.
        /// </summary>
        public int componentId
        {
            get
            {
                return m_ComponentId;
            }

            set
            {
                m_ComponentId = value;
            }
        }

        public int componentReferenceId
        {
            get
            {
                return m_ComponentReferenceId;
            }

            set
            {
                m_ComponentReferenceId = value;
            }
        }

        public int hashName
        {
            get
            {
                return m_HashName;
            }

            set
            {
                m_HashName = value;
            }
        }

        public string componentReference
        {
            get
            {
                return m_ComponentReference;
            }

            set
            {
                m_ComponentReference = value;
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

        public Text text
        {
            get
            {
                return m_Text;
            }

            set
            {
                m_Text = value;
            }
        }

        public ModelComponent.EModelComponentType componentType
        {
            get
            {
                return m_ComponentType;
            }

            set
            {
                m_ComponentType = value;
            }
        }

        public string componentDataPath
        {
            get
            {
                return m_ComponentDataPath;
            }

            set
            {
                m_ComponentDataPath = value;
            }
        }

        public string objectName
        {
            get
            {
                return m_ObjectName;
            }

            set
            {
                m_ObjectName = value;
            }
        }

        public string objectReference
        {
            get
            {
                return m_ObjectReference;
            }

            set
            {
                m_ObjectReference = value;
            }
        }

        /// <summary>
        /// Order matters here: the selection fields on UIManager are written before
        /// UIManager.ClickComponentItem is called, so that call already sees this item's reference
        /// id and type.
        /// </summary>
        public void ClickComponentItem()
        {
            try
            {
                Debug.Log("ModelComponentItem.ClickComponentItem start.");

                // We are using the component reference id as the config id
                // Sometimes the component reference id is not the same as the component id
                // since then that edited component will get part of a new reference version
                ApplicationManager.instance.selectedComponentRefId = componentId;

                // If UIManager has no instance, only the ApplicationManager id is updated and the
                // click has no other effect.
                UIManager uiManager = UIManager.instance;
                if (uiManager)
                {
                    // selectedComponentConfig takes the reference id, not componentId. For an item
                    // with componentId 12 and reference id 7, ApplicationManager gets 12 and
                    // UIManager gets 7.
                    uiManager.selectedComponentConfig = m_ComponentReferenceId;
                    uiManager.selectedComponentType = m_ComponentType;

                    Debug.Log("ModelComponentItem.ClickComponentItem id: " + m_ComponentReferenceId + " type: " + m_ComponentType);

                    uiManager.ClickComponentItem(this);
                }

                Debug.Log("ModelComponentItem.ClickComponentItem end.");
            }
            catch(System.Exception e)
            {
                // The catch keeps a failure in any manager from escaping the UI click callback.
                // The closing log line is skipped in that case.
                Debug.LogException(e);
            }
        }
    }
}
