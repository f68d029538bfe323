/*
 * Declares byte-packed interop structs for model components, actors, single components, model
 * state and mesh transforms. Actor records and model-component records share a header of two ints,
 * two floats and four ints. That header is followed by an inline array of component records, whose
 * size differs between the two. The component and model structs each have an Unsafe twin with the
 * same field order, built from Unsafe vector and transform types, so both views map onto the same
 * memory. Flags are stored as four-byte ints.
 */
using System;
using UnityEngine;
using ComponentHash = System.Int32;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroModelComponentsData
{
    public int hashName;
    /// <summary>
    /// numComponents is a plain field, and the marshaler moves all 1024 slots whatever its value.
    /// </summary>
    public int numComponents;

    public float value;
    public float value1;
    public int reserved0;
    public int reserved1;
    public int reserved2;
    public int reserved3;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024, ArraySubType = UnmanagedType.Struct)]
    public WeldetroComponentData[] componentData;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroActorData
{
    public int hashName;
    public int numComponents;

    public float value;
    public float value1;
    /// <summary>
    /// This sits where WeldetroModelComponentsData has reserved0, so the two headers share a layout
    /// but name that slot differently.
    /// </summary>
    public int isVisible;
    public int reserved1;
    public int reserved2;
    public int reserved3;

    /// <summary>
    /// Holds 256 slots, not the 1024 in WeldetroModelComponentsData. The two types are not
    /// interchangeable.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.Struct)]
    public WeldetroComponentData[] componentData;
}

/// <summary>
/// Field-for-field twin of WeldetroComponentDataUnsafe. A field added, removed or moved here must be
/// mirrored there, or the two layouts drift apart.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroComponentData
{
    public int hashName;
    public WeldetroTransform worldTransform;
    public WeldetroTransform localTransform;
    public WeldetroVec rotation;
    public WeldetroVec vec1;
    public WeldetroVec vec2;
    public WeldetroVec vec3;
    public float rpm;
    public float value;
    public float value1;
    public float value2;
    public float value3;
    public float value4;
    public float value5;
    public float value6;
    public float value7;
    /// <summary>
    /// Flags such as isControl, isVisible and isCrashed are ints, not bool, so each takes four
    /// bytes and needs no marshaling conversion.
    /// </summary>
    public int isControl;
    public int isVisible;
    public int isCrashed;
    public int state;
    public int isLocalTransform;
    public int hasTransform;
    public int objectReferenceHash;
    public int rendererReferenceHash;
    public int classTypeHash;
    public int parentId;
    public int iValue1;
    public int iValue2;
    public int iValue3;
    public int iValue4;
    /// <summary>
    /// This takes the slot right after iValue4. Renaming a reserved slot keeps the layout, while
    /// adding a field would shift everything after it.
    /// </summary>
    public int isTransformDirty;
    public int iReserved2;
    public int iReserved3;
    public int iReserved4;
}

/// <summary>
/// Must keep the same field order as WeldetroComponentData.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroComponentDataUnsafe
{
    public int hashName;
    public WeldetroTransformUnsafe worldTransform;
    public WeldetroTransformUnsafe localTransform;
    public WeldetroVecUnsafe rotation;
    public WeldetroVecUnsafe vec1;
    public WeldetroVecUnsafe vec2;
    public WeldetroVecUnsafe vec3;
    public float rpm;
    public float value;
    public float value1;
    public float value2;
    public float value3;
    public float value4;
    public float value5;
    public float value6;
    public float value7;
    public int isControl;
    public int isVisible;
    public int isCrashed;
    public int state;
    public int isLocalTransform;
    public int hasTransform;
    public int objectReferenceHash;
    public int rendererReferenceHash;
    public int classTypeHash;
    public int parentId;
    public int iValue1;
    public int iValue2;
    public int iValue3;
    public int iValue4;
    public int isTransformDirty;
    public int iReserved2;
    public int iReserved3;
    public int iReserved4;
}

/// <summary>
/// Twin of WeldetroModelDataUnsafe. Keep both in the same order.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroModelData
{
    public WeldetroVec position;
    public WeldetroVec orientation;
    public WeldetroVec scale;
    public WeldetroVec linearVelocity;
    public WeldetroVec angularVelocity;
    /// <summary>
    /// The flag and state fields follow the five vectors, so changing the size of the vector type
    /// moves all of them.
    /// </summary>
    public int isVisible;
    public int modelType;
    public int modelState;
    public int modelSubState;
    public int isReady;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroModelDataUnsafe
{
    public WeldetroVecUnsafe position;
    public WeldetroVecUnsafe orientation;
    public WeldetroVecUnsafe scale;
    public WeldetroVecUnsafe linearVelocity;
    public WeldetroVecUnsafe angularVelocity;
    public int isVisible;
    public int modelType;
    public int modelState;
    public int modelSubState;
    public int isReady;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroMeshTransform
{
    /// <summary>
    /// These fields have no access modifier, so they are private to the struct, yet they still
    /// define its marshaled layout.
    /// </summary>
    WeldetroVec position;
    WeldetroVec orientation;
    WeldetroVec scale;
}
