/*
 * Fills a dialog's scroll area with icons for configured models and handles export, import, delete
 * and selection through plugin events sent by ApplicationManager. PopulateModels runs a fixed
 * query. SetQueryResult matches each row to a ModelSetupData resource by reference id, drops
 * disabled or filtered-out types, and instantiates one icon per remaining row. The five filter
 * Click methods set the show flags and repopulate. Enabling the dialog loads the thumbnail bundle
 * and shows all models, and disabling it unloads the bundle. ClickModelIcon records the icon that
 * export and delete act on, and the static file-browser event delivers import paths.
 */
using System;
using System.Linq;
using System.IO;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;

using weldetro.json;

namespace weldetro
{
    public class MyModels : UIDialog
    {
        /// <summary>
        /// Resolves a query row to its setup asset. The row's "id" and "name" fill the out
        /// parameters. Then each name in modelsSetupData is loaded from Resources under
        /// "data/Model/", and the first asset whose referenceId equals the row's "ref_model_row_id"
        /// is returned. A non-numeric "id" makes int.Parse throw, while a non-numeric reference id
        /// or no match returns null. Every call walks and loads the setup list again from the
        /// start.
        /// </summary>
        private ModelSetupData GetModelSetup(rows row, out int modelId, out string modelName)
        {
            ApplicationManager instance = ApplicationManager.instance;
            string refModelRowIdText = Util.GetFieldValue(row, "ref_model_row_id");
            modelName = Util.GetFieldValue(row, "name");
            string idText = Util.GetFieldValue(row, "id");
            modelId = int.Parse(idText);
            int refModelRowId = 0;
            if (int.TryParse(refModelRowIdText, out refModelRowId))
            {
                string[] modelsSetupData = instance.modelsSetupData;
                foreach (string setupName in modelsSetupData)
                {
                    ModelSetupData modelSetupData = Resources.Load<ModelSetupData>("data/Model/" + setupName);
                    if (modelSetupData)
                    {
                        if (refModelRowId == modelSetupData.referenceId)
                        {
                            return modelSetupData;
                        }
                    }
                }
            }
            return null;
        }
    
        /// <summary>
        /// Rebuilds the list from scratch. Without an item prefab or a SceneryManager instance it
        /// returns before clearing, so the old icons stay.
        /// </summary>
        public void SetQueryResult(query query)
        {
            ApplicationManager instance = ApplicationManager.instance;
            if (!m_ItemPrefab)
            {
                return;
            }
            Vector2 itemSize = Vector2.zero;
            RectTransform itemPrefabRect = m_ItemPrefab.GetComponent<RectTransform>();
            if (itemPrefabRect)
            {
                itemSize = itemPrefabRect.sizeDelta;
            }
            SceneryManager sceneryManager = SceneryManager.instance;
            if (!sceneryManager)
            {
                return;
            }
            Util.DestroyAllChildren(m_ScrollContent);
            string[] modelsSetupData = instance.modelsSetupData;
            int modelId = 0;
            string modelName = string.Empty;
            int itemCount = 0;
            foreach (rows row in query.rows)
            {
                ModelSetupData modelSetup = GetModelSetup(row, out modelId, out modelName);
                if (!modelSetup)
                {
                    continue;
                }
                if (!modelSetup.isEnabled)
                {
                    continue;
                }
                // With showAllModels off, the first set flag in the order helicopters, planes,
                // drones, cars decides the one type kept. If none of them is set, every enabled
                // model passes.
                if (!showAllModels)
                {
                    if (showHelicopters)
                    {
                        if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                        {
                            continue;
                        }
                    }
                    else if (showPlanes)
                    {
                        if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_PLANE)
                        {
                            continue;
                        }
                    }
                    else if (showDrones)
                    {
                        if (modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                        {
                            continue;
                        }
                    }
                    else if (showCars && modelSetup.modelType != Model.ModelType.E_MODEL_TYPE_CAR)
                    {
                        continue;
                    }
                }
                GameObject item = Instantiate(m_ItemPrefab);
                if (item)
                {
                    // worldPositionStays is false, so the item keeps its prefab layout inside the
                    // content rather than its world position.
                    item.transform.SetParent(m_ScrollContent.transform, false);
                    ModelIcon modelIcon = item.GetComponent<ModelIcon>();
                    if (modelIcon)
                    {
                        // The icon receives the asset, the row name and the configured-model id.
                        // That id is what ClickModelIcon compares and what export and delete send.
                        modelIcon.isModelHanger = false;
                        modelIcon.SetModelSetup(modelSetup);
                        modelIcon.SetModelName(modelName);
                        modelIcon.configModelId = modelId;
                    }
                    RectTransform itemRect = item.GetComponent<RectTransform>();
                    if (itemRect)
                    {
                        itemRect.transform.SetParent(m_ScrollContent.transform, false);
                    }
                }
                // Counts every row that passed the filters, even when instantiation returned
                // nothing.
                itemCount++;
            }
            if (m_ScrollContent)
            {
                RectTransform contentRect = m_ScrollContent.GetComponent<RectTransform>();
                if (contentRect)
                {
                    Vector2 sizeDelta = contentRect.sizeDelta;
                    // Content height uses float division, so a partial row adds fractional height,
                    // plus one spare row. For example, 12 items at 5 per row with a 160-high
                    // prefab give (12 / 5 + 1) * (160 + 40) = 3.4 * 200 = 680.
                    sizeDelta.y = ((float)itemCount / (float)m_numItemsWidth + 1f) * (itemSize.y + 40f);
                    contentRect.sizeDelta = sizeDelta;
                }
            }
        }
    
