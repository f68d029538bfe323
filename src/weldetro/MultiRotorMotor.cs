/*
 * Serializable per-motor settings for a multi-rotor model: thrust line object, placement and
 * rotation, torque and rpm limits, and up and down slew rates. The shown code only stores these
 * values and does no calculation with them.
 */
using System;
using UnityEngine;

namespace weldetro
{
    [Serializable]
    public class MultiRotorMotor : ModelComponent
    {  
        public GameObject   m_ThrustLine;
        /// <summary>
        /// These direction and rotation fields have no property and are reached only as public
        /// fields.
        /// </summary>
        public Vector3      m_DirectionPos = Vector3.zero;
        public Quaternion   m_DirectionRotate = Quaternion.identity;
        public Quaternion   m_Rotate = Quaternion.identity;
        public Vector3      m_LocalPos = Vector3.zero;
        public float        m_LastInput = 0.0f;
        public float        m_MaxTorque = 1.0f;
        public float        m_MaxRPM = 15000.0f;
        public float        m_SlewRateUp = 30.0f;
        public float        m_SlewRateDown = 10.0f;

        /// <summary>
        /// Each property reads and writes its field directly, with no checks.
        /// </summary>
        public GameObject thrustLine { get { return m_ThrustLine; } set { m_ThrustLine = value; } }
        public float maxTorque { get { return m_MaxTorque; } set { m_MaxTorque = value; } }
        public float maxRPM { get { return m_MaxRPM; } set { m_MaxRPM = value; } }
        public float lastInput { get { return m_LastInput; } set { m_LastInput = value; } }
        public float slewRateUp { get { return m_SlewRateUp; } set { m_SlewRateUp = value; } }
        public float slewRateDown { get { return m_SlewRateDown; } set { m_SlewRateDown = value; } }
        public Vector3 localPos { get { return m_LocalPos; } set { m_LocalPos = value; } }
    }
}
