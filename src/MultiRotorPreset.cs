/*
 * Serializable set of multi-rotor tuning values: rotor speed, damping, drag, moment of inertia,
 * thrust, propeller size and mass, plus a flight mode. Defaults are written twice, in the field
 * initializers and in ResetMultiRotorPreset.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiRotorPreset 
{
    public enum MultiRotorMode {
        E_MULTI_ROTOR_MODE_RATE,
        E_MULTI_ROTOR_MODE_ATTITUDE,
        E_MULTI_ROTOR_MODE_COUNT,
    };

    public enum MultiRotorPresetType {
        E_MULTI_ROTOR_PRESET_250,
        E_MULTI_ROTOR_PRESET_DJI_DRONE,
        E_MULTI_ROTOR_PRESET_COUNT,
    }

    public MultiRotorMode m_Mode;
    public float    m_RPM = 34000.0f;
    public float    m_AngularDamping = 0.1f;
    public float    m_VoMultiplier = 0.133f;
    public float    m_Drag = 0.0385f;
    public Vector3  m_MOI = new Vector3(200.0f, 200.0f, 190.0f);
    public float    m_MaxThrust = 5.0f;
    public float    m_ThrustMultiplier = 1.2f;
    public float    m_Diameter = 6f;
    public float    m_Pitch = 4f;
    public float    m_Mass = 0.587f;

    /// <summary>
    /// Sets every field, the mode included, back to the same values as the initializers (mode 0 is
    /// rate), so a change to one default must be made in both places.
    /// </summary>
    public void ResetMultiRotorPreset()
    {
        m_RPM = 34000.0f;
        m_AngularDamping = 0.1f;
        m_VoMultiplier = 0.133f;
        m_Drag = 0.0385f;
        m_MOI = new Vector3(200.0f, 200.0f, 190.0f);
        m_MaxThrust = 5.0f;
        m_ThrustMultiplier = 1.2f;
        m_Mode = MultiRotorPreset.MultiRotorMode.E_MULTI_ROTOR_MODE_RATE;
        m_Diameter = 6f;
        m_Pitch = 4f;
        m_Mass = 0.587f;
    }
}
