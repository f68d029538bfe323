/*
 * Describes one joint limit for a model part as a serializable record: a constraint type, axis and
 * rotation degree-of-freedom vectors, and a min/max pair. All five values are plain pass-through
 * properties.
 */
using UnityEngine;
namespace weldetro
{
    [System.Serializable]
    public class ModelPartConstraint
    {
        public Model.ConstraintType     m_ConstraintType;
        public Vector3                  m_AxisDOF                       = Vector3.zero;
        public Vector3                  m_RotationDOF                   = Vector3.zero;
        /// <summary>
        /// The defaults span a full turn, from -180 to 180, and the setters do not check that min
        /// stays below max.
        /// </summary>
        public float                    m_Min                           = -180.0f;
        public float                    m_Max                           = 180.0f;

        // PROPERTIES

        public Model.ConstraintType constraintType
        {
            get { return m_ConstraintType; }
            set { m_ConstraintType = value; }
        }

        public Vector3 axisDOF
        {
            get { return m_AxisDOF; }
            set { m_AxisDOF = value; }
        }

        public Vector3 rotationDOF
        {
            get { return m_RotationDOF; }
            set { m_RotationDOF = value; }
        }

        public float min
        {
            get { return m_Min; }
            set { m_Min = value; }
        }

        public float max
        {
            get { return m_Max; }
            set { m_Max = value; }
        }
    }
}
