/*
 * A serializable set of buoyancy settings with defaults; it holds data only and has no behaviour.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ModelBuoyancy
{
    public int m_Id;
    public bool IsConcave;
    public float Density = 700;
    public int SlicesPerAxis = 2;
    public int VoxelsLimit = 16;
    public float WaveVelocity = 0.05f;
    public static int m_IdExt = 1;
}
