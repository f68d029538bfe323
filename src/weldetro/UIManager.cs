/*
 * Acts as the persistent hub for the simulator's Unity UI. Dialogs, canvases and widgets assigned
 * in the inspector are exposed as properties, and every enabled UnityDialog under the main canvas
 * is indexed by its dialogReference so other code can show, hide or query dialogs by name. Each
 * show or hide by name recomputes whether a fullscreen menu is open; that flag's setter raises
 * enter or leave events, tells the host through a plugin event and swaps the flight camera's
 * culling mask. Start subscribes to ApplicationManager's scene, model and UI readiness events, and
 * the UI-ready event hides the splash and loading screens and then brings up the flight or
 * workbench dialogs. Update limits a mouse-over poll to once per second, and coroutines run timed
 * information messages and alpha fades on a full-screen image.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using static WeldetroTypes;
using Sirenix.OdinInspector;
using Jallator.UIWidgets;

using System;
using System.Collections;
using System.Collections.Generic;

namespace weldetro
{
    #region Boilerplate

    /// <summary>
    /// Scene object reached through the static instance property; Awake keeps the first one alive
    /// across scene loads, so its references and event subscriptions carry over between sceneries.
    /// </summary>
    public class UIManager : PRIBETRO.FBUiManagerBase
    {
        /// <summary>
        /// The serialized references below are assigned in the inspector and wrapped by public
        /// properties with matching names; whether a member tolerates an unassigned slot depends on
        /// that member's own null check.
        /// </summary>
        [SerializeField]
        private ModelEditor m_ModelEditor;

        [SerializeField]
        private TrainingHud m_TrainingHud;

        [SerializeField]
        private DemoHud m_DemoHud;

        [SerializeField]
        private TrainingMenu m_TrainingMenu;

        [SerializeField]
        private StatsMenu m_StatsMenu;

        [SerializeField]
        private AirFoilPanel m_AirFoilPanel;

        [SerializeField]
        private ModelSettings m_ModelSettings;

        [SerializeField]
        private UnityDialog m_QuickSettings;

        [SerializeField]
        private UnityDialog m_SystemPerformance;

        [SerializeField]
        private UnityDialog m_QuickFixedWing;        

        [SerializeField]
        private UnityDialog m_QuickTail;

        [SerializeField]
        private DevPanel m_DevMenu;

        [SerializeField]
        private Tooltip m_Tooltip;

        [SerializeField]
        private CGModeInfo m_CGModeInfo;

        [SerializeField]
        private StartMenu m_StartMenu;

        [SerializeField]
        private StartMenu m_StartMenuDrone;


        [SerializeField]
        private RaceSettings m_RaceSettingsMenu;

        /// <summary>
        /// Shown by ScreenFadeIn, ScreenFadeOutAndIn, ClickFullscreenMenuButton and
        /// ShowLoadingScreen, and hidden together with the splash screen once the UI reports ready.
        /// </summary>
        [SerializeField]
        private UnityDialog m_LoadingScreen;

        /// <summary>
        /// Hidden only together with the loading screen, and only when either of the two is visible
        /// at the moment the UI becomes ready.
        /// </summary>
        [SerializeField]
        private UnityDialog m_SplashScreen;

        [SerializeField]
        private ComponentSelector m_ComponentSelector;

        [SerializeField]
        private ComponentConfig m_ComponentConfig;

        [SerializeField]
        private ComponentChange m_ComponentChange;

        [SerializeField]
        private SwitchIndicators m_SwitchIndicators;

        [SerializeField]
        private OnlineMenu m_OnlineMenu;

        [SerializeField]
        private WelcomeDialog m_WelcomeDialog;

        [SerializeField]
        private SetupWizardDialog m_SetupWizard;

        [SerializeField]
        private ScenerySelector m_ScenerySelector;

        [SerializeField]
        private CameraSettingsDialog m_CameraSettings;

        [SerializeField]
        private InputConfiguration m_InputConfiguration;

        [SerializeField]
        private ChatDialog m_Chat;

        [SerializeField]
        private UnityDialog m_WorkbenchControls;

        [SerializeField]
        private FlightRecorder m_FlightRecorder;        

        [SerializeField]
        private Mp3PlayerDialog m_Mp3PlayerDialog;

        [SerializeField]
        private VirtualTransmitter m_VirtualTransmitter;

        [SerializeField]
        private SystemSettings m_SystemSettings;

        [SerializeField]
        private FileBrowserDialog m_FileBrowser;

        [SerializeField]
        private ModelHangerDialog m_ModelHanger;

        [SerializeField]
        private Hud m_Hud;

        [SerializeField]
        private ConeModes m_ConeModes;
      
        /// <summary>
        /// Single on-screen text line shared by information, error and message-box output; an empty
        /// text means the line is free, and any other text makes new timed messages wait in
        /// m_Information.
        /// </summary>
        [SerializeField]
        private InformationText m_InformationText;

        [SerializeField]
        private SceneEditorManagerGUI m_SceneEditorManagerGUI;

        [SerializeField]
        private GameObject m_SpectatorUI;

        [SerializeField]
        private GUISkin m_GUISkin;

        /// <summary>
        /// Prefab cloned by CreateDialog; its HtmlDialog, RectTransform and HtmlWindowCEF
        /// components are each set up only if the clone has them.
        /// </summary>
        [SerializeField]
        private GameObject m_DialogPrefab;

        /// <summary>
        /// Canvas that CreateDialog parents HTML dialogs to; UpdateFullscreenDialogFlag resets its
        /// sorting order to 0 on every call.
        /// </summary>
        [SerializeField]
        private Canvas m_HtmlCanvas;

        /// <summary>
        /// Main canvas whose descendants UpdateUnityDialogList scans; if it is unassigned the scan
        /// throws after the dictionary was cleared, so m_UnityDialogs stays empty.
        /// </summary>
        [SerializeField]
        private Canvas m_Canvas;

        [SerializeField]
        private ChatDialog m_ChatDialog;

        /// <summary>
        /// When this canvas is a root object, UpdateFullscreenDialogFlag marks it to survive scene
        /// loads, and the same applies to the race and background canvases.
        /// </summary>
        [SerializeField]
        private Canvas m_VisualTxCanvas;

        [SerializeField]
        private TransmitterSelect m_TransmitterSelect;

        [SerializeField]
        private MessageBoxConfirm m_MessageBoxConfirm;

        [SerializeField]
        private Canvas m_RaceCanvas;

        [SerializeField]
        private Canvas m_BgCanvas;

        [SerializeField]
        private i18n m_Translator;

        [SerializeField]
        private languageSetters m_LanguageTextSetter;

        /// <summary>
        /// Odin draws this referenced object with its full editor inline in this component's
        /// inspector.
        /// </summary>
        [InlineEditor(InlineEditorModes.FullEditor)]
        [SerializeField]
        private SwitchIndicatorsPanel m_TxIndicatorPanel;

        [InlineEditor(InlineEditorModes.FullEditor)]
        [SerializeField]
        private VisualTransmitterDialog m_VisualTransmitterDialog;

        [SerializeField]
        private TransmittersPanel m_TransmittersPanel;

        [SerializeField]
        private ColourPicker m_ColourPicker;

        [SerializeField]
        private FixedWingDialog m_FixedWingDialog;

        /// <summary>
        /// Name-to-dialog index rebuilt by UpdateUnityDialogList from the main canvas. Keys are
        /// each dialog's dialogReference, only dialogs with dialogEnabled are added, and a later
        /// dialog with the same reference replaces an earlier one. Entries can point at destroyed
        /// objects after DestroyAllDialogs, which is why most lookups test the dialog before use.
        /// </summary>
        [SerializeField]
        private Dictionary<string, UnityDialog> m_UnityDialogs = new Dictionary<string, UnityDialog>();

        /// <summary>
        /// Component type and configuration index held for other code through selectedComponentType
        /// and selectedComponentConfig; the index starts at -1 until something assigns it.
        /// </summary>
        [SerializeField]
        private ModelComponent.EModelComponentType m_SelectedComponenttype;

        [SerializeField]
        private int m_SelectedComponentConfig = -1;               

        /// <summary>
        /// Set when CreateDialog adds a dialog and cleared once SetupZOrder or UpdateCachedData has
        /// re-sorted the canvases.
        /// </summary>
        [SerializeField]
        private bool m_IsZorderDirty = false;      

        /// <summary>
        /// Backing flag for isFullscreenDialogDisplayed; write through that property so the enter
        /// and leave events, the plugin event and the camera mask follow each change.
        /// </summary>
        [SerializeField]
        private bool m_IsFullscreenDialogDisplayed = false;

        /// <summary>
        /// Result of the last mouse-over poll in UpdateLogic, so it can be up to one second old.
        /// </summary>
        [SerializeField]
        private bool m_IsMouseOver = false;        

        /// <summary>
        /// True while HideLoadingAndSplash or HideLoadingAndSplashCoroutine is working; the
        /// coroutine keeps it set for the whole time it waits for the model and the scene.
        /// </summary>
        [SerializeField]
        private bool m_IsHidingLoadScreen = false;

        [SerializeField]
        private string[] m_FlightPanelToggleDialogs;

        [SerializeField]
        private string[] m_ToggleDialogs;

        /// <summary>
        /// Messages that arrived while the information text was busy; CheckRaceInfoList takes them
        /// from the end, so the newest waiting message is shown first.
        /// </summary>
        [ShowInInspector]
        List<string> m_Information = new List<string>();

        /// <summary>
        /// Last text passed to ShowMessageBox, visible in the inspector through Odin.
        /// </summary>
        [ShowInInspector]
        string m_MessageBoxText = string.Empty;

        /// <summary>
        /// Full-screen image whose alpha the fade coroutines animate; each fade activates it at the
        /// start and deactivates it at the end.
        /// </summary>
        [Header("ScreenFade")]
        [SerializeField]
        private Image screenFade;

        /// <summary>
        /// Alpha change per second for the fade started in Start; at 0.5, a fade from opaque to
        /// clear takes about two seconds.
        /// </summary>
        [SerializeField]
        float fadeSpeed = 0.5f;

        /// <summary>
        /// When set and screenFade is assigned, Start begins a fade from opaque to clear.
        /// </summary>
        [SerializeField]
        bool fadeOnStart = true;

        [SerializeField]
        bool fadeOnExit = true;

        /// <summary>
        /// Time.time after which UpdateLogic may poll mouse-over again.
        /// </summary>
        [ShowInInspector]
        float m_NextOverUpdate = 0f;

        #region Event Handlers
        public static event UnityAction<int> fadeOutComplete;

        /// <summary>
        /// Raised by the isFullscreenDialogDisplayed setter only when the flag turns true, and
        /// leaveFullscreenMenu only when it turns false; assigning the value the flag already holds
        /// raises neither.
        /// </summary>
        public static event UnityAction enterFullscreenMenu;
        public static event UnityAction leaveFullscreenMenu;
        #endregion        

        #region Public Properties

        public SceneEditorManagerGUI sceneEditorManagerGUI {
            get {
                return m_SceneEditorManagerGUI;
            }

            set {
                m_SceneEditorManagerGUI = value;
            }
        }
					
		public TrainingHud trainingHud {
            get {
                return m_TrainingHud;
            }

            set {
                m_TrainingHud = value;
            }
        }		

        public DemoHud demoHud
        {
            get
            {
                return m_DemoHud;
            }

            set
            {
                m_DemoHud = value;
            }
        }

        public TrainingMenu trainingMenu {
            get {
                return m_TrainingMenu;
            }

            set {
                m_TrainingMenu = value;
            }
        }

        public StatsMenu statsMenu {
            get {
                return m_StatsMenu;
            }

            set {
                m_StatsMenu = value;
            }
        }

        public ModelEditor modelEditor {
            get {
                return m_ModelEditor;
            }

            set {
                m_ModelEditor = value;
            }
        }		
		
		public TransmitterSelect transmitterSelect {
            get {
                return m_TransmitterSelect;
            }

            set {
                m_TransmitterSelect = value;
            }
        }

        public UnityDialog quickSettings {
            get {
                return m_QuickSettings;
            }

            set {
                m_QuickSettings = value;
            }
        }

        public UnityDialog systemPerformance {
            get {
                return m_SystemPerformance;
            }

            set {
                m_SystemPerformance = value;
            }
        }

        public UnityDialog quickFixedWing {
            get {
                return m_QuickFixedWing;
            }

            set {
                m_QuickFixedWing = value;
            }
        }

        public ModelSettings modelSettings {
            get {
                return m_ModelSettings;
            }

            set {
                m_ModelSettings = value;
            }
        }

        public UnityDialog quickTail {
            get {
                return m_QuickTail;
            }

            set {
                m_QuickTail = value;
            }
        }

        public AirFoilPanel airFoilPanel {
            get {
                return m_AirFoilPanel;
            }

            set {
                m_AirFoilPanel = value;
            }
        }

        public DevPanel devMenu {
            get {
                return m_DevMenu;
            }

            set {
                m_DevMenu = value;
            }
        }

        public CGModeInfo cgModeInfo {
            get {
                return m_CGModeInfo;
            }

            set {
                m_CGModeInfo = value;
            }
        }

        public ChatDialog chat {
            get {
                return m_Chat;
            }

            set {
                m_Chat = value;
            }
        }

        /// <summary>
        /// Exposes the live dictionary itself, so edits made through it affect every lookup here; a
        /// replacement dictionary serves as the index until UpdateUnityDialogList clears and
        /// refills it.
        /// </summary>
        public Dictionary<string, UnityDialog> unityDialogs {
            get {
                return m_UnityDialogs;
            }

            set {
                m_UnityDialogs = value;
            }
        }

        public Tooltip tooltip {
            get {
                return m_Tooltip;
            }

            set {
                m_Tooltip = value;
            }
        }

        public i18n translator {
            get {
                return m_Translator;
            }

            set {
                m_Translator = value;
            }
        }

        public languageSetters languageTextSetter {
            get {
                return m_LanguageTextSetter;
            }

            set {
                m_LanguageTextSetter = value;
            }
        }

        public FlightRecorder flightRecorder {         
            get {         
                return m_FlightRecorder;         
            }        
         
            set {         
                m_FlightRecorder = value;         
            }        
        }

        public GUISkin skin {
            get {
                return m_GUISkin;
            }

            set {
                m_GUISkin = value;
            }
        }

        public StartMenu startMenu {
            get {
                return m_StartMenu;
            }

            set {
                m_StartMenu = value;
            }
        }

        public RaceSettings raceSettingsMenu {
            get {
                return m_RaceSettingsMenu;
            }

            set {
                m_RaceSettingsMenu = value;
            }
        }

        public UnityDialog loadingScreen {
            get {
                return m_LoadingScreen;
            }

            set {
                m_LoadingScreen = value;
            }
        }

        public MessageBoxConfirm messageBoxConfirm {
            get {
                return m_MessageBoxConfirm;
            }

            set {
                m_MessageBoxConfirm = value;
            }
        }

        public UnityDialog splashScreen {
            get {
                return m_SplashScreen;
            }

            set {
                m_SplashScreen = value;
            }
        }

        public ComponentSelector componentSelector {
            get {
                return m_ComponentSelector;
            }

            set {
                m_ComponentSelector = value;
            }
        }

        public ComponentConfig componentConfig {
            get {
                return m_ComponentConfig;
            }

            set {
                m_ComponentConfig = value;
            }
        }


        public ComponentChange componentChange {
            get {
                return m_ComponentChange;
            }

            set {
                m_ComponentChange = value;
            }
        }

        public SwitchIndicators switchIndicators {
            get {
                return m_SwitchIndicators;
            }

            set {
                m_SwitchIndicators = value;
            }
        }

        public OnlineMenu onlineMenu {
            get {
                return m_OnlineMenu;
            }

            set {
                m_OnlineMenu = value;
            }
        }

        /// <summary>
        /// Read-only property, so the welcome dialog can be assigned only in the inspector.
        /// </summary>
        public WelcomeDialog welcomeDialog {
            get {
                return m_WelcomeDialog;
            }
        }

        public SetupWizardDialog setupWizard {
            get {
                return m_SetupWizard;
            }

            set {
                m_SetupWizard = value;
            }
        }

        public GameObject spectatorUI {
            get {
                return m_SpectatorUI;
            }

            set {
                m_SpectatorUI = value;
            }
        }

        public ScenerySelector scenerySelector {
            get {
                return m_ScenerySelector;
            }

            set {
                m_ScenerySelector = value;
            }
        }

        public SystemSettings systemSettings {
            get {
                return m_SystemSettings;
            }

            set {
                m_SystemSettings = value;
            }
        }

        public InputConfiguration inputConfiguration {
            get {
                return m_InputConfiguration;
            }

            set {
                m_InputConfiguration = value;
            }
        }

        public FileBrowserDialog fileBrowser {
            get {
                return m_FileBrowser;
            }

            set {
                m_FileBrowser = value;
            }
        }

        public ModelHangerDialog modelHanger {
            get {
                return m_ModelHanger;
            }

            set {
                m_ModelHanger = value;
            }
        }

        public VirtualTransmitter virtualTransmitter {
            get {
                return m_VirtualTransmitter;
            }

            set {
                m_VirtualTransmitter = value;
            }
        }

        public Hud hud {
            get {
                return m_Hud;
            }

            set {
                m_Hud = value;
            }
        }

        public Mp3PlayerDialog mp3PlayerDialog {
            get {
                return m_Mp3PlayerDialog;
            }

            set {
                m_Mp3PlayerDialog = value;
            }
        }		
		
		public TransmittersPanel transmittersPanel {
            get {
                return m_TransmittersPanel;
            }

            set {
                m_TransmittersPanel = value;
            }
        }    

        public ColourPicker colourPicker {
            get {
                return m_ColourPicker;
            }

            set {
                m_ColourPicker = value;
            }
        }

        public Canvas htmlCanvas {
            get {
                return m_HtmlCanvas;
            }

            set {
                m_HtmlCanvas = value;
            }
        }

        public Canvas canvas {
            get {
                return m_Canvas;
            }

            set {
                m_Canvas = value;
            }
        }

        public SwitchIndicatorsPanel txIndicatorPanel {
            get {
                return m_TxIndicatorPanel;
            }

            set {
                m_TxIndicatorPanel = value;
            }
        }


        public FixedWingDialog fixedWingDialog {
            get {
                return m_FixedWingDialog;
            }

            set {
                m_FixedWingDialog = value;
            }
        }

        /// <summary>
        /// Assigning a new value raises the matching event, then tells the host and, during flight,
        /// switches the current camera's culling mask; assigning the current value does nothing at
        /// all.
        /// </summary>
        public bool isFullscreenDialogDisplayed {
            get { return m_IsFullscreenDialogDisplayed; }

            set {
                if (m_IsFullscreenDialogDisplayed != value) {
                    m_IsFullscreenDialogDisplayed = value;   

                    if(value == true) {
                        // call the event listeners
                        if (enterFullscreenMenu != null) {
                            enterFullscreenMenu();
                        }
                    } else {

                        // call the event listeners
                        if (leaveFullscreenMenu != null) {
                            leaveFullscreenMenu();
                        }

                    }

                    // The host receives the new state as the string "true" or "false" in arg1 of a
                    // setPauseMenuActive plugin event; with no ApplicationManager, the events
                    // above still fire but nothing further happens.
                    ApplicationManager applicationManager = ApplicationManager.instance;
                    if (applicationManager) {   
                        PluginEvent pluginEvent = new PluginEvent();

                        pluginEvent.arg1 = (!m_IsFullscreenDialogDisplayed) ? "false" : "true";

                        applicationManager.SendPluginEvent("setPauseMenuActive", pluginEvent);

                        // Only the flight state changes camera layers; in every other state the
                        // host event is the only effect.
                        switch (applicationManager.applicationState) {
                            case ApplicationState.WELDETRO_STATE_FLIGHT:
                                CameraManager cameraManager = CameraManager.instance;
                                if (cameraManager) {
                                    Camera camera = cameraManager.currentCamera;
                                    if (camera) {
                                        if (m_IsFullscreenDialogDisplayed) {

                                            // While a fullscreen menu covers the view the camera
                                            // renders the flightFullscreenLayers mask, and it
                                            // returns to flightLayers when the menu closes.
                                            camera.cullingMask = applicationManager.flightFullscreenLayers.value;
                                        }
                                        else {
                                            camera.cullingMask = applicationManager.flightLayers.value;
                                        }
                                    }
                                }
                                break;
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Flag only: setting it re-sorts nothing, since sorting happens when SetupZOrder runs.
        /// </summary>
        public bool zorderDirty {
            get { return m_IsZorderDirty; }
            set { m_IsZorderDirty = value; }
        }

        /// <summary>
        /// UpdateLogic overwrites this on its next poll, so a value set here by other code lasts at
        /// most about a second.
        /// </summary>
        public bool isMouseOver {
            get { return m_IsMouseOver; }
            set { m_IsMouseOver = value; }
        }     

        public CameraSettingsDialog cameraSettings {
            get {
                return m_CameraSettings;
            }

            set {
                m_CameraSettings = value;
            }
        }

        /// <summary>
        /// True when the active scene's name exactly matches one of four names; scenes loaded
        /// additively beside it do not count, because only the active scene is checked.
        /// </summary>
        public bool isStartMenu {
            get {
                Scene currentScene = SceneManager.GetActiveScene();

                return (currentScene.name == "StartMenu" || currentScene.name == "BootstrapExternal" || currentScene.name == "DroneRacer" || currentScene.name == "AccuRC");
            }
        }

        public ModelComponent.EModelComponentType selectedComponentType {
            get {
                return m_SelectedComponenttype;
            }

            set {
                m_SelectedComponenttype = value;
            }
        }

        public int selectedComponentConfig {
            get {
                return m_SelectedComponentConfig;
            }

            set {
                m_SelectedComponentConfig = value;
            }
        }

        public Canvas bgCanvas {
            get {
                return m_BgCanvas;
            }

            set {
                m_BgCanvas = value;
            }
        }

        public Canvas raceCanvas {
            get {
                return m_RaceCanvas;
            }

            set {
                m_RaceCanvas = value;
            }
        }

        public VisualTransmitterDialog visualTransmitterDialog {
            get {
                return m_VisualTransmitterDialog;
            }

            set {
                m_VisualTransmitterDialog = value;
            }
        }

        public UnityDialog workbenchControls
        {
            get
            {
                return m_WorkbenchControls;
            }

            set
            {
                m_WorkbenchControls = value;
            }
        }

        #endregion

        #region Debug Function
        private static  int		        dbg_Val   	= 0;        
        #endregion

        #region Singleton

        [SerializeField]
        private static UIManager _instance;

        /// <summary>
        /// Returns the cached instance; when none is cached it searches the loaded scenes with
        /// FindObjectOfType, and it returns null if no UIManager exists yet.
        /// </summary>
        public static UIManager instance {
            get {
                if (_instance == null) {
                    _instance = GameObject.FindObjectOfType<UIManager>();
                }

                return _instance;
            }
        }

        #endregion        

        #region Sirenix Code        

        #region UI Colours
        /// <summary>
        /// Button, toggle and scroll bar colours picked from Odin's ButtonColours palette in the
        /// inspector.
        /// </summary>
        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ButtonHighlightColour = Color.green;

        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ButtonPressedColour = Color.green;

        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ButtonNormalColour = Color.grey;

        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ToggleButtonHighlightColour = Color.green;

        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ToggleButtonPressedColour = Color.green;

        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ToggleButtonNormalColour = Color.grey;

        [SerializeField]
        [ColorPalette("ButtonColours")]
        Color m_ScrollBarNormalColour = Color.green;        
        #endregion

        #endregion

#region Unity Default Methods

        /// <summary>
        /// The first instance to wake becomes the singleton and is kept across scene loads; later
        /// instances are neither stored nor destroyed here.
        /// </summary>
        void Awake() {
            if (_instance == null) {
                _instance = this;                
                GameObject.DontDestroyOnLoad(this);
            }
        }

        /// <summary>
        /// Removes the five handlers that Start and OnScriptsReloaded add to ApplicationManager's
        /// static events, so a destroyed manager stops receiving scene and readiness callbacks;
        /// failures are logged.
        /// </summary>
        void OnDestroy() {
            try {
                ApplicationManager.sceneReady -= SceneReady;
                ApplicationManager.sceneLoaded -= SceneWasLoaded;
                ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
                ApplicationManager.modelReady -= ModelReady;
                ApplicationManager.uiReady -= UIReady;
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Destroys the GameObject of every indexed dialog but leaves m_UnityDialogs as it is, so
        /// those entries test false until UpdateUnityDialogList rebuilds the index. An exception in
        /// the loop, such as from an entry that was already destroyed, ends the loop and is logged.
        /// </summary>
        public void DestroyAllDialogs() {
            try {
                foreach (UnityDialog dialog in m_UnityDialogs.Values) {
                    Util.Destroy(dialog.gameObject);
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        // Use this for initialization
        public virtual void Start() {
            // These subscriptions are undone in OnDestroy. The dialog index has to be built before
            // any show, hide or visibility query by name, because those find nothing in an empty
            // dictionary.
            try { 
                ApplicationManager.sceneReady += SceneReady;
                ApplicationManager.sceneLoaded += SceneWasLoaded;
                ApplicationManager.sceneUnloaded += SceneWasUnloaded;
                ApplicationManager.modelReady += ModelReady;
                ApplicationManager.uiReady += UIReady;

                UpdateUnityDialogList();

                m_Information.Clear();

                // The start fade is skipped when screenFade is unassigned, since ScreenFadeOut
                // uses the image without a check.
                if(fadeOnStart && screenFade) {
                    StartCoroutine(ScreenFadeOut(fadeSpeed));
                }

            } catch (Exception e) {
                Debug.LogException(e);

            }
        }

        /// <summary>
        /// Recomputes whether a fullscreen menu is open: true if any of the start menu, input
        /// configuration, online menu, system settings, scenery selector, model hanger or race
        /// settings dialogs is visible. The final assignment goes through the property, so events
        /// and camera changes happen only when the result differs from the stored flag.
        /// </summary>
        public void UpdateFullscreenDialogFlag() {
            int canvasSortingOrder = 0;
            bool fullscreenDialogVisible = false;

            if (m_HtmlCanvas) {
                m_HtmlCanvas.sortingOrder = canvasSortingOrder;
            }

            // Each check expects an assigned menu to expose a non-null dialog; the result is a
            // plain OR, so the order of the checks does not matter.
            if (m_StartMenu && m_StartMenu.dialog.visible) {
                fullscreenDialogVisible = true;
            }

            if (m_InputConfiguration && m_InputConfiguration.dialog.visible) {
                fullscreenDialogVisible = true;
            }

            if (m_OnlineMenu && m_OnlineMenu.dialog.visible) {
                fullscreenDialogVisible = true;
            }

            if (m_SystemSettings && m_SystemSettings.dialog.visible) {
                fullscreenDialogVisible = true;
            }

            if (m_ScenerySelector && m_ScenerySelector.dialog.visible) {
                fullscreenDialogVisible = true;
            }

            if (m_ModelHanger && m_ModelHanger.dialog.visible) {
                fullscreenDialogVisible = true; 
            }

            if (m_RaceSettingsMenu && m_RaceSettingsMenu.dialog.visible) {
                fullscreenDialogVisible = true;
            }

            // Each call marks any of these three canvases that sits at the root to survive scene
            // loads; a canvas that has a parent is left alone.
            if (m_VisualTxCanvas && m_VisualTxCanvas.transform.parent == null) {
                GameObject.DontDestroyOnLoad(m_VisualTxCanvas);
            }

            if (raceCanvas && raceCanvas.transform.parent == null) {
                GameObject.DontDestroyOnLoad(raceCanvas);
            }

            if (m_BgCanvas && m_BgCanvas.transform.parent == null) {
                GameObject.DontDestroyOnLoad(m_BgCanvas);
            }

            isFullscreenDialogDisplayed = fullscreenDialogVisible;
        }

        /// <summary>
        /// Stops all per-frame work once the application is quitting; ApplicationManager.instance
        /// is dereferenced directly, so an ApplicationManager must exist whenever this object
        /// updates.
        /// </summary>
        void Update() {
		    ApplicationManager applicationManager = ApplicationManager.instance;

            if (applicationManager.isQuitting) return;

            // Normal time is forced every frame, so a timeScale change made elsewhere lasts only
            // until this object's next Update; the WaitForSeconds waits and Time.deltaTime fades
            // in this class depend on scaled time advancing.
            Time.timeScale = 1.0f;

            UpdateLogic();
        }

        /// <summary>
        /// Odin inspector button: sorts the dialogs on the HTML canvas and then on the main canvas
        /// by Zorder, then clears the dirty flag.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        void SetupZOrder() {
            UpdateZOrder(htmlCanvas);
            UpdateZOrder(canvas);

            zorderDirty = false;
        }

        /// <summary>
        /// Polls at most once per second. Mouse-over is true if any indexed dialog that is live,
        /// active in the hierarchy and not excluded reports isMouseOver, and the search stops at
        /// the first such dialog. Example: a poll at Time.time 10.2 sets the next poll for 11.2, so
        /// frames in between keep the old result.
        /// </summary>
        void UpdateLogic() {
            float mouseOverUpdateTime = 1.0f;
            ApplicationManager applicationManager = ApplicationManager.instance;

            if (m_NextOverUpdate < Time.time) {

                Vector2I inputMousePosition = applicationManager.mousePosition;
                Vector2 mousePosition = Vector2.zero;

                mousePosition.x = inputMousePosition.x;
                mousePosition.y = inputMousePosition.y;

                bool isMouseOver = false;

                foreach (UnityDialog dialog in m_UnityDialogs.Values) {
                    if (dialog) {
                        if (dialog.isExcludeMouseOver) { continue; }
                        if (dialog.gameObject.activeInHierarchy) {
                            if (dialog.isMouseOver) {
                                isMouseOver = true;
                                break;
                            }
                        }
                    }
                }

                this.isMouseOver = isMouseOver;

                m_NextOverUpdate = Time.time + mouseOverUpdateTime;
            }
        }

        /// <summary>
        /// Reorders a canvas's dialog children so their sibling order follows ascending Zorder; in
        /// Unity UI a later sibling draws over earlier ones, so the highest Zorder ends up on top.
        /// A null canvas is ignored, and failures are logged.
        /// </summary>
        void UpdateZOrder(Canvas canvasParent) {
            try {
                if (canvasParent == null) return;

                List<GameObject> sortedUnityDialogs = new List<GameObject>();

                // Only objects carrying a Dialog component are collected; every other child keeps
                // its place.
                List<GameObject> children = Util.GetAllChildren(canvasParent.gameObject);

                foreach (GameObject childGameObject in children) {
                    Dialog dialog = childGameObject.GetComponent<Dialog>();
                    if (dialog) {
                        sortedUnityDialogs.Add(dialog.gameObject);
                    }
                }

                // Ascending comparison on Zorder, e.g. Zorders 3, 1, 2 sort to 1, 2, 3; List.Sort
                // is not stable, so dialogs with equal Zorder can come out in either relative
                // order.
                sortedUnityDialogs.Sort(delegate (GameObject user1, GameObject user2)
                {
                    Dialog d1 = user1.GetComponent<Dialog>();
                    Dialog d2 = user2.GetComponent<Dialog>();

                    return d1.Zorder.CompareTo(d2.Zorder);
                });

                // Each dialog is first moved under this object's Dialogs child and then back to
                // the canvas, so it is appended again as the last child in sorted order;
                // worldPositionStays true keeps its on-screen placement. If there is no Dialogs
                // child, only the second pass runs.
                GameObject dialogsGO = Util.GetChildByName(gameObject, "Dialogs");
                if (dialogsGO) {
                    foreach (GameObject go in sortedUnityDialogs) {
                        Dialog d = go.GetComponent<Dialog>();
                        if (d) {
                            go.transform.SetParent(dialogsGO.transform, true);
                        }
                    }
                }

                GameObject parentGO = canvasParent.gameObject;
                if (parentGO) {
                    foreach (GameObject go in sortedUnityDialogs) {
                        Dialog d = go.GetComponent<Dialog>();
                        if (d) {
                            go.transform.SetParent(parentGO.transform, true);
                        }
                    }
                }
            }
            catch (System.Exception e) {
                Debug.Log(e.ToString());
            }
        }

        /// <summary>
        /// Shifts an object among its siblings by delta: index 4 with delta -1 becomes index 3, and
        /// with delta 2 becomes 6.
        /// </summary>
        public void MoveInHierarchy(GameObject gameObj, int delta) {
            int srcIdx = gameObj.transform.GetSiblingIndex();

            gameObj.transform.SetSiblingIndex(srcIdx + delta);
        }

#endregion

#region Public Methods
        /// <summary>
        /// Creates an HTML dialog from m_DialogPrefab under the HTML canvas and returns its
        /// HtmlDialog. It returns null when the name or url is empty, the prefab is unassigned, the
        /// clone has no HtmlDialog, or an exception is logged. The dirty z-order flag is set first,
        /// even for the early returns.
        /// </summary>
        public HtmlDialog CreateDialog(string dialogName, string url, Vector2 position, Vector2 size, string anchor) {
            try {
                zorderDirty = true;

                if (dialogName == string.Empty) {
                    return null;
                }

                if (url == string.Empty) {
                    return null;
                }

                // A null htmlCanvas throws here, and the call logs the exception and returns null.
                GameObject uiGameObject = htmlCanvas.gameObject;

                if (m_DialogPrefab == null) {
                    Debug.LogError("DialogPrefab null.");
                }

                if(m_DialogPrefab != null)
                {
                    GameObject go = Instantiate(m_DialogPrefab, m_DialogPrefab.transform.position, m_DialogPrefab.transform.rotation);
                    go.transform.SetParent(uiGameObject.transform);

                    // Defaults used when the clone has no HtmlDialog: a 1 by 1 pixel window at the
                    // origin.
                    Vector2I dialogPixelPosition = new Vector2I(0, 0);
                    Vector2I dialogPixelSize = new Vector2I(1, 1);

                    HtmlDialog html = go.GetComponent<HtmlDialog>();
                    if (html) {
                        html.dialogName = dialogName;
                        html.dialogPosition = position;
                        html.dialogSize = size;
                        html.anchor = anchor;

                        // The pixel values come from HtmlDialog after its position, size and
                        // anchor are set, so those three assignments must come before these calls.
                        dialogPixelPosition = html.GetPixelPosition();
                        dialogPixelSize = html.GetPixelSize();
                    }

                    RectTransform rc = go.GetComponent<RectTransform>();
                    if (rc) {
                        // Places the rectangle by its bottom edge, with y equal to minus the sum
                        // of size and top offset. Example: pixel position (100, 50) and size (400,
                        // 300) give anchoredPosition (100, -350) and sizeDelta (400, 300).
                        rc.anchoredPosition = new Vector2(dialogPixelPosition.x, -dialogPixelSize.y - dialogPixelPosition.y);
                        rc.sizeDelta = new Vector2(dialogPixelSize.x, dialogPixelSize.y);
                    }

                    // The CEF window gets the same name and pixel size, so its render width and
                    // height match the RectTransform.
                    HtmlWindowCEF cef = go.GetComponent<HtmlWindowCEF>();
                    if (cef) {
                        cef.dialogName = dialogName;
                        cef.width = dialogPixelSize.x;
                        cef.height = dialogPixelSize.y;
                    }
                    // Load and then Reset run only after every size and position has been applied.
                    if (html) {
                        html.Load();
                        html.Reset();
                    }

                    // Looks up RawImage on the UIManager's own GameObject rather than on the new
                    // dialog, and disables it if one is present.
                    RawImage image = GetComponent<RawImage>();
                    if (image) {
                        image.enabled = false;
                    }

                    return html;
                }
            }
            catch (System.Exception e) {
                Debug.LogException(e);
            }

            return null;
        }

        public void PaintDialog(string dialogName) {
        }

        /// <summary>
        /// Finds the UnityDialog by name and returns the Dialog component on the same GameObject;
        /// an unknown name, a destroyed entry or a GameObject without Dialog gives null.
        /// </summary>
        public Dialog GetDialog(string dialogName) {
            try {
                if (m_UnityDialogs.ContainsKey(dialogName)) {
                    GameObject go = m_UnityDialogs[dialogName].gameObject;
                    if (go) {
                        Dialog dialog = go.GetComponent<Dialog>();
                        if (dialog) {
                            return dialog;
                        }
                    }
                }
            }
            catch(Exception e) {
                Debug.LogError(e.StackTrace);
            }
            return null;
        }

        public HtmlDialog GetHtmlDialog(string dialogName) {
            try {
            }
            catch (Exception e) {
                Debug.Log(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Shows an indexed dialog by name. Unknown names are ignored, but the fullscreen flag is
        /// recomputed in every case.
        /// </summary>
        public void ShowDialog(string dialogName) {
            try {
                UnityDialog dialog = null;

                if (m_UnityDialogs.TryGetValue(dialogName, out dialog)) {
                    if (dialog) {
                        dialog.Show();
                    }
                }

                UpdateFullscreenDialogFlag();
            } catch (Exception e) {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Hide counterpart of ShowDialog, with the same lookup and the same refresh of the flag.
        /// </summary>
        public void HideDialog(string dialogName) {
            try {

                UnityDialog dialog = null;

                if (m_UnityDialogs.TryGetValue(dialogName, out dialog)) {
                    if (dialog) {
                        dialog.Hide();
                    }
                }

                UpdateFullscreenDialogFlag();
            }
            catch (Exception e) {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Returns false for unknown names, for destroyed entries and after any logged exception.
        /// </summary>
        public bool IsDialogVisible(string dialogName) {
            try {
                UnityDialog dialog = null;

                if (m_UnityDialogs.TryGetValue(dialogName, out dialog)) {
                    if (dialog) {
                        return dialog.visible;
                    }
                }

                return false;
            }
            catch (Exception e) {
                Debug.Log(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Hides every live indexed dialog, fullscreen menus included, then refreshes the flag so
        /// the leave event and the camera mask follow.
        /// </summary>
        public void HideAllDialogs() {
            try {

                foreach (UnityDialog dialog in m_UnityDialogs.Values) {
                    if (dialog) {
                        dialog.Hide();
                    }
                }

                UpdateFullscreenDialogFlag();
            }
            catch (Exception e) {
                Debug.Log(e.Message);
            }
        }

        public void WindowResize() {
            try {
            }
            catch (Exception e) {
                Debug.Log(e.Message);
            }
        }
#endregion

#region Dialog List Methods

        /// <summary>
        /// Rebuilds the name index from the main canvas, clearing it first so that dialogs removed
        /// or disabled since the last build drop out; dialogs with dialogEnabled false are left
        /// out.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        void UpdateUnityDialogList() {
            try {
                m_UnityDialogs.Clear();

                GameObject canvasGameObject = canvas.gameObject;

                if (canvasGameObject) {
                    List<GameObject> children = Util.GetAllChildren(canvasGameObject);

                    foreach (GameObject go in children) {
                        UnityDialog dialog = go.GetComponent<UnityDialog>();
                        if (dialog != null) {
                            if (dialog.dialogEnabled) {
                                // Uses the indexer rather than Add, so a duplicate reference
                                // overwrites the earlier entry instead of throwing.
                                m_UnityDialogs[dialog.dialogReference] = dialog;
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        [Sirenix.OdinInspector.Button()]
        void UpdateDialogList() {
            try {
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Odin button and public refresh of all cached UI state in this order: rebuild the name
        /// index, recompute the fullscreen flag, then re-sort both canvases, which also clears
        /// zorderDirty.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void UpdateCachedData() {
            try {
                UpdateUnityDialogList();
                UpdateDialogList();
                UpdateFullscreenDialogFlag();
                SetupZOrder();

                zorderDirty = false;

            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }


        /// <summary>
        /// Hides a dialog given its GameObject without touching the fullscreen flag; objects
        /// without a UnityDialog are ignored.
        /// </summary>
        void HideDialog(GameObject go) {
            try {
                if (go) {                
                    UnityDialog dialog = go.GetComponent<UnityDialog>();
                    if (dialog) {
                        dialog.Hide();
                    }
                }
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }
#endregion

#region Scene Management Methods

        public virtual void SceneWasUnloaded(Scene scene) {
            try {
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs synchronously on UI ready. It hides both screens if either is visible and
        /// recomputes the fullscreen flag. It then asks UIStateManager for the flight dialogs in
        /// flight or playback, and for the workbench dialogs in the workbench state; any other
        /// state shows nothing more.
        /// </summary>
        void HideLoadingAndSplash() {
            try {

                m_IsHidingLoadScreen = true;

                ApplicationManager applicationManager = ApplicationManager.instance;

                if (applicationManager) {                   
                    // Both screens are dereferenced without a null check, so both must be
                    // assigned.
                    if (splashScreen.visible || loadingScreen.visible) {
                        splashScreen.Hide();
                        loadingScreen.Hide();
                    }

                    UpdateFullscreenDialogFlag();

                    if (applicationManager.applicationState == ApplicationState.WELDETRO_STATE_FLIGHT ||
                        applicationManager.applicationState == ApplicationState.WELDETRO_STATE_PLAYBACK   ) {
                        UIStateManager.instance.ShowFlightDialogs();
                    }
                    else if (applicationManager.applicationState == ApplicationState.WELDETRO_STATE_WORK_BENCH) {
                        UIStateManager.instance.ShowWorkbenchDialogs();
                    }
                }               

                m_IsHidingLoadScreen = false;
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Waiting variant: polls once per second until ApplicationManager reports both model and
        /// scene ready, then acts only if the splash or loading screen is still visible. It also
        /// fades from opaque to clear at speed 0.5, about two seconds, and it shows flight dialogs
        /// only in the flight state, not in playback.
        /// </summary>
        IEnumerator HideLoadingAndSplashCoroutine() {
            m_IsHidingLoadScreen = true;

            ApplicationManager applicationManager = ApplicationManager.instance;

            if (applicationManager) {
                // If ApplicationManager never reports both as ready, this loop keeps polling and
                // m_IsHidingLoadScreen stays true.
                while (!applicationManager.isModelReady || !applicationManager.isSceneReady) {
                    yield return new WaitForSeconds(1.0f);
                }

                if (splashScreen.visible || loadingScreen.visible) {

                    splashScreen.Hide();
                    loadingScreen.Hide();

                    StartCoroutine(ScreenFadeOut(0.5f));

                    UpdateFullscreenDialogFlag();

                    if (applicationManager.applicationState == ApplicationState.WELDETRO_STATE_FLIGHT) {
                        UIStateManager.instance.ShowFlightDialogs();
                    }
                    else if (applicationManager.applicationState == ApplicationState.WELDETRO_STATE_WORK_BENCH) {
                        UIStateManager.instance.ShowWorkbenchDialogs();
                    }
                }
            }

            m_IsHidingLoadScreen = false;

            yield return null;
        }

        public virtual void ModelReady(int val) {
            try {             
            }
            catch (Exception e) {                
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Handler for ApplicationManager.uiReady, subscribed in Start; its argument is not read.
        /// </summary>
        public virtual void UIReady(int val) {
            try {
                HideLoadingAndSplash();
            }
            catch (Exception e) {                
                Debug.LogException(e);
            }
        }

        public virtual void SceneReady(Scene scene, LoadSceneMode loadSceneMode) {
            try {
            } catch (Exception e) {
                Debug.LogException(e);

            }
        }

        public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode) {
            try {
            }
            catch (Exception e) {                
                Debug.Log(e.Message);
            }
        }

        public void UpdateResources() {
            try {                
            }
            catch (Exception e) {                
                Debug.Log(e.Message);
            }
        }        

#endregion

#region Unity Dialog Button Methods

        /// <summary>
        /// Handles a fullscreen menu button. gotomainmenu goes straight to ApplicationManager, and
        /// every other action is forwarded to the host as a fullscreenMenuButton plugin event with
        /// the action in arg1. The loading screen is shown first for gototoscene outside flight and
        /// for gotoworkshop during flight; other actions show nothing.
        /// </summary>
        public void ClickFullscreenMenuButton(string action) {
            try {
                ApplicationManager applicationManager = ApplicationManager.instance;

                if (action == "gotomainmenu") {
                    if (applicationManager) {
                        applicationManager.ClickGotoMainMenu();
                    }
                }
                else {
                    PluginEvent pluginEvent = new PluginEvent();
                    pluginEvent.arg1 = action;

                    if (applicationManager.applicationState != ApplicationState.WELDETRO_STATE_FLIGHT) {
                        if (action == "gototoscene") {
                            if (loadingScreen) {
                                loadingScreen.Show();
                            }
                        }                            
                    } else if (applicationManager.applicationState == ApplicationState.WELDETRO_STATE_FLIGHT) {
                        if (action == "gotoworkshop") {
                            if (loadingScreen) {
                                loadingScreen.Show();
                            }
                        }
                    }                    

                    if (applicationManager) {
                        applicationManager.SendPluginEvent("fullscreenMenuButton", pluginEvent);
                    }                    
                }
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Flight panel toggle. visual_tx goes to UIStateManager; any other action is treated as a
        /// dialog name, shown or hidden through GetDialog, and reported to the host as a showDialog
        /// or hideDialog plugin event even when no dialog of that name is indexed. The fullscreen
        /// flag is not recomputed here.
        /// </summary>
        public void HandleFlightPanelAction(string action, bool toggledState) {
            try {

                ApplicationManager applicationManager = ApplicationManager.instance;
                if (action == "visual_tx") {
                    UIStateManager uiStateManager = UIStateManager.instance;
                    uiStateManager.SetVisualTxVisbile(toggledState);
				} else {
					Dialog dialog = GetDialog(action);
					if (dialog) {
						if (toggledState) {
							dialog.Show();
						}
						else {
							dialog.Hide();
						}
					}

					PluginEvent pluginEvent = new PluginEvent();
					pluginEvent.arg1 = action;
					if (applicationManager) {
						if (toggledState) {
							applicationManager.SendPluginEvent("showDialog", pluginEvent);
						}
						else {
							applicationManager.SendPluginEvent("hideDialog", pluginEvent);
						}
					}
				}
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Does nothing when no loading screen is assigned; the same holds for HideLoadingScreen
        /// below.
        /// </summary>
        public void ShowLoadingScreen() {
            try {
                if (m_LoadingScreen) {
                    m_LoadingScreen.Show();
                }
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

        public void HideLoadingScreen() {
            try {
                if (m_LoadingScreen) {
                    m_LoadingScreen.Hide();
                }
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

        #region Component Selector Admin Panel

        /// <summary>
        /// Forwards model-load and component-change notifications to the component selector when
        /// one is assigned.
        /// </summary>
        public void OnModelLoaded() {
            try {
                if (componentSelector) {
                    componentSelector.OnModelLoaded();
                }
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

        public void OnModelComponentChanged() {
            try {
                if (componentSelector) {
                    componentSelector.OnModelComponentChanged();
                }
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Icon clicks reach the model hanger only while its dialog is visible; at any other time
        /// they are dropped.
        /// </summary>
        public void ClickModelIcon(ModelIcon item) {
            try {
                if (modelHanger && modelHanger.dialog.visible) {
                    modelHanger.ClickModelIcon(item);
                }
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Handles a click in the component list. With the selector open, the item becomes the
        /// selected component in ApplicationManager and in sim_states, the selector is swapped for
        /// the config dialog, and the matching model component is looked up and selected. With the
        /// change dialog open instead, the item is passed to that dialog. Nothing happens when no
        /// model avatar is loaded.
        /// </summary>
        public void ClickComponentItem(ModelComponentItem item) {
            try {
                Debug.Log("UIManager.ClickComponentItem start.");

                ApplicationManager applicationManager = ApplicationManager.instance;

                if (applicationManager) {
                    ModelController modelController = applicationManager.modelController;
                    Model model = modelController.modelAvatar;

                    if (model) {
                        Debug.Log("UIManager.ClickComponentItem model check start.");
                        if (componentSelector.dialog.visible) {
                            applicationManager.selectedComponentRefId = item.componentId;

                            // Writes the component id as the value of the selected_row row in the
                            // sim_states table.
                            string query = "UPDATE sim_states SET value='" + item.componentId.ToString() + "' where param='selected_row'";
                            applicationManager.ExecuteQuery(query);
                        }
                        else if (componentChange.dialog.visible) {
                            componentChange.ClickComponent(item);
                        }

                        Debug.Log("UIManager.ClickComponentItem componentSelector visible check.");
                        // Re-tests the selector; the first block does not hide it, so a click
                        // handled there also reaches this swap.
                        if (componentSelector.dialog.visible) {
                            if (componentSelector) {
                                componentSelector.dialog.Hide();
                            }

                            if (componentConfig) {
                                componentConfig.dialog.Show();
                            }

                            Debug.Log("UIManager.ClickComponentItem get selected component.");

                            // Lookups stop at the first hit: configuration id, then reference id,
                            // then hashName as id, then componentReferenceId as id, then the
                            // hashed objectName as id and as reference, and last a parent
                            // attribute read from the attribs table.
                            ModelComponent selectedComponent = model.GetComponentByConfigId(item.componentReferenceId);
                            if (selectedComponent == null) {
                                // Hash of the item's objectName, tried as both id and reference
                                // once the direct ids have failed.
                                int converedRefId = Util.hashInt(item.objectName);


                                if (selectedComponent == null) {
                                    selectedComponent = model.GetComponentByReference(item.componentReferenceId);
                                }

                                if (selectedComponent == null) {
                                    selectedComponent = model.GetComponentById(item.hashName);
                                }

                                if (selectedComponent == null) {
                                    selectedComponent = model.GetComponentById(item.componentReferenceId);
                                }

                                if (selectedComponent == null) {
                                    selectedComponent = model.GetComponentById(converedRefId);
                                }

                                if (selectedComponent == null) {
                                    selectedComponent = model.GetComponentByReference(converedRefId);
                                }

                                if (selectedComponent == null) {
                                    selectedComponent = model.GetComponentById(item.componentReferenceId);
                                }

                                if (selectedComponent == null) {                                   
                                    string parent = string.Empty;
                                    // Reads every attribute row of the configured model; the last
                                    // row titled parent or Parent wins, and its hashed value is
                                    // tried as a component id.
                                    string attrQuery = "select * from attribs where configured_model_id = " + item.componentReferenceId;
                                    json.query json_query = applicationManager.ExecuteQuery(attrQuery);

                                    foreach (json.rows row in json_query.rows) {
                                        string attribName = Util.GetFieldValue(row, "title");
                                        string attribValue = Util.GetFieldValue(row, "value");

                                        if (attribName == "parent" || attribName == "Parent") {
                                            parent = attribValue;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(parent)) {
                                        converedRefId = Util.hashInt(parent);
                                     
                                        selectedComponent = model.GetComponentById(converedRefId);
                                    }
                                }
                            }

                            Debug.Log("UIManager.ClickComponentItem SelectComponent.");

                            // When every lookup fails, the selection does not change, although the
                            // dialogs have already been swapped.
                            if (selectedComponent != null) {
                                Debug.Log("UIManager.ClickComponentItem SelectComponent not null.");

                                applicationManager.SelectComponent(selectedComponent);
                            }
                        }
                    }
                        
                }

                Debug.Log("UIManager.ClickComponentItem end.");
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Swaps the configuration dialog for the change dialog; each half runs only if that dialog
        /// is assigned.
        /// </summary>
        public void ClickChangeComponent() {
            try {
                if (componentConfig) {
                    componentConfig.dialog.Hide();
                }

                if (componentChange) {
                    componentChange.dialog.Show();
                }
            }
            catch (Exception e) {                
                Debug.LogError(e.ToString());
            }
        }

#endregion

        
#endregion

#region Messaging System
        

        /// <summary>
        /// Drops all waiting messages but leaves the one on screen.
        /// </summary>
        public void ClearInformation() {
            m_Information.Clear();
        }

        /// <summary>
        /// Shows info in red for time seconds if the information text is free, and queues it
        /// otherwise. The error coroutine does not call CheckRaceInfoList when it ends, so waiting
        /// messages are picked up only after an information message finishes.
        /// </summary>
        public void ShowError(string info, float time) {
            StartCoroutine(ErrorInfoCoroutine(info, time));
        }

        IEnumerator ErrorInfoCoroutine(string info, float time) {

            if (m_InformationText) {
                // An empty text is the only test for a free line, so an open message box makes
                // every timed message queue.
                if (m_InformationText.text.text == string.Empty) {
                    m_InformationText.gameObject.SetActive(true);
                    m_InformationText.text.color = Color.red;

                    m_InformationText.text.text = info;


                    // WaitForSeconds counts scaled time, which Update holds at 1.
                    yield return new WaitForSeconds(time);

                    m_InformationText.text.text = string.Empty;
                    m_InformationText.text.color = Color.white;
                    m_InformationText.gameObject.SetActive(false);
                }
                else {
                    m_Information.Add(info);
                }
            }

            yield break;
        }

        /// <summary>
        /// Shows info in white and leaves it on screen until HideMessageBox, keeping the text in
        /// m_MessageBoxText.
        /// </summary>
        public void ShowMessageBox(string info, float time) {
            m_MessageBoxText = info;
            m_InformationText.gameObject.SetActive(true);
            m_InformationText.text.color = Color.white;

            m_InformationText.text.text = info;
        }

        /// <summary>
        /// Clears and hides the text but starts no waiting message; the queue drains only when an
        /// information message ends.
        /// </summary>
        public void HideMessageBox() {
            m_InformationText.text.text = string.Empty;
            m_InformationText.text.color = Color.white;
            m_InformationText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows info in white for time seconds when the text is free, and queues it otherwise.
        /// </summary>
        public void ShowInformation(string info, float time) {
            StartCoroutine(InformationCoroutine(info, time));
        }

        IEnumerator InformationCoroutine(string info, float time) {

            if (m_InformationText) {
                if (m_InformationText.text.text == string.Empty) {
                    m_InformationText.gameObject.SetActive(true);
                    m_InformationText.text.color = Color.white;

                    m_InformationText.text.text = info;

                    yield return new WaitForSeconds(time);

                    m_InformationText.text.text = string.Empty;
                    m_InformationText.gameObject.SetActive(false);

                    // After clearing, shows the next waiting message, which starts a new coroutine
                    // and so drains the queue one message at a time.
                    CheckRaceInfoList();
                }
                else {
                    m_Information.Add(info);
                }
            }

            yield break;
        }

        /// <summary>
        /// Shows the last queued message for 2 seconds and removes it; the new coroutine sets the
        /// text before RemoveAt runs. Example: with A and then B queued, B appears first and A
        /// follows when B ends.
        /// </summary>
        public void CheckRaceInfoList() {
            if (m_Information.Count > 0) {
                ShowInformation(m_Information[m_Information.Count - 1], 2);
                m_Information.RemoveAt(m_Information.Count - 1);
            }
        }
#endregion
      
        /// <summary>
        /// Repeats Start's subscriptions after a script reload and lets every UIDialog beneath this
        /// object re-initialise; calling it without a reload in between would subscribe each
        /// handler a second time.
        /// </summary>
        public void OnScriptsReloaded() {
            ApplicationManager.sceneReady += SceneReady;
            ApplicationManager.sceneLoaded += SceneWasLoaded;
            ApplicationManager.sceneUnloaded += SceneWasUnloaded;
            ApplicationManager.modelReady += ModelReady;
            ApplicationManager.uiReady += UIReady;

            List<GameObject> children = Util.GetAllChildren(this.gameObject);

            foreach (GameObject go in children) {
                UIDialog dialog = go.GetComponent<UIDialog>();
                if (dialog) {
                    dialog.OnScriptsReloaded();
                }
            }
        }

        /// <summary>
        /// Sets alpha to 1 and lowers it by speed per second until it reaches zero or below, then
        /// deactivates the image. Example: speed 0.5 at 60 frames per second removes about 0.0083
        /// per frame and finishes in about two seconds. A speed of zero or less never finishes.
        /// </summary>
        public IEnumerator ScreenFadeOut(float speed) {
            screenFade.gameObject.SetActive(true);

            Color color = screenFade.color;
            color.a = 1.0f;
            screenFade.color = color;

            while (color.a > 0.0f) {
                color.a = color.a - (Time.deltaTime * speed);

                screenFade.color = color;

                yield return null;
            }

            screenFade.gameObject.SetActive(false);

            yield break;
        }

        /// <summary>
        /// Raises alpha to opaque. When loadScene is set, shows the loading screen, waits 0.2 s so
        /// that it is drawn, and then loads the scenery synchronously.
        /// </summary>
        public IEnumerator ScreenFadeIn(float speed, bool loadScene, string scene) {
            // Raises alpha from 0 by speed per second; the loop exits only at 1 or above, so the
            // load test below passes whenever a load was requested.
            screenFade.gameObject.SetActive(true);

            Color color = screenFade.color;
            color.a = 0.0f;

            screenFade.color = color;

            while (color.a < 1.0f) {
                color.a = color.a + (Time.deltaTime * speed);

                screenFade.color = color;

                yield return null;
            }

            if (loadScene && color.a >= 1.0f) {
                loadingScreen.Show();
                yield return new WaitForSeconds(0.2f);

                // The overlay is deactivated only after the synchronous load returns, and the
                // loading screen is not hidden here.
                SceneryManager.instance.LoadSceneryByNameSync(scene);
            }

            screenFade.gameObject.SetActive(false);

            yield break;
        }

        /// <summary>
        /// Same steps as ScreenFadeOut: from opaque to clear at speed per second, then the image is
        /// deactivated.
        /// </summary>
        public IEnumerator ScreenFadeInAndOut(float speed) {
            screenFade.gameObject.SetActive(true);

            Color color = screenFade.color;
            color.a = 1.0f;

            screenFade.color = color;

            while (color.a > 0.0f) {
                color.a = color.a - (Time.deltaTime * speed);

                screenFade.color = color;                

                yield return null;
            }

            screenFade.gameObject.SetActive(false);

            yield break;
        }

        /// <summary>
        /// Callback that ScreenFadeOutAndIn runs while the screen is covered; it always receives 0.
        /// </summary>
        public delegate void FadeCallback(int val);

        /// <summary>
        /// Fades to opaque, shows the loading screen, waits 0.2 seconds so it can be drawn, runs
        /// fadeCallback, then fades back to clear. An exception from the callback, including one
        /// from a null callback, is logged and the fade back still runs. The loading screen is not
        /// hidden here.
        /// </summary>
        public IEnumerator ScreenFadeOutAndIn(float speed, FadeCallback fadeCallback) {
            screenFade.gameObject.SetActive(true);

            Color color = screenFade.color;
            color.a = 0.0f;

            screenFade.color = color;

            while (color.a < 1.0f) {
                color.a = color.a + (Time.deltaTime * speed);

                screenFade.color = color;

                yield return null;
            }

            if (color.a >= 1.0f) {
                loadingScreen.Show();
                yield return new WaitForSeconds(0.2f);

                try
                {
                    fadeCallback(0);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }                       

            // Alpha is reset to exactly 1 because the rising loop can overshoot, for example
            // ending at 1.004.
            color.a = 1.0f;
            screenFade.color = color;

            while (color.a > 0.0f) {
                color.a = color.a - (Time.deltaTime * speed);

                screenFade.color = color;

                yield return null;
            }

            screenFade.gameObject.SetActive(false);

            yield break;
        }

        [Sirenix.OdinInspector.Button()]
        public void SetupGui() {
        }

        [Sirenix.OdinInspector.Button()]
        public void SetupDropdowns() {
        }
    }
    #endregion
}
