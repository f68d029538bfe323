using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using weldetro;
using weldetro.json;
using System;
using System.Collections;
using System.Collections.Generic;
using PRIBETRO;

using Type = System.Type;
using Object = UnityEngine.Object;

using Random = UnityEngine.Random;

namespace weldetro {
public partial class ApplicationManager : FBBehaviour {
	#region Public Variables
	[HeaderAttribute( "Misc" )]
	public Texture2D m_CursorTexture;
	public bool m_IsInitialised;
	public bool m_IsDebugLineEnabled;
	public bool isCustomerRelease;
	public bool m_EnableDLL;
	public bool m_EnableVolumeticLighting;
	public bool m_IsFullscreenDialogDisplayed;
	public int m_KeyboardLockInputRefCount;
	public bool isNetworkUIVisible;
	public bool refreshSessionList;
	public float nextRefreshSessionListTime;
	[HeaderAttribute( "Properties" )]
	[SerializeField]
	public bool createPlayerPrefab;
	[SerializeField]
	public bool m_IsModelReady = true;
	[HeaderAttribute( "Cached Objects" )]
	public PhotonChatUI.Chat m_Chat;
	/// <summary>
	/// PitchGauge display
	/// </summary>
	public Text m_PitchGaugeText;
	/// <summary>
	/// Object containing information about the selected scenery
	/// </summary>
	[HeaderAttribute( "Scenery" )]
	public SceneSetup m_SelectedScenery;
	public PluginManager m_PluginManager;
	/// <summary>
	/// Enable reading of connected devices
	/// </summary>
	public bool m_EnableDLLInput = true;
	public bool m_EnableMouseInput = true;
	/// <summary>
	/// Enable keyboard input
	/// </summary>
	public bool m_EnableKeyboardInput = true;
	public bool m_IsUserInteracting = true;
	[SerializeField]
	public bool isOnline;
	[SerializeField]
	public bool autoConnect;
	[SerializeField]
	public bool m_JoinRoomOnLevelLoad;
	[SerializeField]
	public bool m_CreateRoomOnLevelLoad;
	[SerializeField]
	private bool m_EnterRaceModeOnLevelLoad;
	public ExecutionMode executionMode = ExecutionMode.EXECUTION_MODE_EXTERNAL;
	public bool enableSceneryLoad = true;
	/// <summary>
	/// Will load a custom model prefab from the specified path when enableModelLoad is enabled.
	/// </summary>
	public bool enableModelLoad = true;
	/// <summary>
	/// Display the render window.
	/// </summary>
	public bool enableRenderWindow = true;
	public bool enableExternalRenderWindow = true;
	public bool enableCreateDialogs = true;
	/// <summary>
	/// Same 1280x720 default as m_SelectedVideoResolution. The two are separate fields, so changing
	/// one does not update the other.
	/// </summary>
	public Vector2 windowSize = new Vector2(1280, 720);
	/// <summary>
	/// Integer counterpart of windowSize, which uses a float Vector2.
	/// </summary>
	public Vector2I m_SelectedVideoResolution = new Vector2I( 1280, 720 );
	/// <summary>
	/// Render quality preset.
	/// </summary>
	public WeldetroTypes.ERenderQuality m_RenderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM;
	/// <summary>
	/// Smoke quality preset.
	/// </summary>
	public WeldetroTypes.ESmokeQuality m_SmokeQuality = WeldetroTypes.ESmokeQuality.E_SMOKE_QUALITY_HIGH;
	/// <summary>
	/// Global shadow quality.
	/// </summary>
	public WeldetroTypes.EShadows m_ShadowQuality;
	public MultiRotorCtrl.MultiRotorMode m_MultiRotorMode;
	#endregion

	#region Private Variables
	[SerializeField]
	private FBFiniteStateMachine m_AppFSM;
	// Cached objects
	#region Cached objects
	private SceneryManager m_SceneryManager;
	[HeaderAttribute( "Player" )]
	[SerializeField]
	private GameObject m_ModelControllerPrefab;
	[SerializeField]
	private GameObject m_PilotObject;
	[SerializeField]
	private ModelController m_ModelController;
	#endregion

	// Properties
	#region Properties
	[HeaderAttribute( "Racing" )]
	[SerializeField]
	private bool m_IsRaceMode;
	private bool isQuit;
	private bool isDestroyed;
	[SerializeField]
	private bool m_IsApplicationLoading;
	[SerializeField]
	public bool m_IsModelLoading;
	[SerializeField]
	public bool m_IsModelStarting;
	[SerializeField]
	public bool m_IsSceneLoading;
	[SerializeField]
	public bool m_IsSceneReady;
	[HeaderAttribute( "Workarounds" )]
	[SerializeField]
	public bool m_IsResizingByLoadingDummy;
	[SerializeField]
	private int m_ModelConfigId;
	[SerializeField]
	private int m_ModelReferenceId;
	[SerializeField]
	private int m_UserModelReferenceId;
	/// <summary>
	/// Starts at -1 rather than 0, so "nothing loaded yet" is not mistaken for the value 0.
	/// </summary>
	private int m_CurrentSceneLoaded = -1;
	#endregion

