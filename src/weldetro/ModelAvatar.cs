/*
 * Holds a current Model, a list of avatar Models, an LODGroup and an LOD level count (2 by
 * default), each exposed through a plain get/set property with no checks.
 */
namespace weldetro
{
    using UnityEngine;
    using Sirenix.OdinInspector;
    using System.Collections.Generic;
    public class ModelAvatar : MonoBehaviour
    {
        /// <summary>
        /// SerializeField keeps these private fields saved by Unity and editable in the inspector,
        /// while the properties give code access.
        /// </summary>
        [SerializeField]
        private Model m_Current;
        [SerializeField]
        private LODGroup m_LodGroup;
        [SerializeField]
        private List<Model> m_Avatars = new List<Model>();
        [SerializeField]
        private int m_LodLevels = 2;

        public Model current
        {
            get { return m_Current; }
            set { m_Current = value; }
        }

        public List<Model> avatars
        {
            get { return m_Avatars; }
            set { m_Avatars = value; }
        }

        public LODGroup lodGroup
        {
            get { return m_LodGroup; }
            set { m_LodGroup = value; }
        }

        public int lodLevels
        {
            get { return m_LodLevels; }
            set { m_LodLevels = value; }
        }

        void Start()
        {

        }

        void Update()
        {

        }
        [Button]
        public void Setup()
        {

        }
    }
}
