/*
 * Builds a Unity UI dialog that lists the parts of the currently loaded model as items with labels
 * and thumbnails. On enable, on becoming visible and on a work-bench scene load, UpdateConig reads
 * the current model's name and parts through ApplicationManager.ExecuteQuery. It groups the
 * attribute rows into one configured_model_component_data per part, sorts them, and passes the
 * list to SetupFromConfiguredModelData, which destroys the old items and instantiates one prefab
 * per shown part. Each frame, Update tracks the avatar's model type to show the matching model
 * panel, and polls the virtual transmitter dialog to keep its toggles in step. Other handlers
 * apply hue presets from per-vehicle toggle groups, toggle the virtual transmitter or skeleton
 * view, swap panels, and send plugin events for fly and reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.IO;
using Sirenix.OdinInspector;
using weldetro.json;

namespace weldetro
{
	/// <summary>
	/// Derives from UIDialog and overrides its Update, OnDestroy and OnScriptsReloaded. The
	/// Inspector references below should be assigned, because the panel handlers use them without
	/// null checks.
	/// </summary>
	public class ComponentSelector : UIDialog
	{
        /// <summary>
        /// Update copies this from the avatar each frame, and only panels in m_ModelPanels whose
        /// modelType equals it stay active. It starts as unknown, so until an avatar exists only
        /// panels of the unknown type show.
        /// </summary>
        [SerializeField]
        protected Model.ModelType m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;
        /// <summary>
        /// There is one toggle group per vehicle type. SetupCallbacks hooks each group to a handler
        /// that passes the group's selected button index to ModelHue.SetupHuePreset. Groups left
        /// unassigned are skipped.
        /// </summary>
        [SerializeField]
        protected ToggleButtonGroup m_HelicopterToggleGroup;
		[SerializeField]
        protected ToggleButtonGroup m_PlaneToggleGroup;
		[SerializeField]
        protected ToggleButtonGroup m_CarToggleGroup;
		[SerializeField]
        protected ToggleButtonGroup m_DroneToggleGroup;
		[SerializeField]
        protected ToggleButtonGroup m_TruckToggleGroup;
		[SerializeField]
		protected GameObject m_MainPanel;
		[SerializeField]
        protected GameObject m_UploadPanel;
		[SerializeField]
        protected GameObject m_ShowButton;
		[SerializeField]
        protected GameObject m_ScrollContent;
        [SerializeField]
        protected GameObject m_ComponentItemPrefab;
        [SerializeField]
        protected Text m_ModelText;
        /// <summary>
        /// These toggles are all set together to mirror the virtual transmitter dialog's
        /// visibility, both by Update's poll and by SceneWasLoaded's reset.
        /// </summary>
        [SerializeField]
        protected Toggle[] m_VirtualTxToggles;
        /// <summary>
        /// Holds the last known visibility of the virtual transmitter. Update compares the dialog's
        /// actual visibility with it and rewrites the toggles only when they differ.
        /// </summary>
        [SerializeField]
        protected bool m_IsVirtualTxToggled;
        [SerializeField]
        protected List<ComponentSelectorModelPanel> m_ModelPanels = new List<ComponentSelectorModelPanel>();

        public List<ComponentSelectorModelPanel> modelPanels
        {
            get 
            {
                return m_ModelPanels;
            }
            set
            {
                m_ModelPanels = value;
            }
        }

        [SerializeField]
        protected List<UnityEngine.GameObject> m_ComponentItems = new List<UnityEngine.GameObject>();
        /// <summary>
        /// Holds the item components from the last SetupFromConfiguredModelData call; each rebuild
        /// clears and refills it.
        /// </summary>
        [SerializeField]
        protected List<ModelComponentItem> m_ModelComponentItems = new List<ModelComponentItem>();

        /// <summary>
        /// Guard for ToggleShowVirtualTx. Update sets it to false while writing Toggle.isOn, so if
        /// that write raises toggle callbacks that reach ToggleShowVirtualTx, they do nothing.
        /// </summary>
        [SerializeField]
        protected bool m_TriggerToggleEvent = true;

        /// <summary>
        /// Time.time after which Update next polls the virtual transmitter dialog. Each poll and
        /// each ToggleShowVirtualTx moves it forward by m_nextVtxClosedInterval: with the default
        /// interval of 1, a poll at time 10.2 sets the next one at 11.2.
        /// </summary>
        [SerializeField]
        protected float m_nextVtxClosedTime = 0.0f;
        [SerializeField]
        protected float m_nextVtxClosedInterval = 1.0f;

        [SerializeField]
        protected float m_nextSelectorUpdate = 0.0f;

        /// <summary>
        /// Handler for ApplicationManager.sceneReady. Only in the work-bench state does it clear
        /// the virtual transmitter flag, switch every toggle off and rebuild the list; other states
        /// leave everything unchanged. Exceptions are logged, not rethrown.
        /// </summary>
        protected void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app && app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    m_IsVirtualTxToggled = false;

                    if (m_VirtualTxToggles != null)
                    {
                        foreach (Toggle tgl in m_VirtualTxToggles)
                        {
                            if (tgl)
                            {
                                tgl.isOn = false;
                            }
                        }
                    }

                    UpdateConig();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Applies hue preset iPreset to the ModelHue on the model controller's object. A missing
        /// manager, controller or component throws inside the try and is only logged, so in that
        /// case the preset is not applied.
        /// </summary>
        protected void OnHuePreset(int iPreset)
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;

                ModelController controller = app.modelController;

                ModelHue hue = controller.gameObject.GetComponent<ModelHue>();
                hue.SetupHuePreset(iPreset);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Uses the index of the helicopter group's selected button as the preset number. The four
        /// handlers below do the same for their own groups.
        /// </summary>
        protected void OnHeliHuePreset()
        {
            try
            {
                int btnIdx = m_HelicopterToggleGroup.GetButtonIndex();
                OnHuePreset(btnIdx);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void OnPlaneHuePreset()
        {
            try
            {
                int btnIdx = m_PlaneToggleGroup.GetButtonIndex();
                OnHuePreset(btnIdx);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void OnCarHuePreset()
        {
            try
            {
                int btnIdx = m_CarToggleGroup.GetButtonIndex();
                OnHuePreset(btnIdx);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void OnDroneHuePreset()
        {
            try
            {
                int btnIdx = m_DroneToggleGroup.GetButtonIndex();
                OnHuePreset(btnIdx);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void OnTruckHuePreset()
        {
            try
            {
                int btnIdx = m_TruckToggleGroup.GetButtonIndex();
                OnHuePreset(btnIdx);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Subscribes to the scene-ready event and to each assigned toggle group. It is called from
        /// Awake and again from OnScriptsReloaded, and OnDestroy removes only the scene-ready
        /// handler.
        /// </summary>
        protected void SetupCallbacks()
        {
            try
            {
                ApplicationManager.sceneReady += SceneWasLoaded;

                if (m_HelicopterToggleGroup)
                {
                    m_HelicopterToggleGroup.buttonToggled += OnHeliHuePreset;
                }

                if (m_PlaneToggleGroup)
                {
                    m_PlaneToggleGroup.buttonToggled += OnPlaneHuePreset;
                }

                if (m_CarToggleGroup)
                {
                    m_CarToggleGroup.buttonToggled += OnCarHuePreset;
                }

                if (m_DroneToggleGroup)
                {
                    m_DroneToggleGroup.buttonToggled += OnDroneHuePreset;
                }

                if (m_TruckToggleGroup)
                {
                    m_TruckToggleGroup.buttonToggled += OnTruckHuePreset;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void Awake()
        {
            SetupCallbacks();
        }

        /// <summary>
        /// Unsubscribes from the static sceneReady event, so the event no longer calls into this
        /// destroyed dialog.
        /// </summary>
        public override void OnDestroy()
        {
            ApplicationManager.sceneReady -= SceneWasLoaded;
        }

        /// <summary>
        /// Deactivates ui only when it exists and is active in the hierarchy; a null reference is
        /// ignored.
        /// </summary>
        protected void HideUI(GameObject ui)
        {
            if (ui)
            {
                if (ui.activeInHierarchy)
                {
                    ui.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Activates ui only when it is not active in the hierarchy. An object under an inactive
        /// parent still gets SetActive(true), but stays hidden until the parent is shown.
        /// </summary>
        protected void ShowUI(GameObject ui)
        {
            if (ui)
            {
                if (!ui.activeInHierarchy)
                {
                    ui.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Does nothing unless a UIManager exists. Otherwise it tracks the model type, polls the
        /// virtual transmitter about once per interval, then shows the model panel for the current
        /// type. With no ApplicationManager or avatar, the previous model type is kept.
        /// </summary>
        public override void Update()
        {
            ApplicationManager app = ApplicationManager.instance;
            UIManager uiMgr = UIManager.instance;
            if (uiMgr)
            {
                if (app)
                {
                    ModelController controller = app.modelController;
                    if (controller)
                    {
                        Model avatar = controller.modelAvatar;
                        if (avatar)
                        {
                            m_ModelType = avatar.modelType;
                        }
                    }
                }

                // Throttles the poll, so the dialog is looked up by name at most once per
                // m_nextVtxClosedInterval seconds rather than every frame.
                if (m_nextVtxClosedTime < Time.time)
                {
                    bool bVirtualTx = false;
                    if (uiMgr)
                    {
                        // If no dialog named virtual_transmitter is found, it is treated as
                        // hidden.
                        Dialog virtualTransmitterHtmlDialog = uiMgr.GetHtmlDialog("virtual_transmitter");
                        if (virtualTransmitterHtmlDialog)
                        {
                            bVirtualTx = virtualTransmitterHtmlDialog.visible;
                        }
                    }

                    if (bVirtualTx != m_IsVirtualTxToggled)
                    {
                        // Setting isOn can raise toggle events. Clearing the guard first means
                        // only the displayed toggle state changes; the guard is restored after the
                        // loop.
                        m_TriggerToggleEvent = false;

                        if (m_VirtualTxToggles != null)
                        {
                            foreach (Toggle tgl in m_VirtualTxToggles)
                            {
                                tgl.isOn = bVirtualTx;
                            }
                        }

                        m_IsVirtualTxToggled = bVirtualTx;

                        m_TriggerToggleEvent = true;
                    }

                    m_nextVtxClosedTime = Time.time + m_nextVtxClosedInterval;
                }

                // Panels whose modelType matches become active and all others become inactive. The
                // activeSelf checks skip SetActive when a panel is already in the right state. If
                // several panels share the type, all of them show; if none match, all are hidden.
                foreach (ComponentSelectorModelPanel panel in modelPanels)
                {
                    if (panel.modelType == m_ModelType)
                    {
                        if (!panel.gameObject.activeSelf)
                        {
                            panel.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (panel.gameObject.activeSelf)
                        {
                            panel.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        private void SetupComponents()
        {
        }

        private void DummySetupComponents()
        {
        }

        /// <summary>
        /// Parses dataStr as JSON into configured_model_data with JsonUtility, then sorts its
        /// components by configType.
        /// </summary>
        public void SetupFromConfiguredModelDataString(string dataStr)
        {
            configured_model_data d = UnityEngine.JsonUtility.FromJson<configured_model_data>(dataStr);
            d.configuredComponents.Sort(delegate(configured_model_component_data a, configured_model_component_data b)
            {
                return a.configType.CompareTo(b.configType);
            });
        }

        /// <summary>
        /// Rebuilds the item list from data: clears the old items, sizes the scroll content, then
        /// instantiates one prefab per part that passes the filters and fills in its ids, label and
        /// thumbnail. It needs both the prefab and the scroll content; if either is missing it logs
        /// an error and leaves the existing items alone. Thumbnails come from the components asset
        /// bundle that OnEnable loads.
        /// </summary>
        public void SetupFromConfiguredModelData(configured_model_data data)
        {
            ApplicationManager app = ApplicationManager.instance;
            LoadingManager loadingMgr = LoadingManager.instance;

            if (!m_ComponentItemPrefab)
            {
                Debug.LogError("No ComponentItem prefab set.");
                return;
            }

            if (!m_ScrollContent)
            {
                Debug.LogError("No ScrollContent prefab set.");
                return;
            }

            // Old items are dropped from the list and their objects destroyed before building, so
            // repeated calls do not stack duplicates.
            m_ModelComponentItems.Clear();

            Util.DestroyAllChildren(m_ScrollContent);

            Vector2 componentItemSize = Vector2.zero;
            RectTransform componentItemRT = m_ComponentItemPrefab.GetComponent<RectTransform>();
            if (componentItemRT)
            {
                componentItemSize = componentItemRT.sizeDelta;
            }

            // The first pass counts parts that have at least one of label, image or configType, to
            // give the content an initial height.
            int numComponents = 0;
            foreach (configured_model_component_data d in data.configuredComponents)
            {
                if (string.IsNullOrEmpty(d.label) 
                    && string.IsNullOrEmpty(d.image) 
                    && string.IsNullOrEmpty(d.configType))
                {
                    continue;
                }

                numComponents++;
            }

            Vector2 scrollContentSize = Vector2.zero;
            RectTransform scrollContentRT = m_ScrollContent.GetComponent<RectTransform>();
            if (scrollContentRT)
            {
                scrollContentSize = scrollContentRT.sizeDelta;
                // Allows one extra slot plus 20 units of spacing per item: with 4 counted parts
                // and a prefab height of 180 the height is (4+1)*(180+20) = 1000. The height set
                // after the main loop replaces this value.
                scrollContentSize.y = (numComponents + 1) * (componentItemSize.y + 20);
                scrollContentRT.sizeDelta = scrollContentSize;
            }
            
            int count = 0;

            foreach (configured_model_component_data d in data.configuredComponents)
            {
               
                if (string.IsNullOrEmpty(d.label)
                        && string.IsNullOrEmpty(d.image)
                        && string.IsNullOrEmpty(d.configType))
                {
                    continue;
                }

                //unhook wb weight and WB servo horn for now
				if (d.configType == "WBweight") {
					continue;
				}

				if (d.configType == "WBservohorn") {
					continue;
				}

                // When the label or image is missing, fills it from the attribs rows whose
                // configured_model_id is the part's referenceId. A row titled Label sets the label
                // and one titled Image sets the image as a bare file name. If several rows match,
                // the last one wins.
                if (string.IsNullOrEmpty(d.label) || string.IsNullOrEmpty(d.image))
                {
                    string query = "select * from attribs where configured_model_id = '" + d.referenceId + "'";
                    weldetro.json.query response = app.ExecuteQuery(query);
                    foreach (rows r in response.rows)
                    {
                        string title = Util.GetFieldValue(r, "title");
                        string val = Util.GetFieldValue(r, "value");
                        if (title == "Label")
                        {
                            d.label = val;
                        }
                        else if (title == "Image")
                        {
                            d.image = Path.GetFileNameWithoutExtension(val);
                        }
                    }
                    
                }

				//welcome to hardcodeopolis
				if (
					d.configType == "WBMotorMount"
					||
					d.configType == "WBweight"
					||
					d.configType == "WBWeight"
					||
					d.configType == "WBdampeners"
					||
					d.configType == "WBDampeners"
				) {
				} else {
					//more hardcodeopolis
					if (string.IsNullOrEmpty(d.label) && string.IsNullOrEmpty(d.image)) {
						// Other types that still have neither a label nor an image are dropped.
						// The motor mount, weight and dampener types listed above are kept even
						// when blank, because their label and thumbnail are set from configType
						// below.
						continue;
					}
				}

                GameObject componentItem = GameObject.Instantiate(m_ComponentItemPrefab);
                if (componentItem)
                {
                    RectTransform componentItemRectXfrom = componentItem.GetComponent<RectTransform>();
                    if (componentItemRectXfrom)
                    {
                        // Passing worldPositionStays as false keeps the prefab's local layout
                        // values under the scroll content, rather than preserving its world
                        // position.
                        componentItemRectXfrom.transform.SetParent(m_ScrollContent.transform, false);
                    }

                    // An item without a ModelComponentItem still counts towards the final height,
                    // but gets no data and is not added to the list.
                    ModelComponentItem mci = componentItem.GetComponent<ModelComponentItem>();
                    if (mci)
                    {
                        m_ModelComponentItems.Add(mci);

                        mci.componentId = d.id;
                        mci.componentReferenceId = d.referenceId;
                        mci.hashName = d.hashName;
                        // The label from data is the default; the switch below replaces it for
                        // some configTypes.
                        mci.text.text = d.label;
                        mci.objectName = d.objectName;
                        mci.componentType = (ModelComponent.EModelComponentType)d.componentType;

						
						switch (d.configType) {
							case "WBdampeners": //dampeners gets labeled differently depending on model, you cant trust it
								mci.text.text = "Dampeners";
								break;
							case "WBMotorMount": //motormount gets labeled differently depending on model
								mci.text.text = "Motor Mount";
								break;
							case "wbdronemotor":
							case "WBdronemotor":
                                // Drone motors and props get the channel from the referenced row
                                // as a prefix, so channel 2 with label Motor shows as 2: Motor. If
                                // no returned row has a channel, the plain label stays.
                                string query = "select * from refdb.configured_models where id = " + d.referenceId;
                                weldetro.json.query response = app.ExecuteQuery(query);
                                foreach (rows r in response.rows)
                                {
                                    string channel = Util.GetFieldValue(r, "channel");                                
                                    if (!string.IsNullOrEmpty(channel))
                                    {
                                        mci.text.text = channel + ": " + d.label;
                                    }
                                }
								
								break;
							case "wbdroneprop":
							case "WBdroneprop":
                                query = "select * from refdb.configured_models where id = " + d.referenceId;
                                response = app.ExecuteQuery(query);
                                foreach (rows r in response.rows)
                                {
                                    string channel = Util.GetFieldValue(r, "channel");                                
                                    if (!string.IsNullOrEmpty(channel))
                                    {
                                        mci.text.text = channel + ": " + d.label;
                                    }
                                }
								break;
                            case "WBweight":
                            case "WBWeight":
                                mci.text.text = "Weight";
                                break;
							case "wbservo":
							case "WBservo":
                                //lookup the channel for this selector
                                query = "select * from configured_models where ref_model_row_id = " + d.referenceId;
                                // For servos, the query looks up rows whose ref_model_row_id is
                                // the referenceId and shows the label as Ch plus the channel:
                                // channel 3 with label Servo shows as Ch 3: Servo.
                                response = app.ExecuteQuery(query);
                                foreach (rows r in response.rows)
                                {
                                    string channel = Util.GetFieldValue(r, "channel");                                
                                    if (!string.IsNullOrEmpty(channel))
                                    {
                                        mci.text.text = "Ch " + channel + ": " + d.label;
                                    }
                                }

								break;
							case "wbpinion":
							case "WBpinion":
                                //theres not channel here, pinion sizes are stored on model so get the translated text for this model
                                query = "SELECT (SELECT value FROM attribs WHERE title = 'PinionSizes' AND applied = 'true' AND configured_model_id = '"+d.id+"') as PinionSizes, (SELECT value FROM attribs WHERE title = 'FlEqPinionGearTeeth' AND applied = 'true' AND configured_model_id = '"+d.id+"') as FlEqPinionGearTeeth";
                                // Pinions are queried by the part's own id rather than its
                                // referenceId. The applied FlEqPinionGearTeeth value is shown with
                                // a T suffix, so 12 becomes 12T; with no value the label is left
                                // unchanged.
                                response = app.ExecuteQuery(query);
                                foreach (rows r in response.rows)
                                {                   
                                    string fltext = Util.GetFieldValue(r, "FlEqPinionGearTeeth");     
                                    if (!string.IsNullOrEmpty(fltext))
                                    {
                                        mci.text.text = fltext + "T";
                                    }
                                }

								break;
						}						

                        //load thumbnails for the component item
                        string thumbImage = string.Empty;

						// The types listed here use fixed thumbnail names whatever the data holds;
						// every other type uses the part's own image.
						switch (d.configType) {
							case "WBdampeners":
							case "WBMotorMount":
                            case "wbtail":
                            case "wbpinion":
                            case "WBpinion":
                            case "WBtail":
							case "WBweight":
                            case "WBWeight":
								if (d.configType == "WBdampeners") {
									thumbImage = "dampeners";
								}
								if (d.configType == "WBMotorMount") {
									thumbImage = "motormount";
								}
                                if (d.configType == "wbtail" || d.configType == "WBtail") {
									thumbImage = "halo105";
								}
                                if (d.configType == "wbpinion" || d.configType == "WBpinion") {
									thumbImage = "pinion";
								}
                                if (d.configType == "WBtail") {
									thumbImage = "halo105";
								}
                                if (d.configType == "WBweight" || d.configType == "WBWeight") {
									thumbImage = "weight";
								}
							break;

							default:
								thumbImage = d.image;
								break;
						}


						// A blank name skips the lookup and leaves the prefab's sprite. Otherwise
						// the name is reduced to a file name without extension and loaded as a
						// Sprite from the components thumbnails bundle.
						if (!string.IsNullOrEmpty(thumbImage))
                        {
                            thumbImage = Path.GetFileNameWithoutExtension(thumbImage);
                            mci.thumb.sprite = loadingMgr.thumbsComponentsAssetBundle.LoadAsset<Sprite>(thumbImage);
                        }

                        
                    }
                }

                // count includes every part that reached instantiation, even when the prefab
                // lacked the expected components.
                count++;
            }

            if (m_ScrollContent)
            {
                scrollContentRT = m_ScrollContent.GetComponent<RectTransform>();
                if (scrollContentRT)
                {
                    scrollContentSize = scrollContentRT.sizeDelta;
                    // The final height divides count by 3, adds one and multiplies by 200: 7 items
                    // give (7/3 + 1) * 200 ≈ 666.7. Float division keeps the fraction, so the
                    // value is not rounded to whole steps.
                    scrollContentSize.y = ((count / 3f) + 1) * (200f);
                    scrollContentRT.sizeDelta = scrollContentSize;
                }              
            }
        }

        [ButtonAttribute]
        public void Refresh()
        {
        }

        /// <summary>
        /// Inspector button that stacks five empty prefab items down the content. With an item
        /// height of 100 they sit at y 0, -100, ..., -400 in content 500 high. Unlike the real
        /// build, it does not clear existing items first.
        /// </summary>
        [ButtonAttribute]
        public void SetupTestComponents()
        {
            if (!m_ComponentItemPrefab)
            {
                Debug.LogError("No ComponentItem prefab set.");
                return;
            }

            Vector2 componentItemSize = Vector2.zero;
            RectTransform componentItemRT = m_ComponentItemPrefab.GetComponent<RectTransform>();
            if (componentItemRT)
            {
                componentItemSize = componentItemRT.sizeDelta;
            }

            int numComponents = 5;

            Vector2 scrollContentSize = Vector2.zero;
            RectTransform scrollContentRT = m_ScrollContent.GetComponent<RectTransform>();
            if (scrollContentRT)
            {
                scrollContentSize = scrollContentRT.sizeDelta;
                scrollContentSize.y = numComponents * componentItemSize.y;
                scrollContentRT.sizeDelta = scrollContentSize;
            }

            for (int i = 0; i < numComponents; i++)
            {
                GameObject componentItem = GameObject.Instantiate(m_ComponentItemPrefab);
                if (componentItem)
                {
                    RectTransform componentItemRectXfrom = componentItem.GetComponent<RectTransform>();
                    if (componentItemRectXfrom)
                    {
                        componentItemRectXfrom.anchoredPosition = new Vector2(0, i * -componentItemSize.y);
                        componentItemRectXfrom.transform.SetParent(m_ScrollContent.transform, false);
                    }

                    ModelComponentItem mci = componentItem.GetComponent<ModelComponentItem>();
                    if (mci)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Flips the virtual transmitter dialog and the stored flag, then reports the new state as
        /// True or False in arg1 of a componentSelectorShowVirtualTx plugin event. Does nothing
        /// while Update is rewriting the toggles.
        /// </summary>
        public void ToggleShowVirtualTx()
        {
            if (m_TriggerToggleEvent)
            {
                UIManager uiMgr = UIManager.instance;

                if (uiMgr)
                {
                    if (uiMgr.virtualTransmitter.dialog.visible)
                    {
                        uiMgr.virtualTransmitter.dialog.Hide();
                    }
                    else
                    {
                        uiMgr.virtualTransmitter.dialog.Show();
                    }
                }

                ApplicationManager app = ApplicationManager.instance;

                m_IsVirtualTxToggled = !m_IsVirtualTxToggled;

                PluginEvent evt = new PluginEvent();
                evt.arg1 = m_IsVirtualTxToggled.ToString();

                if (app)
                {
                    app.SendPluginEvent("componentSelectorShowVirtualTx", evt);
                }

                // Pushes the next poll one interval ahead, so Update does not compare against the
                // dialog right after this change.
                m_nextVtxClosedTime = Time.time + m_nextVtxClosedInterval;
            }
        }

        /// <summary>
        /// Flips the application's skeleton view flag; it throws if no ApplicationManager exists.
        /// </summary>
        public void ToggleSkeletonView()
        {
            ApplicationManager app = ApplicationManager.instance;

            app.isSkeletonView = !app.isSkeletonView;
        }

        /// <summary>
        /// Shows the loading screen, then sends componentSelectorFly with an empty event. Each step
        /// is skipped when its manager is missing.
        /// </summary>
        public void ClickFly()
        {
            UIManager uiMgr = UIManager.instance;
            if (uiMgr)
            {
                uiMgr.ShowLoadingScreen();
            }

            ApplicationManager app = ApplicationManager.instance;

            PluginEvent evt = new PluginEvent();

            if (app)
            {
                app.SendPluginEvent("componentSelectorFly", evt);
            }
        }

        /// <summary>
        /// Sends componentSelectorReset with an empty event when an ApplicationManager exists.
        /// </summary>
        public void ClickReset()
        {
            ApplicationManager app = ApplicationManager.instance;

            if (app)
            {
                PluginEvent evt = new PluginEvent();
                app.SendPluginEvent("componentSelectorReset", evt);
            }            
        }
        #region Monobehaviour Functions

        /// <summary>
        /// Loads the thumbnails bundle before rebuilding, because SetupFromConfiguredModelData
        /// loads each item's sprite from it.
        /// </summary>
        void OnEnable()
        {
            try
            {
                LoadingManager loadingMgr = LoadingManager.instance;
                loadingMgr.LoadThumbsComponentsBundle();

                UpdateConig();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Destroys the items before unloading the bundle their sprites came from.
        /// </summary>
        private void OnDisable()
        {
            try
            {
                if (m_ScrollContent)
                {
                    Util.DestroyAllChildren(m_ScrollContent);
                }

                LoadingManager loadingMgr = LoadingManager.instance;
                loadingMgr.UnloadThumbsComponentsBundle();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Unity calls this when a renderer on this object becomes visible to a camera; the list is
        /// rebuilt then as well.
        /// </summary>
        protected void OnBecameVisible()
        {
            UpdateConig();
        }
        
        /// <summary>
        /// Reads the current model and its parts from the database and rebuilds the list, taking
        /// the model id from the sim_states row whose param is model_id. It needs an
        /// ApplicationManager with a loaded avatar; without one nothing changes. Exceptions are
        /// logged, and a full garbage collection runs after every call, whether it succeeded or
        /// not.
        /// </summary>
        void UpdateConig()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    Model avatar = app.modelController.modelAvatar;
                    if (avatar)
                    {
                        //name of model
                        string query = "select * from configured_models where id = (select value from sim_states where param = 'model_id')";
                        weldetro.json.query response = app.ExecuteQuery(query);

                        // If several rows return, the last name wins; if none return, the text
                        // keeps its previous value.
                        foreach (rows r in response.rows)
                        {
                            m_ModelText.text = Util.GetFieldValue(r, "name");
                        }
                        
                        //configured model data
                        query = @"SELECT cm.id, cm.config_type, cm.crud, cm.ref_model_row_id, cm.scenenode, cm.ref_component_id, a.title, a.value, cm.channel, a.model_id, 
           (SELECT model_image FROM configured_models WHERE id = (select value from sim_states where param = 'model_id')) as main_image, 
 (SELECT name FROM configured_models WHERE id = 
                   (SELECT parent_id FROM configured_models WHERE id = 
                           (SELECT parent_id FROM configured_models WHERE id = 
                               (select value from sim_states where param = 'model_id')))) as model_type
FROM configured_models cm 
JOIN attribs a ON a.configured_model_id = cm.id 
WHERE (cm.lft BETWEEN (select lft from configured_models where id = 
                   (select value from sim_states where param = 'model_id')) 
                   AND (select rght from configured_models where id = (select value from sim_states where param = 'model_id')) 
                   ) 
AND cm.ref_component_id NOT null 
AND cm.ref_component_id != '' 
AND a.title IN ('Image','Label','class','FlEqPinionGearTeeth') 
AND a.model_id = (select value from sim_states where param = 'model_id') 
AND a.applied = 'true'
ORDER BY cm.id ASC";
                        
                        weldetro.json.configured_model_data data = new weldetro.json.configured_model_data();
                        
                        // The query returns one row per applied Image, Label, class or
                        // FlEqPinionGearTeeth attribute for every part with a ref_component_id
                        // inside the model's lft to rght range. Rows are ordered by part id, so
                        // each part's rows arrive together.
                        weldetro.json.query response2 = app.ExecuteQuery(query);

                        // Because rows arrive grouped by id, a part is created only from the first
                        // row of each id, and later rows for the same id add nothing.
                        int prevId = -1;                        

                        foreach (rows r in response2.rows)
                        {
                            // int.Parse throws on a missing or non-numeric id, which aborts the
                            // whole rebuild into the catch below.
                            int id = int.Parse(Util.GetFieldValue(r, "id"));
                            string title = Util.GetFieldValue(r, "title");
                            string component_class = Util.GetFieldValue(r, "component_class");
							string config_type = Util.GetFieldValue(r, "config_type");
							string scenenode = Util.GetFieldValue(r, "scenenode");
                            string ref_model_row_id = Util.GetFieldValue(r, "ref_model_row_id");
                            int crud = Util.GetFieldValueAsInt(r, "crud");
                            bool pinionsizes = false;

                            // Rows with crud -1 are skipped before prevId is updated.
                            if (crud == -1) {
                                continue;
                            }

                            // Only the FlEqPinionGearTeeth title has an effect: it gives the part
                            // the pinion image, but only when that title is on the part's first
                            // row.
                            switch (title)
                            {
                                case "Image":
                                    break;

                                case "Label":
                                    break;

                                case "class":
                                    break;
                                case "FlEqPinionGearTeeth":
                                    pinionsizes = true;
                                    break;
                            }

                            if (id != prevId)
                            {
                                configured_model_component_data component = new configured_model_component_data();
                                component.image = string.Empty;

								if (component_class == "weight") {
									component.label = "Weight";
                                    component.image = "weight";
								}

                                if (pinionsizes) {
                                    component.image = "pinion";
                                }
                                
                                string parentRef = Util.GetFieldValue(r, "ref_component_id");
                                // Parts without a ref_component_id are not added. For the others,
                                // the image and label come from every one of the part's attribs
                                // rows, not just the filtered ones, and replace the defaults set
                                // above; the last matching row wins.
                                if (!string.IsNullOrEmpty(parentRef))
                                {
                                    //if this doesn't have a reference id that points to a component, then no need to write to the item since these bottom ones define them
                                    string nextId = Util.GetFieldValue(r, "id");
                                    string newQuery = "select * from attribs where configured_model_id = '" + nextId + "'";
                                    weldetro.json.query newResponse = app.ExecuteQuery(newQuery);
                                    string channel = Util.GetFieldValue(r, "channel"); //get channel
                                    foreach (rows newR in newResponse.rows)
                                    {
                                        string nextTitle = Util.GetFieldValue(newR, "title");
                                        string nextValue = Util.GetFieldValue(newR, "value");
                                        if (nextTitle == "Image")
                                        {
											component.image = Path.GetFileNameWithoutExtension(nextValue);
                                        }

                                        if (nextTitle == "Label")
                                        {
											component.label = nextValue;
                                        }
                                    }

                                    component.id = id;
                                    // ref_model_row_id must parse as an int, or the rebuild fails
                                    // into the catch.
                                    component.referenceId = int.Parse(ref_model_row_id);
									component.configType = config_type;
                                    component.componentType = (int)ModelComponent.GetComponentFromConfig(config_type);
									component.hashName = Util.hashInt(scenenode);
									component.objectName = scenenode;


                                    // A blank channel is stored as -1, which the sort below treats
                                    // as having no channel.
                                    if (!string.IsNullOrEmpty(channel)) {
                                        component.channel = int.Parse(channel);
                                    }
                                    else {
                                        component.channel = -1;
                                    }

									data.configuredComponents.Add(component);
                                }
                            }

                            prevId = id;
                        }

						// Sorts by configType with the channel appended when there is one, so
						// WBservo on channel 1 compares as WBservo1 and comes before WBservo on
						// channel 3, compared as WBservo3. A pair where either configType is empty
						// compares as equal. Because List.Sort is not stable, such items have no
						// fixed order.
						data.configuredComponents.Sort(delegate(configured_model_component_data a, configured_model_component_data b) {
							if (!string.IsNullOrEmpty(a.configType) && !string.IsNullOrEmpty(b.configType)) {

								string a_configtype = a.configType;
								string b_configtype = b.configType;

                                if (a.channel != -1) {
                                    a_configtype = a.configType + a.channel;
                                }
                                if (b.channel != -1) {
                                    b_configtype = b.configType + b.channel;
                                }
								
								return a_configtype.CompareTo(b_configtype);
							} else {
								return 0;
							}
						});
                        
						SetupFromConfiguredModelData(data);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // Runs even after an exception, forcing a full garbage collection after each
                // rebuild attempt.
                System.GC.Collect();
            }
        }

        public void OnModelLoaded()
        {

        }

        public void OnModelComponentChanged()
        {

        }
        #endregion
        /// <summary>
        /// Shows the main panel and hides the button that reopens it; OnHidePanel does the reverse.
        /// </summary>
        public void OnShowPanel(){
			m_MainPanel.SetActive(true);
            m_ShowButton.SetActive(false);
		}

		public void OnHidePanel(){
			m_MainPanel.SetActive(false);
            m_ShowButton.SetActive(true);
		}

        /// <summary>
        /// Hooks the callbacks again after a script reload, through the UIDialog override.
        /// </summary>
        public override void OnScriptsReloaded()
        {
            SetupCallbacks();
        }

		/// <summary>
		/// Also callable from the Inspector. Swaps the main panel for the upload panel;
		/// OnClickCloseUploadPanel swaps them back.
		/// </summary>
		[ButtonAttribute]
		public void OnClickUpload(){
			m_MainPanel.SetActive(false);
			m_UploadPanel.SetActive(true);
		}

		[ButtonAttribute]
		public void OnClickCloseUploadPanel(){
			m_MainPanel.SetActive(true);
			m_UploadPanel.SetActive(false);
		}
	}
}
