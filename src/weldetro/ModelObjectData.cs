/*
 * Holds per-object model data that Unity can serialize: a GameObject, an int hash of its name, a
 * reference name with its own hash, parent and physics positions in world space, and a flag for
 * enabling its transform. The constructor fills only the object and, when one is given, the name
 * hash. Every other field keeps its initializer until it is set through the matching property. No
 * property validates or recomputes anything.
 */
using UnityEngine;
namespace weldetro
{
    [System.Serializable]
    public class ModelObjectData
    {
        public  int                 m_HashName;
        public  int                 m_HashReference;
        public  GameObject          m_GameObject;
        public  string              m_ReferenceName                 = string.Empty;
        public  Vector3             m_ParentPositionWS              = Vector3.zero;
        public  Vector3             m_PhysicsPositionWS             = Vector3.zero;
        public  bool                m_EnableTransform               = true;

        public ModelObjectData(GameObject go)
        {
            m_GameObject    = go;

            // Unity's object-to-bool test is false for both null and destroyed objects, so
            // m_HashName then stays 0.
            if (go)
            {
                m_HashName = Util.hashInt(go.name);
            }
        }

        // PROPERTIES

        public bool enableTransform
        {
            get { return m_EnableTransform; }
            set { m_EnableTransform = value; }
        }

        public Vector3 parentPositionWS
        {
            get { return m_ParentPositionWS; }
            set { m_ParentPositionWS = value; }
        }

        public Vector3 physicsPositionWS
        {
            get { return m_PhysicsPositionWS; }
            set { m_PhysicsPositionWS = value; }
        }

        public int hashName
        {
            get { return m_HashName; }
            set { m_HashName = value; }
        }

        public int hashReference
        {
            get { return m_HashReference; }
            set { m_HashReference = value; }
        }

        public string referenceName
        {
            get { return m_ReferenceName; }
            set { m_ReferenceName = value; }
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }
    }
}
