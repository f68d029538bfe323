/*
 * Base panel for the model hangar, holding the category flags set by ModelHangerDialog, the icons
 * it lists, and the workbench and fly buttons. Each frame the buttons are made interactable only
 * while ApplicationManager has selected model data. Clicking an icon clears the highlight on every
 * listed icon, highlights the clicked one, and shows a drive label instead of the fly label for
 * cars. Setup is empty here but virtual, and shift+E flips enableAll and calls Setup again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ModelHangerPanel : MonoBehaviour
    {

        [SerializeField]
        private bool m_ShowAllModels = false;
        [SerializeField]
        private bool m_ShowHelicopters = false;
        [SerializeField]
        private bool m_ShowPlanes = false;
        [SerializeField]
        private bool m_ShowDrones = false;
        [SerializeField]
        private bool m_ShowCars = false;
        /// <summary>
        /// Shift+E in OnGUI toggles this. Within this class, only the property reads it.
        /// </summary>
        [SerializeField]
        private bool m_EnableAll = false;
        [SerializeField]
        protected Button m_WorkbenchButton = null;
        [SerializeField]
        protected Button m_FlyButton = null;
        [SerializeField]
        private Text m_FlyText = null;
        [SerializeField]
        private Text m_DriveText = null;
        [SerializeField]
        private ModelHangerDialog m_ModelHangerDialog = null;
        /// <summary>
        /// ClickModelIcon deselects only the icons in this list, so an icon the panel shows but
        /// does not list keeps its highlight.
        /// </summary>
        [SerializeField]
        protected List<ModelIcon> m_ModelIcons = new List<ModelIcon>();

        

        public bool showAllModels
        {
            get
            {
                return m_ShowAllModels;
            }
            set
            {
                m_ShowAllModels = value;
            }
        }

        public bool showHelicopters
        {
            get
            {
                return m_ShowHelicopters;
            }
            set
            {
                m_ShowHelicopters = value;
            }
        }

        public bool showPlanes
        {
            get
            {
                return m_ShowPlanes;
            }
            set
            {
                m_ShowPlanes = value;
            }
        }

        public bool showDrones
        {
            get
            {
                return m_ShowDrones;
            }
            set
            {
                m_ShowDrones = value;
            }
        }

        public bool showCars
        {
            get
            {
                return m_ShowCars;
            }
            set
            {
                m_ShowCars = value;
            }
        }

        public bool enableAll
        {
            get
            {
                return m_EnableAll;
            }
            set
            {
                m_EnableAll = value;
            }
        }

        /// <summary>
        /// Start, OnDestroy, Update and Setup are virtual so subclasses can extend them. Here,
        /// Update does the button polling.
        /// </summary>
        public virtual void Start()
        {
            
        }

        public virtual void OnDestroy()
        {
            
        }

        /// <summary>
        /// The buttons are polled every frame rather than on selection change, so they follow the
        /// selection whoever changes it, including when it is cleared elsewhere.
        /// </summary>
        public virtual void Update()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (m_WorkbenchButton)
            {
                ModelSetupData setup = applicationManager.selectedModelData;
                if (!setup)
                {
                    m_WorkbenchButton.interactable = false;
                }
                else
                {
                    m_WorkbenchButton.interactable = true;
                }
            }

            if (m_FlyButton)
            {
                ModelSetupData setup = applicationManager.selectedModelData;
                if (!setup)
                {
                    m_FlyButton.interactable = false;
                }
                else
                {
                    m_FlyButton.interactable = true;
                }
            }
        }

        public virtual void Setup()
        {
        }

        /// <summary>
        /// The clicked item is selected after the loop, so it ends up highlighted whether or not it
        /// is in the list.
        /// </summary>
        public virtual void ClickModelIcon(ModelIcon item)
        {
            foreach (ModelIcon icon in m_ModelIcons)
            {
                icon.Deselect();
            }

            item.Select();

            // Only cars show the drive label; every other model type shows the fly label.
            if (item.modelSetup.modelType == Model.ModelType.E_MODEL_TYPE_CAR)
            {
                m_FlyText.gameObject.SetActive(false);
                m_DriveText.gameObject.SetActive(true);
            }
            else
            {
                m_FlyText.gameObject.SetActive(true);
                m_DriveText.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Only KeyDown does anything; the other listed event types fall through with no effect.
        /// </summary>
        public virtual void OnGUI()
        {
            var e = Event.current;
            switch (e.type)
            {
                case EventType.MouseMove:
                    break;
                case EventType.MouseDrag:
                    break;
                case EventType.MouseDown:
                    break;
                case EventType.MouseUp:
                    break;
                case EventType.KeyDown:
                    // Each shift+E press flips enableAll and rebuilds the panel through the
                    // virtual Setup.
                    if (e.shift && e.keyCode == KeyCode.E)
                    {
                        m_EnableAll = !m_EnableAll;
                        Setup();
                    }
                    break;
                case EventType.KeyUp:
                    break;
                case EventType.ScrollWheel:
                    break;
            }
        }
    }
}
