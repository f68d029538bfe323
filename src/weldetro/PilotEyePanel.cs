/*
 * Binds a settings panel of sliders and switches to the stored pilot-eye camera settings. On
 * enable, Setup loads the stored values into the controls while isInitialising is set, so those
 * writes are not counted as user edits. A user change to any control only sets isDirty. Update
 * checks once per second: it writes dirty values to DatabaseManager, asks CameraManager to re-read
 * its settings, and then copies the PilotEye component's zoom into the zoom slider. Disabling the
 * panel writes all values unconditionally.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro {
    public class PilotEyePanel : MonoBehaviour {

        [SerializeField]
        SettingsSlider                  m_ZoomSlider;

        [SerializeField]
        SettingsSlider                  m_TrackingSpeedSlider;

        [SerializeField]
        SettingsSlider                  m_MaximumZoomSlider;

        [SerializeField]
        SettingsSlider                  m_MinimumZoomSlider;

        [SerializeField]
        SettingsSwitch                  m_EnableZoomSwitch;

        [SerializeField]
        SettingsSwitch                  m_AutoZoomSwitch;

        [SerializeField]
        SettingsSwitch                  m_InvertZoomSwitch;

        /// <summary>
        /// Set by user edits and cleared after Update's next timed write.
        /// </summary>
        [SerializeField]
        protected bool                  m_IsDirty;

        /// <summary>
        /// While true, the change callbacks ignore value changes made by the code itself.
        /// </summary>
        [SerializeField]
        protected bool                  m_IsInitialising;

        /// <summary>
        /// Time.time in seconds after which Update next polls. It starts at 0, so polling begins at
        /// once.
        /// </summary>
        [SerializeField]
        float                           m_NextUpdate;

        public                          PilotEyePanel() { }

        public bool                     isInitialising {

            get {

                return m_IsInitialising;
            }

            set {

                m_IsInitialising = value;
            }
        }

        public bool                     isDirty {

            get {

                return m_IsDirty;
            }

            set {

                m_IsDirty = value;
            }
        }

        /// <summary>
        /// On first activation OnEnable precedes Start, so the initial Setup runs before these
        /// handlers are attached. On later enables, the isInitialising flag does the suppressing.
        /// </summary>
        void                            Start() {

            m_ZoomSlider.valueChanged += OnSlider;
            m_TrackingSpeedSlider.valueChanged += OnSlider;
            m_MaximumZoomSlider.valueChanged += OnSlider;
            m_MinimumZoomSlider.valueChanged += OnSlider;
            m_EnableZoomSwitch.valueChanged += OnSwitch;
            m_AutoZoomSwitch.valueChanged += OnSwitch;
            m_InvertZoomSwitch.valueChanged += OnSwitch;
        }

        void                            Update() {

            // Saving before the slider refresh below keeps an unsaved user zoom from being
            // overwritten by the camera's current value.
            if( m_NextUpdate < Time.time ) {

                if( isDirty == true ) {

                    WriteValues();
                    isDirty = false;
                }
                // Get the current in game camera.
                CameraManager cameraManager = CameraManager.instance;
                if( cameraManager ) {

                    // Check if it is of the type that we are interested in.
                    PilotEye componentToAttachTo = cameraManager.GetComponent<PilotEye>();
                    // The zoom slider is refreshed only when the CameraManager's object carries a
                    // PilotEye component.
                    if( componentToAttachTo ) {

                        // Set the scroll bar accordingly.
                        isInitialising = true;
                        // The coefficient is multiplied by 100 for the slider, so 0.6 becomes 60.
                        // The flag stops this write from setting isDirty.
                        m_ZoomSlider.SetValue(componentToAttachTo.zoomCoeff * 100f);
                        isInitialising = false;
                    }
                }
                // Schedules the next poll one second of game time later.
                m_NextUpdate = Time.time + 1f;
            }
        }

        private void                    OnEnable() {

            Setup();
        }

        /// <summary>
        /// Writes all seven controls under "piloteye_" keys. ReadSettings runs even when no
        /// DatabaseManager exists.
        /// </summary>
        private void                    WriteValues() {

            DatabaseManager db = DatabaseManager.instance;

            if( db ) {

                db.SetSettingAsFloat("piloteye_zoom", m_ZoomSlider.GetValueAsFloat());
                db.SetSettingAsFloat("piloteye_trackingspeed", m_TrackingSpeedSlider.GetValueAsFloat());
                db.SetSettingAsFloat("piloteye_maximumzoom", m_MaximumZoomSlider.GetValueAsFloat());
                db.SetSettingAsFloat("piloteye_minimumzoom", m_MinimumZoomSlider.GetValueAsFloat());
                db.SetSettingAsBool("piloteye_enablezoom", m_EnableZoomSwitch.isOn);
                db.SetSettingAsBool("piloteye_autozoom", m_AutoZoomSwitch.isOn);
                db.SetSettingAsBool("piloteye_invertzoom", m_InvertZoomSwitch.isOn);
                // Let the camera manager have another chance to pickup the newer values.
            }

            CameraManager cameraManager = CameraManager.instance;
            if( cameraManager ) {

                cameraManager.ReadSettings();
            }
        }

        /// <summary>
        /// Flushes every value whether or not anything changed.
        /// </summary>
        void                            OnDisable() {

            //
            // Flush all the values to the user settings controller.
            WriteValues();
        }

        /// <summary>
        /// Each read passes a second argument for the setting: 50 for all four sliders, true for
        /// enable and auto zoom, false for invert.
        /// </summary>
        private void                    Setup() {

            isInitialising = true;

            // Read the values from the user settings controller.

            DatabaseManager db = DatabaseManager.instance;
            m_ZoomSlider.SetValue(db.GetSettingAsFloat("piloteye_zoom", 50f));
            m_TrackingSpeedSlider.SetValue(db.GetSettingAsFloat("piloteye_trackingspeed", 50f));
            m_MaximumZoomSlider.SetValue(db.GetSettingAsFloat("piloteye_maximumzoom", 50f));
            m_MinimumZoomSlider.SetValue(db.GetSettingAsFloat("piloteye_minimumzoom", 50f));
            m_EnableZoomSwitch.isOn = db.GetSettingAsBool("piloteye_enablezoom", true);
            m_AutoZoomSwitch.isOn = db.GetSettingAsBool("piloteye_autozoom", true);
            m_InvertZoomSwitch.isOn = db.GetSettingAsBool("piloteye_invertzoom", false);
            isInitialising = false;
        }

        // Event callbacks.

        void                            OnSlider(int val) {

            // The new value is ignored. A change to any slider rewrites every setting.
            if( isInitialising == true ) return;
            isDirty = true;
        }

        void                            OnSwitch(int val) {

            if( isInitialising == true ) return;
            isDirty = true;
        }
    }
}
