using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro {
	/// <summary>
	/// Dialog holding toggle buttons and panels for camera modes, with separate sets for photo and
	/// 3D scenery. Index i of the buttons, panels and m_CameraNames all refer to the same camera.
	/// </summary>
	public class CameraSettingsDialog : UIDialog {

        public ToggleButton[]           m_CameraButtonsPhoto;
        public ToggleButton[]           m_CameraButtons;
        public List<GameObject>         m_CameraPhotoPanels;
        public GameObject[]             m_CameraPanels;
        public string[]                 m_CameraNames;

        public GameObject               m_ActivePanel;
        public GameObject               m_CameraPanel3d;
        public GameObject               m_CameraPanelPhoto;

        [SerializeField]
        private ToggleButtonGroup       m_ToggleGroup3d;

        [SerializeField]
        private ToggleButtonGroup       m_ToggleGroupPhoto;

        public                          CameraSettingsDialog() { }

        public void                     Awake() {

            try {

                // Start listening out for scene loaded events.
                ApplicationManager.sceneLoaded += OnSceneLoaded;
            }
            catch( Exception ex ) {

                Debug.LogException(ex);
            }
        }

        public override void            Start() {

            try {

                base.Start();

                // Setup event handlers for toggle group and button(s).
                m_ToggleGroup3d.buttonToggled += OnClickCameraButton3d;
                m_ToggleGroupPhoto.buttonToggled += OnClickCameraButtonPhoto;

                // Setup the local record.
                Setup();

                // Set which panel is active.
                SetupPanels();

                // Set which camera panel is active.
                SetupCurrentPanel();
            }
            catch( System.Exception ex ) {

                Debug.LogException(ex);
            }
        }

        public override void            OnDestroy() {

            try {

                // Destructor will be called when in the editor and switching between scenes.
                // When in the editor plying game mode application manager is of course not
                // destroyed at that time, but is recreated, so an additional event will be
                // registered.
                // If that is not mirrored by removing even handler, it could mean that the
                // number of event handlers is increasing each time the scene swithches in
                // the editor. This is highly likely to lead to unpredictables results
                // because, when played from the UI, the event will only be registered once
                // for this control.
                base.OnDestroy();

                // This event handler is created by calling ApplicationManager.sceneLoaded +=
                // in the Awake method, therefore it should be removed in this method if for no
                // other reason than consistency.
                ApplicationManager.sceneLoaded -= OnSceneLoaded;
            }
            catch( System.Exception ex ) {

                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Activates the photo and 3D buttons whose index matches the in-game camera's name in
        /// m_CameraNames.
        /// </summary>
        public void                     Setup() {

            try {

                CameraManager cm = CameraManager.instance;
                if( cm ) {
                
                    string name = cm.GetCameraNameFromType(cm.inGameCameraType);
                    int i = 0;
                    foreach (string s in m_CameraNames) {

                        if( s == name ) {

                            // The bounds checks let either button array be shorter than
                            // m_CameraNames.
                            if( i < m_CameraButtonsPhoto.Length ) {

                                ToggleButton tb = m_CameraButtonsPhoto[i];
                                if( tb ) {

                                    tb.SetActive();
                                }
                            }
                            if( i < m_CameraButtons.Length ) {

                                ToggleButton tb = m_CameraButtons[i];
                                if( tb ) {

                                    tb.SetActive();
                                }
                            }
                            break;
                        }
                        i++;
                    }
                }
            }
            catch( System.Exception ex ) {

                Debug.LogException(ex);
            }
        }

        private void                    OnEnable() {

            try {

                // Set the button that matched the current camera as activated.
                Setup();

                // Set which panel is active.
                SetupPanels();

                // Set which camera panel is active.
                SetupCurrentPanel();
            }
            catch( System.Exception ex ) {

                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Shows the panel for the activated 3D button and switches the in-game camera. Clicking
        /// the panel that is already active does nothing.
        /// </summary>
        public void                     OnClickCameraButton3d() {

            // Equal lengths keep m_CameraPanels[i] valid; m_CameraNames[i] is not length-checked.
            if( m_CameraButtons.Length == m_CameraPanels.Length ) {

                for( int i = 0; i < m_CameraButtons.Length; i++ ) {

                    ToggleButton tb = m_CameraButtons[i];
                    if( tb.isActivated == true ) {

                        // Get the prince.
                        GameObject prince = m_CameraPanels[i];
                        if( prince != m_ActivePanel ) {

                            // Switch everything off.
                            foreach( GameObject go in m_CameraPanels ) {

                                go.SetActive(false);
                            }

                            // Set the king of the castle to be active.
                            prince.SetActive(true);
                            m_ActivePanel = prince;
                            string nameOfInGameCamera = m_CameraNames[i];
                            CameraManager.instance.SetCameraType(nameOfInGameCamera);
                        }
                    }
                }
            } else Debug.LogError("CameraButtons and CameraPanels not the same length.");
            // Resyncs button states with the camera actually selected.
            Setup();
        }

        /// <summary>
        /// Photo version of the handler above. It has no length check, so m_CameraPhotoPanels and
        /// m_CameraNames must have at least as many entries as the buttons.
        /// </summary>
        public void                     OnClickCameraButtonPhoto() {

            if( m_CameraButtonsPhoto != null ) {

            for( int i = 0; i < m_CameraButtonsPhoto.Length; i++ ) {

                ToggleButton tb = m_CameraButtonsPhoto[i];
                    if( tb.isActivated == true ) {

                        // Get the prince.
                        GameObject prince = m_CameraPhotoPanels[i];
                        if( prince != m_ActivePanel ) {

                            // Switch everything off.
                            foreach( GameObject go in m_CameraPhotoPanels ) {

                                go.SetActive(false);
                            }

                            // Set the king of the castle to be active.
                            prince.SetActive(true);
                            m_ActivePanel = prince;
                            string nameOfInGameCamera = m_CameraNames[i];
                            CameraManager.instance.SetCameraType(nameOfInGameCamera);
                        }
                    }
                }
            }
            Setup();
        }

        /// <summary>
        /// Shows either the 3D or the photo container. Without Scenery, it falls back to photo.
        /// </summary>
        private void                    SetupPanels() {

            ApplicationManager am = ApplicationManager.instance;
            Scenery sc = UnityEngine.Object.FindObjectOfType<Scenery>();
            if( sc ) {

                if( sc.is3d == true ) {

                    // Both panels must be assigned, or neither is changed.
                    if( m_CameraPanelPhoto && m_CameraPanel3d ) {

                        m_CameraPanel3d.SetActive(true);
                        m_CameraPanelPhoto.SetActive(false);
                    }
                }
                else {

                    if( m_CameraPanelPhoto && m_CameraPanel3d ) {

                        m_CameraPanel3d.SetActive(false);
                        m_CameraPanelPhoto.SetActive(true);
                    }
                }
            }
            else {

                // Default to photo scene.
                if( m_CameraPanelPhoto && m_CameraPanel3d ) {

                    m_CameraPanel3d.SetActive(false);
                    m_CameraPanelPhoto.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Unlike the click handlers, this always re-activates the panel, even when it is already
        /// active. With no Scenery, nothing changes.
        /// </summary>
        public void                     SetupCurrentPanel() {

            ApplicationManager am = ApplicationManager.instance;
            Scenery sc = UnityEngine.Object.FindObjectOfType<Scenery>();
            if( sc ) {

                if( sc.is3d == false ) {

                    // Set the current button.
                    if( m_CameraButtonsPhoto != null ) {

                        for( int i = 0; i < m_CameraButtonsPhoto.Length; i++ ) {

                            ToggleButton tb = m_CameraButtonsPhoto[i];
                            if( tb.isActivated == true ) {

                                // Get the prince.
                                GameObject prince = m_CameraPhotoPanels[i];

                                // Switch everything off.
                                foreach( GameObject go in m_CameraPhotoPanels ) {

                                    go.SetActive(false);
                                }

                                // Set the king of the castle to be active.
                                prince.SetActive(true);
                                m_ActivePanel = prince;
                            }
                        }
                    }
                }
                else {

                    // Set the current panel.
                    if( m_CameraButtons.Length == m_CameraPanels.Length ) {

                        for( int i = 0; i < m_CameraButtons.Length; i++ ) {

                            ToggleButton tb = m_CameraButtons[i];
                            if( tb.isActivated == true ) {

                                // Get the prince.
                                GameObject prince = m_CameraPanels[i];

                                // Switch everything off.
                                foreach( GameObject go in m_CameraPanels ) {

                                    go.SetActive(false);
                                }

                                // Set the king of the castle to be active.
                                prince.SetActive(true);
                                m_ActivePanel = prince;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new scene may switch between photo and 3D scenery, so the containers and the current
        /// panel are reapplied.
        /// </summary>
        public void                     OnSceneLoaded(Scene scene, LoadSceneMode mode) {

            try {

                // Setup which is the current panel to display.
                SetupPanels();

                // Setup the current panel.
                SetupCurrentPanel();
            }
            catch( System.Exception ex ) {

                Debug.LogException(ex);
            }
        }

        public override void            OnScriptsReloaded() {

            // Each call adds another handler to both toggle groups.
            m_ToggleGroup3d.buttonToggled += OnClickCameraButton3d;
            m_ToggleGroupPhoto.buttonToggled += OnClickCameraButtonPhoto;

            // This registration of event handler will be replicated every time the scene
            // reloads in the editor. That should not be a problem in itself, however it
            // may be a problem if there is a discrepancy between the number of pressses of
            // the destructor and the number of times that this event is registered.
            // It could lead to some very difficult to debut bugs.
            ApplicationManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
