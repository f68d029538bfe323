/*
 * Declares byte-packed interop structs for layers, audio listener state, bounds, colliders,
 * collisions, cameras and debug lines. Several come in pairs: a managed form and an Unsafe form
 * built from Unsafe vector and transform types. The two forms must keep matching field order so
 * both describe the same native memory. Pack = 1 removes padding, so every field sits right after
 * the previous one.
 */
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroLayerData
{
    /// <summary>
    /// LPStr marshals the name as a pointer to a null-terminated ANSI string, so this struct is not
    /// blittable.
    /// </summary>
    [MarshalAs(UnmanagedType.LPStr)]
    public string name;
    public int value;
}

/// <summary>
/// Mirrors WeldetroAudioListenerStateUnsafe field for field, so edit both together.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroAudioListenerState
{
    public WeldetroVec up;
    public WeldetroVec forward;
    public WeldetroVec position;
    public WeldetroVec orientation;
    public WeldetroVec veloclity;
};

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroAudioListenerStateUnsafe
{
    public WeldetroVecUnsafe up;
    public WeldetroVecUnsafe forward;
    public WeldetroVecUnsafe position;
    public WeldetroVecUnsafe orientation;
    public WeldetroVecUnsafe veloclity;
};

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroBoundsData
{
    public WeldetroVec minExtents;
    public WeldetroVec maxExtents;
}

/// <summary>
/// It has the same fields and order as WeldetroBoundsData, so the two share a layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroColliderData
{
    public WeldetroVec minExtents;
    public WeldetroVec maxExtents;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroCollision
{
    public WeldetroVec contactPoint;
    public WeldetroVec positionA;
    public WeldetroVec positionB;
    public WeldetroVec normal;
    public WeldetroVec impulse;
    public float separation;
    public int id;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroCameraData
{
    public WeldetroTransform transform;
    public WeldetroVec up;
    public WeldetroVec forward;
    public WeldetroVec right;

    /// <summary>
    /// ByValArray lays the 16 floats inline in the struct rather than as a pointer. That is what
    /// lets the Unsafe twin use a fixed buffer at the same offset.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public float[] viewMatrix;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public float[] projectionMatrix;

    public float yFOV;
    public int type;
    public float reserved1;
    public float reserved2;
}

/// <summary>
/// Fixed buffers keep the matrices inline, just as the ByValArray fields do in WeldetroCameraData.
/// Using them needs an unsafe context.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct WeldetroCameraDataUnsafe
{
    public WeldetroTransformUnsafe transform;
    public WeldetroVecUnsafe up;
    public WeldetroVecUnsafe forward;
    public WeldetroVecUnsafe right;
    public fixed float viewMatrix[16];
    public fixed float projectionMatrix[16];
    public float yFOV;
    public int type;
    public float reserved1;
    public float reserved2;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroDebugLine
{
    public WeldetroVec start;
    public WeldetroVec end;
    /// <summary>
    /// enabled and colour are four-byte ints, not bool or Color, so native code sees plain
    /// integers.
    /// </summary>
    public int enabled;
    public int colour;
    public float reserved1;
    public float reserved2;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroDebugData
{
    /// <summary>
    /// The array marshals as 8192 inline lines, so each copy of this struct moves every slot,
    /// however many are filled.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8192, ArraySubType = UnmanagedType.Struct)]
    public WeldetroDebugLine[] lines;
}
