/*
 * Serializable per-propeller data for a multi-rotor model: thrust line object, diameter, pitch and
 * local position, with properties that read and write the fields directly. The defaults of 6 and 4
 * match MultiRotorPreset's.
 */
using System;
using UnityEngine;

namespace weldetro
{
    [Serializable]
    public class MultiRotorProp : ModelComponent
    {
        public GameObject m_ThrustLine;
        public float m_Diameter = 6.0f;
        public float m_Pitch = 4.0f;
        public Vector3 m_LocalPos = Vector3.zero;

        public GameObject thrustLine { get { return m_ThrustLine; } set { m_ThrustLine = value; } }
        public float diameter { get { return m_Diameter; } set { m_Diameter = value; } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public Vector3 localPos { get { return m_LocalPos; } set { m_LocalPos = value; } }
    }
}
