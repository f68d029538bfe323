/*
 * Connects a settings panel of sliders and switches to the stored smart-view camera settings. When
 * the panel is enabled, Setup copies stored values into the controls while isInitialising is set,
 * so those writes do not look like user edits. User changes only set isDirty. Update checks once
 * per second: it saves dirty values to DatabaseManager, tells CameraManager to re-read its
 * settings, and copies the SmartViewCamera component's zoom into the zoom slider. Disabling the
 * panel saves every value unconditionally.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro {
	public class SmartViewPanel : MonoBehaviour {

        [SerializeField]
        SettingsSlider                  m_ZoomSlider;

        [SerializeField]
        SettingsSlider                  m_GroundViewHeightSlider;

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
        /// Set by user edits and cleared after Update's next timed save.
        /// </summary>
        [SerializeField]
        protected bool                  m_IsDirty;

        /// <summary>
        /// While true, the change callbacks ignore value changes made by the code itself.
        /// </summary>
        [SerializeField]
        protected bool                  m_IsInitialising;

        /// <summary>
        /// Time.time in seconds after which Update next polls. Its initial value of 0 makes polling
        /// begin immediately.
        /// </summary>
        [SerializeField]
        float                           m_NextUpdate;

        public                          SmartViewPanel() { }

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
        /// Attaches one shared slider handler to all five sliders and one shared switch handler to
        /// all three switches. OnEnable precedes Start on first activation, so the first Setup runs
        /// before these exist.
        /// </summary>
        void                            Start() {

            m_ZoomSlider.valueChanged += OnSlider;
            m_GroundViewHeightSlider.valueChanged += OnSlider;
            m_TrackingSpeedSlider.valueChanged += OnSlider;
            m_MaximumZoomSlider.valueChanged += OnSlider;
            m_MinimumZoomSlider.valueChanged += OnSlider;
            m_EnableZoomSwitch.valueChanged += OnSwitch;
            m_AutoZoomSwitch.valueChanged += OnSwitch;
            m_InvertZoomSwitch.valueChanged += OnSwitch;
        }

        void                            Update() {

            // Saving happens before the slider refresh, so a pending user zoom is stored before
            // the camera's value replaces it.
            if( m_NextUpdate < Time.time ) {

                if( isDirty == true ) {

                    WriteValues();
                    isDirty = false;
                }
                // Get the current in game camera.
                CameraManager cameraManager = CameraManager.instance;
                if( cameraManager ) {

                    // Check if it is of the type that we are interested in.
                    SmartViewCamera componentToAttachTo = cameraManager.GetComponent<SmartViewCamera>();
                    // The refresh applies only when the CameraManager's object has a
                    // SmartViewCamera component.
                    if( componentToAttachTo ) {

                        // Set the scroll bar accordingly.
                        isInitialising = true;
                        // Scales the coefficient by 100, so 0.25 shows as 25. The flag prevents
                        // this write from setting isDirty.
                        m_ZoomSlider.SetValue(componentToAttachTo.zoomCoeff * 100f);
                        isInitialising = false;
                    }
                }
                // The next poll is due one second of game time later.
                m_NextUpdate = Time.time + 1f;
            }
        }

        private void                    OnEnable() {

            Setup();
        }

        /// <summary>
        /// Saves all eight controls under "smartview_" keys. ReadSettings is called even when
        /// DatabaseManager is absent.
        /// </summary>
        private void                    WriteValues() {

            DatabaseManager db = DatabaseManager.instance;

            if( db ) {

                db.SetSettingAsFloat("smartview_zoom", m_ZoomSlider.GetValueAsFloat());
                db.SetSettingAsFloat("smartview_groundviewheight", m_GroundViewHeightSlider.GetValueAsFloat());
                db.SetSettingAsFloat("smartview_trackingspeed", m_TrackingSpeedSlider.GetValueAsFloat());
                db.SetSettingAsFloat("smartview_maximumzoom", m_MaximumZoomSlider.GetValueAsFloat());
                db.SetSettingAsFloat("smartview_minimumzoom", m_MinimumZoomSlider.GetValueAsFloat());
                db.SetSettingAsBool("smartview_enablezoom", m_EnableZoomSwitch.isOn);
                db.SetSettingAsBool("smartview_autozoom", m_AutoZoomSwitch.isOn);
                db.SetSettingAsBool("smartview_invertzoom", m_InvertZoomSwitch.isOn);
                // Let the camera manager have another chance to pickup the newer values.
            }

            CameraManager cameraManager = CameraManager.instance;
            if( cameraManager ) {

                cameraManager.ReadSettings();
            }
        }

        /// <summary>
        /// Saves every value even when nothing is dirty.
        /// </summary>
        void                            OnDisable() {

            //
            // Flush all the values to the user settings controller.
            WriteValues();
        }

        /// <summary>
        /// Each read passes a second argument: 50 for zoom, tracking speed, maximum and minimum
        /// zoom, 0 for ground view height, true for enable and auto zoom, and false for invert.
        /// </summary>
        private void                    Setup() {

            isInitialising = true;

            // Read the values from the user settings controller.

            DatabaseManager db = DatabaseManager.instance;
            m_ZoomSlider.SetValue(db.GetSettingAsFloat("smartview_zoom", 50f));
            // Ground view height is the only slider given 0 rather than 50.
            m_GroundViewHeightSlider.SetValue(db.GetSettingAsFloat("smartview_groundviewheight", 0f));
            m_TrackingSpeedSlider.SetValue(db.GetSettingAsFloat("smartview_trackingspeed", 50f));
            m_MaximumZoomSlider.SetValue(db.GetSettingAsFloat("smartview_maximumzoom", 50f));
            m_MinimumZoomSlider.SetValue(db.GetSettingAsFloat("smartview_minimumzoom", 50f));
            m_EnableZoomSwitch.isOn = db.GetSettingAsBool("smartview_enablezoom", true);
            m_AutoZoomSwitch.isOn = db.GetSettingAsBool("smartview_autozoom", true);
            m_InvertZoomSwitch.isOn = db.GetSettingAsBool("smartview_invertzoom", false);
            isInitialising = false;
        }

        // Event callbacks.

        void                            OnSlider(int val) {

            // The value is ignored. Any slider change causes all eight settings to be saved.
            if( isInitialising == true ) return;
            isDirty = true;
        }

        void                            OnSwitch(int val) {

            // Same rule for the switches: edits made while Setup or Update hold the flag are not
            // recorded.
            if( isInitialising == true ) return;
            isDirty = true;
        }
    }
}
