/*
 * Mirrors native interop types: two parameterless callback delegates, structs for materials,
 * sessions, timelines, volumes and volume tiles, and enums for parameter, part, storage, state and
 * transform kinds. The structs carry no StructLayout attribute, so C# gives them sequential layout
 * with default packing, and the field order here is the native order. Several enums hold alias
 * names that share a value with another member to mark ranges, defaults or maximums.
 */
using System.Runtime.InteropServices;

public delegate void RepaintDelegate();

public delegate void PlaymodeStateChangeDelegate();

public struct HAPI_MaterialInfo
{
    public int id;
    public int assetId;
    public int nodeId;

    /// <summary>
    /// U1 marshals the bool as one byte. Without it the marshaler would use a four-byte Win32 BOOL
    /// and shift every later field.
    /// </summary>
    [MarshalAs(UnmanagedType.U1)]
    public bool exists;

    [MarshalAs(UnmanagedType.U1)]
    public bool hasChanged;
}

public struct HAPI_Session
{
    public HAPI_SessionType type;
    public long id;
}

public struct HAPI_TimelineOptions
{
    public float fps;
    public float startTime;
    public float endTime;
}

public struct HAPI_VolumeInfo
{
    public int nameSH;
    public HAPI_VolumeType type;
    public int xLength;
    public int yLength;
    public int zLength;
    public int minX;
    public int minY;
    public int minZ;
    public int tupleSize;
    public HAPI_StorageType storage;
    public int tileSize;

    /// <summary>
    /// Struct marshals the transform inline as nested fields, not as a pointer.
    /// </summary>
    [MarshalAs(UnmanagedType.Struct)]
    public HAPI_Transform transform;

    [MarshalAs(UnmanagedType.U1)]
    public bool hasTaper;

    /// <summary>
    /// R4 pins the taper values to four-byte floats.
    /// </summary>
    [MarshalAs(UnmanagedType.R4)]
    public float xTaper;

    [MarshalAs(UnmanagedType.R4)]
    public float yTaper;
}

public struct HAPI_VolumeTileInfo
{
    public int minX;
    public int minY;
    public int minZ;

    [MarshalAs(UnmanagedType.U1)]
    public bool isValid;
}

public enum HAPI_PackedPrimInstancingMode
{
    /// <summary>
    /// INVALID at -1 and MAX after the last real mode bracket the usable values 0 to 2.
    /// </summary>
    HAPI_PACKEDPRIM_INSTANCING_MODE_INVALID = -1,
    HAPI_PACKEDPRIM_INSTANCING_MODE_DISABLED = 0,
    HAPI_PACKEDPRIM_INSTANCING_MODE_HIERARCHY = 1,
    HAPI_PACKEDPRIM_INSTANCING_MODE_FLAT = 2,
    HAPI_PACKEDPRIM_INSTANCING_MODE_MAX = 3,
}

public enum HAPI_ParmType
{
    HAPI_PARMTYPE_INT = 0,
    HAPI_PARMTYPE_MULTIPARMLIST = 1,
    HAPI_PARMTYPE_TOGGLE = 2,
    HAPI_PARMTYPE_BUTTON = 3,
    HAPI_PARMTYPE_FLOAT = 4,
    HAPI_PARMTYPE_COLOR = 5,
    HAPI_PARMTYPE_STRING = 6,
    HAPI_PARMTYPE_PATH_FILE = 7,
    HAPI_PARMTYPE_PATH_FILE_GEO = 8,
    HAPI_PARMTYPE_PATH_FILE_IMAGE = 9,
    HAPI_PARMTYPE_PATH_NODE = 10,
    HAPI_PARMTYPE_FOLDERLIST = 11,
    HAPI_PARMTYPE_FOLDER = 12,
    HAPI_PARMTYPE_LABEL = 13,
    HAPI_PARMTYPE_SEPARATOR = 14,
    HAPI_PARMTYPE_MAX = 15,
    /// <summary>
    /// The START and END members below are inclusive ranges over the real types above. For example,
    /// STRING_START 6 to STRING_END 10 spans STRING, the three file path types and PATH_NODE.
    /// Because these members share values, Enum.ToString on such a value may return either name.
    /// </summary>
    HAPI_PARMTYPE_INT_START = 0,
    HAPI_PARMTYPE_INT_END = 3,
    HAPI_PARMTYPE_FLOAT_START = 4,
    HAPI_PARMTYPE_FLOAT_END = 5,
    HAPI_PARMTYPE_STRING_START = 6,
    HAPI_PARMTYPE_STRING_END = 10,
    HAPI_PARMTYPE_PATH_START = 7,
    HAPI_PARMTYPE_PATH_END = 10,
    HAPI_PARMTYPE_PATH_FILE_START = 7,
    HAPI_PARMTYPE_PATH_FILE_END = 9,
    HAPI_PARMTYPE_PATH_NODE_START = 10,
    HAPI_PARMTYPE_PATH_NODE_END = 10,
    HAPI_PARMTYPE_CONTAINER_START = 11,
    HAPI_PARMTYPE_CONTAINER_END = 11,
    HAPI_PARMTYPE_NONVALUE_START = 12,
    HAPI_PARMTYPE_NONVALUE_END = 14,
}

public enum HAPI_PartType
{
    HAPI_PARTTYPE_INVALID = -1,
    HAPI_PARTTYPE_MESH = 0,
    HAPI_PARTTYPE_CURVE = 1,
    HAPI_PARTTYPE_VOLUME = 2,
    HAPI_PARTTYPE_INSTANCER = 3,
    HAPI_PARTTYPE_MAX = 4,
}

