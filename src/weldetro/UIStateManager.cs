/*
 * Drives which menus, dialogs and overlays the UI shows, using a top-level mode (home, flight,
 * workbench) plus a separate sub-state for each mode. Each sub-state setter runs a leave hook for
 * the old value, records that value as the previous one, stores the new value and runs an enter
 * hook; the hooks show or hide the matching dialogs on the UIManager singleton. The public
 * Show/Hide methods, the quick-menu handlers and the Escape key only pick a sub-state value for
 * the current mode, so dialog switching goes through those setters. Every frame, Update runs
 * per-mode checks and then UpdateLogic, which hides overlays after three seconds without mouse
 * movement and tracks switch-indicator changes. HUD and visual transmitter visibility is saved as
 * a JSON setting when a mode's Normal sub-state is left and restored when it is entered.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

namespace weldetro
{
	/// <summary>
	/// One instance is kept alive across scene loads, and other code reaches it through the static
	/// instance property.
	/// </summary>
	public class UIStateManager : MonoBehaviour
	{
		/// <summary>
		/// Top-level mode. Each value except None owns one of the sub-state fields below. The
		/// Show/Hide methods only drive the sub-state of the current mode.
		/// </summary>
		public enum State
		{
			None,
			Home,
			Flight,
			Workbench,
		}

		/// <summary>
		/// Sub-states of the home screen. MyModels has no case in the home enter and leave hooks,
		/// so entering it shows nothing and leaving it hides nothing.
		/// </summary>
		public enum HomeState
		{
			None,
			Normal,
			MyModels,
			ModelHanger,
			ScenerySelect,
			HomeMenu,
			Online,
			Race,
			SystemSettings,
			TransmitterSettings,
			Training,
			Stats,
		}

		/// <summary>
		/// Sub-states while flying. The value list matches the other two sub-state enums, but each
		/// enum has its own hooks with their own dialog handling.
		/// </summary>
		public enum FlightState
		{
			None,
			Normal,
			MyModels,
			ModelHanger,
			ScenerySelect,
			HomeMenu,
			Online,
			Race,
			SystemSettings,
			TransmitterSettings,
			Training,
			Stats,
		}

		/// <summary>
		/// Sub-states of the workbench. None has no case in the workbench hooks, so moving to or
		/// from None runs no dialog work on that side.
		/// </summary>
		public enum WorkbenchState
		{
			None,
			Normal,
			MyModels,
			ModelHanger,
			ScenerySelect,
			HomeMenu,
			Online,
			Race,
			SystemSettings,
			TransmitterSettings,
			Training,
			Stats,
		}

		/// <summary>
		/// Starts at Home, so the state = State.Home assignment in Start changes nothing and runs
		/// no hooks unless the inspector stored another value.
		/// </summary>
		[SerializeField]
		private State m_State = State.Home;
		/// <summary>
		/// Written by the homeState setter on every change and read back by RestorePreviousState.
		/// </summary>
		[SerializeField]
		private HomeState m_PreviousHomeState;
		/// <summary>
		/// Defaults to None, the first enum value, unless serialized otherwise. Start moves it to
		/// HomeMenu.
		/// </summary>
		[SerializeField]
		private HomeState m_HomeState;
		[SerializeField]
		private WorkbenchState m_PreviousWorkbenchState;
		[SerializeField]
		private WorkbenchState m_WorkbenchState;
		[SerializeField]
		private FlightState m_PreviousFlightState;
		[SerializeField]
		private FlightState m_FlightState;
		/// <summary>
		/// These scene objects are toggled directly with SetActive rather than through UIManager
		/// dialogs.
		/// </summary>
		public GameObject m_RaceControlMenu;
		public GameObject m_QuickMenu;
		public GameObject m_QuickMenuWorkbench;
		public GameObject m_MultiplayControlsMenu;
		public GameObject m_DebugMenu;
		public GameObject m_SpectatorUI;
		public GameObject m_FlightPanelUI;
		/// <summary>
		/// Switch-indicator data from the previous frame. UpdateLogic compares each field with the
		/// current data to detect a switch change.
		/// </summary>
		[SerializeField] private WeldetroSwitchIndicatorsData m_PrevSwitchIndicatorsData;
		/// <summary>
		/// Time.time of the last detected switch change. The indicators stay visible for three
		/// seconds after it.
		/// </summary>
		[SerializeField] private float m_switchIndicatorEventTime;
		[SerializeField] private bool m_IsChatMinimised;
		[SerializeField] private bool m_IsLoading;
		/// <summary>
		/// Read by RestoreDialogState to show or hide the flight recorder, in place of any value
		/// from the saved JSON.
		/// </summary>
		[SerializeField] private bool m_IsRecorderVisible;

		private static UIStateManager _instance;

		public bool isRecorderVisible
		{
			get
			{
				return m_IsRecorderVisible;
			}
			set
			{
				m_IsRecorderVisible = value;
			}
		}

		public bool isChatMinimised
		{
			get
			{
				return m_IsChatMinimised;
			}
			set
			{
				m_IsChatMinimised = value;
			}
		}

		/// <summary>
		/// The loading screen is shown only on a false-to-true change. Setting the flag to false
		/// just records it and hides nothing here, so the screen is hidden through other calls such
		/// as HideLoadingDialog.
		/// </summary>
		public bool isLoading
		{
			get
			{
				return m_IsLoading;
			}
			set
			{
				if (m_IsLoading != value)
				{
					m_IsLoading = value;
					if (m_IsLoading)
					{
						UIManager uIManager = UIManager.instance;
						if (uIManager)
						{
							uIManager.loadingScreen.Show();
						}
					}
				}
			}
		}

		/// <summary>
		/// Awake normally fills the field. The FindObjectOfType search runs only when the field is
		/// null or refers to a destroyed object, and it returns null when no instance exists in the
		/// loaded scenes.
		/// </summary>
		public static UIStateManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<UIStateManager>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// OnLeaveState runs with the old mode before the field changes, and OnEnterState runs
		/// after, so each hook switches on the value it needs. Assigning the current value does
		/// nothing. Sub-state fields are left as they are, so callers such as ShowFlightDialogs set
		/// them explicitly.
		/// </summary>
		public State state
		{
			get
			{
				return m_State;
			}

			set
			{
				if (m_State != value)
				{
					OnLeaveState();

					m_State = value;

					OnEnterState();
				}
			}
		}

		/// <summary>
		/// A plain write with no hooks. It lets callers change the value that RestorePreviousState
		/// will return to.
		/// </summary>
		public HomeState previousHomeState
		{
			get
			{
				return m_PreviousHomeState;
			}

			set
			{
				m_PreviousHomeState = value;
			}
		}

		/// <summary>
		/// Order matters here. OnLeaveHomeState reads the old m_HomeState to know which dialog to
		/// hide, then the old value becomes the previous one, then OnEnterHomeState shows the
		/// dialog for the new value. Example: going from HomeMenu to Stats hides the start menu,
		/// stores HomeMenu as previous and shows the stats menu.
		/// </summary>
		public HomeState homeState
		{
			get
			{
				return m_HomeState;
			}

			set
			{
				if (m_HomeState != value)
				{
					OnLeaveHomeState();

					m_PreviousHomeState = m_HomeState;
					m_HomeState = value;

					OnEnterHomeState();
				}
			}
		}

		public WorkbenchState previousWorkbenchState
		{
			get
			{
				return m_PreviousWorkbenchState;
			}

			set
			{
				m_PreviousWorkbenchState = value;
			}
		}

		/// <summary>
		/// Follows the same leave, record, enter sequence as homeState, using the workbench hooks.
		/// </summary>
		public WorkbenchState workbenchState
		{
			get
			{
				return m_WorkbenchState;
			}

			set
			{
				if (m_WorkbenchState != value)
				{
					OnLeaveWorkbenchState();

					m_PreviousWorkbenchState = m_WorkbenchState;
					m_WorkbenchState = value;

					OnEnterWorkbenchState();
				}
			}
		}

		public FlightState previousFlightState
		{
			get
			{
				return m_PreviousFlightState;
			}

			set
			{
				m_PreviousFlightState = value;
			}
		}

		/// <summary>
		/// Follows the same sequence for flight. Leaving Normal saves dialog visibility, so it is
		/// captured before the entering hook calls HideAllDialogs.
		/// </summary>
		public FlightState flightState
		{
			get
			{
				return m_FlightState;
			}

			set
			{
				if (m_FlightState != value)
				{
					OnLeaveFlightState();

					m_PreviousFlightState = m_FlightState;
					m_FlightState = value;

					OnEnterFlightState();
				}
			}
		}

		/// <summary>
		/// Reacts to the new top-level mode. Entering Flight hides the start menu dialog. Entering
		/// Workbench asks LoadingManager to load the thumbnails components bundle, which
		/// OnLeaveState unloads again. Exceptions are logged, and the field has already changed by
		/// then.
		/// </summary>
		void OnEnterState()
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_State)
					{
						case State.None:
							break;

						case State.Home:
						break;

						case State.Flight:
						{
							if (uiManager.startMenu)
							{
								uiManager.startMenu.dialog.Hide();
							}
							break;
						}
						case State.Workbench:
						{
							LoadingManager loadingManager = LoadingManager.instance;
							loadingManager.LoadThumbsComponentsBundle();
							break;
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
		/// Runs while m_State still holds the mode being left. For every mode except None it hides
		/// all UIManager dialogs other than the loading and splash screens. Leaving Workbench also
		/// unloads the bundle loaded on entry. An exception is logged and the setter still stores
		/// the new mode.
		/// </summary>
		void OnLeaveState()
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_State)
					{
						case State.None:
							break;
						
						case State.Home:
						{
							HideDialogs();
							break;
						}

						case State.Flight:
						{
							HideDialogs();
							break;
						}
						case State.Workbench:
						{
							HideDialogs();

							LoadingManager loadingManager = LoadingManager.instance;
							loadingManager.UnloadThumbsComponentsBundle();

							break;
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
		/// Shows the one dialog that matches the new home sub-state; Normal and HomeMenu both show
		/// the start menu. Nothing is hidden first, because OnLeaveHomeState has already hidden the
		/// old dialog. Exceptions are logged as text with LogError rather than LogException.
		/// </summary>
		void OnEnterHomeState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_HomeState)
					{
						case HomeState.None:
							break;
						
						case HomeState.Normal:
							uiManager.startMenu.dialog.Show();
							break;
							
						case HomeState.HomeMenu:
							uiManager.startMenu.dialog.Show();
							break;
							
						case HomeState.Online:
							uiManager.onlineMenu.dialog.Show();
							break;
							
						case HomeState.Race:
							uiManager.raceSettingsMenu.dialog.Show();
							break;
							
						case HomeState.SystemSettings:
							uiManager.systemSettings.dialog.Show();
							break;
							
						case HomeState.TransmitterSettings:
							uiManager.inputConfiguration.dialog.Show();
							break;
							
						case HomeState.ModelHanger:
							uiManager.modelHanger.dialog.Show();
							break;
							
						case HomeState.ScenerySelect:
							uiManager.scenerySelector.dialog.Show();
							break;

						case HomeState.Training:
							uiManager.trainingMenu.dialog.Show();
							break;

						case HomeState.Stats:
							uiManager.statsMenu.dialog.Show();
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.ToString());
			}
		}

		/// <summary>
		/// Hides the dialog of the home sub-state being left. None also hides the start menu, which
		/// is what happens on the first change made in Start.
		/// </summary>
		void OnLeaveHomeState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_HomeState)
					{
						case HomeState.None:
							uiManager.startMenu.dialog.Hide();
						break;
						
						case HomeState.Normal:
							uiManager.startMenu.dialog.Hide();
							break;
							
						case HomeState.HomeMenu:
							uiManager.startMenu.dialog.Hide();
							break;
							
						case HomeState.Online:
							uiManager.onlineMenu.dialog.Hide();
							break;
							
						case HomeState.Race:
							uiManager.raceSettingsMenu.dialog.Hide();
							break;
							
						case HomeState.SystemSettings:
							uiManager.systemSettings.dialog.Hide();
							break;
							
						case HomeState.TransmitterSettings:
							uiManager.inputConfiguration.dialog.Hide();
							break;
							
						case HomeState.ModelHanger:
							uiManager.modelHanger.dialog.Hide();
							break;
							
						case HomeState.ScenerySelect:
							uiManager.scenerySelector.dialog.Hide();
							break;

						case HomeState.Training:
							uiManager.trainingMenu.dialog.Hide();
							break;

						case HomeState.Stats:
							uiManager.statsMenu.dialog.Hide();
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.ToString());
			}
		}

		/// <summary>
		/// Every case except None first hides every dialog, loading and splash screens included,
		/// and then shows the dialog for the new flight sub-state. Normal shows the switch
		/// indicators, and RestoreDialogState then re-applies the saved HUD, visual transmitter and
		/// recorder visibility. MyModels shows nothing.
		/// </summary>
		void OnEnterFlightState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_FlightState)
					{
						case FlightState.None:
							break;
						
						case FlightState.Normal:
						{
							HideAllDialogs();
							uiManager.switchIndicators.dialog.Show();

							RestoreDialogState();
							break;
						}
						
						case FlightState.MyModels:
						{
							HideAllDialogs();
							break;
						}
						
						case FlightState.ModelHanger:
						{
							HideAllDialogs();
							uiManager.modelHanger.dialog.Show();
							break;
						}
						
						case FlightState.ScenerySelect:
						{
							HideAllDialogs();
							uiManager.scenerySelector.dialog.Show();
							break;
						}
						
						case FlightState.HomeMenu:
						{
							HideAllDialogs();
							uiManager.startMenu.dialog.Show();
							break;
						}
						
						case FlightState.Online:
						{
							HideAllDialogs();
							uiManager.onlineMenu.dialog.Show();
							break;
						}
						
						case FlightState.Race:
						{
							HideAllDialogs();
							uiManager.raceSettingsMenu.dialog.Show();
							break;
						}

						case FlightState.SystemSettings:
						{
							HideAllDialogs();
							uiManager.systemSettings.dialog.Show();
							break;
						}
						
						case FlightState.TransmitterSettings:
						{
							HideAllDialogs();
							uiManager.inputConfiguration.dialog.Show();
							break;
						}

						case FlightState.Training:
						{
							HideAllDialogs();
							uiManager.trainingMenu.dialog.Show();
							break;
						}

						case FlightState.Stats:
						{
							HideAllDialogs();
							uiManager.statsMenu.dialog.Show();
							break;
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
		/// Hides only the dialog of the flight sub-state being left. Leaving Normal instead saves
		/// HUD and visual transmitter visibility with SaveDialogState while those dialogs are still
		/// on screen, before the next enter hook's HideAllDialogs clears them.
		/// </summary>
		void OnLeaveFlightState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_FlightState)
					{
						case FlightState.None:
						{
							break;
						}
						
						case FlightState.Normal:
						{
							SaveDialogState();
							break;
						}
						
						case FlightState.MyModels:
						{
							break;
						}
						
						case FlightState.ModelHanger:
						{
							uiManager.modelHanger.dialog.Hide();
							break;
						}

						case FlightState.HomeMenu:
						{
							if (uiManager.startMenu)
							{
								uiManager.startMenu.dialog.Hide();
							}
							break;
						}
						
						case FlightState.ScenerySelect:
						{
							uiManager.scenerySelector.dialog.Hide();
							break;
						}
						
						case FlightState.Online:
						{
							uiManager.onlineMenu.dialog.Hide();
							break;
						}
						
						case FlightState.Race:
						{
							uiManager.raceSettingsMenu.dialog.Hide();
							break;
						}
						
						case FlightState.SystemSettings:
						{
							uiManager.systemSettings.dialog.Hide();
							break;
						}
						
						case FlightState.TransmitterSettings:
						{
							uiManager.inputConfiguration.dialog.Hide();
							break;
						}
						
						case FlightState.Training:
						{
							uiManager.trainingMenu.dialog.Hide();
							break;
						}
						
						case FlightState.Stats:
						{
							uiManager.statsMenu.dialog.Hide();
							break;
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
		/// Works like OnEnterFlightState, but Normal also shows the component selector next to the
		/// switch indicators, and HomeMenu checks startMenu before showing it. None has no case, so
		/// switching to None leaves the current dialogs as they are.
		/// </summary>
		void OnEnterWorkbenchState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_WorkbenchState)
					{
						case WorkbenchState.Normal:
						{
							HideAllDialogs();
							uiManager.componentSelector.dialog.Show();
							uiManager.switchIndicators.dialog.Show();

							RestoreDialogState();
							break;
						}
						
						case WorkbenchState.MyModels:
						{
							HideAllDialogs();
							break;
						}
						
						case WorkbenchState.ModelHanger:
						{
							HideAllDialogs();
							uiManager.modelHanger.dialog.Show();
							break;
						}
						
						case WorkbenchState.HomeMenu:
						{
							HideAllDialogs();
							if (uiManager.startMenu)
							{
								uiManager.startMenu.dialog.Show();
							}
							break;
						}
						
						case WorkbenchState.ScenerySelect:
						{
							HideAllDialogs();
							uiManager.scenerySelector.dialog.Show();
							break;
						}
						
						case WorkbenchState.Online:
						{
							HideAllDialogs();
							uiManager.onlineMenu.dialog.Show();
							break;
						}
						
						case WorkbenchState.Race:
						{
							HideAllDialogs();
							uiManager.raceSettingsMenu.dialog.Show();
							break;
						}
						
						case WorkbenchState.SystemSettings:
						{
							HideAllDialogs();
							uiManager.systemSettings.dialog.Show();
							break;
						}
						
						case WorkbenchState.TransmitterSettings:
						{
							HideAllDialogs();
							uiManager.inputConfiguration.dialog.Show();
							break;
						}
						
						case WorkbenchState.Training:
						{
							HideAllDialogs();
							uiManager.trainingMenu.dialog.Show();
							break;
						}
						
						case WorkbenchState.Stats:
						{
							HideAllDialogs();
							uiManager.statsMenu.dialog.Show();
							break;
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
		/// Mirrors OnLeaveFlightState for the workbench. Normal saves dialog visibility, the other
		/// sub-states hide their own dialog, and MyModels and None do nothing.
		/// </summary>
		void OnLeaveWorkbenchState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					switch (m_WorkbenchState)
					{
						case WorkbenchState.Normal:
						{
							SaveDialogState();
							break;
						}
						
						case WorkbenchState.MyModels:
						{
							break;
						}
						
						case WorkbenchState.ModelHanger:
						{
							uiManager.modelHanger.dialog.Hide();
							break;
						}
						
						case WorkbenchState.HomeMenu:
						{
							if (uiManager.startMenu)
							{
								uiManager.startMenu.dialog.Hide();
							}
							break;
						}
						
						case WorkbenchState.ScenerySelect:
						{
							uiManager.scenerySelector.dialog.Hide();
							break;
						}
						
						case WorkbenchState.Online:
						{
							uiManager.onlineMenu.dialog.Hide();
							break;
						}
						
						case WorkbenchState.Race:
						{
							uiManager.raceSettingsMenu.dialog.Hide();
							break;
						}
						
						case WorkbenchState.SystemSettings:
						{
							uiManager.systemSettings.dialog.Hide();
							break;
						}
						
						case WorkbenchState.TransmitterSettings:
						{
							uiManager.inputConfiguration.dialog.Hide();
							break;
						}
						
						case WorkbenchState.Training:
						{
							uiManager.trainingMenu.dialog.Hide();
							break;
						}
						
						case WorkbenchState.Stats:
						{
							uiManager.statsMenu.dialog.Hide();
							break;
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
		/// Sets the singleton early so other objects' Start methods can reach it through instance
		/// without a scene search.
		/// </summary>
		public void Awake()
		{
			_instance = this;
		}
		
		/// <summary>
		/// Start runs after the Awake calls of objects in the same scene, so singletons set in
		/// Awake can be used here. It marks the object to survive scene loads, subscribes to the
		/// ApplicationManager scene events and opens the home menu. Changing homeState from its
		/// default None hides and then shows the start menu.
		/// </summary>
		void Start()
		{
			try
			{
				_instance = this;

				DontDestroyOnLoad(gameObject);

				ApplicationManager.sceneLoaded += SceneWasLoaded;
				ApplicationManager.sceneUnloaded += SceneWasUnloaded;
				state = State.Home;
				homeState = HomeState.HomeMenu;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Removes the handlers added in Start so the static events stop calling this object once
		/// it is destroyed.
		/// </summary>
		public void OnDestroy()
		{
			try
			{
				ApplicationManager.sceneLoaded -= SceneWasLoaded;
				ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		
		/// <summary>
		/// Turns off the multiplayer controls and spectator objects and hides the chat dialog. Each
		/// is changed only if it is currently shown, so calling this every frame while offline
		/// makes no redundant calls.
		/// </summary>
		void HideOnlineDialogs()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;

			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager)
				{
					if (m_MultiplayControlsMenu && m_MultiplayControlsMenu.activeInHierarchy)
					{
						m_MultiplayControlsMenu.SetActive(false);
					}

					if (m_SpectatorUI && m_SpectatorUI.activeInHierarchy)
					{
						m_SpectatorUI.SetActive(false);
					}

					if (uiManager.chat && uiManager.chat.dialog.visible)
					{
						uiManager.chat.dialog.Hide();
					}
				}				
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		void UpdateFlightState()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			UIManager uiManager = UIManager.instance;
			switch (m_FlightState)
			{
				case FlightState.None:
					break;
				
				case FlightState.Normal:
				{
					break;
				}

				case FlightState.MyModels:
				{
					break;
				}

				case FlightState.ModelHanger:
				{
					break;
				}

				case FlightState.HomeMenu:
				{
					break;
				}

				case FlightState.ScenerySelect:
				{
					break;
				}
												
				case FlightState.Online:
				{
					break;
				}

				case FlightState.Race:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Called from Update only while state is Workbench. In Normal it keeps the CG mode info
		/// dialog in step with ApplicationManager.isCgMode each frame, calling Show or Hide only
		/// when the visibility differs.
		/// </summary>
		void UpdateWorkbenchState()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			UIManager uiManager = UIManager.instance;
			switch (m_WorkbenchState)
			{
				case WorkbenchState.Normal:
				{
					if (applicationManager.isCgMode)
					{
						if (!uiManager.cgModeInfo.dialog.visible) uiManager.cgModeInfo.dialog.Show();
					}
					else
					{
						if (uiManager.cgModeInfo.dialog.visible) uiManager.cgModeInfo.dialog.Hide();
					}
					break;
				}

				case WorkbenchState.MyModels:
				{
					break;
				}
				
				case WorkbenchState.ModelHanger:
				{
					break;
				}
				
				case WorkbenchState.HomeMenu:
				{
					break;
				}
				
				case WorkbenchState.ScenerySelect:
				{
					break;
				}
								
				case WorkbenchState.Online:
				{
					break;
				}
				
				case WorkbenchState.Race:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Runs the per-mode frame work first and UpdateLogic second. UpdateLogic runs in every
		/// mode, including Home and None.
		/// </summary>
		void Update()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			UIManager uiManager = UIManager.instance;
			switch (m_State)
			{
				case State.None:
					break;
				
				case State.Home:
					break;
				
				case State.Flight:
					UpdateFlightState();
					break;
				
				case State.Workbench:
					UpdateWorkbenchState();
					break;
			}
			UpdateLogic();
		}

		/// <summary>
		/// Called each frame while connected and inside a room with no fullscreen dialog. The
		/// multiplayer controls are hidden once more than 3 seconds have passed since the last
		/// mouse move and shown otherwise, and MultiplayControl.UpdateInfo refreshes them every
		/// frame. Example: if the mouse last moved at 20.0, the controls turn off at 23.5. Chat is
		/// shown if it is hidden.
		/// </summary>
		void ShowOnlineDialogs()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			UIManager uiManager = UIManager.instance;

			if (m_MultiplayControlsMenu)
			{
				if (!uiManager.isFullscreenDialogDisplayed)
				{
					if (applicationManager.lastMouseMoveTime + 3.0f < Time.time)
					{
						m_MultiplayControlsMenu.SetActive(false);
					}
					else
					{
						m_MultiplayControlsMenu.SetActive(true);
					}

					MultiplayControl ctrl = m_MultiplayControlsMenu.GetComponent<MultiplayControl>();
					if (ctrl)
					{
						ctrl.UpdateInfo();
					}
				}
				else
				{
					m_MultiplayControlsMenu.SetActive(false);
				}
			}
			
			if (uiManager.chat && !uiManager.chat.dialog.visible)
			{
				uiManager.chat.dialog.Show();
			}
		}

		/// <summary>
		/// Frame logic shared by all modes. Each overlay is shown while the mouse moved within the
		/// last 3 seconds and hidden after that. It is hidden outright while a fullscreen dialog is
		/// up or when the application state does not fit the overlay. Most branches check the
		/// active flag first, so SetActive is called only on a change.
		/// </summary>
		void UpdateLogic()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			UIManager uiManager = UIManager.instance;

			// Online overlays are left untouched while a fullscreen dialog is displayed. Otherwise
			// they are shown only when connected and inside a room, and hidden in every other
			// case.
			if (!uiManager.isFullscreenDialogDisplayed)
			{
				if (PhotonNetwork.connected)
				{				
					if (PhotonNetwork.inRoom)
					{
						ShowOnlineDialogs();
					}
					else
					{
						HideOnlineDialogs();
					}
				}
				else
				{
					HideOnlineDialogs();
				}
			}

			// In the scene editor before play, the editor GUI is shown and the flight panel
			// handling below is skipped for that frame.
			SceneEditorManager sceneEditorManager = SceneEditorManager.instance;
			if (sceneEditorManager.isEditor && !sceneEditorManager.isPlaying)
			{
				uiManager.sceneEditorManagerGUI.dialog.Show();
			}
			else
			{
				// The flight panel is shown only in the flight application state, with no
				// fullscreen dialog and recent mouse movement. Any other application state turns
				// it off.
				if (m_FlightPanelUI)
				{
					if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
					{
						if (uiManager.isFullscreenDialogDisplayed)
						{
							if (m_FlightPanelUI.GetActive())
							{
								m_FlightPanelUI.SetActive(false);
							}
						}
						else
						{
							// Example: if the mouse last moved at 10.0, the panel stays on at 12.9
							// and turns off at 13.1.
							if (applicationManager.lastMouseMoveTime + 3.0f < Time.time)
							{
								if (m_FlightPanelUI.GetActive())
								{
									m_FlightPanelUI.SetActive(false);
								}
							}
							else
							{
								if (!m_FlightPanelUI.GetActive())
								{
									m_FlightPanelUI.SetActive(true);
								}
							}
						}
					}
					else
					{
						if (m_FlightPanelUI.GetActive())
						{
							m_FlightPanelUI.SetActive(false);
						}
					}
				}
			}

			// The current switch data from ApplicationManager replaces the new struct at once.
			// That data is compared below and then stored as the snapshot.
			var indicatorsData = new WeldetroSwitchIndicatorsData();
			
			var state = applicationManager.weldetroState;
			indicatorsData = state.switchIndicatorsData;

			// A difference in any listed field counts as a switch event and restarts the 3-second
			// display window. batteryState is not compared, so battery drain alone does not
			// restart the window.
			if (m_PrevSwitchIndicatorsData.acroMode != indicatorsData.acroMode ||
				m_PrevSwitchIndicatorsData.horizonMode != indicatorsData.horizonMode ||
				m_PrevSwitchIndicatorsData.angleMode != indicatorsData.angleMode ||
				m_PrevSwitchIndicatorsData.airMode != indicatorsData.airMode ||
				m_PrevSwitchIndicatorsData.rpm1 != indicatorsData.rpm1 ||
				m_PrevSwitchIndicatorsData.rpm2 != indicatorsData.rpm2 ||
				m_PrevSwitchIndicatorsData.rpm3 != indicatorsData.rpm3 ||
				m_PrevSwitchIndicatorsData.tx != indicatorsData.tx ||
				m_PrevSwitchIndicatorsData.adapter != indicatorsData.adapter ||
				m_PrevSwitchIndicatorsData.norm != indicatorsData.norm ||
				m_PrevSwitchIndicatorsData.idle != indicatorsData.idle ||
				m_PrevSwitchIndicatorsData.hold != indicatorsData.hold ||
				m_PrevSwitchIndicatorsData.dualRate != indicatorsData.dualRate ||
				m_PrevSwitchIndicatorsData.gearDown != indicatorsData.gearDown ||
				m_PrevSwitchIndicatorsData.flapDown != indicatorsData.flapDown ||
				m_PrevSwitchIndicatorsData.bail != indicatorsData.bail ||
				m_PrevSwitchIndicatorsData.bailMode != indicatorsData.bailMode ||
				m_PrevSwitchIndicatorsData.mode != indicatorsData.mode)
			{
				m_switchIndicatorEventTime = Time.time;
			}
			
			// The indicators show while the mouse moved in the last 3 seconds, while a switch
			// changed in the last 3 seconds, or while a model that is not nitro has battery below
			// 0.15. Example: an electric model at 0.10 battery keeps them up with no input, while
			// a nitro model at 0.10 hides them after 3 idle seconds.
			SwitchIndicators switchIndicators = uiManager.switchIndicators;
			if (switchIndicators)
			{
				// A missing controller, avatar or nitro flag counts as not nitro, so the
				// low-battery rule applies.
				bool bNitroModel = applicationManager.modelController && applicationManager.modelController.modelAvatar && applicationManager.modelController.modelAvatar.isNitro;
				if (applicationManager.lastMouseMoveTime + 3.0f > Time.time || m_switchIndicatorEventTime + 3.0f > Time.time
					|| (!bNitroModel && indicatorsData.batteryState < 0.15f))
				 {
					if (!switchIndicators.gameObject.GetActive())
					{
						switchIndicators.gameObject.SetActive(true);
					}
				}
				else
				{
					if (switchIndicators.gameObject.GetActive())
					{
						switchIndicators.gameObject.SetActive(false);
					}
				}
			}
			// Stored after the comparison so the next frame compares against this frame's values.
			m_PrevSwitchIndicatorsData = indicatorsData;

			// The flight quick menu is used in both flight and playback. It is turned off outright
			// while any of the listed settings, transmitter, quick setup or recorder dialogs is
			// visible, or while a fullscreen dialog is shown.
			if (m_QuickMenu)
			{
				if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT ||
					applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK)
				{
					if (uiManager.modelSettings.dialog.visible ||
						uiManager.virtualTransmitter.dialog.visible ||
						uiManager.quickFixedWing.visible ||
						uiManager.quickTail.visible ||
						uiManager.flightRecorder.dialog.visible ||
						uiManager.isFullscreenDialogDisplayed)
					{
						m_QuickMenu.SetActive(false);
					}
					else
					{
						// The comparison is strict, so at exactly 3 seconds after the last mouse
						// move the menu is still shown.
						if (applicationManager.lastMouseMoveTime + 3.0f < Time.time)
						{
							if (m_QuickMenu.GetActive())
							{
								m_QuickMenu.SetActive(false);
							}
						}
						else
						{
							if (!m_QuickMenu.GetActive())
							{
								m_QuickMenu.SetActive(true);
							}
						}
					}
				}
				else
				{
					if (m_QuickMenu.GetActive())
					{
						m_QuickMenu.SetActive(false);
					}
				}
			}

			// The workbench quick menu follows the same idle rule in the workbench state and is
			// blocked by the virtual transmitter, race settings or scenery selector dialogs.
			if (m_QuickMenuWorkbench)
			{
				if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
				{
					if (uiManager.virtualTransmitter.dialog.visible ||
						uiManager.raceSettingsMenu.dialog.visible ||
						uiManager.scenerySelector.dialog.visible ||
						uiManager.isFullscreenDialogDisplayed)
					{
						m_QuickMenuWorkbench.SetActive(false);
					}
					else
					{
						if (applicationManager.lastMouseMoveTime + 3.0f < Time.time)
						{
							if (m_QuickMenuWorkbench.GetActive())
							{
								m_QuickMenuWorkbench.SetActive(false);
							}
						}
						else
						{
							if (!m_QuickMenuWorkbench.GetActive())
							{
								m_QuickMenuWorkbench.SetActive(true);
							}
						}
					}
				}
				else
				{
					if (m_QuickMenuWorkbench.GetActive())
					{
						m_QuickMenuWorkbench.SetActive(false);
					}
				}
			}

			// Fades the workbench controls out once more than 10 seconds have passed since the
			// level loaded. The isHiding check stops FadeOut from being started again on every
			// frame of the fade.
			if (applicationManager && uiManager && uiManager.workbenchControls &&
				uiManager.workbenchControls.visible && !uiManager.workbenchControls.isHiding &&
				Time.timeSinceLevelLoad > 10.0f)
			{
				uiManager.workbenchControls.FadeOut();
			}
		}

		/// <summary>
		/// Resets the QuickMenu component on the quick-menu object. Does nothing if the object or
		/// the component is absent.
		/// </summary>
		public void UpdateScreenSize()
		{
			if (m_QuickMenu)
			{
				QuickMenu menu = m_QuickMenu.GetComponent<QuickMenu>();
				if (menu)
				{
					menu.Reset();
				}
			}
		}

		/// <summary>
		/// Handles keys through IMGUI events. Escape toggles the pause menu in Flight and
		/// Workbench: a HomeMenu sub-state returns to Normal, and any other sub-state opens
		/// HomeMenu. Home mode ignores Escape.
		/// </summary>
		private void OnGUI()
		{
			Event e = Event.current;
			switch (e.type)
			{
				case EventType.KeyDown:
				{
					if (e.keyCode == KeyCode.Escape)
					{
						if (state == State.Flight)
						{
							if (flightState == FlightState.HomeMenu)
							{
								HidePauseMenu();
							}
							else
							{
								ShowPauseMenu();
							}
						}
						else if (state == State.Workbench)
						{
							if (workbenchState == WorkbenchState.HomeMenu)
							{
								HidePauseMenu();
							}
							else
							{
								ShowPauseMenu();
							}
						}
					}

					ApplicationManager applicationManager = ApplicationManager.instance;					
					UIManager uiManager = UIManager.instance;
					// F5 toggles the visual transmitter only while ApplicationManager's keyboard
					// lock count is zero.
					if (applicationManager.keyboardLockInputRefCount == 0)
					{
						if (e.keyCode == KeyCode.F5)
						{
							if (uiManager.visualTransmitterDialog.dialog.visible)
							{
								uiManager.visualTransmitterDialog.dialog.Hide();
							}
							else
							{
								uiManager.visualTransmitterDialog.dialog.Show();
							}
						}
					}

					// Ctrl+Shift+F1 and Ctrl+Shift+D toggle the dev and debug menus, whatever the
					// keyboard lock count.
					if (e.shift && e.control && e.keyCode == KeyCode.F1)
					{
						if (uiManager.devMenu.gameObject.activeInHierarchy)
						{
							uiManager.devMenu.gameObject.SetActive(false);
						}
						else
						{
							uiManager.devMenu.gameObject.SetActive(true);
						}
					}
					
					if (e.shift && e.control && e.keyCode == KeyCode.D)
					{
						if (m_DebugMenu.activeInHierarchy)
						{
							m_DebugMenu.SetActive(false);
						}
						else
						{
							m_DebugMenu.SetActive(true);
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Subscribed in Start. Fades the workbench controls in when the loaded scene's name
		/// contains Workbench or workbench. UpdateLogic fades them out again after 10 seconds of
		/// level time.
		/// </summary>
		public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				if (applicationManager)
				{
					UIManager uiManager = UIManager.instance;
					if ((scene.name.Contains("Workbench") || scene.name.Contains("workbench")))
					{
						if (uiManager && uiManager.workbenchControls)
						{
							uiManager.workbenchControls.FadeIn();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		
		public virtual void SceneWasUnloaded(Scene scene)
		{
			try
			{
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// The inspector button attribute lets this run from the editor. Setting flightState to
		/// None first runs the flight leave hook, which saves dialog visibility when leaving
		/// Normal. Every dialog is then hidden before the loading screen is shown, leaving it as
		/// the only dialog.
		/// </summary>
		[ButtonAttribute()]
		public void ShowLoadingDialog()
		{
			flightState = UIStateManager.FlightState.None;
			HideAllDialogs();
			UIManager uiManager = UIManager.instance;
			if (uiManager && uiManager.loadingScreen)
			{
				uiManager.loadingScreen.Show();
			}
		}

		[ButtonAttribute()]
		public void HideLoadingDialog()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager && uiManager.loadingScreen)
			{
				uiManager.loadingScreen.Hide();
			}
		}

		/// <summary>
		/// Switching mode hides the old mode's dialogs, home goes to None, flight enters Normal and
		/// restores saved visibility, and workbench goes to None. RestoreDialogState runs once more
		/// at the end; it covers the case where flight was already Normal, when the setter does
		/// nothing and its hook does not restore.
		/// </summary>
		[ButtonAttribute()]
		public void ShowFlightDialogs()
		{
			state = UIStateManager.State.Flight;
			homeState = UIStateManager.HomeState.None;
			flightState = UIStateManager.FlightState.Normal;
			workbenchState = UIStateManager.WorkbenchState.None;
			RestoreDialogState();
		}

		/// <summary>
		/// Flight goes to None and every sub-state is reset before the final assignment of Normal.
		/// Because of that reset, the workbench Normal enter hook runs even if the workbench was
		/// already Normal. It shows the component selector and switch indicators and restores saved
		/// visibility.
		/// </summary>
		[ButtonAttribute()]
		public void ShowWorkbenchDialogs()
		{
			flightState = UIStateManager.FlightState.None;
			HideAllDialogs();
			state = UIStateManager.State.Workbench;
			homeState = UIStateManager.HomeState.None;
			flightState = UIStateManager.FlightState.None;
			workbenchState = UIStateManager.WorkbenchState.None;
			state = UIStateManager.State.Workbench;
			flightState = UIStateManager.FlightState.None;
			workbenchState = UIStateManager.WorkbenchState.Normal;
		}

		/// <summary>
		/// Opens the home menu sub-state for the current mode; Escape and QuickMenuHome use it.
		/// With state None nothing changes.
		/// </summary>
		public void ShowPauseMenu()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.HomeMenu;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.HomeMenu;
					break;
			}
		}
		
		/// <summary>
		/// Returns the current mode to Normal. For Home this shows the start menu again, since
		/// Home's Normal shows the same dialog as HomeMenu.
		/// </summary>
		public void HidePauseMenu()
		{
			try
			{
				switch (state)
				{
					case State.Home:
						homeState = HomeState.Normal;
						break;
					
					case State.Flight:
						flightState = FlightState.Normal;
						break;
					
					case State.Workbench:
						workbenchState = WorkbenchState.Normal;
						break;
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		public void ShowScenerySelector()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.ScenerySelect;
					break;
				
				case State.Flight:
					flightState = FlightState.ScenerySelect;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.ScenerySelect;
					break;
			}
		}
		
		/// <summary>
		/// Home goes back to the home menu, while Flight and Workbench return to Normal, which
		/// restores their in-game dialogs.
		/// </summary>
		public void HideScenerySelector()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.Normal;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Normal;
					break;
			}
		}

		public void ShowOnlineMenu()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.Online;
					break;
				
				case State.Flight:
					flightState = FlightState.Online;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Online;
					break;
			}
		}
		
		/// <summary>
		/// Home returns to Normal here rather than HomeMenu, and both of those show the start menu.
		/// </summary>
		public void HideOnlineMenu()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.Normal;
					break;
				
				case State.Flight:
					flightState = FlightState.Normal;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Normal;
					break;
			}
		}

		public void ShowModelHanger()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.ModelHanger;
					break;
				
				case State.Flight:
					flightState = FlightState.ModelHanger;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.ModelHanger;
					break;
			}
		}
		
		public void HideModelHanger()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.Normal;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Normal;
					break;
			}
		}

		/// <summary>
		/// There is no Home case, so on the home screen this does nothing.
		/// </summary>
		public void ShowMyModels()
		{
			switch (state)
			{
				case State.Flight:
					flightState = FlightState.MyModels;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.MyModels;
					break;
			}
		}
		
		public void HideMyModels()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.Normal;
					break;
				
				case State.Flight:
					flightState = FlightState.Normal;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Normal;
					break;
			}
		}	

		/// <summary>
		/// Makes the same transitions as ShowPauseMenu.
		/// </summary>
		public void ShowStartMenu()
		{
			try
			{
				switch (state)
				{
					case State.Home:
						homeState = HomeState.HomeMenu;
						break;

					case State.Flight:
						flightState = FlightState.HomeMenu;
						break;

					case State.Workbench:
						workbenchState = WorkbenchState.HomeMenu;
						break;
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Sets the shared file browser to open a folder. Mode and folder flag are set before Show
		/// so the dialog opens in the right mode.
		/// </summary>
		public void ShowFolderOpenDialog()
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager && uiManager.fileBrowser)
				{
					uiManager.fileBrowser.mode = FileBrowserDialog.Mode.Open;
					uiManager.fileBrowser.isFolderMode = true;
					uiManager.fileBrowser.dialog.Show();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		public void ShowFileOpenDialog()
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager && uiManager.fileBrowser)
				{
					uiManager.fileBrowser.mode = FileBrowserDialog.Mode.Open;
					uiManager.fileBrowser.isFolderMode = false;
					uiManager.fileBrowser.dialog.Show();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// The directory and extension filter are set before the dialog is shown, and Goto moves to
		/// dir after Show.
		/// </summary>
		public void ShowFileOpenDialog(string dir, string extension)
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager && uiManager.fileBrowser)
				{
					uiManager.fileBrowser.SetDirectory(dir);
					uiManager.fileBrowser.SetExtension(extension);
					uiManager.fileBrowser.mode = FileBrowserDialog.Mode.Open;
					uiManager.fileBrowser.isFolderMode = false;
					uiManager.fileBrowser.dialog.Show();
					uiManager.fileBrowser.Goto(dir);
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Same as the folder variant, but in save mode with folder mode off.
		/// </summary>
		public void ShowFileSaveDialog()
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager && uiManager.fileBrowser)
				{
					uiManager.fileBrowser.mode = FileBrowserDialog.Mode.Save;
					uiManager.fileBrowser.isFolderMode = false;
					uiManager.fileBrowser.dialog.Show();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		public void ShowFileSaveDialog(string dir, string extension)
		{
			try
			{
				UIManager uiManager = UIManager.instance;
				if (uiManager && uiManager.fileBrowser)
				{
					uiManager.fileBrowser.SetDirectory(dir);
					uiManager.fileBrowser.SetExtension(extension);
					uiManager.fileBrowser.mode = FileBrowserDialog.Mode.Save;
					uiManager.fileBrowser.isFolderMode = false;
					uiManager.fileBrowser.dialog.Show();
					uiManager.fileBrowser.Goto(dir);
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		
		/// <summary>
		/// Switches the current mode to the online menu and starts a multiplayer connection through
		/// MultiplayerConnector. It then sends a plugin event asking to show the multiplayer
		/// session dialog and hide the rest.
		/// </summary>
		public void QuickMenuClick1()
		{
			// "online menu"
			ShowOnlineMenu();
			MultiplayerConnector.Instance.Connect();

			ApplicationManager applicationManager = ApplicationManager.instance;
			PluginEvent arg = new PluginEvent();
			arg.arg1 = "multiplayer_session";
			if (applicationManager)
			{
				applicationManager.SendPluginEvent("showDialogHideAll", arg);
			}
		}
		
		/// <summary>
		/// Shows the loading screen and waits 0.25 seconds of scaled time so the screen can appear
		/// before the scene change is requested. From flight it requests the workbench; from any
		/// other application state it requests a scene.
		/// </summary>
		IEnumerator GotoWBorSceneCoroutine()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager)
			{
				uiManager.ShowLoadingScreen();
			}

			yield return new WaitForSeconds(0.25f);

			ApplicationManager applicationManager = ApplicationManager.instance;

			if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
			{
				PluginEvent arg1 = new PluginEvent();
				if (applicationManager)
				{
					applicationManager.SendPluginEvent("goToWorkbench", arg1);
				}
			}
			else
			{
				PluginEvent arg2 = new PluginEvent();
				if (applicationManager)
				{
					applicationManager.SendPluginEvent("goToScene", arg2);
				}
			}
		}

		/// <summary>
		/// Started on this object, which is kept across scene loads, so the scene change it
		/// requests does not stop the coroutine.
		/// </summary>
		public void QuickMenuClick2()
		{
			StartCoroutine(GotoWBorSceneCoroutine());
		}

		/// <summary>
		/// In flight, opens the quick settings dialog for the current model's type. The helicopter
		/// and plane dialogs are also announced with a showDialog plugin event, while the
		/// multi-rotor dialog is only shown locally. In the workbench it opens the virtual
		/// transmitter instead. Other application states do nothing.
		/// </summary>
		public void QuickMenuClick3()
		{
			// "model settings", "virtual tx"
			ApplicationManager applicationManager = ApplicationManager.instance;
			if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
			{
				Model model = applicationManager.modelController.modelAvatar;
				if (model)
				{
					if (model.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
					{
						UIManager.instance.ShowDialog("modelsettings");
					}
					else if (model.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
					{
						UIManager.instance.ShowDialog("quick_flybarless");

						PluginEvent arg = new PluginEvent();
						arg.arg1 = "quick_flybarless";
						if (applicationManager)
						{
							applicationManager.SendPluginEvent("showDialog", arg);
						}
					}
					else if (model.modelType == Model.ModelType.E_MODEL_TYPE_PLANE)
					{
						UIManager.instance.ShowDialog("quick_fixedwing");

						PluginEvent arg = new PluginEvent();
						arg.arg1 = "quick_fixedwing";
						if (applicationManager)
						{
							applicationManager.SendPluginEvent("showDialog", arg);
						}
					}
				}
			}
			else if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
			{
				UIManager.instance.ShowDialog("virtual_transmitter");

				PluginEvent arg = new PluginEvent();
				arg.arg1 = "virtual_transmitter";
				if (applicationManager)
				{
					applicationManager.SendPluginEvent("showDialog", arg);
				}
			}
		}

		public void QuickMenuClick4()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			
			// A client that is in a multiplayer room but not the host gets a 3-second message and
			// no selector.
			if (!MultiplayerConnector.isHost && MultiplayerConnector.inRoom)
			{
				// No scenery change button for clients in MP. It should come from Host.
				UIManager.instance.ShowInformation("Client scenery change disabled.", 3.0f);
				return;
			}
			
			if (applicationManager)
			{
				ShowScenerySelector();

				PluginEvent arg = new PluginEvent();
				arg.arg1 = "scenery_selector";
				applicationManager.SendPluginEvent("showDialogHideAll", arg);
			}
		}

		/// <summary>
		/// Switches to the model hangar sub-state, then sends a plugin event to show the hangar and
		/// hide the other dialogs.
		/// </summary>
		public void QuickMenuClick5()
		{
			ShowModelHanger();

			ApplicationManager applicationManager = ApplicationManager.instance;
			PluginEvent arg = new PluginEvent();
			arg.arg1 = "model_hanger";
			if (applicationManager)
			{
				applicationManager.SendPluginEvent("showDialogHideAll", arg);
			}
		}

		/// <summary>
		/// Goes through the static instance rather than this object.
		/// </summary>
		public void QuickMenuClick6()
		{
			instance.ShowSystemSettings();
		}

		/// <summary>
		/// Toggles the MP3 player dialog by its current visibility. The inspector button attribute
		/// lets it run from the editor.
		/// </summary>
		[ButtonAttribute()]
		public void ClickToggleMp3Player()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager.mp3PlayerDialog.dialog.visible)
			{
				uiManager.mp3PlayerDialog.dialog.Hide();
			}
			else
			{
				uiManager.mp3PlayerDialog.dialog.Show();
			}
		}

		/// <summary>
		/// Opens the pause menu sub-state, then sends a showDialogHideAll plugin event naming the
		/// flight or workbench menu. Other application states send nothing.
		/// </summary>
		public void QuickMenuHome()
		{
			ShowPauseMenu();
				
			ApplicationManager applicationManager = ApplicationManager.instance;
			if (applicationManager)
			{
				if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				{
					PluginEvent arg = new PluginEvent();
					arg.arg1 = "menu_flightmode";
					if (applicationManager)
					{
						applicationManager.SendPluginEvent("showDialogHideAll", arg);
					}
				}
				else
				if (applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
				{
					PluginEvent arg = new PluginEvent();
					arg.arg1 = "menu_workbench";
					if (applicationManager)
					{
						applicationManager.SendPluginEvent("showDialogHideAll", arg);
					}
				}
			}
		}

		/// <summary>
		/// StartWizard runs before the wizard's object is activated.
		/// </summary>
		public void ClickSetupWizard()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager && uiManager.setupWizard)
			{
				uiManager.setupWizard.StartWizard();
				uiManager.setupWizard.gameObject.SetActive(true);
			}
		}

		public void ClickTransmitter()
		{
			ShowTxSettings();
		}
		
		/// <summary>
		/// Shows the splash screen and hides the start menu without changing any state value.
		/// </summary>
		public void GotoSelectedScene()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager)
			{
				if (uiManager.splashScreen)
				{
					uiManager.splashScreen.Show();
				}

				if (uiManager.startMenu)
				{
					uiManager.startMenu.dialog.Hide();
				}
			}
		}
		
		/// <summary>
		/// Hides every registered dialog except the loading and splash screens, so a mode change
		/// made under a loading screen keeps that screen up.
		/// </summary>
		public void HideDialogs()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager)
			{
				foreach (UnityDialog dialog in uiManager.unityDialogs.Values)
				{
					if (dialog == uiManager.loadingScreen ||
						dialog == uiManager.splashScreen)
					{
						continue;
					}

					dialog.Hide();
				}
			}
		}

		/// <summary>
		/// Hides every registered dialog, loading and splash screens included. The flight and
		/// workbench enter hooks call it before showing their own dialog.
		/// </summary>
		public void HideAllDialogs()
		{
			UIManager uiManager = UIManager.instance;
			if (uiManager)
			{
				foreach (UnityDialog dialog in uiManager.unityDialogs.Values)
				{
					dialog.Hide();
				}
			}
		}

		public void ShowRaceSettings()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.Race;
					break;

				case State.Flight:
					flightState = FlightState.Race;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Race;
					break;
			}
		}
		
		/// <summary>
		/// Flight and Workbench go back to HomeMenu rather than Normal, so closing race settings
		/// returns to the pause menu. System and transmitter settings behave the same way.
		/// </summary>
		public void HideRaceSettings()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.HomeMenu;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.HomeMenu;
					break;
			}
		}
				
		public void ShowSystemSettings()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.SystemSettings;
					break;

				case State.Flight:
					flightState = FlightState.SystemSettings;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.SystemSettings;
					break;
			}
		}
		
		public void HideSystemSettings()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.HomeMenu;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.HomeMenu;
					break;
			}
		}
		
		public void ShowTxSettings()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.TransmitterSettings;
					break;

				case State.Flight:
					flightState = FlightState.TransmitterSettings;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.TransmitterSettings;
					break;
			}
		}
		
		public void HideTxSettings()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.HomeMenu;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.HomeMenu;
					break;
			}
		}
		
		/// <summary>
		/// Restoring goes through the normal setter, so the sub-state being left becomes the new
		/// previous value. Two calls in a row swap back and forth. Example: going from Normal to
		/// Stats stores Normal; restoring goes to Normal and stores Stats.
		/// </summary>
		public void RestorePreviousState()
		{
			switch (state)
			{
				case State.Home:
					homeState = previousHomeState;
					break;
				
				case State.Flight:
					flightState = previousFlightState;
					break;
				
				case State.Workbench:
					workbenchState = previousWorkbenchState;
					break;
			}
		}

		/// <summary>
		/// Writes the HUD and visual transmitter visibility as JSON into the ui_visibility_state
		/// setting. The leave hooks call it when a Normal sub-state is left. The flight recorder is
		/// not part of the saved data.
		/// </summary>
		public void SaveDialogState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;

				var visibilityState = new weldetro.json.ui_visibility_state();

				visibilityState.bHudVisible = uiManager.hud.dialog.visible;
				visibilityState.bVisualTxVisible = uiManager.visualTransmitterDialog.dialog.visible;

				string strJson = JsonUtility.ToJson(visibilityState);
				
				applicationManager.SetSetting("ui_visibility_state", strJson);
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Reads the ui_visibility_state setting back. HUD visibility is applied only in Flight,
		/// the visual transmitter in any mode, and the recorder follows isRecorderVisible rather
		/// than the stored data. A failure at any step is logged, and the dialogs not yet handled
		/// keep their current visibility.
		/// </summary>
		public void RestoreDialogState()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;

				string strJson = applicationManager.GetSetting("ui_visibility_state", string.Empty);
				
				var visibilityState = JsonUtility.FromJson<weldetro.json.ui_visibility_state>(strJson);
				
				if (m_State == State.Flight)
				{
					if (visibilityState.bHudVisible)
					{
						uiManager.hud.dialog.Show();
					}
					else
					{
						uiManager.hud.dialog.Hide();
					}
				}

				if (visibilityState.bVisualTxVisible)
				{
					uiManager.visualTransmitterDialog.dialog.Show();
				}
				else
				{
					uiManager.visualTransmitterDialog.dialog.Hide();
				}
				
				if (isRecorderVisible)
				{
					uiManager.flightRecorder.dialog.Show();
				}
				else
				{
					uiManager.flightRecorder.dialog.Hide();
				}
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Sets visual transmitter visibility without saving it. SaveDialogState records it the
		/// next time a Normal sub-state is left.
		/// </summary>
		public void SetVisualTxVisbile(bool bVisible)
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;

				if (bVisible)
				{
					uiManager.visualTransmitterDialog.dialog.Show();
				}
				else
				{
					uiManager.visualTransmitterDialog.dialog.Hide();
				}			
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}


		/// <summary>
		/// Opens the training menu sub-state of the current mode.
		/// </summary>
		public void ShowTraining()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.Training;
					break;
				
				case State.Flight:
					flightState = FlightState.Training;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Training;
					break;
			}
		}
		
		/// <summary>
		/// Flight and Workbench return to Normal, the in-game view, while Home returns to the home
		/// menu.
		/// </summary>
		public void HideTraining()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.Normal;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Normal;
					break;
			}
		}

		/// <summary>
		/// Opens the stats menu sub-state of the current mode.
		/// </summary>
		public void ShowStats()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.Stats;
					break;
				
				case State.Flight:
					flightState = FlightState.Stats;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Stats;
					break;
			}
		}
		
		public void HideStats()
		{
			switch (state)
			{
				case State.Home:
					homeState = HomeState.HomeMenu;
					break;
				
				case State.Flight:
					flightState = FlightState.Normal;
					break;
				
				case State.Workbench:
					workbenchState = WorkbenchState.Normal;
					break;
			}
		}	
		/// <summary>
		/// This method and the three after it each open a fixed web page in the default browser
		/// through Application.OpenURL.
		/// </summary>
		public void OpenAccuRC()
		{
			Application.OpenURL("http://www.rcsim.example");
		}

		public void OpenDiscord()
		{
			Application.OpenURL("https://discord.gg/EXAMPLE_INVITE");
		}
		
		public void OpenFacebook()
		{
			Application.OpenURL("https://www.facebook.com/example.page");
		}

		public void OpenYoutube()
		{
			Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
		}
	}
}
