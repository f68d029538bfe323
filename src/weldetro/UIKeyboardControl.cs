/*
 * Holds at most one reference on ApplicationManager's keyboardLockInputRefCount for each
 * component. It takes that reference while the linked InputField has focus or, when configured, on
 * enable. The hasLock flag pairs each increment with one decrement. OnDisable releases any held
 * lock, so a disabled object leaves the count balanced. OnGUI also watches KeyDown events for
 * Ctrl+V and stamps a one-second cooldown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro {
    public class UIKeyboardControl : MonoBehaviour {
        public InputField m_InputField;
        public bool m_HasLock;
        public float m_LastPasteTime;

        /// <summary>
        /// When set, OnEnable takes the lock even without focus. If an InputField is linked, the
        /// next Update that finds it unfocused releases the lock again.
        /// </summary>
        [SerializeField] private bool m_LockOnEnable = false;

        public bool hasLock {
            get {
                return m_HasLock;
            }
            set {
                m_HasLock = value;
            }
        }

        private void Start() {
            // Falls back to an InputField on this GameObject when none was assigned. If there is
            // none, Update does nothing.
            if (m_InputField == null) {
                m_InputField = gameObject.GetComponent<InputField>();
            }
        }

        private void OnEnable() {
            if (m_LockOnEnable) {
                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager && hasLock == false) {
                    ++appManager.keyboardLockInputRefCount;
                    hasLock = true;
                }
            }
        }
        private void OnDisable() {
            ApplicationManager appManager = ApplicationManager.instance;
            if (appManager && hasLock) {
                --appManager.keyboardLockInputRefCount;
                hasLock = false;
            }
        }

        private void Update() {
            if (m_InputField) {
                if (m_InputField.isFocused == true) {
                    ApplicationManager appManager = ApplicationManager.instance;
                    if (appManager && hasLock == false) {
                        ++appManager.keyboardLockInputRefCount;
                        hasLock = true;
                    }
                } else {
                    ApplicationManager appManager = ApplicationManager.instance;
                    if (appManager && hasLock) {
                        --appManager.keyboardLockInputRefCount;
                        hasLock = false;
                    }
                }
            }
        }

        private void OnGUI() {
            Event e = Event.current;
            switch (e.type) {
                case EventType.KeyDown:
                ApplicationManager appManager = ApplicationManager.instance;

                if (e.control && e.keyCode == KeyCode.V) {
                    // For example, a Ctrl+V at Time.time 5.0 sets the stamp to 6.0, so any press
                    // before then skips this block.
                    if (m_LastPasteTime < Time.time) {
                        if (m_InputField) {
                            string text = m_InputField.text;
                        }

                        m_LastPasteTime = Time.time + 1.0f;
                    }
                }
                break;
            }
        }
    }
}
