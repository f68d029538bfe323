/*
 * Drives the multiplayer lobby dialog. When shown, it connects to the multiplayer service if
 * needed. It polls the room list on a timer and rebuilds a list of joinable sessions, and it lets
 * the user create a free or race session or join the selected one. Session rows
 * (OnlineMenuSessionItem) write the current selection back through the selected* properties, and
 * the join handler reads it from there. Create and join handlers branch on whether the start menu
 * is up and on the application state, and either flag ApplicationManager to create or join a room
 * after the next scene load or act on the room at once. Three region dropdowns share one stored
 * region index, and isInitialising keeps their change handlers quiet while they are refilled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace weldetro
{
	public class OnlineMenu : UIDialog
	{
		/// <summary>
		/// Three sub-panels where only one should show at a time. ClickCreateFreePanel,
		/// ClickCreateRacePanel and ClickJoinPanel each activate one and deactivate the other two,
		/// skipping any left unassigned.
		/// </summary>
		public GameObject 	m_CreateFreePanel 	= null;
		public GameObject 	m_CreateRacePanel 	= null;
		public GameObject 	m_JoinPanel 		= null;
		/// <summary>
		/// Parent for the session rows that PopulateGUI builds. Every refresh destroys all its
		/// children first, and PopulateGUI returns without doing anything when this is unassigned.
		/// </summary>
		public GameObject 	m_Content 			= null;
		/// <summary>
		/// Row prefab. PopulateGUI sets a row's texts and owner only if it carries an
		/// OnlineMenuSessionItem, and positions it only if it has a RectTransform.
		/// </summary>
		public GameObject 	m_SessionPrefab 	= null;
		public OnlineMenuSessionItem[] m_Sessions;
		/// <summary>
		/// Time.time after which Update next refreshes the room list. Starting at 0 makes the first
		/// Update refresh at once.
		/// </summary>
		[ShowInInspector]
		private float m_NextUpdate = 0;
		/// <summary>
		/// Seconds between room list refreshes. With the default 3, a refresh at Time.time 10.2
		/// schedules the next one for 13.2.
		/// </summary>
		[ShowInInspector]
		public float 	m_NextUpdateInterval = 3f;

		/// <summary>
		/// Inputs of the free session create panel. Its session name field is stored under the
		/// sessionName setting.
		/// </summary>
		public NameInputPair 		m_SessionNameText;
		public NameInputPair 		m_SessionPasswordText;
		public NameInputPair 		m_PlayerNameText;

		/// <summary>
		/// Matching inputs for the race create panel. Its session name is stored under
		/// racesessionName.
		/// </summary>
		public NameInputPair 		m_RaceSessionNameText;
		public NameInputPair 		m_RaceSessionPasswordText;
		public NameInputPair 		m_RacePlayerNameText;

		/// <summary>
		/// Player name input of the join panel. All three player name fields feed the single
		/// ApplicationManager.playerName.
		/// </summary>
		public NameInputPair 		m_JoinPlayerNameText;

		/// <summary>
		/// Maximum player counts for new free and race sessions, read as integers when a session is
		/// created.
		/// </summary>
		public SettingsSlider 		m_NumberOfPlayersSlider;
		public SettingsSlider 		m_NumberOfRacersSlider;

        /// <summary>
        /// Shown only while the connector reports being inside the lobby. Update checks this every
        /// frame.
        /// </summary>
        public Button               m_FreeFlyButton;
        public Button               m_RaceButton;

		public GameObject 			m_SidePanelStart;
		public GameObject 			m_SidePanelInGame;


        /// <summary>
        /// Id of the session row last selected or double-tapped. Each row compares it with its own
        /// id every frame to decide whether to highlight itself.
        /// </summary>
        public string 	m_SelectedSessionId = string.Empty;
        /// <summary>
        /// Set only by a single click on a row, not by a double-tap; joining reads the scene id
        /// from the selected session instead.
        /// </summary>
        public string 	m_SelectedSceneId = string.Empty;
        /// <summary>
        /// Session data taken from the selected row. ClickJoinSession reads the scene id, night
        /// flag and session type from here.
        /// </summary>
        [SerializeField]
        private weldetro.json.session 	m_SelectedSession = new weldetro.json.session();

        /// <summary>
        /// True while the region dropdowns are being refilled. The three region handlers return
        /// early while it is set.
        /// </summary>
        public bool isInitialising
        {
        	get
        	{
        		return m_IsInitialising;
        	}
        	set
        	{
        		m_IsInitialising = value;
        	}
        }
        [ShowInInspector]
        private bool m_IsInitialising = false;

        /// <summary>
        /// Three dropdowns showing the same region list. Whichever one the user changes, the chosen
        /// index is stored under MultiplayerRegion and all three are refilled to show it.
        /// </summary>
        [SerializeField]
		private SettingsDropDown 	m_RegionDropDown;
        [SerializeField]
		private SettingsDropDown 	m_SessionRegionDropDown;
        [SerializeField]
		private SettingsDropDown 	m_RaceSessionRegionDropDown;
        public string selectedSessionId
        {
        	get
        	{
        		return m_SelectedSessionId;
        	}
        	set
        	{
        		m_SelectedSessionId = value;
        	}
        }
		public string selectedSceneId
		{
			get
			{
				return m_SelectedSceneId;
			}
			set
			{
				m_SelectedSceneId = value;
			}
		}
		/// <summary>
		/// Written by OnlineMenuSessionItem on a selecting click and on a double-tap join.
		/// </summary>
		public weldetro.json.session selectedSession
		{
			get
			{
				return m_SelectedSession;
			}
			set
			{
				m_SelectedSession = value;
			}
		}

        /// <summary>
        /// Calls Connect only when the connector is not connected yet. It turns on auto-connect
        /// before the call and marks the app online after it, so an existing connection is left
        /// alone. It then prefills both session name fields from stored settings, falling back to
        /// My Session and My Race Session when none are stored.
        /// </summary>
        public void HandleConnect()
        {
            try
            {

                ApplicationManager appManager = ApplicationManager.instance;
                if(appManager)
                {
                    if(!MultiplayerConnector.isConnected)
                	{
                		appManager.autoConnect = true;
                        MultiplayerConnector.Instance.Connect();
                        appManager.isOnline = true;
                	}

                    if (m_SessionNameText != null)
                    {
                        m_SessionNameText.valueText = appManager.GetSetting("sessionName", "My Session");
                    }

                    if (m_RaceSessionNameText != null)
                    {
                        m_RaceSessionNameText.valueText = appManager.GetSetting("racesessionName", "My Race Session");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }



		void OnBecameVisible()
		{
			HandleConnect();
		}
		/// <summary>
		/// Unity calls OnEnable before Start, so the first activation runs Setup twice; later
		/// re-enables run it once.
		/// </summary>
		void OnEnable()
		{
			Setup();
		}
		/// <summary>
		/// Connects if needed and copies the stored player name into all three name fields. It then
		/// refills the region dropdowns with isInitialising raised, so the dropdown handlers do not
		/// store a region or reconnect during the refill.
		/// </summary>
		void Setup()
		{
			isInitialising = true;
			HandleConnect();
			ApplicationManager appManager = ApplicationManager.instance;
			m_PlayerNameText.valueText = appManager.playerName;
			m_RacePlayerNameText.valueText = appManager.playerName;
			m_JoinPlayerNameText.valueText = appManager.playerName;

            PopulateRegions(m_RegionDropDown);
            PopulateRegions(m_SessionRegionDropDown);
            PopulateRegions(m_RaceSessionRegionDropDown);


            isInitialising = false;
		}

        override public void Start()
        {
        	base.Start();
        	Setup();
        }

        /// <summary>
        /// Replaces the dropdown's options with the fixed region list and selects the index stored
        /// under MultiplayerRegion, which is 0, the first entry, when nothing is stored. The region
        /// handlers pass the chosen index on to MultiplayerConnector.region, so reordering this
        /// list changes which region each entry selects. For example, a stored 2 shows the third
        /// name. A missing SettingsDropDown or Dropdown leaves things untouched, and errors are
        /// logged rather than thrown.
        /// </summary>
        void PopulateRegions(SettingsDropDown dropDown)
        {
            try
            {
                string[] regionNames = { "Europe", "US (East Coast)", "Asia", "Japan", "Australia", "USA West, San José", "South America, Sao Paulo", "Canada East, Montreal", "South Korea, Seoul", "India, Chennai", "Russia", "Russia East", "None" };
                if (dropDown)
                {
                    Dropdown dd = dropDown.dropdown;
                    if(dd)
                    {
                        dd.options.Clear();
                        int storedRegion = PlayerPrefs.GetInt("MultiplayerRegion", 0);
                        foreach (var name in regionNames)
                        {
                            dd.options.Add(new Dropdown.OptionData(name));
                        }
                        // Setting value raises the Dropdown's onValueChanged when the index
                        // changes, which is why callers raise isInitialising around this method.
                        dd.value = storedRegion;
                        dd.RefreshShownValue();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
		/// <summary>
		/// Polls the room list on a timer and keeps the free flight and race buttons in step with
		/// lobby membership. SetActive is called only when a button's state actually differs.
		/// </summary>
		override public void Update()
        {
            try
            {
                base.Update();

                if (m_NextUpdate < Time.time)
                {
                    UpdateRoomList();
                    // The next deadline is scheduled from the current time rather than added to
                    // the old one, so a long stall delays later refreshes instead of triggering a
                    // burst of catch-up refreshes.
                    m_NextUpdate = Time.time + m_NextUpdateInterval;
                }

                if (MultiplayerConnector.insideLobby)
                {
                    if (!m_FreeFlyButton.gameObject.activeSelf)
                    {
                    	m_FreeFlyButton.gameObject.SetActive(true);
                    }
                    if (!m_RaceButton.gameObject.activeSelf)
                    {
                    	m_RaceButton.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (m_FreeFlyButton.gameObject.activeSelf)
                    {
                    	m_FreeFlyButton.gameObject.SetActive(false);
                    }
                    if (m_RaceButton.gameObject.activeSelf)
                    {
                    	m_RaceButton.gameObject.SetActive(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Rebuilds the whole list from scratch. It clears the content, then instantiates one row
        /// per session, links each row back to this dialog and stacks the rows downward by their
        /// own height. Each session has its own try, so a failing row is logged and skipped while
        /// the others still appear. With no prefab assigned, the content is cleared and left empty.
        /// </summary>
        public void PopulateGUI(weldetro.json.multiplayer multiplayer)
        {
            try
            {
                if (!m_Content)
                {
                    return;
                }
                Util.DestroyAllChildren(m_Content);

                if (m_SessionPrefab)
                {
                    int id = 0;
                    int height = 100;
                    int count = 0;
                    foreach (weldetro.json.session s in multiplayer.session)
                    {
	                    try
	                    {
		                    GameObject obj = Instantiate(m_SessionPrefab);
		                    if (obj)
		                    {
		                        OnlineMenuSessionItem item = obj.GetComponent<OnlineMenuSessionItem>();
		                        if(item)
		                        {
		                        	item.owner = this;

		                        	item.sessionId = s.id;
		                            item.sceneId = s.sceneryId.ToString();
		                            item.SetName(s.name);
		                            item.SetScenery(s.scenery);
		                            item.SetPlayers(s.numCurrentPlayers.ToString());
		                            item.SetLatency(s.latency.ToString());
		                            item.session = s;

		                        }

		                        RectTransform rect = obj.GetComponent<RectTransform>();
		                        if (rect)
		                        {
		                            Vector2 p = rect.anchoredPosition;
		                            Vector2 d = rect.sizeDelta;
		                            p.x = 0;
		                            // Rows are stacked by the number already placed. With a
		                            // 40-unit tall prefab, the third row (count 2) sits at y =
		                            // -80. Only instantiated rows advance count, so failed rows
		                            // leave no gaps.
		                            p.y = count * -d.y;
		                            rect.anchoredPosition = p;
		                        }

		                        // worldPositionStays false keeps the anchored position set above
		                        // relative to the content, instead of converting it from world
		                        // space.
		                        obj.transform.SetParent(m_Content.transform, false);
		                        count++;
		                    }
	                    }
	                    catch (Exception ex)
	                    {
	                        Debug.LogException(ex);
	                    }
                    }
                }
            }
            catch (Exception ex)
            {
            	Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Runs only while the app is connected, the lobby is ready and it is inside the lobby. It
        /// turns each Photon room into session data and passes the rooms that are not full to
        /// PopulateGUI. Otherwise the rows from the last refresh stay as they are.
        /// </summary>
        public void UpdateRoomList()
        {
            try
            {
                if (MultiplayerConnector.isConnected
                    && MultiplayerConnector.isLobbyReady
                    && MultiplayerConnector.insideLobby)
                {
                    weldetro.json.multiplayer mpInfo = new weldetro.json.multiplayer();
                    List<RoomInfo> rooms = new List<RoomInfo>(PhotonNetwork.GetRoomList());
                    foreach (RoomInfo r in rooms)
                    {
                        weldetro.json.session sessionInfo = MultiplayerConnector.getSessionInfo(r);
                        // Full rooms are hidden: a room at 4 of 4 players is dropped, while one at
                        // 3 of 4 is listed.
                        if (sessionInfo.numCurrentPlayers < sessionInfo.numMaxPlayers)
                        {
                            mpInfo.session.Add(sessionInfo);
                        }
                    }
                    PopulateGUI(mpInfo);
                }
            }
            catch(Exception ex)
            {
            	Debug.LogException(ex);
            }
        }

        /// <summary>
        /// From the start menu, it hides this dialog, disconnects and returns to the main menu
        /// without saving the session names. In other states, it restores the previous UI state and
        /// hides the multiplayer_session plugin dialog. It then re-shows the flight or workbench
        /// dialogs to match the current state, stores both session names through ApplicationManager
        /// and hides this dialog.
        /// </summary>
        public void ClickGotoMainMenu()
		{
        	try
        	{
	            UIManager uiManager = UIManager.instance;
	            ApplicationManager appManager = ApplicationManager.instance;
	            MultiplayerConnector mpManager = MultiplayerConnector.instance;
	            UIStateManager stateManager = UIStateManager.instance;
	            if(uiManager.isStartMenu)
	            {
		            if(dialog)
		            {
		            	dialog.Hide();
		            }

					if (mpManager)
					{
						mpManager.Disconnect();
					}
					if (appManager)
					{
						appManager.ClickGotoMainMenu();
					}

				}
				else
				{
		            if(stateManager)
		            {
		            	stateManager.RestorePreviousState();
		            }

					if (appManager)
					{
						PluginEvent ev = new PluginEvent();
						ev.arg1 = "multiplayer_session";
						appManager.SendPluginEvent("hideDialog", ev);
					}

					if (appManager)
					{
						if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
						{
							PluginEvent ev = new PluginEvent();
							appManager.SendPluginEvent("showFlightDialogs", ev);
						}
						else if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
						{
							PluginEvent ev = new PluginEvent();
				            appManager.SendPluginEvent("showWorkbenchDialogs", ev);
						}
					}

		            if(m_SessionNameText)
		            {
		            	appManager.SetSetting("sessionName", m_SessionNameText.valueText);

		            }
		            if(m_RaceSessionNameText)
		            {
		            	appManager.SetSetting("racesessionName", m_RaceSessionNameText.valueText);
		            }
		            dialog.Hide();
				}
            }
        	catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		public void ClickCreateFreePanel()
		{
        	try
        	{
				if(m_CreateFreePanel)
				{
					m_CreateFreePanel.SetActive(true);
				}
				if(m_CreateRacePanel)
				{
					m_CreateRacePanel.SetActive(false);
				}
				if(m_JoinPanel)
				{
					m_JoinPanel.SetActive(false);
				}
			}
        	catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		public void ClickCreateRacePanel()
		{
        	try
        	{
				if(m_CreateFreePanel)
				{
					m_CreateFreePanel.SetActive(false);
				}
				if(m_CreateRacePanel)
				{
					m_CreateRacePanel.SetActive(true);
				}
				if(m_JoinPanel)
				{
					m_JoinPanel.SetActive(false);
				}
			}
        	catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		public void ClickJoinPanel()
		{
        	try
        	{
				if(m_CreateFreePanel)
				{
					m_CreateFreePanel.SetActive(false);
				}
				if(m_CreateRacePanel)
				{
					m_CreateRacePanel.SetActive(false);
				}
				if(m_JoinPanel)
				{
					m_JoinPanel.SetActive(true);
				}
			}
        	catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Follows the same flow as ClickCreateSession, but without the StartLoading call in the
		/// start menu and without its own try/catch, so an exception here reaches the caller.
		/// </summary>
		public void ClickCreateSessionOld()
		{
            ApplicationManager appManager = ApplicationManager.instance;
            DatabaseManager dbManager = DatabaseManager.instance;
            UIStateManager stateManager = UIStateManager.instance;
            UIManager uiManager = UIManager.instance;

			appManager.playerName = m_PlayerNameText.valueText;

            if(uiManager.isStartMenu)
            {
				weldetro.json.session s = new weldetro.json.session();
				s.id = Guid.NewGuid().ToString();
				s.name = m_SessionNameText.valueText;
				s.hasPassword = false;
				s.numMaxPlayers = m_NumberOfPlayersSlider.GetValueAsInt();

				appManager.currentSession = s;
				appManager.createRoomOnLevelLoad = true;
            	MultiplayerConnector.LevelLoading();

            	if(appManager)
            	{	
					appManager.ClickStartMenuCurrentScene();
				}
            }
            else
            {
				weldetro.json.session s = new weldetro.json.session();
				s.id = Guid.NewGuid().ToString();
				s.name = m_SessionNameText.valueText;
				s.hasPassword = false;
				s.numMaxPlayers = m_NumberOfPlayersSlider.GetValueAsInt();

				if(appManager)
				{
		            if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
					{
						ServerOptions.CreateRoom(s.id, s, 5);
					}
		            else
		            {
		            	UIManager.instance.loadingScreen.Show();
				        appManager.currentSession = s;
				        appManager.createRoomOnLevelLoad = true;
						PluginEvent ev = new PluginEvent();
						ev.arg1 = "gototoscene";
		                if(appManager)
		                {	
		                	appManager.SendPluginEvent("fullscreenMenuButton", ev);
						}	
		            	MultiplayerConnector.LevelLoading();
					}

				}
            }

			if(m_SessionNameText)
			{
            	dbManager.SetSetting("sessionName", m_SessionNameText.valueText);
			}
			if(m_RaceSessionNameText)
			{
            	dbManager.SetSetting("racesessionName", m_RaceSessionNameText.valueText);
			}

            stateManager.HideOnlineMenu();
		}
		/// <summary>
		/// Builds a new free session with a fresh GUID as its id, no password and the slider's
		/// player count. It then either queues room creation for after a scene load or creates the
		/// room at once. In every branch it stores both session names and hides the online menu.
		/// </summary>
		public void ClickCreateSession()
		{
        	try
        	{
	            ApplicationManager appManager = ApplicationManager.instance;
	            DatabaseManager dbManager = DatabaseManager.instance;
	            UIStateManager stateManager = UIStateManager.instance;
	            UIManager uiManager = UIManager.instance;
	            MultiplayerConnector mpManager = MultiplayerConnector.Instance;

				appManager.playerName = m_PlayerNameText.valueText;

	            // From the start menu, the room is created only after the current scene loads. The
	            // session is therefore stored in ApplicationManager with createRoomOnLevelLoad set
	            // before the scene is started.
	            if(uiManager.isStartMenu)
	            {
					mpManager.StartLoading();
					weldetro.json.session s = new weldetro.json.session();
					s.id = Guid.NewGuid().ToString();
					s.name = m_SessionNameText.valueText;
					s.hasPassword = false;
					s.numMaxPlayers = m_NumberOfPlayersSlider.GetValueAsInt();

					appManager.currentSession = s;
					appManager.createRoomOnLevelLoad = true;
	            	MultiplayerConnector.LevelLoading();

					appManager.ClickStartMenuCurrentScene();
	            }
	            else
	            {
					weldetro.json.session s = new weldetro.json.session();
					s.id = Guid.NewGuid().ToString();
					s.name = m_SessionNameText.valueText;
					s.hasPassword = false;
					s.numMaxPlayers = m_NumberOfPlayersSlider.GetValueAsInt();

			            // When already flying, the room is created immediately under the new
			            // session's id, with no scene load.
			            if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
						{
							ServerOptions.CreateRoom(s.id, s, 5);
						}
			            else
			            {
			            	// In any other state, it shows the loading screen, stores the session
			            	// for creation on load and asks the plugin side to go to the scene.
			            	uiManager.loadingScreen.Show();
					        appManager.currentSession = s;
					        appManager.createRoomOnLevelLoad = true;
							PluginEvent ev = new PluginEvent();
							ev.arg1 = "gototoscene";
			                if(appManager)
			                {	
			                	appManager.SendPluginEvent("fullscreenMenuButton", ev);
							}	
			            	MultiplayerConnector.LevelLoading();
						}

	            }

				if(m_SessionNameText)
				{
	            	dbManager.SetSetting("sessionName", m_SessionNameText.valueText);
				}
				if(m_RaceSessionNameText)
				{
	            	dbManager.SetSetting("racesessionName", m_RaceSessionNameText.valueText);
				}

	            stateManager.HideOnlineMenu();
	        }
	        catch(Exception ex)
	        {
	        	Debug.LogException(ex);
	        }
		}
		/// <summary>
		/// Builds a race session, with type race and the racer count from its slider. It stores the
		/// session with createRoomOnLevelLoad and enterRaceModeOnLevelLoad set, then swaps this
		/// dialog for the race settings menu instead of loading a scene itself. Both branches
		/// perform the same steps. Unlike the free session path, it does not call HideOnlineMenu on
		/// the state manager.
		/// </summary>
		public void ClickCreateRace()
		{
        	try
        	{
	            ApplicationManager appManager 	= ApplicationManager.instance;
	            DatabaseManager dbManager 		= DatabaseManager.instance;
	            UIStateManager stateManager 	= UIStateManager.instance;
	            UIManager uiManager 			= UIManager.instance;
				MultiplayerConnector mpManager 	= MultiplayerConnector.instance;

				appManager.playerName = m_RacePlayerNameText.valueText;

	            if(uiManager.isStartMenu)
	            {
					weldetro.json.session s = new weldetro.json.session();
					s.id = Guid.NewGuid().ToString();
					s.name = m_RaceSessionNameText.valueText;
					s.hasPassword = false;
					s.type = "race";
					s.numMaxPlayers = m_NumberOfRacersSlider.GetValueAsInt();

					appManager.currentSession = s;
					appManager.createRoomOnLevelLoad = true;

					if(uiManager.onlineMenu)
		        	{
		        		uiManager.onlineMenu.dialog.Hide();
		        	}
		        	if(uiManager.raceSettingsMenu)
		        	{
		        		uiManager.raceSettingsMenu.dialog.Show();
		        	}

					appManager.enterRaceModeOnLevelLoad = true;

					MultiplayerConnector.isJoiningRoom = true;
	            }
	            else
	            {
					weldetro.json.session s = new weldetro.json.session();
					s.id = Guid.NewGuid().ToString();
					s.name = m_RaceSessionNameText.valueText;
					s.hasPassword = false;
					s.type = "race";
					s.numMaxPlayers = m_NumberOfRacersSlider.GetValueAsInt();

					appManager.currentSession = s;
					appManager.createRoomOnLevelLoad = true;

					if(uiManager.onlineMenu)
		        	{
		        		uiManager.onlineMenu.dialog.Hide();
		        	}
		        	if(uiManager.raceSettingsMenu)
		        	{
		        		uiManager.raceSettingsMenu.dialog.Show();
		        	}

					appManager.enterRaceModeOnLevelLoad = true;

            		MultiplayerConnector.isJoiningRoom = true;
	            }

				if(m_SessionNameText)
				{
	            	dbManager.SetSetting("sessionName", m_SessionNameText.valueText);
				}
				if(m_RaceSessionNameText)
				{
	            	dbManager.SetSetting("racesessionName", m_RaceSessionNameText.valueText);
				}


	        }
	        catch(Exception ex)
	        {
	        	Debug.LogException(ex);
	        }

		}

		/// <summary>
		/// Joins the selected session in a way that depends on where the app is. From the start
		/// menu, it starts the session's scene and joins after loading. From the workbench, it asks
		/// the plugin side to select that scene and joins after loading. In flight, it joins the
		/// Photon room right away. Afterwards it switches on race mode for race sessions, re-shows
		/// the flight dialogs when flying and stores both session names.
		/// </summary>
		public void ClickJoinSession()
		{
        	try
        	{
	            ApplicationManager appManager 	= ApplicationManager.instance;
	            UIManager uiManager 			= UIManager.instance;
	            UIStateManager stateManager 	= UIStateManager.instance;
	            DatabaseManager dbManager		= DatabaseManager.instance;
	            MultiplayerConnector mpManager 	= MultiplayerConnector.Instance;

				appManager.playerName = m_JoinPlayerNameText.valueText;

	            if(uiManager.isStartMenu)
	            {
					mpManager.StartLoading();

					// The room id and session data come from the row selection, and the scene to
					// load is the session's sceneryId.
					appManager.joinRoomOnLevelLoad = true;
					appManager.sessionId = m_SelectedSessionId;
					appManager.currentSession = selectedSession;
					int sceneId = selectedSession.sceneryId;
            		dbManager.SetCurrentSceneId(sceneId);
					
					appManager.StartAtScene(sceneId);

		            stateManager.HideOnlineMenu();
	            }
	            else if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
        		{
					appManager.joinRoomOnLevelLoad = true;
					appManager.sessionId = m_SelectedSessionId;
					appManager.currentSession = selectedSession;
					int sceneId = selectedSession.sceneryId;
            		dbManager.SetCurrentSceneId(sceneId);
					PluginEvent ev = new PluginEvent();
					weldetro.json.scenery_data loadSceneData = new weldetro.json.scenery_data();
					// Uses the selected session's own scene id, which a double-tap also sets.
					loadSceneData.id = sceneId;
					loadSceneData.isNight = selectedSession.isNight;
					// The scene id and night flag travel to the plugin side as a JSON string in
					// arg1.
					ev.arg1 = JsonUtility.ToJson(loadSceneData);
					
	                appManager.SendPluginEvent("selectScene", ev);

		            stateManager.HideOnlineMenu();
	            }
	            else if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
	            {
					// Already in a scene, so nothing is joined after a load; the room is joined
					// directly. This happens only when the app is connected, the lobby is ready
					// and it is inside the Photon lobby. If those checks fail, the menu still
					// closes without joining.
					appManager.joinRoomOnLevelLoad = false;
					appManager.sessionId = m_SelectedSessionId;
					appManager.currentSession = selectedSession;
					int sceneId = selectedSession.sceneryId;
            		dbManager.SetCurrentSceneId(sceneId);
	                if(MultiplayerConnector.isConnected
						&& MultiplayerConnector.isLobbyReady
						&& PhotonNetwork.insideLobby)
					{
						MultiplayerConnector.isJoiningRoom = true;
						PhotonNetwork.JoinRoom(m_SelectedSessionId);
					}
		            stateManager.HideOnlineMenu();
	            }

	            string stype = appManager.currentSession.type;
	            // A case-insensitive substring test, so Race, race or any type containing it
	            // counts. Before a level load the race flag is deferred; otherwise race mode is
	            // switched on at once.
	            if(stype.ToLower().Contains("race"))
	            {
		            if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU)
		            {
		            	appManager.enterRaceModeOnLevelLoad = true;
		            }
		            else
		            {
						appManager.isRaceMode = true;
		            }
	            }

		        if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				{
		            PluginEvent ev = new PluginEvent();
		            appManager.SendPluginEvent("showFlightDialogs", ev);
				}

	            if(m_SessionNameText)
	            {
	            	dbManager.SetSetting("sessionName", m_SessionNameText.valueText);

	            }
	            if(m_RaceSessionNameText)
	            {
	            	dbManager.SetSetting("racesessionName", m_RaceSessionNameText.valueText);
	            }
	        }
            catch(Exception ex)
			{
				Debug.LogException(ex);
			}
        }
        /// <summary>
        /// Closes the dialog through the state manager and hides the multiplayer_session plugin
        /// dialog. It then re-shows the flight or workbench dialogs to match the state and stores
        /// both session names in the database manager.
        /// </summary>
        public override void ClickClose()
        {
        	try
        	{
				ApplicationManager appManager = ApplicationManager.instance;
	            DatabaseManager dbManager = DatabaseManager.instance;
				UIStateManager stateManager 	= UIStateManager.instance;
				if(stateManager)
				{
					stateManager.HideOnlineMenu();
				}

				if(appManager)
				{	
					PluginEvent ev = new PluginEvent();
					ev.arg1 = "multiplayer_session";
					appManager.SendPluginEvent("hideDialog", ev);
				}

				if(appManager)
				{
					if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
					{
						PluginEvent ev = new PluginEvent();
						appManager.SendPluginEvent("showFlightDialogs", ev);
					}
					else if(appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
					{
						PluginEvent ev = new PluginEvent();
						appManager.SendPluginEvent("showWorkbenchDialogs", ev);
					}
				}

	            if(m_SessionNameText)
	            {
	            	dbManager.SetSetting("sessionName", m_SessionNameText.valueText);
	            }
	            if(m_RaceSessionNameText)
	            {
	            	dbManager.SetSetting("racesessionName", m_RaceSessionNameText.valueText);
	            }
			}
        	catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
        /// <summary>
        /// Refills all three region dropdowns from the stored region, with isInitialising raised so
        /// the value changes this causes are ignored by the region handlers. PopulateRegions
        /// catches its own errors, so the flag is always lowered again.
        /// </summary>
        public void PopulateAllRegionDropDowns()
        {
        	try
        	{
        		isInitialising = true;
				PopulateRegions(m_RegionDropDown);
				PopulateRegions(m_SessionRegionDropDown);
				PopulateRegions(m_RaceSessionRegionDropDown);
        		isInitialising = false;
        	}
        	catch(Exception ex)
        	{
        		Debug.LogException(ex);
        	}
        }
        /// <summary>
        /// Reads the region from the dropdown itself rather than from the argument. It applies the
        /// region to the connector, stores it under MultiplayerRegion and reconnects. It then
        /// refills all three dropdowns so they show the same choice: picking the third entry stores
        /// 2, and all three then show that entry.
        /// </summary>
        public void OnRegionDropDown(int val)
        {
			try
			{
				if (isInitialising)
				{
					return;
				}

				if (m_RegionDropDown)
				{
		            int region = m_RegionDropDown.dropdown.value;

		            MultiplayerConnector.region = region;

					PlayerPrefs.SetInt("MultiplayerRegion", region);

		            MultiplayerConnector.instance.Reconnect(); // need to reconnect for it to take effect
				}

				PopulateAllRegionDropDowns();
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
        /// <summary>
        /// Same steps as OnRegionDropDown, reading m_SessionRegionDropDown instead.
        /// </summary>
        public void OnSessionRegionDropDown(int val)
        {
			try
			{
				if (isInitialising)
				{
					return;
				}
				if (m_SessionRegionDropDown)
				{
		            int region = m_SessionRegionDropDown.dropdown.value;

		            MultiplayerConnector.region = region;

					PlayerPrefs.SetInt("MultiplayerRegion", region);

		            MultiplayerConnector.instance.Reconnect(); // need to reconnect for it to take effect
				}

				PopulateAllRegionDropDowns();
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
        /// <summary>
        /// Same steps as OnRegionDropDown, reading m_RaceSessionRegionDropDown instead.
        /// </summary>
        public void OnRaceSessionRegionDropDown(int val)
        {
			try
			{
				if (isInitialising)
				{
					return;
				}
				if (m_RaceSessionRegionDropDown)
				{
		            int region = m_RaceSessionRegionDropDown.dropdown.value;

		            MultiplayerConnector.region = region;
					PlayerPrefs.SetInt("MultiplayerRegion", region);

		            MultiplayerConnector.instance.Reconnect(); // need to reconnect for it to take effect
				}

				PopulateAllRegionDropDowns();
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Each name field writes straight to the shared playerName, so the three handlers
		/// overwrite each other. The create and join handlers also copy their own field in again
		/// before acting.
		/// </summary>
		public void OnPlayerNameTextChanged(string val)
		{
			try
			{
				ApplicationManager appManager = ApplicationManager.instance;
				appManager.playerName = m_PlayerNameText.valueText;
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		public void OnJoinPlayerNameTextChanged(string val)
		{
			try
			{
				ApplicationManager appManager = ApplicationManager.instance;
				appManager.playerName = m_JoinPlayerNameText.valueText;
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		public void OnRacePlayerNameTextChanged(string val)
		{
			try
			{
				ApplicationManager appManager = ApplicationManager.instance;
				appManager.playerName = m_RacePlayerNameText.valueText;
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}
}
