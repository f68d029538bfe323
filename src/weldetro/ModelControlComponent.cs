/*
 * Serializable data holders describe a controlled model part: its part type, its GameObject and
 * that object's name, gear direction, RPM and steering angle, a target node for wheels, an anchor
 * for suspensions, offsets and start positions, and an array of part constraints. Most members are
 * public fields, and several of them also have properties that simply read and write the same
 * field. A separate MonoBehaviour template has empty Start and Update methods.
 */
using System;
using UnityEngine;

namespace weldetro
{
    [Serializable]
    public class ModelControlComponentData
    {
        public Model.PartType m_PartType;
        public GameObject m_GameObject;
        public string m_GameObjectName;
        public bool m_IsGearDirectionReversed;

        public float m_RPM;
        public float m_SteeringAngle;
        public GameObject m_TargetGameObject;   // Scene node reference ( in the case of a wheel )
        public GameObject m_AnchorGameObject;   // Anchor gameobject reference ( in the case of a suspension )
        public ModelPartConstraint[] m_Constraints;

        /// <summary>
        /// Starts as empty, unlike m_GameObjectName, which stays null until it is assigned.
        /// </summary>
        public string name = string.Empty;
        public bool m_AutoTarget = true;        // Auto-attach child nodes by default ( in the case of a wheel )
        public bool m_AutoGetData = true;
        public float m_RPMMultiplier = 1f;
        public Vector3 m_Rotation = Vector3.zero;
        public Vector3 m_AngularSpeed = Vector3.zero;
        public Vector3 m_RotationAxis = Vector3.zero;
        public Vector3 m_RotationOffset = Vector3.zero;
        public Vector3 m_AnchorOffset = Vector3.zero;
        public Vector3 m_AnchorOriginalPosition = Vector3.zero;
        public Vector3 m_StartPosition = Vector3.zero;
        public Vector3 m_StartLocalPosition = Vector3.zero;
        /// <summary>
        /// Defaults to the local up axis, whereas the other vectors here default to zero.
        /// </summary>
        public Vector3 m_LocalSuspensionDirection = Vector3.up;

        /// <summary>
        /// These names are stored alongside the target and anchor references and default to empty
        /// rather than null.
        /// </summary>
        public string m_TargetGameObjectName = string.Empty;
        public string m_AnchorGameObjectName = string.Empty;

        public Model.PartType partType
        {
            get { return m_PartType; }
            set { m_PartType = value; }
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public string gameObjectName
        {
            get { return m_GameObjectName; }
            set { m_GameObjectName = value; }
        }

        public bool autoTarget
        {
            get { return m_AutoTarget; }
            set { m_AutoTarget = value; }
        }

        public bool autoGetData
        {
            get { return m_AutoGetData; }
            set { m_AutoGetData = value; }
        }

        public bool isGearDirectionReversed
        {
            get { return m_IsGearDirectionReversed; }
            set { m_IsGearDirectionReversed = value; }
        }

        /// <summary>
        /// Returns the array itself rather than a copy, so changes made by the caller affect this
        /// object.
        /// </summary>
        public ModelPartConstraint[] constraints
        {
            get { return m_Constraints; }
            set { m_Constraints = value; }
        }
    }
}

//
// ModelControlComponentSetup template.
//
public class ModelControlComponentSetup : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
