/*
 * Holds four-float vectors packed with no padding, 16 bytes each, for exchange with native code.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public struct WeldetroVec
{
	public float x, y, z, w;
	/// <summary>
	/// The three-argument form sets w to zero, matching how positions are stored elsewhere.
	/// </summary>
	public WeldetroVec(float fX, float fY, float fZ) { x = fX; y = fY; z = fZ; w = 0.0f; }
	public WeldetroVec(float fX, float fY, float fZ, float fW) { x = fX; y = fY; z = fZ; w = fW; }

	public static WeldetroVec zero
	{
		get { return new WeldetroVec(0.0f, 0.0f, 0.0f, 0.0f); }
	}
}

/// <summary>
/// Wraps a fixed-size inline array of vectors for marshalling as a single block.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class WeldetroWaterData
{
	/// <summary>
	/// The marshaller copies exactly 65536 elements inline, which is 1,048,576 bytes at 16 bytes
	/// per vector.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 65536)]
    public WeldetroVec[] bodies;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public unsafe struct WeldetroVecUnsafe
{
    public float x, y, z, w;
    public WeldetroVecUnsafe(float fX, float fY, float fZ) { x = fX; y = fY; z = fZ; w = 0.0f; }
    public WeldetroVecUnsafe(float fX, float fY, float fZ, float fW) { x = fX; y = fY; z = fZ; w = fW; }
}
