/*
 * Declares byte-packed interop structs for an actor event and actor info. Strings marshal as
 * pointers to null-terminated ANSI strings, and nested structs lie inline.
 */
using System.Runtime.InteropServices;
using UnityEngine;


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroActorEventData
{
    public int eventHash;

    [MarshalAs(UnmanagedType.LPStr)]
    public string eventName;

    /// <summary>
    /// This field has no access modifier, so it is private, yet it still sits between eventName and
    /// data in the marshaled layout.
    /// </summary>
    WeldetroActorInfoData actorData;

    [MarshalAs(UnmanagedType.LPStr)]
    public string data;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WeldetroActorInfoData
{
    public int actorId;

    [MarshalAs(UnmanagedType.LPStr)]
    public string actorName;

    public WeldetroTransformData actorData;
}
