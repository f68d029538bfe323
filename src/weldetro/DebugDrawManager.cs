/*
 * Keeps one debug line object per integer id. It instantiates m_DebugDrawPrefab the first time an
 * id is used, and on later calls only updates that object's position and vector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    public class DebugDrawManager : MonoBehaviour
    {
        public GameObject m_DebugDrawPrefab;
        static DebugDrawManager _instance = null;
        public Dictionary<int, DebugDrawObject> m_DebugObjects = new Dictionary<int, DebugDrawObject>();

        //returns singleton
        public static DebugDrawManager instance
        {
            get { return _instance; }
        }

        // Use this for initialization
        void Awake()
        {
            // The first instance to wake becomes the singleton; later instances stay unregistered.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        
        public void displayLocalVectorById(int id, Vector3 vector, Vector3 position)
        {
            DebugDrawObject obj = null;
            if(m_DebugObjects.TryGetValue(id, out obj) == false)
            {
                // The prefab needs a DebugDrawObject component, because obj is used right after.
                GameObject g = GameObject.Instantiate(m_DebugDrawPrefab);
                obj = g.GetComponent<DebugDrawObject>();
                m_DebugObjects[id] = obj;
            }

            obj.position = position;
            obj.vector = vector;
        }
    }
}
