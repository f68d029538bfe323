/*
 * Draws a line segment from m_Position to m_Position plus m_Vector through its LineRenderer,
 * refreshed every frame. DebugDrawManager creates these objects and sets both values.
 */
using UnityEngine;

namespace weldetro
{
    public class DebugDrawObject : MonoBehaviour
    {
        private int m_Id = 0;
        public Vector3 m_Position = Vector3.zero;
        public Vector3 m_Vector = Vector3.zero;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Vector3 vector
        {
            get { return m_Vector; }
            set { m_Vector = value; }
        }

        // Use this for initialization
        void Awake()
        {
            // Keeps the object alive across scene loads, so it matches the manager's id map, which
            // persists.
            DontDestroyOnLoad(this);
        }

        // Use this for initialization
        void Start()
        {

        }

        public void Init()
        {

        }

        // Update is called once per frame
        void Update()
        {
            LineRenderer l = gameObject.GetComponent<LineRenderer>();

            l.SetPosition(0, m_Position);
            l.SetPosition(1, m_Position + m_Vector);
            // Asks the camera manager to dirty the view on every frame while this object exists.
            weldetro.CameraManager.instance.MakeViewDirty(0.01f);
        }
    }
}