	// Rendering
	#region Rendering
	[HeaderAttribute( "Loading Screen" )]
	[SerializeField]
	public string m_LoadingStatusMessage = "Starting Loading Process";
	#endregion

	// Resources
	#region Asset Bundles
	[HeaderAttribute( "Asset Bundles" )]
	[SerializeField]
	private ModelSetupData m_SelectedModelData;
	[SerializeField]
	private int m_SelectedModelId;
	[SerializeField]
	private int m_SelectedComponentReferenceId;
	[HeaderAttribute( "Model" )]
	[SerializeField]
	public string m_ModelResourceName = string.Empty;
	[SerializeField]
	public string m_ModelPrefabName = string.Empty;
	[SerializeField]
	private string m_ModelComponentConfigType = string.Empty;
	[SerializeField]
	public Vector3 m_ModelStartPosition = Vector3.zero;
	[SerializeField]
	public Quaternion m_ModelStartRotation = Quaternion.identity;
	[HeaderAttribute( "Recorder" )]
	[SerializeField]
	private weldetro.json.flightfileinfo m_SelectedFlightfileinfo;
	#endregion

	// Video
	#region Video
	[SerializeField]
	private string m_CameraName = string.Empty;
	[SerializeField]
	private float m_BloomIntensity = 0.5f;
	[SerializeField]
	private float m_Brightness = 1.0f;
	[SerializeField]
	private float m_Contrast = 1.0f;
	[SerializeField]
	private float m_SaturationBoost;
	[SerializeField]
	private float m_Saturation;
	/// <summary>
	/// A value of 1.0 keeps the simulation speed unscaled.
	/// </summary>
	[SerializeField]
	private float m_SimulationSpeed = 1.0f;
	[SerializeField]
	private Vector3 m_CameraStartPosition = Vector3.zero;
	#endregion

	// Mouse input
	#region Mouse input
	[HeaderAttribute( "Mouse" )]
	[SerializeField]
	private Vector2I m_PrevMousePosition = new Vector2I( 0, 0 );
	[SerializeField]
	private Vector2I m_MousePosition = new Vector2I( 0, 0 );
	[SerializeField]
	private bool m_IsLeftMouseButtonPressed;
	[SerializeField]
	private bool m_IsRightMouseButtonPressed;
	[SerializeField]
	private WeldetroInputState m_InputState = new WeldetroInputState();
	private ESpeedUnits m_SpeedUnits;
	[SerializeField]
	private string m_InputMode = string.Empty;
	[SerializeField]
	private int m_InputModeHash = -1;
	/// <summary>
	/// State of the weldetro
	/// </summary>
	[HeaderAttribute( "Weldetro" )]
	[SerializeField]
	private WeldetroState m_WeldetroState;
	#endregion

	// Miscallenous
	#region Miscallenous
	[HeaderAttribute( "Misc" )]
	[SerializeField]
	private Vector2I m_ScreenSize = new Vector2I();
	private bool allowQuitting;
	private bool m_IsQuitting;
	#endregion

	// Data
	#region Data
	/// <summary>
	/// Collection of available scenes
	/// </summary>
	public string[] m_Scenes;
	/// <summary>
	/// Keyed by int and holding one WeldetroRigidBodyData per key. Assigning to an existing key
	/// replaces the earlier entry, while Add with that key throws.
	/// </summary>
	public Dictionary<int,WeldetroRigidBodyData> rigidBodyData = new Dictionary<int, WeldetroRigidBodyData>();
	[HeaderAttribute( "Data" )]
	public MultiRotorPreset[] m_MultiRotorPresets;
	/// <summary>
	/// Setting for using switch indicators.
	/// </summary>
	[SerializeField]
	private weldetro.json.switch_indicators_data m_SwitchIndicatorsData;
	[SerializeField]
	private string m_CurrentLevel = string.Empty;
	public string m_PlayerName = string.Empty;
	[SerializeField]
	private List<ModelComponent> m_SelectedComponents = new List<ModelComponent>();
	[SerializeField]
	private List<GameObject> m_SelectedGameObjects = new List<GameObject>();
	[SerializeField]
	public string m_ComponentData = string.Empty;
	public scenery_data currentSceneryData = new scenery_data();
	public string[] m_FlybarlessOptions;
	public option[] m_TxModeOptions;
	public option[] m_AdapterModeOptions;
	public model_prefab_data[] m_Models;
	public models_physics_setup_data m_ModelsData;
	public model_data m_ModelData;
	[SerializeField]
	private string[] m_ModelsSetupData;
	public Scenery m_CurrentScenery;
	/// <summary>
	/// The path data.
	/// </summary>
	public path_data m_PathData = new path_data();
	/// <summary>
	/// Initial scenery to be loaded.
	/// </summary>
	[HeaderAttribute( "Enums" )]
	public SceneryManager.Sceneries initialScenery;
	#endregion

