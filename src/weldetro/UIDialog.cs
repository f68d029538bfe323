using System;
using UnityEngine;

namespace weldetro {
    public class UIDialog : MonoBehaviour {

        [SerializeField] private Dialog m_Dialog;

        /// <summary>
        /// Falls back to the Dialog on this GameObject when none is assigned, so ClickClose works
        /// even before Start has run.
        /// </summary>
        public Dialog dialog {
            get {
                if (m_Dialog == null) {
                    m_Dialog = GetComponent<Dialog>();
                }
                return m_Dialog;
            }
            set {
                m_Dialog = value;
            }
        }

        public virtual void Start() {
            try {
                // Start keeps a serialized Dialog and only falls back to the one on this GameObject;
                // OnScriptsReloaded overwrites it with that one, which becomes null if there is none.
                if (m_Dialog == null) {
                    m_Dialog = GetComponent<Dialog>();
                }
            }

            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public virtual void OnDestroy() {
        }

        public virtual void Update() {
        }

        /// <summary>
        /// Exceptions are logged rather than thrown, so a failed close does not interrupt the
        /// caller.
        /// </summary>
        public virtual void ClickClose() {
            try {
                dialog.Hide();
            }

            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public virtual void OnQueryResult(string tag, string queryStr) {
        }

        public virtual void OnScriptsReloaded() {
            try {
                m_Dialog = GetComponent<Dialog>();
            }

            catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }
}