        /// <summary>
        /// Queries configured_models for rows whose parent_id is one of three fixed values and
        /// rebuilds the icons from the result.
        /// </summary>
        public void PopulateModels()
        {
            ApplicationManager instance = ApplicationManager.instance;
            string strQuery = "select * from configured_models where parent_id = '217' or parent_id = '220'or parent_id = '2666';";
            query query = instance.ExecuteQuery(strQuery);
            SetQueryResult(query);
        }
    
        /// <summary>
        /// Resets the filter to all model types, so the list appears unfiltered each time the
        /// dialog is enabled or becomes visible.
        /// </summary>
        private void Setup()
        {
            ClickAllModels();
        }
    
        private void OnBecameVisible()
        {
            Setup();
        }
    
        /// <summary>
        /// The thumbnail bundle is loaded before Setup builds the icons and is unloaded again in
        /// OnDisable, so each enable pairs with one unload.
        /// </summary>
        private void OnEnable()
        {
            LoadingManager instance = LoadingManager.instance;
            instance.LoadThumbsModelsBundle();
            Setup();
        }
    
        private void OnDisable()
        {
            LoadingManager instance = LoadingManager.instance;
            instance.UnloadThumbsModelsBundle();
        }

        private void Awake()
        {
        }
    
        public override void Start()
        {
            base.Start();
            // submitClicked is static and can fire for any listener. OnDestroy removes this
            // handler with an equal delegate (same target and method), and ClickFileDialogSubmit
            // checks visibility because the event can arrive while this dialog is hidden.
            FileBrowserDialog.submitClicked += new UnityAction<string>(this.ClickFileDialogSubmit);
        }
    
        public override void OnDestroy()
        {
            FileBrowserDialog.submitClicked -= new UnityAction<string>(this.ClickFileDialogSubmit);
        }

        public override void Update()
        {
        }
    
        /// <summary>
        /// When true, SetQueryResult ignores the four type flags.
        /// </summary>
        public bool showAllModels
        {
            get
            {
                return this.m_ShowAllModels;
            }
            set
            {
                this.m_ShowAllModels = value;
            }
        }
    
        public bool showHelicopters
        {
            get
            {
                return this.m_ShowHelicopters;
            }
            set
            {
                this.m_ShowHelicopters = value;
            }
        }
    
        public bool showPlanes
        {
            get
            {
                return this.m_ShowPlanes;
            }
            set
            {
                this.m_ShowPlanes = value;
            }
        }
    
        public bool showDrones
        {
            get
            {
                return this.m_ShowDrones;
            }
            set
            {
                this.m_ShowDrones = value;
            }
        }
    
        public bool showCars
        {
            get
            {
                return this.m_ShowCars;
            }
            set
            {
                this.m_ShowCars = value;
            }
        }
    
        /// <summary>
        /// Each filter button sets exactly one flag true and the others false, then runs the query
        /// again.
        /// </summary>
        public void ClickAllModels()
        {
            showAllModels = true;
            showHelicopters = false;
            showPlanes = false;
            showDrones = false;
            showCars = false;
            PopulateModels();
        }
    
        public void ClickHelicopters()
        {
            showAllModels = false;
            showHelicopters = true;
            showPlanes = false;
            showDrones = false;
            showCars = false;
            PopulateModels();
        }
    
        public void ClickPlanes()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = true;
            showDrones = false;
            showCars = false;
            PopulateModels();
        }
    
