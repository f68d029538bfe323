/*
 * Drives the scenery picker dialog. Tab handlers set one of five filter flags and toggle the
 * matching panels, then PopulateSceneries rebuilds a grid of SceneIcon items from SceneryManager's
 * list, placed by index in rows of m_numItemsWidth, with thumbnails from the bundle that OnEnable
 * loads and OnDisable unloads. Setup picks the race tab when ApplicationManager is in race mode or
 * will enter it on level load, and the All tab otherwise. Setup runs from Start, OnEnable and
 * OnBecameVisible, and from Update while a race has not started. Update also gates the select
 * button on ApplicationManager.selectedScenery and swaps the scenery and race panels each frame.
 * The select, new and edit handlers set the IsSceneEditor setting, record the scene through
 * SetCurrentSceneId or ExecuteQuery, and start it by the race, start-menu, flight or workbench
 * path.
 */
using weldetro.json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// Overrides UIDialog's Start, Update and ClickClose; the show flags below are the only state
    /// shared between the tab handlers, Setup, Update and the populate methods.
    /// </summary>
    public class ScenerySelector : UIDialog
    {
        /// <summary>
        /// Columns per grid row. PopulateSceneries uses it with integer % and /, so a value of zero
        /// throws at the first listed scenery, and the catch only logs it.
        /// </summary>
        [SerializeField]
        public int m_numItemsWidth = 5;

        /// <summary>
        /// The five show flags are read by PopulateSceneries in the order All, Photo, 3D, Race,
        /// Custom, and the first one set decides the filter. Every click handler sets one flag and
        /// clears the rest; if none is set, every non-workbench entry is listed, scene-editor and
        /// custom scenes included.
        /// </summary>
        [SerializeField]
        private bool m_ShowAllScenery;

        [SerializeField]
        private bool m_ShowPhotoScenery;

        [SerializeField]
        private bool m_Show3dScenery;

        [SerializeField]
        private bool m_ShowRaceScenery;

        [SerializeField]
        private bool m_ShowCustomScenery;

        /// <summary>
        /// Template cloned once for each listed scenery; its RectTransform size becomes the grid
        /// cell size, and when it is unassigned both populate methods return without touching any
        /// content.
        /// </summary>
        [SerializeField]
        public GameObject m_ItemPrefab;

        [SerializeField]
        public GameObject m_ScrollContent;

        [SerializeField]
        public GameObject m_CustomScrollContent;

        /// <summary>
        /// Update keeps one of the scenery and race panels active and the other inactive on every
        /// frame, whichever branch it takes.
        /// </summary>
        [SerializeField]
        public GameObject m_ScenerySelectPanel;

        [SerializeField]
        public GameObject m_RaceSelectPanel;

        /// <summary>
        /// The tab handlers toggle the built-in, custom and online panels; All, Photo and 3D never
        /// touch the online panel.
        /// </summary>
        [SerializeField]
        private GameObject m_BuiltInSelectPanel;

        [SerializeField]
        private GameObject m_CustomSelectPanel;

        [SerializeField]
        private GameObject m_OnlineScenesPanel;

        [SerializeField]
        private Button m_SelectButton;

        /// <summary>
        /// Added to the item size to get the grid step in both axes; the content height calculation
        /// uses a fixed 40 instead of its y.
        /// </summary>
        public Vector2 m_BorderSize = new Vector2(20f, 20f);

        public bool showAllScenery
        {
            get => m_ShowAllScenery;
            set => m_ShowAllScenery = value;
        }

        public bool showPhotoScenery
        {
            get => m_ShowPhotoScenery;
            set => m_ShowPhotoScenery = value;
        }

        public bool show3dScenery
        {
            get => m_Show3dScenery;
            set => m_Show3dScenery = value;
        }

        public bool showRaceScenery
        {
            get => m_ShowRaceScenery;
            set => m_ShowRaceScenery = value;
        }

        public bool showCustomScenery
        {
            get => m_ShowCustomScenery;
            set => m_ShowCustomScenery = value;
        }

        public void PopulateCustomSceneries()
        {
            try
            {
                // Same early return as PopulateSceneries when no template is assigned.
                if (!m_ItemPrefab)
                {
                    return;
                }

                // Only calls Util.DestroyAllChildren on the custom content; no items are created
                // here.
                Util.DestroyAllChildren(m_CustomScrollContent);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void PopulateSceneries()
        {
            try
            {
                if (!m_ItemPrefab)
                {
                    return;
                }

                // Cell size comes from the prefab's RectTransform; without one it stays zero, so
                // the step is just m_BorderSize and the content height becomes a multiple of 40.
                Vector2 itemSize = Vector2.zero;
                RectTransform itemTransform = m_ItemPrefab.GetComponent<RectTransform>();
                if (itemTransform)
                {
                    itemSize = itemTransform.sizeDelta;
                }

                // Returns before clearing, so a missing SceneryManager leaves the previous items
                // in place.
                SceneryManager sceneryManager = SceneryManager.instance;
                if (!sceneryManager)
                {
                    return;
                }

                Util.DestroyAllChildren(m_ScrollContent);

                // Read after OnEnable has loaded the thumbnail bundle. If it is null, the first
                // LoadAsset call throws, and the catch ends population with the items made so far
                // still in place.
                AssetBundle assetBundle = LoadingManager.instance.thumbsSceneryAssetBundle;

                List<SceneSetup> listSceneries = sceneryManager.sceneries;
                // index counts entries that pass the filter, not successful instantiations. It is
                // each item's grid slot, and after the loop it is the item count used for the
                // content height.
                int index = 0;
                foreach (var scenery in listSceneries)
                {
                    // Null and workbench entries are skipped under every filter.
                    if (!scenery)
                    {
                        continue;
                    }
                    if (scenery.isWorkbench)
                    {
                        continue;
                    }

                    // The first set flag wins. Each built-in filter also drops scene-editor and
                    // custom scenes, while with no flag set those are kept.
                    if (showAllScenery)
                    {
                        if (scenery.isSceneEditor)
                        {
                            continue;
                        }
                        if (scenery.isCustomScene)
                        {
                            continue;
                        }
                    }
                    else if (showPhotoScenery)
                    {
                        if (scenery.sceneType != Scenery.ESceneType.ESCENE_TYPE_PHOTO)
                        {
                            continue;
                        }
                        if (scenery.isSceneEditor)
                        {
                            continue;
                        }
                        if (scenery.isCustomScene)
                        {
                            continue;
                        }
                    }
                    else if (show3dScenery)
                    {
                        if (scenery.sceneType != Scenery.ESceneType.ESCENE_TYPE_3D)
                        {
                            continue;
                        }

                        if (scenery.isSceneEditor)
                        {
                            continue;
                        }
                        if (scenery.isCustomScene)
                        {
                            continue;
                        }
                    }
                    else if (showRaceScenery)
                    {
                        if (!scenery.isRaceTrack)
                        {
                            continue;
                        }

                        if (scenery.isSceneEditor)
                        {
                            continue;
                        }
                        if (scenery.isCustomScene)
                        {
                            continue;
                        }
                    }
                    else if (showCustomScenery)
                    {
                        // The custom flag drops every entry, so on the custom and online tabs this
                        // grid ends up with no items.
                        continue;
                    }

                    GameObject item = Instantiate(m_ItemPrefab);
                    if (item)
                    {
                        // With worldPositionStays false, the prefab's local layout values are kept
                        // under the scroll content.
                        item.transform.SetParent(m_ScrollContent.transform, false);

                        SceneIcon sceneIcon = item.GetComponent<SceneIcon>();
                        Sprite thumbs;
                        if (sceneIcon)
                        {
                            sceneIcon.SetSceneSetup(scenery);
                            // The thumbnail is looked up in the bundle by the scenery's
                            // thumbnailName and passed to the icon, whether or not the lookup
                            // found a sprite.
                            thumbs = assetBundle.LoadAsset<Sprite>(scenery.thumbnailName);
                            sceneIcon.SetSprite(thumbs);
                        }
                        RectTransform rectTransform = item.GetComponent<RectTransform>();
                        if (rectTransform)
                        {
                            // Example with the default 5 columns and 20x20 border and a 100x80
                            // item: the step is 120x100, and index 7 sits in column 7 % 5 = 2 and
                            // row 7 / 5 = 1, giving x 240 and y -100.
                            Vector2 itemSizewBorder = m_BorderSize + itemSize;

                            Vector2 pos = Vector2.zero;
                            pos.x = (index % m_numItemsWidth) * itemSizewBorder.x;
                            pos.y = (index / m_numItemsWidth) * (-itemSizewBorder.y);

                            // For 5 columns fHalfNumItems is 2.5, and 2.5 % 5 leaves it at 2.5.
                            // fCornerPos is then 2.5 * 120 - 50 = 250, so index 7 lands at x = 240
                            // - 250 = -10, index 0 at -250 and index 4 at 230.
                            float fHalfNumItems = (float)(m_numItemsWidth / 2.0f);
                            float fCornerPos = (fHalfNumItems % m_numItemsWidth) * itemSizewBorder.x;
                            fCornerPos += (itemSize.x * -0.5f);

                            pos.x -= fCornerPos;

                            rectTransform.anchoredPosition = pos;

                            // Parents to the same content again; with false the anchored position
                            // just set stays as the local position.
                            rectTransform.transform.SetParent(m_ScrollContent.transform, false);
                        }
                    }
                    // Increments even when Instantiate returned nothing, so a failed clone still
                    // uses up a grid slot.
                    index++;
                }

                if (m_ScrollContent)
                {
                    RectTransform itemTransform2 = m_ScrollContent.GetComponent<RectTransform>();
                    if (itemTransform2)
                    {
                        Vector2 size = itemTransform2.sizeDelta;
                        // Float division gives fractional rows: 7 items in 5 columns with an
                        // 80-high item give (1.4 + 1) * (80 + 40) = 288, and 0 items still leave
                        // one row of height.
                        size.y = (((float)index / (float)m_numItemsWidth) + 1) * (itemSize.y + 40f);
                        itemTransform2.sizeDelta = size;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so callers such as the tab handlers never
                // see a failure and carry on with a partial or empty grid.
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Chooses the starting tab and, through that click handler, rebuilds the grid. The race
        /// tab is used in race mode or when race mode starts on level load; otherwise, or without
        /// an ApplicationManager, the All tab is used.
        /// </summary>
        private void Setup()
        {
            ApplicationManager appMgr = ApplicationManager.instance;
            if (appMgr)
            {
                if (appMgr.isRaceMode || appMgr.enterRaceModeOnLevelLoad) 
                {
                    ClickRaceTrackScenery();
                }
                else
                {
                    ClickAllScenery();
                }
            }
            else
            {
                ClickAllScenery();
            }
        }

        void OnBecameVisible()
        {
            // Rebuilds the grid each time Unity reports this object as having become visible.
            Setup();
        }

        private void OnEnable()
        {
            // The load must come before Setup, because Setup populates at once and
            // PopulateSceneries reads the bundle.
            LoadingManager.instance.LoadSceneThumbsBundle();

            Setup();
        }

        private void OnDisable()
        {
            // Pairs with the load in OnEnable, so thumbnails are only available while the dialog
            // is enabled.
            LoadingManager.instance.UnloadSceneThumbsBundle();
        }

        public override void Start()
        {
            // Unity calls OnEnable before Start, so on first activation the grid is built twice.
            Setup();
        }

        /// <summary>
        /// Runs every frame and makes no populate call except through the Setup call in race mode.
        /// </summary>
        public override void Update()
        {
            ApplicationManager appMgr = ApplicationManager.instance;
            if (appMgr)
            {
                if (m_SelectButton)
                {
                    SceneSetup selectedScenery = appMgr.selectedScenery;
                    // The select button is only usable while ApplicationManager holds a selected
                    // scenery.
                    if (!selectedScenery)
                    {
                        m_SelectButton.interactable = false;
                    }
                    else
                    {
                        m_SelectButton.interactable = true;
                    }
                }

                // Race mode, or race mode pending on level load, shows the scenery panel once the
                // race has started and the race panel before that.
                if (appMgr.isRaceMode || appMgr.enterRaceModeOnLevelLoad)
                {
                    RaceManager raceMgr = RaceManager.instance;
                    if (raceMgr.raceStarted)
                    {
                        if (!m_ScenerySelectPanel.activeSelf)
                        {
                            m_ScenerySelectPanel.SetActive(true);
                        }

                        if (m_RaceSelectPanel.activeSelf)
                        {
                            m_RaceSelectPanel.SetActive(false);
                        }
                    }
                    else
                    {
                        if (m_ScenerySelectPanel.activeSelf)
                        {
                            m_ScenerySelectPanel.SetActive(false);
                        }

                        if (!m_RaceSelectPanel.activeSelf)
                        {
                            m_RaceSelectPanel.SetActive(true);
                        }

                        // Before the race starts, a non-race tab is switched back to the race tab.
                        // That repopulates only once, because Setup then sets showRaceScenery and
                        // stops further calls.
                        if (!showRaceScenery)
                        {
                            Setup();
                        }
                    }
                }
                else
                {
                    // Outside race mode the scenery panel is always the visible one.
                    if (!m_ScenerySelectPanel.activeSelf)
                    {
                        m_ScenerySelectPanel.SetActive(true);
                    }

                    if (m_RaceSelectPanel.activeSelf)
                    {
                        m_RaceSelectPanel.SetActive(false);
                    }
                }
            }
            else
            {
                // Without an ApplicationManager the race panel is shown.
                if (m_ScenerySelectPanel.activeSelf)
                {
                    m_ScenerySelectPanel.SetActive(false);
                }

                if (!m_RaceSelectPanel.activeSelf)
                {
                    m_RaceSelectPanel.SetActive(true);
                }
            }
        }

        /// <summary>
        /// ButtonAttribute is Odin Inspector's and exposes the handler as an inspector button. Each
        /// tab handler sets its own flag, clears the other four, swaps the panels and rebuilds the
        /// grid.
        /// </summary>
        [ButtonAttribute]
        public void ClickAllScenery()
        {
            showAllScenery = true;
            showPhotoScenery = false;
            show3dScenery = false;
            showRaceScenery = false;
            showCustomScenery = false;
            m_BuiltInSelectPanel.SetActive(true);
            m_CustomSelectPanel.SetActive(false);

            PopulateSceneries();
        }

        [ButtonAttribute]
        public void ClickPhotoScenery()
        {
            showAllScenery = false;
            showPhotoScenery = true;
            show3dScenery = false;
            showRaceScenery = false;
            showCustomScenery = false;
            m_BuiltInSelectPanel.SetActive(true);
            m_CustomSelectPanel.SetActive(false);

            PopulateSceneries();
        }

        [ButtonAttribute]
        public void Click3dScenery()
        {
            showAllScenery = false;
            showPhotoScenery = false;
            show3dScenery = true;
            showRaceScenery = false;
            showCustomScenery = false;
            m_BuiltInSelectPanel.SetActive(true);
            m_CustomSelectPanel.SetActive(false);

            PopulateSceneries();
        }

        [ButtonAttribute]
        public void ClickRaceTrackScenery()
        {
            showAllScenery = false;
            showPhotoScenery = false;
            show3dScenery = false;
            showRaceScenery = true;
            showCustomScenery = false;
            m_BuiltInSelectPanel.SetActive(true);
            m_CustomSelectPanel.SetActive(false);
            // Race and custom tabs also hide the online panel, unlike All, Photo and 3D.
            m_OnlineScenesPanel.SetActive(false);

            PopulateSceneries();
        }

        [ButtonAttribute]
        public void ClickCustomScenery()
        {
            showAllScenery = false;
            showPhotoScenery = false;
            show3dScenery = false;
            showRaceScenery = false;
            showCustomScenery = true;
            m_BuiltInSelectPanel.SetActive(false);
            m_CustomSelectPanel.SetActive(true);
            m_OnlineScenesPanel.SetActive(false);

            // Only the custom content is refreshed; the built-in grid keeps its items behind its
            // hidden panel.
            PopulateCustomSceneries();
        }

        [ButtonAttribute]
        public void ClickOnlineScenes()
        {
            showAllScenery = false;
            showPhotoScenery = false;
            show3dScenery = false;
            showRaceScenery = false;
            // The online tab reuses the custom flag, so the PopulateSceneries call below runs
            // Util.DestroyAllChildren on the built-in content and then instantiates nothing.
            showCustomScenery = true;
            m_BuiltInSelectPanel.SetActive(false);
            m_CustomSelectPanel.SetActive(false);
            m_OnlineScenesPanel.SetActive(true);

            PopulateSceneries();
        }

        [ButtonAttribute]
        public override void ClickClose()
        {
            ApplicationManager appMgr = ApplicationManager.instance;

            UIManager uiMgr = UIManager.instance;
            // In the start menu during race mode, the dialog goes back to the race settings dialog
            // and returns early. That skips the UIStateManager hide, the plugin event and the
            // dialog restore below.
            if (uiMgr && uiMgr.isStartMenu && appMgr.isRaceMode)
            {
                UnityDialog dialog = GetComponent<UnityDialog>();
                if (dialog)
                {
                    dialog.Hide();
                }
                if (uiMgr.raceSettingsMenu)
                {
                    uiMgr.raceSettingsMenu.dialog.Show();
                }
                return;
            }
            // Hides through UIStateManager, then sends plugins a hideDialog event whose arg1 names
            // this dialog.
            UIStateManager.instance.HideScenerySelector();

            if (appMgr)
            {
                PluginEvent ev = new PluginEvent();
                ev.arg1 = "scenery_selector";
                appMgr.SendPluginEvent("hideDialog", ev);
            }

            // Restores the workbench or flight dialogs to match the application state; any other
            // state restores neither.
            if (appMgr)
            {
                if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    UIStateManager.instance.ShowWorkbenchDialogs();
                }
                else if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    UIStateManager.instance.ShowFlightDialogs();
                }
            }
        }

        /// <summary>
        /// Starts scene 35 in scene-editor mode. It sets IsSceneEditor, makes that scene current
        /// and selected, then starts it by the race path, the start-menu path or, outside the start
        /// menu, by flight or workbench behind a loading screen.
        /// </summary>
        public void ClickNewCustomScene()
        {
            DatabaseManager dbMgr = DatabaseManager.instance;
            dbMgr.SetSettingAsBool("IsSceneEditor", true);
            dbMgr.SetCurrentSceneId(35);
            UIManager uiMgr = UIManager.instance;
            if(uiMgr)
            {
                if (uiMgr.isStartMenu)
                {
                    dbMgr.SetCurrentSceneId(35);
                    ApplicationManager appMgr = ApplicationManager.instance;
                    if(appMgr)
                    {
                        bool startRaceScenery = false;
                        appMgr.selectedScenery = appMgr.GetSceneSetup(35);
                        SceneSetup selectedScenery = appMgr.selectedScenery;
                        // Only a race track in race mode takes the race start here; unlike
                        // ClickSelectScenery, race mode pending on level load does not count.
                        if (selectedScenery && selectedScenery.isRaceTrack)
                        {
                            startRaceScenery = appMgr.isRaceMode;
                        }
                        if (startRaceScenery)
                        {
                            appMgr.ClickRaceSceneryStart();
                        }
                        else if (selectedScenery)
                        {
                            // Any other selected scene starts through the start-menu path; if
                            // GetSceneSetup(35) gives nothing, nothing starts.
                            appMgr.ClickStartMenuCurrentScene();
                        }
                    }
                }
                else
                {
                    // Outside the start menu the dialog is hidden and the loading screen shown
                    // before ApplicationManager is even checked.
                    dialog.Hide();
                    uiMgr.ShowLoadingScreen();
                    dbMgr.SetCurrentSceneId(35);
                    ApplicationManager appMgr = ApplicationManager.instance;
                    if (appMgr)
                    {
                        appMgr.selectedScenery = appMgr.GetSceneSetup(35);
                        // In flight the scene reloads through LoadCurrentScene, and in the
                        // workbench it goes through ClickStartMenuCurrentScene instead.
                        if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                        {
                            SceneSetup selectedScenery = appMgr.selectedScenery; 
                            if (selectedScenery)
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                scenery_data sceneryData = new scenery_data();
                                sceneryData.id = selectedScenery.sceneId;
                                sceneryData.isNight = selectedScenery.isNight;
                                pluginEvent.arg1 = JsonUtility.ToJson(sceneryData);
                            }
                            appMgr.LoadCurrentScene();
                        }
                        else if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                        {
                            appMgr.ClickStartMenuCurrentScene();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the current selection in scene-editor mode. It mirrors ClickSelectScenery without
        /// the multiplayer step, and its race start writes neither the scene id nor the night
        /// setting.
        /// </summary>
        public void ClickEditCustomScene()
        {
            DatabaseManager dbMgr = DatabaseManager.instance;
            dbMgr.SetSettingAsBool("IsSceneEditor", true);
            UIManager uiMgr = UIManager.instance;
            if (uiMgr)
            {
                if (uiMgr.isStartMenu)
                {
                    ApplicationManager appMgr = ApplicationManager.instance;
                    if (appMgr)
                    {
                        bool startRaceScenery = false;
                        SceneSetup selectedScenery = appMgr.selectedScenery;
                        if (selectedScenery && selectedScenery.isRaceTrack)
                        {
                            // Only race mode counts here; race mode pending on level load does
                            // not.
                            startRaceScenery = appMgr.isRaceMode;
                        }
                        if (startRaceScenery)
                        {
                            appMgr.ClickRaceSceneryStart();
                        }
                        else if (selectedScenery)
                        {
                            {
                                // Stores the scene id in the scenery_id row of sim_states and the
                                // night flag, as the text true or false, in the night_fly row of
                                // settings before the start call.
                                string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                appMgr.ExecuteQuery(sceneIdQuery);
                            }
                            {
                                string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                appMgr.ExecuteQuery(nightModeQuery);
                            }
                            appMgr.ClickStartMenuCurrentScene();
                        }
                    }
                }
                else
                {
                    // Outside the start menu, the same two writes come before LoadCurrentScene in
                    // flight or ClickStartMenuCurrentScene in the workbench.
                    dialog.Hide();
                    uiMgr.ShowLoadingScreen();
                    ApplicationManager appMgr = ApplicationManager.instance;
                    if (appMgr)
                    {
                        if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                        {
                            SceneSetup selectedScenery = appMgr.selectedScenery;
                            if (selectedScenery)
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                scenery_data sceneryData = new scenery_data();
                                sceneryData.id = selectedScenery.sceneId;
                                sceneryData.isNight = selectedScenery.isNight;
                                pluginEvent.arg1 = JsonUtility.ToJson(sceneryData);
                                {
                                    string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                    appMgr.ExecuteQuery(sceneIdQuery);
                                }
                                {
                                    string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                    appMgr.ExecuteQuery(nightModeQuery);
                                }
                                appMgr.LoadCurrentScene();
                            }
                        }
                        else if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                        {
                            SceneSetup selectedScenery = appMgr.selectedScenery;
                            if (selectedScenery)
                            {
                                {
                                    string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                    appMgr.ExecuteQuery(sceneIdQuery);
                                }
                                {
                                    string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                    appMgr.ExecuteQuery(nightModeQuery);
                                }
                                appMgr.ClickStartMenuCurrentScene();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the selected scenery for normal play. It clears IsSceneEditor, signals a
        /// multiplayer level load when a room is to be created, writes the scene id and night
        /// setting, then starts by the race, start-menu, flight or workbench path.
        /// </summary>
        public void ClickSelectScenery()
        {
            ApplicationManager appMgr = ApplicationManager.instance;
            DatabaseManager dbMgr = DatabaseManager.instance;
            dbMgr.SetSettingAsBool("IsSceneEditor", false);
            // Runs before any selection check, so MultiplayerConnector.LevelLoading is called even
            // when no scenery ends up starting.
            if (MultiplayerConnector.isConnected && appMgr.createRoomOnLevelLoad)
            {
                MultiplayerConnector.LevelLoading();
            }

            UIManager uiMgr = UIManager.instance;
            if (uiMgr)
            {
                if (uiMgr.isStartMenu)
                {
                    if(appMgr)
                    {
                        bool startRaceScenery = false;
                        SceneSetup selectedScenery = appMgr.selectedScenery;
                        if (selectedScenery && selectedScenery.isRaceTrack)
                        {
                            // The race start needs a race track plus race mode, active or pending
                            // on level load, which is the same mode test Setup uses to pick the
                            // race tab.
                            startRaceScenery = appMgr.isRaceMode || appMgr.enterRaceModeOnLevelLoad;
                        }
                        if (startRaceScenery)
                        {
                            if (selectedScenery)
                            {
                                {
                                    string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                    appMgr.ExecuteQuery(sceneIdQuery);
                                }
                                {
                                    string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                    appMgr.ExecuteQuery(nightModeQuery);
                                }
                                // Unlike the edit and new handlers, the race path here writes the
                                // scene id and night setting before ClickRaceSceneryStart.
                                appMgr.ClickRaceSceneryStart();
                            }
                        }
                        else if (selectedScenery)
                        {
                            {
                                string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                appMgr.ExecuteQuery(sceneIdQuery);
                            }
                            {
                                string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                appMgr.ExecuteQuery(nightModeQuery);
                            }
                            // A non-race selection is written the same way and starts through the
                            // start-menu path.
                            appMgr.ClickStartMenuCurrentScene();
                        }
                    }
                }
                else
                {
                    // Outside the start menu the dialog is hidden and the loading screen shown
                    // before the state branch. In flight the scene loads through LoadCurrentScene,
                    // in the workbench through ClickStartMenuCurrentScene, each after the two
                    // writes.
                    dialog.Hide();
                    uiMgr.ShowLoadingScreen();
                    if (appMgr)
                    {
                        if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                        {
                            SceneSetup selectedScenery = appMgr.selectedScenery;
                            if (selectedScenery)
                            {
                                {
                                    PluginEvent pluginEvent = new PluginEvent();
                                    scenery_data sceneryData = new scenery_data();
                                    sceneryData.id = selectedScenery.sceneId;
                                    sceneryData.isNight = selectedScenery.isNight;
                                    pluginEvent.arg1 = JsonUtility.ToJson(sceneryData);
                                }
                                {
                                    string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                    appMgr.ExecuteQuery(sceneIdQuery);
                                }
                                {
                                    string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                    appMgr.ExecuteQuery(nightModeQuery);
                                }
                                appMgr.LoadCurrentScene();
                            }
                        }
                        else if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                        {
                            SceneSetup selectedScenery = appMgr.selectedScenery;
                            if (selectedScenery)
                            {
                                {
                                    string sceneIdQuery = "update sim_states set value = " + selectedScenery.sceneId + " where param = 'scenery_id'";
                                    appMgr.ExecuteQuery(sceneIdQuery);
                                }
                                {
                                    string nightModeQuery = "update settings set value = " + (selectedScenery.isNight == false ? "false" : "true") + " where param = 'night_fly'";
                                    appMgr.ExecuteQuery(nightModeQuery);
                                }
                                appMgr.ClickStartMenuCurrentScene();
                            }
                        }
                    }
                }
            }
        }
    }
}