	// Demo
	#region Demo
	/// <summary>
	/// The demo models
	/// </summary>
	[HeaderAttribute( "Demo" )]
	[SerializeField]
	private List<model_prefab_data> m_DemoModels = new List<model_prefab_data>();
	/// <summary>
	/// The demo models setup data
	/// </summary>
	[SerializeField]
	private List<string> m_DemoModelsSetupData = new List<string>();
	#endregion

	// Drone
	#region Drone
	[HeaderAttribute( "Drone" )]
	[SerializeField]
	private List<model_prefab_data> m_DroneModels = new List<model_prefab_data>();
	[SerializeField]
	private List<string> m_DroneModelsSetupData = new List<string>();
	#endregion

	// Camera
	#region Camera
	[HeaderAttribute( "Camera" )]
	public CameraController m_CameraController;
	/// <summary>
	/// Starts at -1 rather than 0, so "no component selected" is not mistaken for the value 0.
	/// </summary>
	private int m_SelectedComponentRefId = -1;
	[SerializeField]
	public GameObject m_RaceController;
	public float m_LastMouseMoveTime;
	public float m_LastUserInteractionTime;
	[SerializeField]
	private bool m_EnableSpectatorMode;
	[SerializeField]
	private bool m_IsSkeletonView;
	[SerializeField]
	private bool m_IsCgMode;
	#endregion

	#region Camera masks
	[HeaderAttribute( "Camera Masks" )]
	[SerializeField]
	private LayerMask m_WorkbenchLayers = ~0;
	[SerializeField]
	private LayerMask m_WorkbenchFullscreenLayers = ~0;
	[SerializeField]
	private LayerMask m_FlightLayers = ~0;
	[SerializeField]
	private LayerMask m_FlightFullscreenLayers = ~0;
	#endregion

	// Textures
	#region Texture
	/// <summary>
	/// Texurebaking.
	/// </summary>
	public MB3_TextureBaker m_TextureBaker;
	/// <summary>
	/// Meshbaking.
	/// </summary>
	public MB3_MeshBakerCommon m_MeshBaker;
	[SerializeField]
	private bool m_WorkbenchRefelectionEnable = true;
	[SerializeField]
	private bool m_WorkbenchRoomEnabled = true;
	[SerializeField]
	private bool m_IsGuiTextureDataDirty = true;
	#endregion

	// steam
	[SerializeField]
	private string m_SteamFileName = "steam_appid.txt";

	[HeaderAttribute("Multiplayer")]
	[SerializeField]
	public string m_RoomName = "MyRoom";
	[SerializeField]
	public string m_SessionId = string.Empty;
	[SerializeField]
	private session m_CurrentSession = new session ();
	/// <summary>
	/// Set once the room asked for on level load can be created (the plugin waits for players).
	/// </summary>
	public bool createRoomOnLevelLoadComplete;
	/// <summary>
	/// Objects of the network session that survive the teardown in DeInitialise.
	/// </summary>
	public Component networkCounterpart;
	public Component networkModelCounterpart;

	[SerializeField]
	private Dictionary<int,PluginEventDelegate> m_EventMap = new Dictionary<int,PluginEventDelegate>();
	private PluginCallbackDelegate pluginCallbackDelegate;
	private PluginCallbackRetDelegate pluginCallbackRetDelegate;

	/// <summary>
	/// Queue&lt;T&gt; is not synchronised. If these queues are filled from a plugin callback thread
	/// and drained on the main thread, each access needs a lock.
	/// </summary>
	public Queue<PluginEventData> m_PluginEventQueue = new Queue<PluginEventData>();
	/// <summary>
	/// Same threading rule as m_PluginEventQueue.
	/// </summary>
	public Queue<PluginEvent> m_UnhandledEventQueue = new Queue<PluginEvent>();
	#endregion

