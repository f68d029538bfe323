/*
 * Binds a settings panel of sliders and switches to the stored ground-in-view camera settings. On
 * enable, Setup loads the stored values into the controls while isInitialising is set, so those
 * writes are not treated as user edits. Any later user change only sets isDirty. Once per second,
 * Update writes the dirty values to DatabaseManager, asks CameraManager to re-read its settings,
 * and refreshes the zoom slider from the camera's GroundInView component. Disabling the panel
 * writes every value regardless of isDirty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro {
	public class GroundInViewPanel : MonoBehaviour {

        [SerializeField]
        SettingsSlider                  m_ZoomSlider;

        [SerializeField]
        SettingsSlider                  m_TrackingSpeedSlider;

        [SerializeField]
        SettingsSwitch                  m_EnableZoomSwitch;

        [SerializeField]
        SettingsSwitch                  m_AutoZoomSwitch;

        [SerializeField]
        SettingsSwitch                  m_InvertZoomSwitch;

        /// <summary>
        /// Set by user edits and cleared after the next timed write in Update.
        /// </summary>
        [SerializeField]
        protected bool                  m_IsDirty;

        /// <summary>
        /// While true, the change callbacks ignore value changes made by the code itself.
        /// </summary>
        [SerializeField]
        protected bool                  m_IsInitialising;

        /// <summary>
        /// Time.time in seconds after which Update next polls. It starts at 0, so the first frames
        /// poll immediately.
        /// </summary>
        [SerializeField]
        float                           m_NextUpdate;

        public                          GroundInViewPanel() { }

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
        /// OnEnable runs before Start on first activation, so the first Setup happens before these
        /// handlers are attached.
        /// </summary>
        void                            Start() {

            m_ZoomSlider.valueChanged += OnSlider;
            m_TrackingSpeedSlider.valueChanged += OnSlider;
            m_EnableZoomSwitch.valueChanged += OnSwitch;
            m_AutoZoomSwitch.valueChanged += OnSwitch;
            m_InvertZoomSwitch.valueChanged += OnSwitch;
        }

        void                            Update() {

            // Pending edits are written before the zoom slider is overwritten from the camera.
            // Reversing the order would replace an unsaved zoom change with the camera's value.
            if( m_NextUpdate < Time.time ) {

                if( isDirty == true ) {

                    WriteValues();
                    isDirty = false;
                }
                // Get the current in game camera.
                CameraManager cameraManager = CameraManager.instance;
                if( cameraManager ) {

                    // Check if it is of the type that we are interested in.
                    GroundInView componentToAttachTo = cameraManager.GetComponent<GroundInView>();
                    if( componentToAttachTo ) {

                        // Set the scroll bar accordingly.
                        isInitialising = true;
                        // The coefficient is scaled by 100 for the slider, so 0.35 becomes 35. The
                        // surrounding flag keeps this write from marking the panel dirty.
                        m_ZoomSlider.SetValue(componentToAttachTo.zoomCoeff * 100f);
                        isInitialising = false;
                    }
                }
                // Polls at most once per second of game time.
                m_NextUpdate = Time.time + 1f;
            }
        }

        private void                    OnEnable() {

            Setup();
        }

        /// <summary>
        /// Stores each control's value under a "groundinview_" key. ReadSettings is called even
        /// when there is no DatabaseManager.
        /// </summary>
        private void                    WriteValues() {

            DatabaseManager db = DatabaseManager.instance;

            if( db ) {

                db.SetSettingAsFloat("groundinview_zoom", m_ZoomSlider.GetValueAsFloat());
                db.SetSettingAsFloat("groundinview_trackingspeed", m_TrackingSpeedSlider.GetValueAsFloat());
                db.SetSettingAsBool("groundinview_enablezoom", m_EnableZoomSwitch.isOn);
                db.SetSettingAsBool("groundinview_autozoom", m_AutoZoomSwitch.isOn);
                db.SetSettingAsBool("groundinview_invertzoom", m_InvertZoomSwitch.isOn);
                // Let the camera manager have another chance to pickup the newer values.
            }

            CameraManager cameraManager = CameraManager.instance;
            if( cameraManager ) {

                cameraManager.ReadSettings();
            }
        }

        /// <summary>
        /// Writes every value, whether or not isDirty is set.
        /// </summary>
        void                            OnDisable() {

            //
            // Flush all the values to the user settings controller.
            WriteValues();
        }

        /// <summary>
        /// The second argument of each read is the value passed for that setting: 50 for the
        /// sliders, true for enable and auto zoom, false for invert.
        /// </summary>
        private void                    Setup() {

            isInitialising = true;

            // Read the values from the user settings controller.

            DatabaseManager db = DatabaseManager.instance;
            m_ZoomSlider.SetValue(db.GetSettingAsFloat("groundinview_zoom", 50f));
            m_TrackingSpeedSlider.SetValue(db.GetSettingAsFloat("groundinview_trackingspeed", 50f));
            m_EnableZoomSwitch.isOn = db.GetSettingAsBool("groundinview_enablezoom", true);
            m_AutoZoomSwitch.isOn = db.GetSettingAsBool("groundinview_autozoom", true);
            m_InvertZoomSwitch.isOn = db.GetSettingAsBool("groundinview_invertzoom", false);
            isInitialising = false;
        }

        // Event callbacks.

        void                            OnSlider(int val) {

            // The value itself is ignored. Any change marks all values for writing.
            if( isInitialising == true ) return;
            isDirty = true;
        }

        void                            OnSwitch(int val) {

            if( isInitialising == true ) return;
            isDirty = true;
        }
    }
}
