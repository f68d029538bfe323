/*
 * Exposes the ApplicationManager's shared runtime state as properties over m_ fields that the rest
 * of the partial class declares, so other components read and change settings, selection, mode
 * flags and loading status through one object. Most accessors only pass values through, but
 * several setters act on a change: they send plugin events (CG mode, scene rebuild), raise
 * race-mode and model-loading callbacks, refresh camera post-processing, or forward flags to the
 * current ModelController. Two members query the database through ExecuteQuery: the selected row
 * and the list of transmitter makes. OnEvent receives network event codes and routes each one to
 * the matching ModelController avatars or ModelControllerView instances, depending on who owns
 * each network view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PRIBETRO;

namespace weldetro {
    public partial class ApplicationManager : FBBehaviour {
        //----------------------
        // Properties
        //----------------------

        public WeldetroInputState inputState {
            get {
                return m_InputState;
            }

            set {
                m_InputState = value;
            }
        }

        public int modelConfigId {
            get {
                return this.m_ModelConfigId;
            }

            set {
                this.m_ModelConfigId = value;
            }
        }

        public int modelReferenceId {
            get {
                return this.m_ModelReferenceId;
            }

            set {
                this.m_ModelReferenceId = value;
            }
        }

        public string currentLevel {
            get {
                return this.m_CurrentLevel;
            }

            set {
                this.m_CurrentLevel = value;
            }
        }

        //----------------------
        // Mouse Orbit
        //----------------------

        public Vector2 mouseDelta {
            get {
                // Vector2I.Subtract gives the integer pixel change between the current and
                // previous mouse positions, and both positions are kept in the fields set through
                // mousePosition and prevMousePosition below.
                Vector2I delta = Vector2I.Subtract(m_MousePosition, m_PrevMousePosition);

                // Each axis is cast to float before dividing so the result is a fraction of the
                // screen, not a truncated integer. For example, a change of (96, 54) on a
                // 1920×1080 screen gives (0.05, 0.05), the same value a proportional move would
                // give at any resolution.
                return new Vector2((float) delta.x / (float) Screen.width, (float) delta.y / (float) Screen.height);
            }
        }

        //----------------------
        // Modes
        //----------------------

        public bool isCgMode {
            get {
                return m_IsCgMode;
            }

            set {
                // The plugin is told about the mode only when the value actually changes, so
                // setting the same value again sends nothing.
                if (m_IsCgMode != value) {
                    m_IsCgMode = value;

                    var pluginEvent = new PluginEvent();
                    // The plugin receives the new state as the string "true" or "false" in arg1,
                    // not as a bool.
                    pluginEvent.arg1 = (!m_IsCgMode) ? "false" : "true";
                    SendPluginEvent("toggleCGMode", pluginEvent);
                }
            }
        }

        public bool enableRotorDiscBlur {
            get {
                return this.m_EnableRotorDiscBlur;
            }
            set {
                this.m_EnableRotorDiscBlur = value;
            }
        }

        public int selectedComponentRefId {
            get {
                return this.m_SelectedComponentRefId;
            }

            set {
                this.m_SelectedComponentRefId = value;
            }
        }

        public int selectedComponentRowId {
            get {
                // Every read runs a database query rather than returning a cached field, so
                // reading it often costs a query each time.
                try {
                    // The selected row is kept as a key/value entry in sim_states, and its "value"
                    // column holds the id as text.
                    const string query = "select * from sim_states where param = 'selected_row'";
                    var result = ExecuteQuery(query);

                    foreach (json.rows row in result.rows) {
                        string value = Util.GetFieldValue(row, "value");

                        // As a side effect, the parsed id is also written into
                        // m_SelectedComponentReferenceId, which is a separate field from the
                        // m_SelectedComponentRefId behind selectedComponentRefId.
                        this.m_SelectedComponentReferenceId = int.Parse(value);

                        // Only the first returned row is used; the loop returns on its first pass,
                        // so any further rows are ignored.
                        return this.m_SelectedComponentReferenceId;
                    }
                } catch (System.Exception e) {
                    // A failed query, or a value int.Parse cannot read (non-numeric or out of int
                    // range), ends up here, and only the stack trace is logged.
                    Debug.LogError(e.StackTrace);
                }

                // -1 comes back both when the query returns no rows and when any step throws, so
                // callers cannot tell "nothing selected" apart from an error.
                return -1;
            }
        }

        public json.flightfileinfo selectedFlightfileinfo {
            get {
                return this.m_SelectedFlightfileinfo;
            }

            set {
                this.m_SelectedFlightfileinfo = value;
            }
        }

        public int userModelReferenceId {
            get {
                return m_UserModelReferenceId;
            }

            set {
                m_UserModelReferenceId = value;
            }
        }

        public WeldetroState weldetroState {
            get {
                return m_WeldetroState;
            }

            set {
                m_WeldetroState = value;
            }
        }

        public string playerName {
            get {
                return m_PlayerName;
            }

            set {
                m_PlayerName = value;
            }
        }

        public List<ModelComponent> selectedComponents {
            get {
                return m_SelectedComponents;
            }

            set {
                m_SelectedComponents = value;
            }
        }

        public json.model_prefab_data[] models {
            get {
                return m_Models;
            }

            set {
                m_Models = value;
            }
        }

        public SceneSetup selectedScenery {
            get {
                return m_SelectedScenery;
            }
            set {
                m_SelectedScenery = value;
            }
        }

        public Scenery currentScenery {
            get {
                return m_CurrentScenery;
            }
            set {
                m_CurrentScenery = value;
            }
        }

        public json.model_data modelData {
            get {
                return m_ModelData;
            }

            set {
                m_ModelData = value;
            }
        }

        public json.session currentSession {
            get {
                return m_CurrentSession;
            }
            set {
                m_CurrentSession = value;
            }
        }

        public string[] flybarlessOptions {
            get {
                return this.m_FlybarlessOptions;
            }

            set {
                this.m_FlybarlessOptions = value;
            }
        }

        public List<string> GetTxMakes() {
            // DISTINCT collapses repeated emulation names, so each make appears once however many
            // receiver mappings use it.
            const string query = "select DISTINCT emulation from refdb.rx_map";
            // Unlike selectedComponentRowId, there is no try/catch here, so a query failure
            // propagates to the caller.
            var result = this.ExecuteQuery(query);
            var list = new List<string>();

            foreach (json.rows row in result.rows) {
                string make = Util.GetFieldValue(row, "emulation");

                list.Add(make);
            }

            // List.Sort with no comparer uses the default string comparer, so the makes come back
            // in culture-aware alphabetical order rather than in database order.
            list.Sort();

            return list;
        }

        public json.option[] txModeOptions {
            get {
                return m_TxModeOptions;
            }

            set {
                m_TxModeOptions = value;
            }
        }

        public json.option[] adapterModeOptions {
            get {
                return m_AdapterModeOptions;
            }

            set {
                m_AdapterModeOptions = value;
            }
        }

        public bool createRoomOnLevelLoad {
            get {
                return m_CreateRoomOnLevelLoad;
            }

            set {
                m_CreateRoomOnLevelLoad = value;
            }
        }

        public bool joinRoomOnLevelLoad {
            get {
                return m_JoinRoomOnLevelLoad;
            }

            set {
                m_JoinRoomOnLevelLoad = value;
            }
        }

        public string sessionId {
            get {
                return this.m_SessionId;
            }

            set {
                this.m_SessionId = value;
            }
        }

        public string loadingStatusMessage {
            get {
                return this.m_LoadingStatusMessage;
            }

            set {
                this.m_LoadingStatusMessage = value;
            }
        }

        public bool isRaceMode {
            get {
                return this.m_IsRaceMode;
            }
            set {
                // fire event out if we are exiting racing mode

                if (m_IsRaceMode && value == false && leaveRaceMode != null) {
                    // leaveRaceMode runs before the field changes, so its handlers still see
                    // isRaceMode as true while they tear down race state.
                    leaveRaceMode();
                }

                // The old value is captured before the assignment so the entry check below can
                // tell a real false→true transition from a repeated true.
                var wasRaceMode = m_IsRaceMode;

                this.m_IsRaceMode = value;

                // fire event if we just entered into racing mode
                
                if (m_IsRaceMode && wasRaceMode != m_IsRaceMode && enterRaceMode != null) {
                    // enterRaceMode runs after the field is set, so handlers see isRaceMode as
                    // true. Tracing the cases: true→false raises only leave, false→true raises
                    // only enter, and true→true or false→false raises nothing.
                    enterRaceMode();
                }
            }
        }

        public bool enterRaceModeOnLevelLoad {
            get {
                return this.m_EnterRaceModeOnLevelLoad;
            }
            set {
                this.m_EnterRaceModeOnLevelLoad = value;
            }
        }

        public Vector2I selectedVideoResolution {
            get {
                return m_SelectedVideoResolution;
            }

            set {
                m_SelectedVideoResolution = value;
            }
        }

        public MultiRotorCtrl.MultiRotorMode multiRotorMode {
            get {
                return this.m_MultiRotorMode;
            }
            set {
                this.m_MultiRotorMode = value;
            }
        }

        public Vector3 cameraStartPosition {
            get {
                return this.m_CameraStartPosition;
            }
            set {
                this.m_CameraStartPosition = value;
            }
        }

        public static string clipboard {
            get {
                // Static and backed by the operating system's copy buffer through GUIUtility, so
                // it reads and writes the same clipboard other applications use and needs no
                // manager instance.
                return GUIUtility.systemCopyBuffer;
            }

            set {
                GUIUtility.systemCopyBuffer = value;
            }
        }

        public ModelSetupData selectedModelData {
            get {
                return m_SelectedModelData;
            }

            set {
                m_SelectedModelData = value;
            }
        }

        public int selectedModelId {
            get {
                return this.m_SelectedModelId;
            }

            set {
                this.m_SelectedModelId = value;
            }
        }

        public string[] modelsSetupData {
            get {
                return m_ModelsSetupData;
            }

            set {
                m_ModelsSetupData = value;
            }
        }

        public string modelComponentConfigType {
            get {
                return this.m_ModelComponentConfigType;
            }

            set {
                this.m_ModelComponentConfigType = value;
            }
        }

        public json.switch_indicators_data switchIndicatorsData {
            get {
                return this.m_SwitchIndicatorsData;
            }
            set {
                this.m_SwitchIndicatorsData = value;
            }
        }

        public bool HasScene (string sceneName) {
            // A linear scan, so the cost grows with the number of scene names. The string ==
            // operator compares values ordinally, so the match is exact and case-sensitive.
            for (int i = 0; i < m_Scenes.Length; i++) {
                if (m_Scenes[i] == sceneName) {
                    return true;
                }
            }

            return false;
        }

        public MultiRotorPreset[] multiRotorPresets {
            get {
                return this.m_MultiRotorPresets;
            }
            set {
                this.m_MultiRotorPresets = value;
            }
        }

        public MultiRotorPreset GetMultiRotorPreset(MultiRotorPreset.MultiRotorPresetType type) {
            // The preset array is indexed by the enum's integer value, so the array's order must
            // match the enum declaration. A type whose value is outside the array's bounds throws
            // IndexOutOfRangeException.
            return this.m_MultiRotorPresets[(int) type];
        }

        /// <summary>
        /// The Odin Button attribute shows this method as a medium button in the Inspector, so each
        /// preset can be reset by hand in the editor as well as from code.
        /// </summary>
        [Button(ButtonSizes.Medium)]
        public void ResetMultiRotorPreset() {
            foreach (var preset in m_MultiRotorPresets) {
                preset.ResetMultiRotorPreset();
            }
        }

        public json.path_data pathData {
            get {
                return this.m_PathData;
            }

            set {
                this.m_PathData = value;
            }
        }
        
        public MB3_TextureBaker textureBaker {
            get {
                return this.m_TextureBaker;
            }

            set {
                this.m_TextureBaker = value;
            }
        }

        public MB3_MeshBakerCommon meshBaker {
            get {
                return this.m_MeshBaker;
            }

            set {
                this.m_MeshBaker = value;
            }
        }

        public bool isSkeletonView {
            get {
                return this.m_IsSkeletonView;
            }
            set {
                // The avatar is updated only on a real change. When it does change,
                // modelController and its modelAvatar must both be non-null, or the assignment
                // throws.
                if (m_IsSkeletonView != value) {
                    this.m_IsSkeletonView = value;
                    // The flag is pushed to the current model's avatar so the skeleton display
                    // follows the stored value.
                    this.modelController.modelAvatar.isSkeletonView = this.m_IsSkeletonView;
                }
            }
        }

        public string componentData {
            get {
                return m_ComponentData;
            }
            set {
                m_ComponentData = value;
            }
        }

        public int keyboardLockInputRefCount {
            get {
                return m_KeyboardLockInputRefCount;
            }
            set {
                m_KeyboardLockInputRefCount = value;
            }
        }

        public PhotonChatUI.Chat chat {
            get {
                return m_Chat;
            }
            set {
                m_Chat = value;
            }
        }

        public bool enableSpectatorMode {
            get {
                return this.m_EnableSpectatorMode;
            }
            set {
                // Unlike isSkeletonView, the value is stored and forwarded on every assignment,
                // even when it is unchanged.
                this.m_EnableSpectatorMode = value;

                // Unity's bool conversion is false for both a missing and a destroyed controller,
                // so the flag is forwarded only to a live model. A model created later needs the
                // flag applied separately.
                if (m_ModelController) {
                    m_ModelController.isSpectator = value;
                }
            }
        }

        public WeldetroTypes.ERenderQuality renderQuality {
            get {
                return m_RenderQuality;
            }
            set {
                this.m_RenderQuality = value;
            }
        }

        public bool isGuiTextureDataDirty {
            get {
                return m_IsGuiTextureDataDirty;
            }
            set {
                this.m_IsGuiTextureDataDirty = value;
            }
        }

        public bool workbenchRefelectionEnable {
            get {
                return m_WorkbenchRefelectionEnable;
            }
            set {
                m_WorkbenchRefelectionEnable = value;
            }
        }

        public bool workbenchRoomEnabled {
            get {
                return m_WorkbenchRoomEnabled;
            }
            set {
                m_WorkbenchRoomEnabled = value;
            }
        }

        public bool enableDLLInput {
            get {
                return m_EnableDLLInput;
            }
            set {
                m_EnableDLLInput = value;
            }
        }

        public bool enableMouseInput {
            get {
                return m_EnableMouseInput;
            }
            set {
                m_EnableMouseInput = value;
            }
        }

        public bool enableKeyboardInput {
            get {
                return m_EnableKeyboardInput;
            }
            set {
                m_EnableKeyboardInput = value;
            }
        }

        public Text pitchGaugeText {
            get {
                return this.m_PitchGaugeText;
            }
            set {
                this.m_PitchGaugeText = value;
            }
        }

        public bool isResizingByLoadingDummy {
            get {
                return this.m_IsResizingByLoadingDummy;
            }

            set {
                this.m_IsResizingByLoadingDummy = value;
            }
        }

        public Vector2I screenSize {
            get {
                return this.m_ScreenSize;
            }

            set {
                this.m_ScreenSize = value;
            }
        }

        public Vector2I mousePosition {
            get {
                return this.m_MousePosition;
            }

            set {
                this.m_MousePosition = value;
            }
        }

        public Vector2I prevMousePosition {
            get {
                return this.m_PrevMousePosition;
            }
            set {
                this.m_PrevMousePosition = value;
            }
        }

        public bool isLeftMouseButtonPressed {
            get {
                return this.m_IsLeftMouseButtonPressed;
            }
            set {
                this.m_IsLeftMouseButtonPressed = value;
            }
        }

        public bool isRightMouseButtonPressed {
            get {
                return this.m_IsRightMouseButtonPressed;
            }
            set {
                this.m_IsRightMouseButtonPressed = value;
            }
        }

        public PluginManager pluginManager {
            get {
                return this.m_PluginManager;
            }
            set {
                this.m_PluginManager = value;
            }
        }

        public bool enableVolumeticLighting {
            get {
                return this.m_EnableVolumeticLighting;
            }
            set {
                this.m_EnableVolumeticLighting = value;
            }
        }
        
        public LayerMask workbenchLayers {
            get {
                return this.m_WorkbenchLayers;
            }
            set {
                this.m_WorkbenchLayers = value;
            }
        }

        public LayerMask workbenchFullscreenLayers {
            get {
                return this.m_WorkbenchFullscreenLayers;
            }
            set {
                this.m_WorkbenchFullscreenLayers = value;
            }
        }

        public LayerMask flightLayers {
            get {
                return this.m_FlightLayers;
            }
            set {
                this.m_FlightLayers = value;
            }
        }

        public LayerMask flightFullscreenLayers {
            get {
                return this.m_FlightFullscreenLayers;
            }
            set {
                this.m_FlightFullscreenLayers = value;
            }
        }

        public bool isFullscreenDialogDisplayed {
            get {
                return this.m_IsFullscreenDialogDisplayed;
            }
            set {
                this.m_IsFullscreenDialogDisplayed = value;
            }
        }

        public float lastMouseMoveTime {
            get {
                return this.m_LastMouseMoveTime;
            }
            set {
                this.m_LastMouseMoveTime = value;
            }
        }

        public float lastUserInteractionTime {
            get {
                return this.m_LastUserInteractionTime;
            }
            set {
                this.m_LastUserInteractionTime = value;
            }
        }

        public float bloomIntensity {
            get {
                return this.m_BloomIntensity;
            }
            set {
                this.m_BloomIntensity = value;

                // Each post-processing setter stores its value and then calls
                // UpdateCameraProperties, so the camera picks up the change at once. Setting
                // bloom, brightness and contrast in a row refreshes the camera three times.
                UpdateCameraProperties();
            }
        }

        public float brightness {
            get {
                return this.m_Brightness;
            }
            set {
                this.m_Brightness = value;
                // Same pattern as bloomIntensity: the field is written first so the refresh reads
                // the new brightness.
                UpdateCameraProperties();
            }
        }

        public float contrast {
            get {
                return this.m_Contrast;
            }
            set {
                this.m_Contrast = value;

                UpdateCameraProperties();
            }
        }

        public float saturationBoost {
            get {
                return this.m_SaturationBoost;
            }
            set {
                this.m_SaturationBoost = value;

                UpdateCameraProperties();
            }
        }

        public float saturation {
            get {
                return this.m_Saturation;
            }
            set {
                this.m_Saturation = value;

                UpdateCameraProperties();
            }
        }

        //----------------------
        // Camera
        //----------------------

        public string cameraName {
            get {
                return this.m_CameraName;
            }

            set {
                this.m_CameraName = value;
            }
        }

        //----------------------
        // Model Initial State
        //----------------------

        public Vector3 modelStartPosition {
            get {
                return m_ModelStartPosition;
            }

            set {
                m_ModelStartPosition = value;
            }
        }

        public Quaternion modelStartRotation {
            get {
                return m_ModelStartRotation;
            }

            set {
                m_ModelStartRotation = value;
            }
        }

        public void SetupCoroutines() {
        }

        public static ApplicationManager instance {
            get {
                // Unity's == null override is also true for a destroyed manager, so after the old
                // one is destroyed the next read searches the scene again. If there is no manager,
                // null is returned and the search repeats on every read.
                if (_instance == null) {
                    // FindObjectOfType scans the loaded scene's active objects, which costs more
                    // than the cached field, so the result is stored for later reads.
                    _instance = FindObjectOfType<ApplicationManager>();
                }

                return _instance;
            }
        }

        public bool isUserInteracting {
            get {
                return this.m_IsUserInteracting;
            }

            set {
                this.m_IsUserInteracting = value;
            }
        }

        //----------------------
        // Simulation Speed
        //----------------------

        public float simulationSpeed {
            get {
                return this.m_SimulationSpeed;
            }
            set {
                this.m_SimulationSpeed = value;
            }
        }

        public string modelPrefabName {
            get {
                return m_ModelPrefabName;
            }
            set {
                m_ModelPrefabName = value;
            }
        }

        public string modelResourceName {
            get {
                return m_ModelResourceName;
            }
            set {
                m_ModelResourceName = value;
            }
        }

        public WeldetroTypes.ESmokeQuality smokeQuality {
            get {
                return m_SmokeQuality;
            }
            set {
                this.m_SmokeQuality = value;
            }
        }

        public WeldetroTypes.ApplicationState applicationState {
            get {
                // The FSM keeps its state as an int, and that int is cast back to
                // ApplicationState, so the enum's values must match the integers the FSM stores.
                return (WeldetroTypes.ApplicationState) this.m_AppFSM.state;
            }

            set {
                // The current state is copied to prevState before it is overwritten, so prevState
                // always holds the state just left. For example, going from state 2 to state 5
                // leaves prevState = 2 and state = 5. Assigning the current state again makes both
                // equal.
                this.m_AppFSM.prevState = this.m_AppFSM.state;
                this.m_AppFSM.state = (int) value;
            }
        }

        public GameObject pilotObject {
            get {
                return m_PilotObject;
            }
            set {
                m_PilotObject = value;
            }
        }

        public ModelController modelController {
            get {
                return m_ModelController;
            }
            set {
                m_ModelController = value;
            }
        }

        public bool isModelLoading {
            get {
                return m_IsModelLoading;
            }

            set {
                // Callbacks fire only on a transition, so repeated assignments of the same value
                // do not raise duplicate loading or loaded notifications.
                if (m_IsModelLoading != value) {
                    m_IsModelLoading = value;

                    if (value) {
                        if (modelLoading != null) {
                            // Entering the loading state raises modelLoading, and leaving it
                            // raises modelLoaded. Both pass the constant argument 0.
                            modelLoading(0);
                        }
                    } else {
                        if (modelLoaded != null) {
                            modelLoaded(0);
                        }
                    }
                }
            }
        }

        public bool isModelStarting {
            get {
                return this.m_IsModelStarting;
            }
            set {
                this.m_IsModelStarting = value;
            }
        }

        public bool isModelReady {
            get {
                return this.m_IsModelReady;
            }
            set {
                // The value is stored only on a change, and no callback is raised either way,
                // unlike isModelLoading.
                if (m_IsModelReady != value) {
                    m_IsModelReady = value;
                }
            }
        }

        private void OnSceneLoadingState() {
            try {
                // Runs on each real change of m_IsSceneLoading, as decided by the isSceneLoading
                // setter below.
                if (m_IsSceneLoading) {
                    // The plugin is told to destroy the current scene before it is told to create
                    // the new one, so the old scene's plugin state is released before the new one
                    // is set up.
                    SendPluginEvent("destroyScene", new PluginEvent());

                    SendPluginEvent("createScene", new PluginEvent());

                    // sceneLoadStarted is raised only after both plugin events have been sent, so
                    // its handlers run once the plugin side has been reset.
                    if (sceneLoadStarted != null) {
                        sceneLoadStarted();
                    }
                } else {
                    if (sceneLoadEnded != null) {
                        sceneLoadEnded();
                    }
                }
            } catch (System.Exception e) {
                // An exception from a plugin event or a handler is logged and not rethrown, so the
                // caller of the isSceneLoading setter still completes normally.
                Debug.LogException(e);
            } finally {
                // The finally block runs even if the steps above threw, so the plugin manager's
                // loading flag always matches m_IsSceneLoading. It goes through the PluginManager
                // singleton, not the pluginManager property.
                var manager = PluginManager.instance;
                
                manager.SetSceneryLoading(m_IsSceneLoading);
            }
        }

        public bool isSceneLoading {
            get {
                return m_IsSceneLoading;
            }

            set {
                // The comparison guards the whole sequence: assigning the current value again does
                // not rebuild the scene or re-raise the start and end callbacks.
                if (m_IsSceneLoading != value) {
                    m_IsSceneLoading = value;

                    OnSceneLoadingState();
                }
            }
        }

        public bool isSceneReady {
            get {
                return m_IsSceneReady;
            }

            set {
                m_IsSceneReady = value;
            }
        }

        /*!
         * Event handler
         */
        private void OnEvent(byte eventcode, object content, int senderid) {
            // The signature (byte code, object content, int sender id) is the form of a Photon
            // event callback. Exceptions from any branch are caught and logged, so one bad event
            // does not break the receiving loop.
            try {
                // The raw byte is cast to ENetworkEvents. A code with no matching case falls
                // through the switch and is ignored.
                var code = (WeldetroTypes.ENetworkEvents) eventcode;

                switch (code) {
                // Reserved codes are accepted and do nothing.
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_RESERVED: {
                    break;
                }
                // A setup request is delivered only to avatars whose network view is owned
                // locally, so each client answers for its own model. FindObjectsOfType scans the
                // scene again on every event, and inactive controllers are not found.
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_REQUEST_MODEL_SETUP: {
                    var controllers = FindObjectsOfType<ModelController>();

                    foreach (var controller in controllers) {
                        var model = controller.modelAvatar;

                        if (model != null) {
                            var photonView = controller.photonView;

                            if (photonView != null) {
                                // Controllers without an avatar or without a network view are
                                // skipped, because the nested checks never reach the delivery.
                                if (photonView.isMine) {
                                    model.OnEvent(eventcode, content, senderid);
                                }
                            }
                        }
                    }

                    break;
                }
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_SETUP: {
                    // The sender id is resolved to a player so that setup the local player posted
                    // is not applied again to its own copies. If Find returns null, reading
                    // IsLocal throws, the outer catch logs it and no model is notified.
                    var receiverPlayer = PhotonPlayer.Find(senderid);
                        
                    // Events from the local player are dropped here, so only setup from other
                    // players reaches the remote copies.
                    if (receiverPlayer.IsLocal == false) {
                        var controllers = FindObjectsOfType<ModelController>();

                        foreach (var controller in controllers) {
                            var model = controller.modelAvatar;
                            var photonView = controller.photonView;

                            if (photonView != null && model != null) {
                                // Only remote copies that have their model receive the posted setup.
                                if (photonView.isMine == false) {
                                    model.OnEvent(eventcode, content, senderid);
                                }
                            }
                        }
                    }

                    break;
                }
                // Component-setup requests are received but not handled.
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_REQUEST_MODEL_COMPONENT_SETUP: {
                    break;
                }
                // Component setup is applied to every copy not owned locally. Unlike
                // POST_MODEL_SETUP, the sender is not checked.
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_COMPONENT_SETUP: {
                    var controllers = FindObjectsOfType<ModelController>();

                    foreach (var controller in controllers) {
                        var model = controller.modelAvatar;

                        if (model != null) {
                            var photonView = controller.photonView;

                            if (photonView != null) {
                                // Only remote copies take the data, so a client never overwrites
                                // the model it owns with data received over the network.
                                if (photonView.isMine == false) {
                                    model.OnEvent(eventcode, content, senderid);
                                }
                            }
                        }
                    }

                    break;
                }
                // Model data follows the same rule as component setup: each avatar with a network
                // view that is not owned locally receives it.
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_DATA: {
                    var controllers = FindObjectsOfType<ModelController>();

                    foreach (var controller in controllers) {
                        var model = controller.modelAvatar;

                        if (model != null) {
                            var photonView = controller.photonView;

                            if (photonView != null) {
                                if (photonView.isMine == false) {
                                    model.OnEvent(eventcode, content, senderid);
                                }
                            }
                        }
                    }

                    break;
                }
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_CTRL_DATA: {
                    // Controller data goes to ModelControllerView components, not to avatars, and
                    // each view receives it with no ownership filter. The views themselves decide
                    // whether to apply it.
                    var controllers = FindObjectsOfType<ModelControllerView>();

                    foreach (var controller in controllers) {
                        controller.OnEvent(eventcode, content, senderid);
                    }

                    break;
                }
                } 
            } catch (System.Exception e) {
                // Any exception from any case is logged with its full details through
                // Debug.LogException, and the event is then dropped.
                Debug.LogException(e);
            }
        }
    }
}
