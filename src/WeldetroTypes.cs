using UnityEngine;

public class WeldetroTypes : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    // declare pause menu states only (state transitions are handled in the plugin, in which the
    // dynamic library closes when a transition is required - to destroy and recreate
    private enum WeldetroMenuState {
        WELDETRO_MENU_STATE_INITIALISING,
        WELDETRO_MENU_STATE_PAUSE,
        WELDETRO_MENU_STATE_SIMULATION,
        WELDETRO_MENU_STATE_COUNT
    }

    // Work bench state declaration
    private enum WorkbenchStates {
        WB_STATE_NONE,
        WB_STATE_NORMAL,
        WB_STATE_LOADING,
        WB_STATE_MODEL_SELECTION,
        WB_STATE_SCENERY_SELECTION,
        WB_STATE_WORK_BENCH,
        WB_STATE_FLIGHT,
        WB_STATE_GALLERY,
        WB_STATE_SYSTEM_SETTINGS,

        WB_STATE_PLAYBACK,
        WB_STATE_CG,
        WB_STATE_PAUSE,

        WB_STATE_CLOSE,
        WB_STATE_MODEL_HANGAR,

        WB_STATE_DIALOG,
        WB_STATE_UPDATE,
        WB_STATE_COUNT
    }

    // Application state declaration
    public enum ApplicationState {
        WELDETRO_STATE_INITIALISING,
        WELDETRO_STATE_START_MENU, // Run simulation state at the start - single cpj execution event (i.e. no drawing)

        WELDETRO_STATE_LOADING,    // Other states run during simulation state
        WELDETRO_STATE_NONE,
        WELDETRO_STATE_MODEL_SELECTION,
        WELDETRO_STATE_SCENERY_SELECTION,
        WELDETRO_STATE_WORK_BENCH,
        WELDETRO_STATE_FLIGHT,
        WELDETRO_STATE_GALLERY,
        WELDETRO_STATE_SYSTEM_SETTINGS,
        WELDETRO_STATE_PLAYBACK,

        // Weldetro computer graphics ... started from editor
        WELDETRO_STATE_CG,
        WELDETRO_STATE_PAUSE,
        WELDETRO_STATE_CLOSE,
        WELDETRO_STATE_EXIT,

        WELDETRO_STATE_MODEL_HANGAR,
        WELDETRO_STATE_COUNT
    }

    // Render quality
    public enum ERenderQuality
    {
        E_RENDER_QUALITY_ULTRA_LOW,
        E_RENDER_QUALITY_LOW,
        E_RENDER_QUALITY_MEDIUM,
        E_RENDER_QUALITY_HIGH,
        E_RENDER_QUALITY_ULTRA_HIGH,
        E_RENDER_QUALITY_COUNT
    }

    // Shadow type option
    public enum EShadows
    {
        E_SHADOWS_OFF,
        E_SHADOWS_LOW,
        E_SHADOWS_MEDIUM,
        E_SHADOWS_HIGH,
        E_SHADOWS_ULTRA_HIGH
    }

    // Smoke quality
    public enum ESmokeQuality
    {
        E_SMOKE_QUALITY_OFF,
        E_SMOKE_QUALITY_LOW,
        E_SMOKE_QUALITY_HIGH,
        E_SMOKE_QUALITY_ULTRA_HIGH
    }

    /// <summary>
    /// Values are explicit because they identify events exchanged with the plugin and must not
    /// shift.
    /// </summary>
    public enum ENetworkEvents : int {
        E_NETWORK_EVENT_RESERVED                = 0,
        E_NETWORK_EVENT_REQUEST_MODEL_SETUP     = 1,
        E_NETWORK_EVENT_POST_MODEL_SETUP        = 2,
        E_NETWORK_EVENT_REQUEST_MODEL_COMPONENT_SETUP = 3,
        E_NETWORK_EVENT_POST_MODEL_COMPONENT_SETUP = 4,
        E_NETWORK_EVENT_POST_MODEL_DATA         = 5,
        E_NETWORK_EVENT_POST_MODEL_CTRL_DATA    = 6,
    }

    public enum CameraControllerType
    {
        CM_UNKNOWN,
        CM_SPHERICAL,
        CM_PILOT_EYE,
        CM_FPS,
        CM_WORK_BENCH,
        CM_GROUND_IN_VIEW,
        CM_FPV,
        CM_FOLLOW,
        CM_SPECTATOR,
        CM_PLAYBACK,
        CM_EDITOR,
        CM_SMART_VIEW,
        CM_COUNT
    }

    public enum FMode
    {
        FMODE_NORMAL,
        FMODE_IDLE,
        FMODE_HOLD,
        FMODE_COUNT
    }

    public enum InputType
    {
        IT_WELDETRO_DONGLE,
        IT_TX_USB,
        IT_MIC_SOCKET,
        IT_COUNT
    }
}
