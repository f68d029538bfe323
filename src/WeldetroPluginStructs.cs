using System.Runtime.InteropServices;

/// <summary>
/// Position and orientation (quaternion) as the plugin passes them, in the plugin's axes (z
/// opposite to Unity's). Twin of WeldetroTransformUnsafe; edit both together.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroTransform
{
    public WeldetroVec position;
    public WeldetroVec orientation;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroTransformUnsafe
{
    public WeldetroVecUnsafe position;
    public WeldetroVecUnsafe orientation;
}

/// <summary>
/// Transform of an actor in WeldetroActorInfoData; same layout as WeldetroTransform.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroTransformData
{
    public WeldetroVec position;
    public WeldetroVec orientation;
}

/// <summary>
/// One transform update of a model part, as returned by PluginManager.GetModelTransform.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroObjectTransform
{
    public WeldetroVec position;
    public WeldetroVec orientation;
}

/// <summary>
/// Transmitter input of the player. The arrays are 128 entries long (functions, axes and
/// buttons); the managed arrays must hold exactly that many when marshalled. buttonValues and
/// prevButtonValues hold one bit per button.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroPlayerInputState
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public float[] functions;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public float[] axes;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public float[] rawAxes;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public float[] prevRawAxes;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public int[] map;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public int[] channel;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public int[] values;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public int[] buttons;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public int[] reversed;
    public int axisCount;
    public int numButtons;
    public int buttonValues;
    public int prevButtonValues;
}

/// <summary>
/// What the game hands the plugin each frame: player input, the camera and the audio listener.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroInputState
{
    public WeldetroPlayerInputState playerInputState;
    public WeldetroCameraData cameraData;
    public WeldetroTransform cameraTransform;
    public WeldetroAudioListenerState audioListenerState;
}

/// <summary>
/// Rates and speeds the HUD shows.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroStatsData
{
    public float physicsFPS;
    public float controlsFPS;
    public float velocityMPH;
    public float rotorRPM;
}

/// <summary>
/// Switch and mode indicators of the transmitter (1 on, 0 off, mode a number), and the battery
/// charge from 0 to 1.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroSwitchIndicatorsData
{
    public int adapter;
    public int tx;
    public int mode;
    public int norm;
    public int idle;
    public int hold;
    public int dualRate;
    public int rpm1;
    public int rpm2;
    public int rpm3;
    public int acroMode;
    public int horizonMode;
    public int angleMode;
    public int airMode;
    public int bail;
    public int bailMode;
    public int gearDown;
    public int flapDown;
    public float batteryState;
}

/// <summary>
/// The simulator state read back from the plugin each frame. The loading flags are 1 while a
/// scene or model loads.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroState
{
    public int isSceneLoading;
    public int isModelLoading;
    public WeldetroStatsData stats;
    public WeldetroModelData modelData;
    public WeldetroCameraData cameraData;
    public WeldetroSwitchIndicatorsData switchIndicatorsData;
    public WeldetroPlayerInputState playerInputState;
}

/// <summary>
/// Pose of one plugin rigid body; id is the body's own id, not its index.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroRigidBodyData
{
    public int id;
    public WeldetroVec position;
    public WeldetroVec orientation;
}

/// <summary>
/// The plugin's rigid bodies; only the first numRigidBodies of the 1024 slots are in use.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroRigidBodies
{
    public int numRigidBodies;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024, ArraySubType = UnmanagedType.Struct)]
    public WeldetroRigidBodyData[] bodies;
}

/// <summary>
/// Answer of PluginManager.RayCast. Nothing in the code reads its contents.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroRaycastResult
{
}