        public void ClickDrones()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = false;
            showDrones = true;
            showCars = false;
            PopulateModels();
        }
    
        public void ClickCars()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = false;
            showDrones = false;
            showCars = true;
            PopulateModels();
        }
    
        public override void ClickClose()
        {
            UIStateManager.instance.HideMyModels();
        }

        /// <summary>
        /// Opens the file browser in the Exports folder under the documents path, filtered to .mxp
        /// files. The chosen path comes back through ClickFileDialogSubmit. Any exception is
        /// logged.
        /// </summary>
        public void ClickImport()
        {
            try
            {
                ApplicationManager instance = ApplicationManager.instance;
                string startDirectory = instance.pathData.mydocumentsPath + "/Exports/";
                UIStateManager uiStateManager = UIStateManager.instance;
                if (uiStateManager)
                {
                    uiStateManager.ShowFileOpenDialog(startDirectory, "*.mxp");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Sends the current icon's config id as the export argument, or an empty string when no
        /// icon has been chosen. The confirmation message shows for 3 seconds whether or not an
        /// ApplicationManager instance exists.
        /// </summary>
        public void ClickExport()
        {
            ApplicationManager instance = ApplicationManager.instance;
            if (instance)
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = ((!(m_CurrentModel == null)) ? m_CurrentModel.configModelId.ToString() : string.Empty);
                instance.SendPluginEvent("modelExport", pluginEvent);
            }
            UIManager.instance.ShowInformation("Model Exported.", 3f);
        }

        /// <summary>
        /// Sends the delete event for the current icon, or an empty id when none is chosen, and
        /// then requeries straight away to rebuild the list.
        /// </summary>
        public void ClickDelete()
        {
            ApplicationManager instance = ApplicationManager.instance;
            if (instance)
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = ((!(m_CurrentModel == null)) ? m_CurrentModel.configModelId.ToString() : string.Empty);
                instance.SendPluginEvent("modelDelete", pluginEvent);
            }
            PopulateModels();
        }

        /// <summary>
        /// Selection uses ApplicationManager's selectedModelId and selectedModelData, not
        /// m_CurrentModel. The dialog is hidden and the loading screen shown first, even when no
        /// model data is selected and so no event is sent.
        /// </summary>
        public void ClickSelectModel()
        {
            UIManager instance = UIManager.instance;
            if (instance)
            {
                this.dialog.Hide();
                instance.ShowLoadingScreen();
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager)
                {
                    ModelSetupData selectedModelData = applicationManager.selectedModelData;
                    if (selectedModelData)
                    {
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = applicationManager.selectedModelId.ToString();
                        applicationManager.SendPluginEvent("selectModel", pluginEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Remembers the icon for export and delete. Delete is disabled when the icon's config id
        /// equals userModelReferenceId, so that model cannot be deleted from this dialog.
        /// </summary>
        public void ClickModelIcon(ModelIcon item)
        {
            this.m_CurrentModel = item;
            ApplicationManager instance = ApplicationManager.instance;
            if (instance)
            {
                if (instance.userModelReferenceId == this.m_CurrentModel.configModelId)
                {
                    this.m_DeleteButton.interactable = false;
                }
                else
                {
                    this.m_DeleteButton.interactable = true;
                }
            }
        }

        /// <summary>
        /// Acts only while this dialog is visible and the path contains ".mxp". Backslashes become
        /// forward slashes, and arg2 is the file name with ".mxp" removed: "D:\Exports\Heli.mxp"
        /// gives arg1 "D:/Exports/Heli.mxp" and arg2 "Heli". The list is requeried right after the
        /// event is sent.
        /// </summary>
        public void ClickFileDialogSubmit(string filePath)
        {
            if (!dialog.visible)
            {
                return;
            }
            if (filePath.Contains(".mxp"))
            {
                ApplicationManager instance = ApplicationManager.instance;
                if (instance)
                {
                    PluginEvent pluginEvent = new PluginEvent();
                    filePath = filePath.Replace("\\", "/");
                    pluginEvent.arg1 = filePath;
                    string fileName = Path.GetFileName(filePath);
                    string modelName = fileName.Replace(".mxp", string.Empty);
                    pluginEvent.arg2 = modelName;
                    instance.SendPluginEvent("modelImport", pluginEvent);
                    PopulateModels();
                }
            }
        }

        [SerializeField]
        private bool m_ShowAllModels;

        [SerializeField]
        private bool m_ShowHelicopters;

        [SerializeField]
        private bool m_ShowPlanes;

        [SerializeField]
        private bool m_ShowDrones;

        [SerializeField]
        private bool m_ShowCars;

        [SerializeField]
        private GameObject m_ItemPrefab;

        [SerializeField]
        private GameObject m_ScrollContent;

        [SerializeField]
        private GameObject m_ScenerySelectPanel;

        [SerializeField]
        private GameObject m_RaceSelectPanel;

        /// <summary>
        /// Items per row, which SetQueryResult uses to work out the content height.
        /// </summary>
        [SerializeField]
        private int m_numItemsWidth = 5;

        [SerializeField]
        private Vector2 m_BorderSize = new Vector2(20f, 20f);

        [SerializeField]
        private InputField m_ModelNameText;

        /// <summary>
        /// Set by ClickModelIcon or in the inspector. While it is null, export and delete send an
        /// empty id.
        /// </summary>
        [SerializeField]
        private ModelIcon m_CurrentModel;

        [SerializeField]
        private Button m_DeleteButton;
    }
}