public enum HAPI_Permissions
{
    HAPI_PERMISSIONS_NON_APPLICABLE = 0,
    HAPI_PERMISSIONS_READ_WRITE = 1,
    HAPI_PERMISSIONS_READ_ONLY = 2,
    HAPI_PERMISSIONS_WRITE_ONLY = 3,
    HAPI_PERMISSIONS_MAX = 4,
}

public enum HAPI_PresetType
{
    HAPI_PRESETTYPE_INVALID = -1,
    HAPI_PRESETTYPE_BINARY = 0,
    HAPI_PRESETTYPE_IDX = 1,
    HAPI_PRESETTYPE_MAX = 2,
}

public enum HAPI_RSTOrder
{
    HAPI_TRS = 0,
    HAPI_TSR = 1,
    HAPI_RTS = 2,
    HAPI_RST = 3,
    HAPI_STR = 4,
    HAPI_SRT = 5,
    /// <summary>
    /// DEFAULT shares value 5 with HAPI_SRT.
    /// </summary>
    HAPI_RSTORDER_DEFAULT = 5,
}

public enum HAPI_RampType
{
    HAPI_RAMPTYPE_INVALID = -1,
    HAPI_RAMPTYPE_FLOAT = 0,
    HAPI_RAMPTYPE_COLOR = 1,
    HAPI_RAMPTYPE_MAX = 2,
}

public enum HAPI_SessionEnvIntType
{
    HAPI_SESSIONENVINT_INVALID = -1,
    /// <summary>
    /// LICENSE is 100 rather than 0, so the values 0 to 99 are not members, and MAX is the value
    /// right after it.
    /// </summary>
    HAPI_SESSIONENVINT_LICENSE = 100,
    HAPI_SESSIONENVINT_MAX = 101,
}

public enum HAPI_SessionType
{
    HAPI_SESSION_INPROCESS = 0,
    HAPI_SESSION_THRIFT = 1,
    HAPI_SESSION_CUSTOM1 = 2,
    HAPI_SESSION_CUSTOM2 = 3,
    HAPI_SESSION_CUSTOM3 = 4,
    HAPI_SESSION_MAX = 5,
}

public enum HAPI_State
{
    HAPI_STATE_READY = 0,
    HAPI_STATE_READY_WITH_FATAL_ERRORS = 1,
    HAPI_STATE_READY_WITH_COOK_ERRORS = 2,
    HAPI_STATE_STARTING_COOK = 3,
    HAPI_STATE_COOKING = 4,
    HAPI_STATE_STARTING_LOAD = 5,
    HAPI_STATE_LOADING = 6,
    HAPI_STATE_MAX = 7,
    /// <summary>
    /// MAX_READY_STATE is 2, so the three READY states, 0 to 2, are the ones at or below it.
    /// </summary>
    HAPI_STATE_MAX_READY_STATE = 2,
}

public enum HAPI_StatusType
{
    HAPI_STATUS_CALL_RESULT = 0,
    HAPI_STATUS_COOK_RESULT = 1,
    HAPI_STATUS_COOK_STATE = 2,
    HAPI_STATUS_MAX = 3,
}

public enum HAPI_StatusVerbosity
{
    HAPI_STATUSVERBOSITY_0 = 0,
    HAPI_STATUSVERBOSITY_1 = 1,
    HAPI_STATUSVERBOSITY_2 = 2,
    /// <summary>
    /// The named levels alias the numbered ones: ERRORS is 0, WARNINGS is 1, and MESSAGES and ALL
    /// are both 2.
    /// </summary>
    HAPI_STATUSVERBOSITY_ALL = 2,
    HAPI_STATUSVERBOSITY_ERRORS = 0,
    HAPI_STATUSVERBOSITY_WARNINGS = 1,
    HAPI_STATUSVERBOSITY_MESSAGES = 2,
}

public enum HAPI_StorageType
{
    /// <summary>
    /// INVALID at -1 and MAX at 3 bracket the three real storage kinds.
    /// </summary>
    HAPI_STORAGETYPE_INVALID = -1,
    HAPI_STORAGETYPE_INT = 0,
    HAPI_STORAGETYPE_FLOAT = 1,
    HAPI_STORAGETYPE_STRING = 2,
    HAPI_STORAGETYPE_MAX = 3,
}

public enum HAPI_TransformComponent
{
    HAPI_TRANSFORM_TX = 0,
    HAPI_TRANSFORM_TY = 1,
    HAPI_TRANSFORM_TZ = 2,
    HAPI_TRANSFORM_RX = 3,
    HAPI_TRANSFORM_RY = 4,
    HAPI_TRANSFORM_RZ = 5,
    HAPI_TRANSFORM_QX = 6,
    HAPI_TRANSFORM_QY = 7,
    HAPI_TRANSFORM_QZ = 8,
    HAPI_TRANSFORM_QW = 9,
    HAPI_TRANSFORM_SX = 10,
    HAPI_TRANSFORM_SY = 11,
    HAPI_TRANSFORM_SZ = 12,
}

public enum HAPI_VolumeType
{
    HAPI_VOLUMETYPE_INVALID = -1,
    HAPI_VOLUMETYPE_HOUDINI = 0,
    HAPI_VOLUMETYPE_VDB = 1,
    HAPI_VOLUMETYPE_MAX = 2,
}

public enum HAPI_XYZOrder
{
    HAPI_XYZ = 0,
    HAPI_XZY = 1,
    HAPI_YXZ = 2,
    HAPI_YZX = 3,
    HAPI_ZXY = 4,
    HAPI_ZYX = 5,
    /// <summary>
    /// DEFAULT shares value 0 with HAPI_XYZ.
    /// </summary>
    HAPI_XYZORDER_DEFAULT = 0,
}
