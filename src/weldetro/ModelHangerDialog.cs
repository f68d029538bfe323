/*
 * Model hangar dialog that switches among three panels (built-in selection, user models, online
 * workshop) through a toggle group and drives the category filters of the two local panels. Each
 * category click sets exactly one of five flags, and Populate copies them into the two local
 * panels and rebuilds whichever one is showing. Enabling the dialog loads the thumbnail asset
 * bundle, resets to all models, syncs the toggle to the visible panel and subscribes to workshop
 * play clicks. Disabling unloads the bundle and unsubscribes. The select buttons hand the selected
 * model's reference id and the typed name to LoadingManager.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LapinerTools.Steam.Data;

namespace weldetro
{
    public class ModelHangerDialog : UIDialog
    {
        /// <summary>
        /// These are the category flags. The Click* methods keep exactly one of the five true
        /// before calling Populate.
        /// </summary>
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
        [SerializeField]
        private GameObject m_ItemPrefab = null;
        [SerializeField]
        private GameObject m_ScrollContent = null;
        [SerializeField]
        private ModelHangerPanel m_ModelSelectPanel = null;
        [SerializeField]
        private ModelHangerPanel m_MyModelsPanel = null;
        [SerializeField]
        private ModelHangerPanel m_OnlineModelsPanel = null;
        [SerializeField]
        private SteamWorkshopBrowser m_SteamWorkshopBrowser = null;
        [SerializeField]
        private ToggleButtonGroup m_PanelToggleGroup = null;
        [SerializeField]
        private InputField m_ModelNameText = null;


        [SerializeField]
        private int m_numItemsWidth = 5;
        [SerializeField]
        private Vector2 m_BorderSize = new Vector2(20, 20);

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

        /// <summary>
        /// The online panel never receives the flags. Only one local panel is rebuilt: if the
        /// selection panel is inactive in the hierarchy, the user-models panel is set up, even if
        /// it is inactive as well.
        /// </summary>
        public void Populate()
        {
            m_ModelSelectPanel.showAllModels = showAllModels;
            m_ModelSelectPanel.showHelicopters = showHelicopters;
            m_ModelSelectPanel.showPlanes = showPlanes;
            m_ModelSelectPanel.showDrones = showDrones;
            m_ModelSelectPanel.showCars = showCars;

            m_MyModelsPanel.showAllModels = showAllModels;
            m_MyModelsPanel.showHelicopters = showHelicopters;
            m_MyModelsPanel.showPlanes = showPlanes;
            m_MyModelsPanel.showDrones = showDrones;
            m_MyModelsPanel.showCars = showCars;

            if (m_ModelSelectPanel.gameObject.activeInHierarchy)
            {
                m_ModelSelectPanel.Setup();
            }
            else
            {
                m_MyModelsPanel.Setup();
            }
        }

        /// <summary>
        /// Resets the filter to all models, which also triggers Populate.
        /// </summary>
        void Setup()
        {
            ClickAllModels();
        }

        void OnBecameVisible()
        {
            Setup();
        }

        void OnEnable()
        {
            // The bundle is loaded before Setup because ModelIcon.SetModelSetup reads thumbnails
            // from it and leaves the image empty when it is not loaded.
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.LoadThumbsModelsBundle();

            Setup();

            // The toggle index comes from which panel is active itself: 0 for selection, 1 for
            // user models, otherwise 2. If m_ModelSelectPanel is unassigned, the toggle is not
            // synced at all.
            if (m_ModelSelectPanel)
            {
                if (m_ModelSelectPanel.gameObject.activeSelf)
                {
                    m_PanelToggleGroup.SetButtonActive(0);
                }
                else if (m_MyModelsPanel.gameObject.activeSelf)
                {
                    m_PanelToggleGroup.SetButtonActive(1);
                }
                else
                {
                    m_PanelToggleGroup.SetButtonActive(2);
                }
            }


            // This is paired with the removal in OnDisable. Without that removal, each re-enable
            // would add another handler and import the item once per handler.
            m_SteamWorkshopBrowser.OnPlayButtonClick += OnItemPlayButtonClick;
        }

        void OnDisable()
        {
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.UnloadThumbsModelsBundle();

            m_SteamWorkshopBrowser.OnPlayButtonClick -= OnItemPlayButtonClick;
        }


        void Awake()
        {
            
        }

        /// <summary>
        /// Maps toggle indices 0, 1 and 2 to the three panels, activating one and deactivating the
        /// other two. Any other index leaves the panels as they are.
        /// </summary>
        public void ClickPanelToggleGroup()
        {
            switch (m_PanelToggleGroup.GetButtonIndex())
            {
                case 0:
                    {
                        m_ModelSelectPanel.gameObject.SetActive(true);
                        m_MyModelsPanel.gameObject.SetActive(false);
                        m_OnlineModelsPanel.gameObject.SetActive(false);
                    }
                    break;
                case 1:
                    {
                        m_ModelSelectPanel.gameObject.SetActive(false);
                        m_MyModelsPanel.gameObject.SetActive(true);
                        m_OnlineModelsPanel.gameObject.SetActive(false);
                    }
                    break;
                case 2:
                    {
                        m_ModelSelectPanel.gameObject.SetActive(false);
                        m_MyModelsPanel.gameObject.SetActive(false);
                        m_OnlineModelsPanel.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        public override void Start()
        {
            // Subscribed once in Start and never removed, unlike the workshop handler, which
            // follows OnEnable and OnDisable.
            m_PanelToggleGroup.buttonToggled += ClickPanelToggleGroup;
        }
        
        public override void Update()
        {
            
        }

        /// <summary>
        /// Shows every model category. Setup also uses this each time the dialog is enabled.
        /// </summary>
        public void ClickAllModels()
        {
            showAllModels = true;
            showHelicopters = false;
            showPlanes = false;
            showDrones = false;
            showCars = false;
            Populate();
        }

        public void ClickHelicopters()
        {
            showAllModels = false;
            showHelicopters = true;
            showPlanes = false;
            showDrones = false;
            showCars = false;
            Populate();
        }

        public void ClickPlanes()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = true;
            showDrones = false;
            showCars = false;
            Populate();
        }

        public void ClickDrones()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = false;
            showDrones = true;
            showCars = false;
            Populate();
        }

        public void ClickCars()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = false;
            showDrones = false;
            showCars = true;
            Populate();
        }

        /// <summary>
        /// Closing goes through UIStateManager rather than deactivating this object directly.
        /// </summary>
        public override void ClickClose()
        {
            UIStateManager uiStateManager = UIStateManager.instance;
            uiStateManager.HideModelHanger();
        }

        /// <summary>
        /// Both select methods do nothing when no model is selected. The name field's current text
        /// is passed on as it is.
        /// </summary>
        public void ClickSelectModelWB()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                LoadingManager loadingManager = LoadingManager.instance;

                ModelSetupData setup = applicationManager.selectedModelData;
                if (setup)
                {
                    loadingManager.SelectReferenceModelAndGoToWB(setup.referenceId, m_ModelNameText.text);
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ClickSelectModel()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                LoadingManager loadingManager = LoadingManager.instance;
                ModelSetupData setup = applicationManager.selectedModelData;
                if (setup)
                {
                    loadingManager.SelectReferenceModelAndGoToScene(setup.referenceId, m_ModelNameText.text);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ClickModelIcon(ModelIcon item)
        {
            try
            {
                // Set the name field.
                ApplicationManager applicationManager = ApplicationManager.instance;
                // Copies the name of the model currently stored in ApplicationManager into the
                // name field. ModelIcon.ClickIcon records that selection before it notifies
                // UIManager.
                if (applicationManager && m_ModelNameText)
                {
                    if (applicationManager.selectedModelData)
                    {
                        m_ModelNameText.text = applicationManager.selectedModelData.modelName;
                    }
                }

                // Both local panels update their highlight, but the online panel is not told.
                m_ModelSelectPanel.ClickModelIcon(item);
                m_MyModelsPanel.ClickModelIcon(item);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Imports every .mxp file directly inside the workshop item's installed folder; subfolders
        /// are not searched. With two such files, both are imported and one success message shows
        /// for five seconds. With none, an error message shows instead.
        /// </summary>
        public void OnItemPlayButtonClick(WorkshopItemEventArgs args)
        {
            try
            {
                string dirPath = args.Item.InstalledLocalFolder;
                string extPattern = ".mxp";
                SearchOption searchOption = SearchOption.TopDirectoryOnly;
                // If the folder is missing or unreadable, GetFiles throws, and the catch below
                // logs the exception without showing any message.
                string[] install_files = Directory.GetFiles(dirPath, "*" + extPattern, searchOption);
                if (install_files.Length > 0)
                {
                    foreach (string filePath in install_files)
                    {
                        ModelManager modelManager = ModelManager.instance;
                        modelManager.ImportModel(filePath);
                    }

                    {
                        UIManager uiManager = UIManager.instance;
                        uiManager.ShowInformation(args.Item.Name + " has been imported to My Models.", 5.0f);
                    }
                }
                else
                {
                    UIManager uiManager = UIManager.instance;
                    uiManager.ShowInformation("Error importing model.", 5.0f);
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
