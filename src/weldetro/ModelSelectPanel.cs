/*
 * Builds the model-hangar grid from the application manager's list of model setup names. Each
 * entry is loaded from Resources under "data/Model/". An entry is skipped if it fails to load, if
 * it is disabled (unless enableAll is set), or if it does not match the active category filter.
 * Each category click handler sets one of five filter flags, clears the rest and rebuilds the
 * grid. Setup rebuilds the grid and deselects the icons, and it runs on enable and on becoming
 * visible. Clicking an icon copies the selected model's name into the editable name field. The
 * select button sends an "addModel" plugin event with the model's reference id and the typed name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ModelSelectPanel : ModelHangerPanel
    {

        [SerializeField]
        GameObject m_ItemPrefab;

        [SerializeField]
        GameObject m_ScrollContent;

        /// <summary>
        /// Default column count. It is replaced by the GridLayoutGroup's constraintCount when the
        /// scroll content has one, and it is the divisor in the content-height calculation.
        /// </summary>
        [SerializeField]
        int m_numItemsWidth = 5;

        [SerializeField]
        InputField m_ModelNameText = null;

        public int numItemsWidth
        {
            get => m_numItemsWidth;
            set => m_numItemsWidth = value;
        }

        [SerializeField]
        Vector2 m_BorderSize = new Vector2(20, 20);

        public void PopulateSceneries()
        {

            // The icon list is cleared before the early returns. If the prefab or scenery manager
            // is missing, the list is left empty and Setup's deselect loop does nothing.
            m_ModelIcons.Clear();

            ApplicationManager appManager = ApplicationManager.instance;

            // This returns before the old children are destroyed, so whatever icons were already
            // in the scroll content stay on screen.
            if (!m_ItemPrefab)
                return;

            // get the item prefab size
            Vector2 v2ItemSize = Vector2.zero;
            // Without a RectTransform on the prefab the item size stays zero, and the height
            // calculation then uses only the 40-unit spacing per row.
            RectTransform itemRect = m_ItemPrefab.GetComponent<RectTransform>();
            if (itemRect)
            {
                v2ItemSize = itemRect.sizeDelta;
            }

            SceneryManager sceneManager = SceneryManager.instance;

            // The scenery manager is only tested for presence. When it is absent, the grid is left
            // untouched.
            if (sceneManager == null)
                return;

            // remove all children
            Util.DestroyAllChildren(m_ScrollContent);

            // Each entry is a resource name relative to "data/Model/".
            string[] modelArray = appManager.modelsSetupData;

            // find the number of items wide the grid scroll contains
            if (m_ScrollContent)
            {
                GridLayoutGroup gridLayout = m_ScrollContent.GetComponent<GridLayoutGroup>();
                if (gridLayout)
                {
                    // Using the grid's own column count keeps the height calculation in step with
                    // how the layout actually wraps.
                    numItemsWidth = gridLayout.constraintCount;
                }
            }


            int numItems = 0;

            // for each model
            foreach (string modelSetupDataPath in modelArray)
            {
                // Resources.Load yields null for a missing asset or one of another type. Such
                // names are skipped and not counted.
                ModelSetupData modelSetupData = Resources.Load<ModelSetupData>("data/Model/" + modelSetupDataPath);

                if (!modelSetupData)
                    continue;

                // dont bother adding model as it is disabled
                if (!enableAll && !modelSetupData.isEnabled)
                    continue;

                // Only the first set flag, checked in the order helicopters, planes, drones, cars,
                // filters the list. If showAllModels is false and none of the four is set, every
                // enabled model passes.
                if (!showAllModels)
                {
                    if (showHelicopters)
                    {
                        if (modelSetupData.modelType != Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                            continue; // skip over
                    }
                    else if (showPlanes)
                    {
                        if (modelSetupData.modelType != Model.ModelType.E_MODEL_TYPE_PLANE)
                            continue; // skip over
                    }
                    else if (showDrones)
                    {
                        if (modelSetupData.modelType != Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                            continue; // skip over
                    }
                    else if (showCars)
                    {
                        if (modelSetupData.modelType != Model.ModelType.E_MODEL_TYPE_CAR)
                            continue; // skip over
                    }

                }

                GameObject modelIconObj = GameObject.Instantiate(m_ItemPrefab);
                if (modelIconObj)
                {
                    // worldPositionStays false keeps the prefab's local layout values under the
                    // grid instead of preserving its world position.
                    modelIconObj.transform.SetParent(m_ScrollContent.transform, false);

                    ModelIcon modelIcon = modelIconObj.GetComponent<ModelIcon>();
                    if (modelIcon)
                    {
                        modelIcon.isModelHanger = true;
                        modelIcon.SetModelSetup(modelSetupData);
                    }

                    // The list holds the icons in creation order, and Setup walks it to deselect
                    // them.
                    m_ModelIcons.Add(modelIcon);

                    RectTransform rt = modelIconObj.GetComponent<RectTransform>();
                    if (rt)
                    {
                        rt.transform.SetParent(m_ScrollContent.transform, false);
                    }


                }

                // The count includes every model that passed the filters, which drives the height
                // below.
                numItems++;
            }

            // update height of scroll rect
            if (m_ScrollContent)
            {
                RectTransform contentRect = m_ScrollContent.GetComponent<RectTransform>();
                if (contentRect)
                {
                    Vector2 v = contentRect.sizeDelta;
                    // The division is in floats, and one spare row is added. For example, 12
                    // items, 5 columns and an item height of 100 give (12/5 + 1) * (100 + 40) =
                    // 3.4 * 140 = 476.
                    v.y = ((numItems / (float)m_numItemsWidth) + 1) * (v2ItemSize.y + 40);

                    contentRect.sizeDelta = v;
                }
            }

        }

        // object created, called when opening object
        public override void Setup()
        {
            // Rebuilding first and then deselecting every new icon means the panel never opens
            // with an icon shown as selected.
            PopulateSceneries();

            foreach (ModelIcon modelIcon in m_ModelIcons)
            {
                modelIcon.Deselect();
            }


        }

        void OnBecameVisible()
        {
            // Both OnBecameVisible and OnEnable call Setup, so the grid can be rebuilt more than
            // once when the panel appears.
            Setup();
        }

        // object created, called when opening object
        void OnEnable()
        {
            Setup();
        }

        // called on closing object
        void OnDisable()
        {


        }

        void Awake()
        {
        }

        public void ClickPanelToggleGroup()
        {
        }



        // Use this for initialization
        override public void Start()
        {

        }

        // Update is called once per frame
        override public void Update()
        {

            // update the base classs
            base.Update();
        }

        /// <summary>
        /// This and the four handlers below set exactly one of the five flags and rebuild at once,
        /// so the filter chain above sees a single active category.
        /// </summary>
        public void ClickAllModels()
        {
            showAllModels = true;
            showHelicopters = false;
            showPlanes = false;
            showDrones = false;
            showCars = false;

            PopulateSceneries();
        }

        public void ClickHelicopters()
        {
            showAllModels = false;
            showHelicopters = true;
            showPlanes = false;
            showDrones = false;
            showCars = false;

            PopulateSceneries();
        }

        public void ClickPlanes()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = true;
            showDrones = false;
            showCars = false;

            PopulateSceneries();
        }

        public void ClickDrones()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = false;
            showDrones = true;
            showCars = false;

            PopulateSceneries();
        }

        public void ClickCars()
        {
            showAllModels = false;
            showHelicopters = false;
            showPlanes = false;
            showDrones = false;
            showCars = true;

            PopulateSceneries();
        }

        public void ClickSelectModel()
        {
            // The loading screen is shown whenever the UI manager exists, even when no model is
            // selected and no event is sent.
            UIManager uiManager = UIManager.instance;
            if (uiManager)
            {
                // just show loading screen to cover up models being dropped
                uiManager.ShowLoadingScreen();

                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager)
                {
                    ModelSetupData modelSetupData = appManager.selectedModelData;
                    if (modelSetupData)
                    {
                        // arg1 carries the model's reference id as text. arg2 carries the name
                        // field's contents, which the user may have edited after ClickModelIcon
                        // pre-filled it.
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = modelSetupData.referenceId.ToString();
                        pluginEvent.arg2 = m_ModelNameText.text;
                        appManager.SendPluginEvent("addModel", pluginEvent);

                    }
                }

            }
        }


        override public void ClickModelIcon(ModelIcon item)
        {
            // Exceptions are logged and swallowed, so a failure in the base selection logic does
            // not propagate out of the UI click.
            try
            {
                // call the default clicked item
                base.ClickModelIcon(item);

                ApplicationManager appManager = ApplicationManager.instance;

                if (appManager)
                {
                    if (m_ModelNameText)
                    {

                        if (appManager.selectedModelData)
                        {
                            // This overwrites any name the user had already typed.
                            m_ModelNameText.text = appManager.selectedModelData.modelName;
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

        }

    }
}
