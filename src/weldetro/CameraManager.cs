/*
 * Builds, rebuilds and steers the scene's cameras for the workbench and flight views. Start and
 * each scene load read saved camera choices and scene render settings, then SetupCamera destroys
 * the existing cameras and instantiates new ones from prefabs picked by application state and
 * render quality. Update rebuilds whenever m_IsDirty is set or no camera exists. It keeps field of
 * view in step across the skybox cameras and the main camera, and each frame enables the
 * CameraController that fits the application state. It also refreshes reflection probes and
 * render-to-texture output when the view changes. A static instance, three PlayerPrefs keys and
 * the controller lookup table are shared by these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AmplifyBloom;
using weldetro.json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityStandardAssets.CinematicEffects;

namespace weldetro {

	/// This script handles all the main position and rotation code.
	/// There is a main camera for flight mode, and a skybox camera inside which is a child of this object. A different camera is used for the workbench aeroplane.

	public class CameraManager : MonoBehaviour {
		#region inspector parameters

		/// <summary>
		/// Start overwrites this with the WeldetroAudioListener found on the same GameObject, so
		/// the inspector value only lasts until Start runs.
		/// </summary>
		public WeldetroAudioListener m_AudioListener;
		public GameObject m_SkyboxCamera; // Must have an ImageEffectsBase attached, and an ImageEffectBlit
		public Camera m_SkyboxBackgroundCamera; // used for image effects, child of skybox camera
		public Camera m_SkyboxDepthGroundCamera; // used for image effects, child of skybox background camera
		public Camera m_SkyboxGroundCamera; // used for image effects, child of skybox depth ground camera
		/// <summary>
		/// Destroyed and replaced by each SetupCamera pass, so references held elsewhere go stale
		/// after a rebuild.
		/// </summary>
		public Camera m_CurrentCamera; // Our current main flight camera
		public Camera m_WorkbenchCamera; // A specific camera for opening the friendly aeropliane in the workbench
		public GameObject[] m_WorkbenchCameraPrefabs; // The overlay camera used in the workbench, see AdjustSettingsManager
		/// <summary>
		/// SetupCamera indexes this with (int)m_RenderQuality, so it needs an entry for every
		/// quality value that can be set.
		/// </summary>
		public GameObject[] m_FlightCameraPrefabs; // The main flight cameras depending on setup. See AdjsutSettingsManger
		public GameObject[] m_FlightNightCameraPrefabs;// the night time cameras depending on setup. See AdjustSettingsManger
		/// <summary>
		/// Instantiated by SetupCamera outside flight mode as an extra workbench camera, parented
		/// under this object.
		/// </summary>
		public GameObject m_WorkbenchCameraPrefab;
		public GameObject m_SkyboxCameraPrefab; // the skybox camera prefab standard for hardware
		/// <summary>
		/// Used instead of m_SkyboxCameraPrefab when the ApplicationManager's render quality is
		/// high or ultra high.
		/// </summary>
		public GameObject m_SkyboxCameraPrefabHigh; // the skybox camera prefab high for image effects and high quality
		/// <summary>
		/// Instantiated instead of the quality-indexed flight prefab when the scene editor is
		/// active in flight mode.
		/// </summary>
		[SerializeField]
		private GameObject m_SceneEditorCameraPrefab;
		/// <summary>
		/// True in both the flight and the playback application states; set at the start of
		/// SetupCamera.
		/// </summary>
		public bool m_IsFlightMode;
		/// <summary>
		/// When set, Update calls SetupCamera and then clears the flag, so it causes one full
		/// camera rebuild on the next frame.
		/// </summary>
		public bool m_IsDirty;
		public RawImage m_WorkbenchImage;
		public GameObject m_ScreenQuad;
		/// <summary>
		/// When set, Update refreshes reflection probes, the outline effect and render-to-texture
		/// output (outside XR), then clears it.
		/// </summary>
		public bool m_ViewIsDirty;
		public ReflectionProbe[] m_ReflectionProbes;
		public WeldetroTypes.CameraControllerType m_CameraControllerType;
		public bool m_EnableSSR;
		public bool m_IsNight;
		public bool m_UseTOD;
		public bool m_UseTODScattering;
        public bool m_UseTODRays;

		#endregion
		#region public memmbers

		/// <summary>
		/// Update copies this every frame to the three skybox cameras and the main camera when XR
		/// is off.
		/// </summary>
		public float m_FieldOfView = 55.0f;
		public float m_NearClipPlane = 0.001f;
		public float m_FarClipPlane = 1000.0f;
		/// <summary>
		/// SetPosition compares against this to decide whether the view changed; it is updated only
		/// while the view is dirty.
		/// </summary>
		public Vector3 m_LastCameraPosition = Vector3.zero;
		public Vector3 m_LastCameraRotation = Vector3.zero;
		public RenderingPath m_RenderingPath = RenderingPath.Forward;
		public WeldetroTypes.ERenderQuality m_RenderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM;
		/// <summary>
		/// The in-game camera used in flight mode; it is reloaded from the photo or 3D slot below
		/// on each scene load, depending on the scenery type.
		/// </summary>
		public WeldetroTypes.CameraControllerType m_InGameCameraType = WeldetroTypes.CameraControllerType.CM_PILOT_EYE;
		public WeldetroTypes.CameraControllerType m_InGameCameraTypePhoto = WeldetroTypes.CameraControllerType.CM_PILOT_EYE;
		public WeldetroTypes.CameraControllerType m_InGameCameraType3d = WeldetroTypes.CameraControllerType.CM_PILOT_EYE;
		/// <summary>
		/// Lookup table indexed by (int)CameraControllerType; SetupCameraControllers fills it and
		/// empty slots stay null.
		/// </summary>
		public CameraController[] m_CameraControllers = new CameraController[ 12 ];
		public bool m_ShowSkybox = true;
		public Color m_ClearColour = Color.grey;
		#endregion
		
		#region properties
		/// <summary>
		/// Raised in the finally block of SetupCamera, so subscribers hear about every rebuild
		/// attempt, including one that threw partway.
		/// </summary>
		public static event UnityAction cameraActivate;
		public WeldetroAudioListener audioListener {
			get { return m_AudioListener; }
			set { m_AudioListener = value; }
		}
		public GameObject screenQuad {
			get { return m_ScreenQuad; }
			set { m_ScreenQuad = value; }
		}
		public bool useTOD {
			get { return m_UseTOD; }
			set { m_UseTOD = value; }
		}
		public bool useTODScattering {
			get { return m_UseTODScattering; }
			set { m_UseTODScattering = value; }
		}
		public bool useTODRays {
			get { return m_UseTODRays; }
			set { m_UseTODRays = value; }
		}
		public bool isNight {
			get { return m_IsNight; }
			set { m_IsNight = value; }
		}
		public bool showSkybox {
			get { return m_ShowSkybox; }
			set { m_ShowSkybox = value; }
		}
		public Color clearColour {
			get { return m_ClearColour; }
			set { m_ClearColour = value; }
		}
		public bool enableSSR {
			get { return m_EnableSSR; }
			set { m_EnableSSR = value; }
		}
		public RawImage workbenchImage
		{
			get { return m_WorkbenchImage; }
			set { m_WorkbenchImage = value; }
		}
		public GameObject skyboxCamera {
			get { return m_SkyboxCamera; }
			set { m_SkyboxCamera = value; }
		}
		public Camera skyboxBackgroundCamera {
			get { return m_SkyboxBackgroundCamera; }
			set { m_SkyboxBackgroundCamera = value; }
		}
		public Camera skyboxDepthGroundCamera {
			get { return m_SkyboxDepthGroundCamera; }
			set { m_SkyboxDepthGroundCamera = value; }
		}
		public Camera skyboxGroundCamera {
			get { return m_SkyboxGroundCamera; }
			set { m_SkyboxGroundCamera = value; }
		}
		public GameObject skyboxCameraPrefab {
			get { return m_SkyboxCameraPrefab; }
			set { m_SkyboxCameraPrefab = value; }
		}
		public Camera workbenchCamera {
			get { return m_WorkbenchCamera; }
			set { m_WorkbenchCamera = value; }
		}
		public GameObject workbenchCameraPrefab {
			get { return m_WorkbenchCameraPrefab; }
			set { m_WorkbenchCameraPrefab = value; }
		}
		/// <summary>
		/// Setting a different value marks m_IsDirty, so the camera is rebuilt with the new path on
		/// the next Update.
		/// </summary>
		public RenderingPath renderingPath {
			get { return m_RenderingPath; }
			set {
				if ( m_RenderingPath != value ) {
					m_RenderingPath = value;
					m_IsDirty = true;
				}
			}
		}
		public ReflectionProbe[] reflectionProbes {
			get {return m_ReflectionProbes;}
			set {m_ReflectionProbes = value;}
		}
		public bool viewIsDirty {
			get { return m_ViewIsDirty; }
			set { m_ViewIsDirty = value; }
		}
		public Camera currentCamera {
			get { return m_CurrentCamera; }
			set { m_CurrentCamera = value; }
		}
		public float fieldOfView {
			get { return m_FieldOfView; }
			set { m_FieldOfView = value; }
		}
		public float nearClipPlane {
			get { return m_NearClipPlane; }
			set { m_NearClipPlane = value; }
		}
		public float farClipPlane {
			get { return m_FarClipPlane; }
			set { m_FarClipPlane = value; }
		}
		/// <summary>
		/// A real change marks m_IsDirty; assigning the same value leaves it alone.
		/// </summary>
		public bool isFlightMode {
			get { return m_IsFlightMode; }
			set {
				if ( m_IsFlightMode != value ) {
					m_IsFlightMode = value;
					m_IsDirty = true;
				}
			}
		}
		public bool isDirty {
			get { return m_IsDirty; }
			set { m_IsDirty = value; }
		}
		/// <summary>
		/// Besides marking a rebuild, this value picks the entry in the flight and workbench prefab
		/// arrays.
		/// </summary>
		public WeldetroTypes.ERenderQuality renderQuality {
			get { return m_RenderQuality; }
			set {
				if ( m_RenderQuality != value ) {
					m_RenderQuality = value;
					m_IsDirty = true;
				}
			}
		}
		/// <summary>
		/// Acts only on a real change, which makes the per-frame assignments in Update inexpensive.
		/// Every registered controller is disabled first, so at most one stays enabled afterwards.
		/// </summary>
		public WeldetroTypes.CameraControllerType cameraControllerType {
            get { return m_CameraControllerType; }
            set {
                if ( m_CameraControllerType != value ) {

                    // deactivate the current controller
                    foreach ( CameraController controller in m_CameraControllers ) {
                        if ( controller ) {
                            controller.enabled = false;
                        }
                    }

                    m_CameraControllerType = value;

                    // activate the new controller
                    CameraController newController = m_CameraControllers[ (int)m_CameraControllerType ];
                    if ( newController ) {
                        newController.enabled = true;
                    }

					// Persists only the three in-game choices, not the active type set here.
					SavePreferences();
                }
            }
        }
		public WeldetroTypes.CameraControllerType inGameCameraType {
			get { return m_InGameCameraType; }
			set { m_InGameCameraType = value; }
		}
		public WeldetroTypes.CameraControllerType inGameCameraTypePhoto {
			get { return m_InGameCameraTypePhoto; }
			set { m_InGameCameraTypePhoto = value; }
		}
		public WeldetroTypes.CameraControllerType inGameCameraType3d {
			get { return m_InGameCameraType3d; }
			set { m_InGameCameraType3d = value; }
		}
		private static CameraManager _instance;
		/// <summary>
		/// Falls back to a scene search when Awake has not yet stored an instance, for example when
		/// another script asks first.
		/// </summary>
		public static CameraManager instance {
			get {
				if (_instance == null) {
					_instance = GameObject.FindObjectOfType<CameraManager> ();
				}
				return _instance;
			}
		}
		#endregion
		#region initialisation

		private void MakeCameraIndestructible() {
		}

		/// <summary>
		/// The first instance to wake stays registered; later ones do not replace it.
		/// </summary>
		void Awake() {
			try {
				if ( _instance == null ) {
					_instance = this;	
				}
			}
			catch ( Exception ex ) {
				Debug.Log( ex.ToString() );
			}
		}

		/// <summary>
		/// Removing the static scene handlers stops ApplicationManager from calling into a
		/// destroyed component.
		/// </summary>
		void OnDestroy() {
			try {
				SavePreferences();
				ApplicationManager.sceneLoaded -= SceneWasLoaded;
				ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
			}
			catch ( Exception ex ) {
				Debug.Log( ex.ToString() );
			}
		}

        /// <summary>
        /// Rebuilds the lookup table from the CameraController components on this GameObject and
        /// then selects CM_PILOT_EYE. The setter acts only on a change, so if the type is already
        /// CM_PILOT_EYE the components keep their current enabled states.
        /// </summary>
        [ButtonAttribute]
        public void SetupCameraControllers() {
            try {

                // What this function does is take the list of controllers, and setup the array lookup table
                // then populate it with any new controller.

                // reset the array.
                m_CameraControllers = new CameraController[ 12 ];

                // find all the controllers attached and place them in the approriate slot
                CameraController[] controllers = gameObject.GetComponents<CameraController>();
                
                // When two controllers report the same type, the later one in component order
                // takes the slot; types at index 12 or above are dropped.
                foreach ( CameraController controller in controllers ) {
                    int idx = (int)controller.cameraControllerType;
                    if ( idx < m_CameraControllers.Length ) {
                        m_CameraControllers[ idx ] = controller;
                    }
                }
                cameraControllerType = WeldetroTypes.CameraControllerType.CM_PILOT_EYE;
            }
            catch ( Exception ex ) {
                Debug.LogException( ex );
            }
        }

        /// <summary>
        /// Returns null both for an index past the table and for a slot with no registered
        /// controller.
        /// </summary>
        public CameraController GetCameraController() {
            int idx = (int)cameraControllerType;
            if ( idx < m_CameraControllers.Length ) {
                return m_CameraControllers[ idx ];
            }
            return null;
        }

        /// <summary>
        /// Each in-game choice is stored as its enum integer under its own key, and Save flushes
        /// the values straight away.
        /// </summary>
        private void SavePreferences() {
            try {
                PlayerPrefs.SetInt( "cameramanager_ingamecameratype", (int)inGameCameraType );
				PlayerPrefs.SetInt( "cameramanager_ingamecameratypephoto", (int)inGameCameraTypePhoto );
				PlayerPrefs.SetInt( "cameramanager_ingamecameratype3d", (int)inGameCameraType3d );
                PlayerPrefs.Save();
            }
            catch ( Exception ex ) {
                Debug.LogException( ex );
            }
        }

		/// <summary>
		/// Delegates to each registered controller, so the controllers read their own stored
		/// settings.
		/// </summary>
		public void ReadSettings() {
			try {
				foreach ( CameraController cam in m_CameraControllers ) {
					if ( cam ) {
						cam.LoadPreferences();
					}
				}
			}
			catch ( Exception ex ) {
				Debug.LogException( ex );
			}		
		}

        /// <summary>
        /// The current values serve as defaults, so on a first run with no saved keys the field
        /// initialisers (CM_PILOT_EYE) remain.
        /// </summary>
        private void LoadPreferences() {
            try {
				inGameCameraType = (WeldetroTypes.CameraControllerType)PlayerPrefs.GetInt( "cameramanager_ingamecameratype", (int)inGameCameraType ); 
				inGameCameraTypePhoto = (WeldetroTypes.CameraControllerType)PlayerPrefs.GetInt( "cameramanager_ingamecameratypephoto", (int)inGameCameraTypePhoto ); 
				inGameCameraType3d = (WeldetroTypes.CameraControllerType)PlayerPrefs.GetInt( "cameramanager_ingamecameratype3d", (int)inGameCameraType3d );
			}
            catch ( Exception ex ) {
                Debug.LogException( ex );
            }
        }

		// Use this for initialization
		void Start () {
			// Preferences are loaded before the camera and the controller table are built, so the
			// first Update already uses the saved in-game camera.
			try {
				audioListener = GetComponent<WeldetroAudioListener>();
				ApplicationManager.sceneLoaded += SceneWasLoaded;
				ApplicationManager.sceneUnloaded += SceneWasUnloaded;
				LoadPreferences();
				SetupCamera();
                SetupCameraControllers();
			}
			catch ( Exception ex ) {
				Debug.LogException( ex );
			}
		}
		#endregion
		#region camera management

		/// <summary>
		/// Returns an empty string for types not listed here, such as the workbench, editor,
		/// spectator and playback controllers. CM_FPS maps to "spherical".
		/// </summary>
		public string GetCameraNameFromType( WeldetroTypes.CameraControllerType type ) {
			string camName = string.Empty;
			switch ( type ) {
				case WeldetroTypes.CameraControllerType.CM_SMART_VIEW :
					camName = "smartview";
					break;
				case WeldetroTypes.CameraControllerType.CM_PILOT_EYE :
					camName = "piloteye";
					break;
				case WeldetroTypes.CameraControllerType.CM_GROUND_IN_VIEW :
					camName = "groundinview";
					break;
				case WeldetroTypes.CameraControllerType.CM_FPS :
					camName = "spherical";
					break;
				case WeldetroTypes.CameraControllerType.CM_FPV :
					camName = "fpv";
					break;
				case WeldetroTypes.CameraControllerType.CM_FOLLOW :
					camName = "follow";
					break;
			}
			return camName;
		}

		/// <summary>
		/// Reverse of GetCameraNameFromType, matched by substring in a fixed order, so "piloteye_1"
		/// selects CM_PILOT_EYE and a string holding both "smartview" and "fpv" selects
		/// CM_SMART_VIEW. An unmatched string leaves inGameCameraType unchanged but still sends the
		/// plugin event and copies the value into a scenery slot.
		/// </summary>
		public void SetCameraType( string cameraType ) {
			try {
				if ( cameraType.Contains( "smartview" ) ) {
					inGameCameraType = WeldetroTypes.CameraControllerType.CM_SMART_VIEW;
				} else if ( cameraType.Contains( "piloteye" ) ) {
					inGameCameraType = WeldetroTypes.CameraControllerType.CM_PILOT_EYE;
				} else if ( cameraType.Contains( "groundinview" ) ) {
					inGameCameraType = WeldetroTypes.CameraControllerType.CM_GROUND_IN_VIEW;
				} else if ( cameraType.Contains( "spherical" ) ) {
					inGameCameraType = WeldetroTypes.CameraControllerType.CM_FPS;
				} else if ( cameraType.Contains( "fpv" ) ) {
					inGameCameraType = WeldetroTypes.CameraControllerType.CM_FPV;
				} else if ( cameraType.Contains( "Follow" ) || cameraType.Contains("follow") ) {
					inGameCameraType = WeldetroTypes.CameraControllerType.CM_FOLLOW;
				}

				ApplicationManager appM = ApplicationManager.instance;
				if ( appM ) {
					// Notify the VR Menu, plugin
					object_select_data oSelData = new object_select_data();
					// The selection is sent as JSON with id 0 and object type "camera", carrying
					// the raw input string rather than a normalised name.
					oSelData.selectedId = 0;
					oSelData.objectType = "camera";
					oSelData.objectName = cameraType;

					string selDataString = JsonUtility.ToJson( oSelData );

					PluginEvent pEvent = new PluginEvent();
					pEvent.arg1 = selDataString;

					appM.SendPluginEvent( "selectObject", pEvent );
				}
				
				// Stores the choice in the photo or 3D slot that matches the current scenery,
				// which is the slot SceneWasLoaded reads back later.
				Scenery scenery = GameObject.FindObjectOfType<Scenery>();
				if ( scenery ) {
					if ( !scenery.is3d ) {
						inGameCameraTypePhoto = inGameCameraType;
					} else {
						inGameCameraType3d = inGameCameraType;
					}
				}
			}
			catch ( Exception ex ) {
				Debug.LogException( ex );
			}
		}

		/// <summary>
		/// Staggers the refresh over about 0.7 seconds (0.1 + 0.1 + 0.25 + 0.25): probes first,
		/// then render-to-texture, then the outline shader, then render-to-texture again so it
		/// picks up the refreshed outline. Nothing happens while XR is enabled.
		/// </summary>
		private IEnumerator UpdateWorkbenchCamera() {
			yield return new WaitForSeconds( 0.1f );
			// Update the reflection probes if we are using those
			if ( !XRSettings.enabled ) {
				if ( reflectionProbes != null ) {
					foreach ( ReflectionProbe reflectionProbe in reflectionProbes ) {
						RealtimeReflection reflectionCube = reflectionProbe.gameObject.GetComponent<RealtimeReflection>();
						if ( reflectionCube ) {
							reflectionCube.isDirty = true;
						}
					}
				}

				yield return new WaitForSeconds( 0.1f );

				// Now update the render-to-tex on our current camera.
				if ( currentCamera ) {
					RenderToTexture renderToTexture = currentCamera.GetComponent<RenderToTexture>();
					if ( renderToTexture ) {
						renderToTexture.isDirty = true;
					}
				}

				yield return new WaitForSeconds( 0.25f );
				
				// Update our outline shader
				EdgeDetectSelection edgeDetect = currentCamera.GetComponent<EdgeDetectSelection>();
				if ( edgeDetect ) {
					edgeDetect.isDirty = true;
				}

				yield return new WaitForSeconds( 0.25f );

				// Now update the render-to-tex on our current camera.
				if ( currentCamera ) {
					RenderToTexture renderToTexture = currentCamera.GetComponent<RenderToTexture>();
					if ( renderToTexture ) {
						renderToTexture.isDirty = true;
					}
				}
			}
		}
		
		// Update is called once per frame
		void Update () {
			// Runs in a fixed order: rebuild if needed, sync field of view, pick a controller for
			// the application state, then handle the dirty view.
			ApplicationManager appM = ApplicationManager.instance;

			// A destroyed or never-created camera compares equal to null, so a missing camera also
			// forces a rebuild.
			if ( isDirty || currentCamera == null ) {
				SetupCamera();
				isDirty = false;
			}
			if ( !XRSettings.enabled ) {
				if ( skyboxBackgroundCamera ) {
					skyboxBackgroundCamera.fieldOfView = m_FieldOfView;
				}

				if ( skyboxDepthGroundCamera ) {
					skyboxDepthGroundCamera.fieldOfView = m_FieldOfView;
				}

				if ( skyboxGroundCamera ) {
					skyboxGroundCamera.fieldOfView = m_FieldOfView;
				}

				if ( currentCamera ) {
					currentCamera.fieldOfView = m_FieldOfView;
				}
			}

			// The workbench and flight branches point the selected controller at the current
			// camera each frame, because SetupCamera replaces that camera on every rebuild.
			if ( appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH ) {
				cameraControllerType = WeldetroTypes.CameraControllerType.CM_WORK_BENCH;
				CameraController wbCam = m_CameraControllers[ (int)m_CameraControllerType ];
				if ( wbCam ) {
					wbCam.targetCamera = currentCamera;
				}
			} else if ( appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT ) {
				// Priority in flight mode goes scene editor, then spectator mode, then the
				// player's saved in-game camera.
				SceneEditorManager sceneMgr = SceneEditorManager.instance;
				if ( sceneMgr.isEditor ) {
					cameraControllerType = WeldetroTypes.CameraControllerType.CM_EDITOR;
				} else if ( appM.enableSpectatorMode ) {
					cameraControllerType = WeldetroTypes.CameraControllerType.CM_SPECTATOR;
				} else {
					cameraControllerType = inGameCameraType;
				}
				CameraController flightCam = m_CameraControllers[ (int)m_CameraControllerType ];
				if ( flightCam ) {
					flightCam.targetCamera = currentCamera;
				}
			} else if ( appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK ) {
				cameraControllerType = WeldetroTypes.CameraControllerType.CM_PLAYBACK;
			}

			// The view refresh runs only without XR; with XR the else branch below handles only
			// hiding the workbench preview.
			if ( !XRSettings.enabled ) {
				if ( viewIsDirty ) {
					if ( appM ) {
						if ( appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH ) {
							// Attempt to make an ObjectTemplateIcon only. Only use this as a failsafe
							bool ok = false;
							if ( ok ) {
								StartCoroutine( UpdateWorkbenchCamera() );
							} else {
								// Update the reflection probes if we are using those
								try {
									if ( reflectionProbes != null ) {
										foreach ( ReflectionProbe reflectionProbe in reflectionProbes ) {
											RealtimeReflection reflectionCube = reflectionProbe.gameObject.GetComponent<RealtimeReflection>();
											if ( reflectionCube ) {
												reflectionCube.isDirty = true;
											}
										}
									}
								} catch (Exception ex) {
									// Reading gameObject from a destroyed probe throws in Unity;
									// the catch logs this and collects the live probes again for
									// the next pass.
									Debug.LogError(ex.Message + ": "+ex.StackTrace);
									reflectionProbes =  FindObjectsOfType<ReflectionProbe>();
								}

								// Update our outline shader
								EdgeDetectSelection edgeDetect = currentCamera.GetComponent<EdgeDetectSelection>();
								if ( edgeDetect ) {
									edgeDetect.isDirty = true;
								}

								// Now update the render-to-tex on our current camera.
								if ( currentCamera ) {
									RenderToTexture renderToTexture = currentCamera.GetComponent<RenderToTexture>();
									if ( renderToTexture ) {
										renderToTexture.isDirty = true;
									}
								}
							}
						} else {
							// Update the reflection probes if we are using those
							try {
								if ( reflectionProbes != null ) {
									foreach ( ReflectionProbe reflectionProbe in reflectionProbes ) {
										RealtimeReflection reflectionCube = reflectionProbe.gameObject.GetComponent<RealtimeReflection>();
										if ( reflectionCube ) {
											reflectionCube.isDirty = true;
										}
									}
								}
							} catch (Exception ex) {
								Debug.LogError(ex.Message + ": "+ex.StackTrace);
								reflectionProbes =  FindObjectsOfType<ReflectionProbe>();
							}
						}
					}
					// Cleared even when appM is missing, so one dirty flag causes at most one
					// refresh.
					viewIsDirty = false;
				}
			}
			else if ( appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH && 
					 workbenchCamera &&
					 m_WorkbenchImage.IsActive() ) {
				// hide the VR preview window image
				workbenchCamera.cullingMask = LayerMask.NameToLayer( "Everything" );

				// Turns off both the RawImage component and its GameObject, which ends this
				// branch's condition on the next frame.
				if ( m_WorkbenchImage ) {
					m_WorkbenchImage.enabled = false;
					m_WorkbenchImage.gameObject.SetActive( false );
				}
			}
		}
        
		/// <summary>
		/// The dirty flag latches: once true it stays true until Update clears it. Moving to the
		/// same position again, for example (1,2,3) twice, does not mark the view dirty.
		/// </summary>
		public void SetPosition( Vector3 newPos ) {
			if ( !viewIsDirty ) {
				viewIsDirty = ( m_LastCameraPosition != newPos );
			}
			if ( viewIsDirty ) {
				m_LastCameraPosition = newPos;
			}
			transform.position = newPos;
		}
		
		/// <summary>
		/// Compares Euler angles exactly, so any change in the rotation's angles marks the view
		/// dirty; the stored angles follow only while the view is dirty.
		/// </summary>
		public void SetRotation( Quaternion newQuaternion ) {
			if ( !viewIsDirty ) {
				viewIsDirty = ( m_LastCameraRotation != newQuaternion.eulerAngles );
			}
			if ( viewIsDirty ) {
				m_LastCameraRotation = newQuaternion.eulerAngles;
			}
			transform.rotation = newQuaternion;
		}

		public void SetSkyboxEnable( bool val, Color clearColour ) {
		}

		/// <summary>
		/// Turns off hardware MSAA and drives the post-process AntiAliasing component instead. The
		/// component is enabled only for settings above zero. Values 2/4/8/16 map to SMAA
		/// Low/Medium/High/Ultra or FXAA extreme performance/performance/default/quality; other
		/// values keep the current preset.
		/// </summary>
		private void SetupShaderAA( int aaSetting ) {
			try {
				QualitySettings.antiAliasing = 0; // No hardware AA
				AntiAliasing aa = currentCamera.GetComponent<AntiAliasing>();
				if ( aa ) {
					aa.enabled = (aaSetting > 0);
					SMAA smaa = aa.current as SMAA;
					if ( smaa != null ) {
						switch ( aaSetting ) {
							case 2:
								smaa.settings.quality = SMAA.QualityPreset.Low;
								break;
							case 4:
								smaa.settings.quality = SMAA.QualityPreset.Medium;
								break;
							case 8:
								smaa.settings.quality = SMAA.QualityPreset.High;
								break;
							case 16:
								smaa.settings.quality = SMAA.QualityPreset.Ultra;
								break;
						}
					}
					FXAA fxaa = aa.current as FXAA;
					if ( fxaa != null ) {
						switch ( aaSetting ) {
							case 2 :
								fxaa.preset = FXAA.Preset.extremePerformancePreset;
								break;
							case 4:
								fxaa.preset = FXAA.Preset.performancePreset;
								break;
							case 8:
								fxaa.preset = FXAA.Preset.defaultPreset;
								break;
							case 16:
								fxaa.preset = FXAA.Preset.qualityPreset;
								break;
						}
					}
				}
			}
			catch (Exception ex ) {
				Debug.LogException( ex );
			}
		}

		/// <summary>
		/// Passes the setting straight to QualitySettings.antiAliasing and disables the
		/// shader-based component, so the two methods are never combined.
		/// </summary>
		private void SetupHardwareAA( int aaSetting ) {
			try {
				QualitySettings.antiAliasing = aaSetting;
				AntiAliasing aa = currentCamera.GetComponent<AntiAliasing>();
				if ( aa ) {
					aa.enabled = false;
				}
			}
			catch (Exception ex ) {
				Debug.LogException( ex );
			}
		}

		/// <summary>
		/// Tears down all cameras and builds new ones for the current state. The order matters:
		/// every Camera in the scene is disabled, the skybox, main and workbench cameras are
		/// destroyed, replacements are instantiated and parented under this object, and only then
		/// are UI, render-to-texture, image effects, clear flags and antialiasing applied.
		/// </summary>
		private void SetupCamera() {
			try {
				reflectionProbes = FindObjectsOfType<ReflectionProbe>();

				ApplicationManager appM = ApplicationManager.instance;
				SceneEditorManager sceneMgr = SceneEditorManager.instance;
				DatabaseManager dbM = DatabaseManager.instance;

				if ( appM ) {
					// Assigning through the property may set m_IsDirty. When this runs from Update
					// the flag is cleared right afterwards; when it runs from Start or
					// SceneWasLoaded it stays set and causes one more rebuild on the next frame.
					isFlightMode = appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT ||
								   appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK;
				}

				// Disable all cameras
				Camera[] otherCameras = GameObject.FindObjectsOfType<Camera>();
				// Disables every camera found, including ones this component does not own; the
				// newly instantiated prefabs supply the only enabled cameras.
				foreach ( Camera cam in otherCameras ) {
					cam.enabled = false;
				}

				// delete any existing skybox cam
				if ( skyboxCamera ) {
					try {
						// Unity destroys objects at the end of the frame, so the field is cleared
						// straight away to keep later code from using the old skybox camera.
						Destroy( skyboxCamera );
					} catch ( Exception ex ) {
						Debug.Log( ex.Message + " trace: " + ex.StackTrace );
					}
					skyboxCamera = null;
				}

				// Delete any existing main camera. We rebuild it at the end. If we don't
				// do it this way we get calls to dynamic reflection probes.
				if ( m_CurrentCamera ) {
					try {
						Destroy( m_CurrentCamera.gameObject );
					} catch ( Exception ex ) {
						Debug.Log( ex.Message + " trace: " + ex.StackTrace );
					}
					m_CurrentCamera = null;
				}
				if ( m_WorkbenchCamera ) {
					try {
						Destroy( m_WorkbenchCamera.gameObject );
					} catch ( Exception ex ) {
						Debug.Log( ex.Message + " trace: " + ex.StackTrace );
					}
					m_WorkbenchCamera = null;
				}

				// Create a new camera.
				if ( isFlightMode ) {
					// create a flight camera

					if ( sceneMgr.isEditor ) {
						// The editor camera takes the place of the quality-indexed flight prefab,
						// and no skybox camera is created on this path.
						GameObject camObj = m_SceneEditorCameraPrefab;
						if ( camObj ) {
							GameObject camCreated = GameObject.Instantiate( camObj, Vector3.zero, Quaternion.identity );
							if ( camCreated ) {
								currentCamera = camCreated.GetComponent<Camera>();

								camCreated.transform.SetParent( gameObject.transform, false );
							}
						}
					} else {
						GameObject camObj = null;
                        // The main flight camera comes from this component's m_RenderQuality,
                        // while the skybox choice below reads the ApplicationManager's render
                        // quality.
                        camObj = m_FlightCameraPrefabs[ (int) m_RenderQuality ];
						if ( camObj ) {
							GameObject camCreated = GameObject.Instantiate( camObj, Vector3.zero, Quaternion.identity );
							if ( camCreated ) {
								currentCamera = camCreated.GetComponent<Camera>();
							
								camCreated.transform.SetParent( gameObject.transform, false );
							}
						}

						Scenery scenery = GameObject.FindObjectOfType<Scenery>();
						// create the skybox camera for the prefab
						if ( scenery ) {
							if ( !scenery.is3d ) {
								GameObject skyCamObj = skyboxCameraPrefab;
								// Photo (non-3D) scenery gets a separate skybox camera rig; its
								// child cameras are looked up by exact name, and any child not
								// found keeps the previous reference.
								if ( appM.renderQuality == WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH ||
									 appM.renderQuality == WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH ) {
									skyCamObj = m_SkyboxCameraPrefabHigh;
								}
								if ( skyCamObj ) {
									GameObject skyCamCreated = GameObject.Instantiate( skyCamObj, Vector3.zero, Quaternion.identity );
									if ( skyCamCreated ) {
										GameObject skyboxBkgdCamObj = Util.FindChildByName( skyCamCreated , "SkyboxBackgroundCamera" );
										if ( skyboxBkgdCamObj ) {
											skyboxBackgroundCamera = skyboxBkgdCamObj.GetComponent<Camera>();
										}
										GameObject skyboxGroundCamObj = Util.FindChildByName( skyCamCreated, "SkyboxGroundCamera" );
										if ( skyboxGroundCamObj )  {
											skyboxGroundCamera = skyboxGroundCamObj.GetComponent<Camera>();
										}
										GameObject skyboxGroundDepthCamObj = Util.FindChildByName( skyCamCreated, "SkyboxGroundDepthCamera" );
										if ( skyboxGroundDepthCamObj ) {
											skyboxDepthGroundCamera = skyboxGroundDepthCamObj.GetComponent<Camera>();
										}
										skyCamCreated.transform.SetParent( gameObject.transform, false );
										skyboxCamera = skyCamCreated;
									}
								}
							} else {
								// 3D scenery has no skybox rig, so the main camera clears to the
								// skybox itself.
								currentCamera.clearFlags = CameraClearFlags.Skybox;
							}
						}

						if ( m_WorkbenchImage ) {
							m_WorkbenchImage.enabled = false;
							m_WorkbenchImage.gameObject.SetActive( false );
						}
					}
				} else {
					// Outside flight mode two cameras are built: the extra workbench camera and a
					// quality-indexed main camera stored as currentCamera.
					if ( workbenchCameraPrefab ) {
						GameObject camObj = workbenchCameraPrefab;
						if ( camObj ) {
							GameObject camCreated = GameObject.Instantiate( camObj, Vector3.zero, Quaternion.identity );
							if ( camCreated ) {
								workbenchCamera = camCreated.GetComponent<Camera>();
								// reparenting this because we need it to get LOD changes (GUI toggle and events)
								workbenchCamera.transform.SetParent( gameObject.transform, false );
							}
						}
					}

					GameObject camObj1 = m_WorkbenchCameraPrefabs[ (int)m_RenderQuality ];
					if ( camObj1 ) {
						GameObject camCreated = GameObject.Instantiate( camObj1, Vector3.zero, Quaternion.identity );
						if ( camCreated ) {
							currentCamera = camCreated.GetComponent<Camera>();
							
							camCreated.transform.SetParent( gameObject.transform, false );
						}
					}

					// add the workbench camera
					if ( workbenchCamera ) {
						workbenchCamera.gameObject.SetActive( true );
					}

					// The workbench preview image is shown here and hidden on the flight path.
					if ( m_WorkbenchImage ) {
						m_WorkbenchImage.enabled = true;
						m_WorkbenchImage.gameObject.SetActive( true );
					}
				}

				// Create the main camera set-up
				if ( currentCamera ) {
					// Create any new cameras for the current camera.

					if ( isFlightMode ) {
						// tell the UIManager our flight camera is ready to use
						UIManager uiManager = UIManager.instance;
						// The background canvas renders through the new flight camera, because the
						// previous camera was destroyed above.
						if ( uiManager  ) {
							if ( uiManager.bgCanvas ) {
								uiManager.bgCanvas.worldCamera = currentCamera;
							}
						}

						if ( m_ScreenQuad) {
							m_ScreenQuad.SetActive( true );
						}
					}

					// Setup the RenderToTexture for Flight mode.
					RenderToTexture[] r2t = GameObject.FindObjectsOfType<RenderToTexture>();
					// Every RenderToTexture in the scene, not only one on the new camera, is
					// pointed at the workbench image and the screen quad.
					foreach ( RenderToTexture cr in r2t ) {
						cr.displayImage = workbenchImage;
						cr.screenQuad = screenQuad;
					}

					if ( isFlightMode ) {
						// The stored rendering path applies only in flight mode; workbench cameras
						// keep the path set on their prefab.
						currentCamera.renderingPath = renderingPath;
					}

					// Setup image effects on the current camera
					AdjustSettingsManager asm = GameObject.FindObjectOfType<AdjustSettingsManager>();
					if ( asm ) {
						// Image effect settings are applied to the new main camera.
						asm.SetMainCamera( currentCamera );
					}

					SetSkyboxEnable( showSkybox, clearColour );

					if ( !sceneMgr.isEditor ) {
						// For some strange reason the skybox goes all black
						// when the clear flags are set to either skybox or solid color.

						Scenery scenery = GameObject.FindObjectOfType<Scenery>();
						// Upgraded skybox fix
						if ( scenery ) {
							if ( !scenery.is3d ) {
								// For photo scenery the main camera does not clear, so the skybox
								// rig's output under it stays visible.
								currentCamera.clearFlags = CameraClearFlags.Nothing;
							}
						} else {
							// With no Scenery object, the selected SceneSetup supplies forward
							// rendering, SSR off and the night flag; a photo scene shows the
							// skybox, and a 3D one clears to a solid colour.
							SceneSetup skySetup = appM.selectedScenery;
							if ( skySetup ) {
								renderingPath = RenderingPath.Forward;
								enableSSR = false;
								showSkybox = (skySetup.sceneType == Scenery.ESceneType.ESCENE_TYPE_PHOTO);
								isNight = skySetup.isNight;
								if ( skySetup.sceneType == Scenery.ESceneType.ESCENE_TYPE_3D ) {
									currentCamera.clearFlags = CameraClearFlags.SolidColor;
								}
							}
						}
					} else {
						currentCamera.clearFlags = CameraClearFlags.Skybox;
					}

					// do the antialasing
					int aaquality = dbM.GetSettingAsInt( "fsaa", -1 );
					bool aa = dbM.GetSettingAsBool( "aa", true );

					if ( PlayerPrefs.HasKey( "fsaa" ) ) {
						aaquality = PlayerPrefs.GetInt( "fsaa", 0 );
					}

					if ( PlayerPrefs.HasKey( "aa" ) ) {
						aa = PlayerPrefs.GetInt( "aa", 0 ) == 1 ? true : false;
					}

					// Hardware AA is used only when aa is on and the path is Forward; every other
					// case uses the shader. For example, fsaa 4 with aa off gives SMAA Medium or
					// the FXAA performance preset.
					if ( aa ) {
						if ( currentCamera.renderingPath == RenderingPath.Forward ) {
							SetupHardwareAA( aaquality );
						} else {
							SetupShaderAA( aaquality );
						}
					} else {
						SetupShaderAA( aaquality );
					}

					// Disable image effects in XR
					if ( XRSettings.enabled ) {
						// These image effects are turned off while XR is enabled.
						ContrastSaturationBrightness csb = currentCamera.GetComponent<ContrastSaturationBrightness>();
						if ( csb ) {
							csb.enabled = false;
						}

						AmplifyBloomEffect amplifyBloom = currentCamera.GetComponent<AmplifyBloomEffect>();
						if ( amplifyBloom ) {
							amplifyBloom.enabled = false;
						}

						AntiAliasing aa1 = currentCamera.GetComponent<AntiAliasing>();
						if ( aa1 ) {
							aa1.enabled = false;
						}
					}

					// Only has an effect in the workbench state, where it marks the view dirty 0.1
					// seconds later so probes and render targets refresh once the new camera has
					// rendered.
					MakeViewDirty( 0.1f );
				}
			} catch( Exception ex ) {
				Debug.LogException( ex );
			} finally {
				// Runs even if the setup above threw, so listeners and the ApplicationManager's
				// camera properties always see the latest state.
				if ( cameraActivate != null ) {
					cameraActivate.Invoke();
				}
				ApplicationManager appMan = ApplicationManager.instance;
				appMan.UpdateCameraProperties();
			}
		}

		/// <summary>
		/// Rebuilds controller state for the new scene: reloads preferences, refills the controller
		/// table and collects the new probes. It then reads render settings from the Scenery or
		/// from the selected SceneSetup and rebuilds the camera.
		/// </summary>
		public void SceneWasLoaded( Scene scene, LoadSceneMode loadSceneMode ) {
			try {
				LoadPreferences();
				SetupCameraControllers();
				reflectionProbes = FindObjectsOfType<ReflectionProbe>();
				// Cleared so that no stale refresh runs before the new camera exists;
				// MakeViewDirty sets it again after the rebuild.
				viewIsDirty = false;

				Scenery scenery = GameObject.FindObjectOfType<Scenery>();
				if ( scenery ) {
					// Setting renderingPath through the property can mark m_IsDirty, which leads
					// to a second rebuild in Update.
					renderingPath = scenery.renderingPath;
					enableSSR = scenery.enableSSR;
					showSkybox = scenery.showSkybox;
					clearColour = scenery.clearColour;
					isNight = scenery.isNight;
					// Restores the in-game camera remembered for this kind of scenery, as stored
					// by SetCameraType.
					if ( !scenery.is3d ) {
						inGameCameraType = inGameCameraTypePhoto;
					} else {
						inGameCameraType = inGameCameraType3d;
					}
				} else {
					ApplicationManager appM = ApplicationManager.instance;
					if ( appM ) {
						SceneSetup skySetup = appM.selectedScenery;
						if ( skySetup ) {
							renderingPath = RenderingPath.Forward;
							enableSSR = false;
							showSkybox = (skySetup.sceneType == Scenery.ESceneType.ESCENE_TYPE_PHOTO);
							isNight = skySetup.isNight;
						}
					}
				}

				SetupCamera();
				MakeViewDirty( 0.1f );

				UIManager uiMgr = UIManager.instance;
				if ( uiMgr ) {
					// The camera settings UI is set up again after the rebuild so it reflects the
					// reloaded preferences.
					uiMgr.cameraSettings.Setup();
				}
			} catch ( Exception ex ) {
				Debug.Log( ex.ToString() );
			}
		}

		public void SceneWasUnloaded( Scene scene ) {
			try {
				// Dropping the probe array keeps references to the unloaded scene's probes out of
				// the refresh loop until the next load collects them again.
				reflectionProbes = null;
				SavePreferences();
			}
			catch ( Exception ex ) {
				Debug.Log( ex.ToString() );
			}
		}

		/// <summary>
		/// Delays the flag so the refresh happens after the newly built camera has had time to
		/// render.
		/// </summary>
		private IEnumerator MakeViewDirtyCoroutine( float delaySeconds ) {
			yield return new WaitForSeconds( delaySeconds );
			viewIsDirty = true;
		}

		/// <summary>
		/// Only schedules the refresh in the workbench state; in other states nothing happens.
		/// </summary>
		public void MakeViewDirty( float delaySeconds ) {
			ApplicationManager appM = ApplicationManager.instance;
			if ( appM.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH ) {
				StartCoroutine( MakeViewDirtyCoroutine( delaySeconds ) );
			}
		}

		private IEnumerator MakeDirtyCoroutine( float delaySeconds ) {
			yield return new WaitForSeconds( delaySeconds );
			isDirty = true;
		}

		/// <summary>
		/// Schedules a full camera rebuild after the delay by setting isDirty, which Update picks
		/// up.
		/// </summary>
		public void MakeDirty( float delaySeconds ) {
			StartCoroutine( MakeDirtyCoroutine( delaySeconds ) );
		}

		/// <summary>
		/// Forwards the setting to every registered controller; each controller decides whether the
		/// name applies to it.
		/// </summary>
		public void HandleSetting( string name, string value ) {
			foreach ( CameraController cam in m_CameraControllers ) {
				if ( cam ) {
					cam.HandleSetting( name, value );
				}
			}
		}

		/// <summary>
		/// Controllers are reset only when the flag is false, so a reset in progress leaves them
		/// untouched.
		/// </summary>
		public void OnModelReset( bool bModelResetting ) {
			if ( !bModelResetting ) {
				foreach ( CameraController cam in m_CameraControllers ) {
					if ( cam ) {
						cam.Reset();
					}
				}
			}
		}

        #endregion

		#region in-built helper functions

		/// <summary>
		/// Selecting CM_EDITOR disables the registered controllers and enables the editor one.
		/// SetupCameraControllers then rebuilds the table and switches the type to CM_PILOT_EYE.
		/// </summary>
		[Button]
		private void SetupEditorCamera() {
			cameraControllerType = WeldetroTypes.CameraControllerType.CM_EDITOR;
			SetupCameraControllers();
		}

		#endregion
	}
}
