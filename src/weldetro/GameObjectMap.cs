using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Finds the objects below this one by the hash of their name (Util.hashInt), the id the
    /// native core gives each component of an actor. Rebuild after the hierarchy changes.
    /// </summary>
    public class GameObjectMap : MonoBehaviour
    {
        private Dictionary<int, GameObject> m_Map = new Dictionary<int, GameObject>();

        /// <summary>
        /// Maps every descendant by its name's hash; with two objects of the same name the first
        /// found depth first is kept.
        /// </summary>
        public void Rebuild()
        {
            m_Map.Clear();
            foreach (GameObject child in Util.GetAllChildren(gameObject))
            {
                int hash = Util.hashInt(child.name);
                if (!m_Map.ContainsKey(hash))
                {
                    m_Map[hash] = child;
                }
            }
        }

        /// <summary>
        /// The object whose name hashes to id, or null.
        /// </summary>
        public GameObject GetComponentDataById(int id)
        {
            GameObject go;
            if (m_Map.TryGetValue(id, out go))
            {
                return go;
            }
            return null;
        }
    }
}
