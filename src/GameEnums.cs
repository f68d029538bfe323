/*
 * Declares game-wide enums for noise kinds, placeable props and rocket guidance, reloading, firing
 * and types. It also declares a serializable entry that pairs a key code with a material, each
 * with an optional name override.
 */
using System;
using UnityEngine;

public enum NoiseType
{
    PerlinNoise = 0,
    OriginalPerlinNoise = 1,
    SparseConvolutionNoise = 2,
    AlligatorNoise = 3,
    SimplexNoise = 4,
}

public enum PropType
{
    RoadFence = 0,
    TelephonePole = 1,
    WireFence = 2,
    Barrier = 3,
    RoadBumper = 4,
    ScatterPatch = 5,
    StartLine = 6,
    Mountain = 7,
    Barrel = 8,
    Tire = 9,
    LightPost = 10,
    RoadCamera = 11,
}

public enum RocketGuidanceTypes
{
    Balistic = 0,
    Homing = 1,
    Normal = 2,
}

public enum RocketReloaderStates
{
    StartLoading = 0,
    Loading = 1,
    FinishedLoading = 2,
    InActive = 3,
}

public enum RocketTurretModes
{
    SingleFire = 0,
    VolleyFire = 1,
}

public enum RocketTypes
{
    /// <summary>
    /// The names run one ahead of the values: RocketType1 is 0 and RocketType10 is 9.
    /// </summary>
    RocketType1 = 0,
    RocketType2 = 1,
    RocketType3 = 2,
    RocketType4 = 3,
    RocketType5 = 4,
    RocketType6 = 5,
    RocketType7 = 6,
    RocketType8 = 7,
    RocketType9 = 8,
    RocketType10 = 9,
}

/// <summary>
/// Serializable lets Unity store arrays of these entries in scenes and assets.
/// </summary>
[Serializable]
public struct KeyMaterialMapEntry
{
    public KeyCode key;
    public string keyNameOverride;
    public Material material;
    public string materialNameOverride;
}
