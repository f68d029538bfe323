using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace weldetro {
    public class ConeGroup : MonoBehaviour
    {
        [SerializeField]
        private Cone m_ConePrefab;
        [SerializeField]
        private List<GameObject> m_ConeParents = new List<GameObject>();

        /// <summary>
        /// Sets each cone on the floor below it.
        /// </summary>
        public void PlaceOnFloor() {
            foreach (Cone cone in GetComponentsInChildren<Cone>()) {
                RaycastHit hit;
                if (Physics.Raycast(cone.transform.position + Vector3.up, Vector3.down, out hit)) {
                    cone.transform.position = hit.point;
                }
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            PlaceOnFloor();
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// For each parent, every child is destroyed and one prefab instance is added. The instance
        /// keeps its local transform values.
        /// </summary>
        [Button]
        public void UpdatePrefabs() {
            foreach (var node in m_ConeParents) {
                Util.DestroyAllChildren(node);

                var coneInstance = Instantiate(m_ConePrefab.gameObject);
                coneInstance.transform.SetParent(node.transform, false);
            }
        }
    }
}
