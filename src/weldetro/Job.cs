/*
 * Base component for jobs. It carries a serialized primary flag and an Execute method that does
 * nothing unless a subclass overrides it.
 */
using UnityEngine;


namespace weldetro {
    public class Job : MonoBehaviour
    {
        [SerializeField]
        bool m_IsPrimary = true;

        public bool isPrimary {
            get {
                return m_IsPrimary;
            }
            set {
                m_IsPrimary = value;
            }
        }

        public virtual void Execute()
        {

        }
    }
}