	#region singleton
	/// <summary>
	/// Static, so it is shared by every instance and outlives this object unless it is cleared
	/// explicitly.
	/// </summary>
	private static ApplicationManager _instance;
    /// <summary>
    /// Unity creates MonoBehaviours itself, including during deserialisation, so setup belongs in
    /// Awake or Start rather than here.
    /// </summary>
    public ApplicationManager()
		{
		}
	#endregion

	public bool isQuitting {
		get{ return m_IsQuitting; }
		set{ m_IsQuitting = value; }
	}

	public ESpeedUnits speedUnits {
		get{ return m_SpeedUnits; }
		set{ m_SpeedUnits = value; }
	}

	#region control event handlers

	/// <summary>
	/// Occurs when enter race mode.
	/// </summary>
	public static event UnityAction enterRaceMode;

	/// <summary>
	/// Occurs when leave race mode.
	/// </summary>
	public static event UnityAction leaveRaceMode;
	#endregion

	#region state event handlers

	/// <summary>
	/// Occurs when scene load started.
	/// </summary>
	public static event UnityAction sceneLoadStarted;

	/// <summary>
	/// Occurs when scene load ended.
	/// </summary>
	public static event UnityAction sceneLoadEnded;


	/// <summary>
	/// Raised when a scene gets loaded.
	/// </summary>
	public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

	/// <summary>
	/// Occurs when scene ready.
	/// </summary>
	public static event UnityAction<Scene, LoadSceneMode> sceneReady;

	/// <summary>
	/// Raised when a scene is unloaded.
	/// </summary>
	public static event UnityAction<Scene> sceneUnloaded;

	/// <summary>
	/// Occurs when model reset.
	/// </summary>
	public static event UnityAction<int> modelReset;

	/// <summary>
	/// Occurs when model loading.
	/// </summary>
	public static event UnityAction<int> modelLoading;

	/// <summary>
	/// Occurs when model loaded.
	/// </summary>
	public static event UnityAction<int> modelLoaded;

	/// <summary>
	/// Occurs when model unloaded.
	/// </summary>
	public static event UnityAction<int> modelUnloaded;

	/// <summary>
	/// Occurs when model ready.
	/// </summary>
	public static event UnityAction<int> modelReady;

	/// <summary>
	/// Occurs when UI is ready.
	/// </summary>
	public static event UnityAction<int> uiReady;
	#endregion

	#region weldetro state values

	/// <summary>
	/// Gets the state of the application.
	/// </summary>
	/// <value>The state of the application.</value>
	public FBFiniteStateMachine appFSM{
		// Returns the serialized machine as is, so it is null unless it was assigned in the
		// Inspector or through this setter.
		get{ return m_AppFSM; }
		set{ m_AppFSM = value; }
	}
    [SerializeField]
    private bool m_EnableRotorDiscBlur = true;
	#endregion


	#region item in workbench

	/// <summary>
	/// Gets the is application loading.
	/// </summary>
	/// <value>The is application loading.</value>
	public bool isApplicationLoading{
		get{ return m_IsApplicationLoading; }
		set{ m_IsApplicationLoading = value; }
	}

	/// <summary>
	/// Gets the current scene loaded.
	/// </summary>
	/// <value>The current scene loaded.</value>
	public int currentSceneLoaded{
		get{ return m_CurrentSceneLoaded; }
		set{ m_CurrentSceneLoaded = value; }
	}
	#endregion

	/// <summary>
	/// Last method of input device that received input; known device types also get a hash value.
	/// </summary>
	public string inputMode {
		get { return m_InputMode; }
		// The hash is only computed when the name contains one of the listed device tags. Any
		// other name, and null or empty, leaves it at -1, so -1 means "no recognised device".
		// string.Contains compares ordinally and is case-sensitive, so "Gamepad" does not match
		// "gamepad".
		set {
			m_InputMode = value;
			if (string.IsNullOrEmpty (m_InputMode)) {
				m_InputModeHash = -1;
			} else {
				// Add any new device tag to this list, otherwise its input mode keeps the hash -1.
				if (m_InputMode.Contains ("gamepad") ||
					m_InputMode.Contains ("vbar") ||
					m_InputMode.Contains ("interlink") ||
					m_InputMode.Contains ("jeti") ||
					m_InputMode.Contains ("usb")) {
					// The hash is built from value, which is the same string just stored in
					// m_InputMode.
					m_InputModeHash = Util.hashInt (value);
				} else {
					m_InputModeHash = -1;
				}
			}
		}
	}
	/// <summary>
	/// Hash Value of the input device.
	/// </summary>
	public int inputModeHash {
		get { return m_InputModeHash; }
		// This writes the hash directly without touching m_InputMode, so the two can disagree
		// until inputMode is assigned again. Assigning inputMode always overwrites a value set
		// here.
		set {
			m_InputModeHash = value;
		}
	}
}
}
