/*
 * Base camera behaviour that re-aims the camera when it is enabled and when the application
 * reports a model or scene as ready or loaded. It also prepares XR cameras so that their pose is
 * driven by code rather than by automatic headset tracking. Start subscribes to four
 * ApplicationManager static events and OnDestroy removes the same handlers. Preferences load at
 * Start and after each scene load, and save on disable, scene unload and destroy, through virtual
 * hooks that subclasses override. Reset records the time, looks at the model start position, then
 * runs ResetXR; the class also sets up a three-point light rig and exports the camera state.
 */
using static WeldetroTypes;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace weldetro {
    public class CameraController : MonoBehaviour
    {
        
        /// <summary>
        /// Replaced in Start by this object's own Camera; LateUpdate resets its local pose when XR
        /// is off.
        /// </summary>
        public Camera m_TargetCamera;

        /// <summary>
        /// Chooses in UpdateXrCamera3d whether the camera is pinned to the start position, and is
        /// exported as an int by GetData.
        /// </summary>
        public CameraControllerType m_CameraControllerType;

		/// <summary>
		/// Time.time of the last OnEnable, which timeSinceEnable subtracts from the current time.
		/// </summary>
		public float m_EnableTime = 0.0f;
		/// <summary>
		/// Time.time of the last base Reset, read by timeSinceReset.
		/// </summary>
		public float m_ResetTime = 0.0f;

		/// <summary>
		/// Filled by SetupLights, which finds these objects by child name.
		/// </summary>
		[SerializeField]
		GameObject m_LightObject;
		[SerializeField]
		Light m_KeyLight;
		[SerializeField]
		Light m_FillLight;
		[SerializeField]
		Light m_BackLight;

		/// <summary>
		/// Decides in SetupLights whether only the key light is on or all three lights are on.
		/// </summary>
		[SerializeField]
		ERenderQuality m_RenderQuality = ERenderQuality.E_RENDER_QUALITY_MEDIUM;

		public ERenderQuality renderQuality
		{
			get { return m_RenderQuality; }
			set { m_RenderQuality = value; }
		}

        public Camera targetCamera
        {
            get { return m_TargetCamera; }
            set { m_TargetCamera = value; }
        }

        public CameraControllerType cameraControllerType
        {
            get { return m_CameraControllerType; }
            set { m_CameraControllerType = value; }
        }

        /// <summary>
        /// Seconds since the last enable; enabling at 10 s and reading at 12.5 s gives 2.5.
        /// </summary>
        public float timeSinceEnable
        {
            get { return Time.time - m_EnableTime; }
        }

        public float timeSinceReset
        {
            get { return Time.time - m_ResetTime; }
        }

        public float resetTime
        {
            get { return m_ResetTime; }
            set { m_ResetTime = value; }
        }

        /// <summary>
        /// Reset runs after the timestamp, so in the base Reset the enable time and the reset time
        /// both hold the same Time.time.
        /// </summary>
        void OnEnable()
        {
            try
            {
                m_EnableTime = Time.time;
                Reset();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Saving on disable keeps the settings when the camera is switched off without being
        /// destroyed.
        /// </summary>
        void OnDisable()
        {
            try
            {
                SavePreferences();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// PlayerPrefs.Save writes pending PlayerPrefs to disk. Removing the same four handlers
        /// that Start added stops the static events from calling into the destroyed component.
        /// </summary>
        void OnDestroy()
		{
            try
            {
                SavePreferences();
                PlayerPrefs.Save();
                ApplicationManager.modelReady -= ModelReady;
                ApplicationManager.sceneReady -= SceneReady;
                ApplicationManager.sceneLoaded -= SceneWasLoaded;
                ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // Use this for initialization
        public virtual void Start()
        {
            // If LoadPreferences throws, the subscriptions and the camera lookup below are skipped
            // and the error is only logged.
            try
            {
                LoadPreferences();
                ApplicationManager.modelReady += ModelReady;
                ApplicationManager.sceneReady +=  SceneReady;
                ApplicationManager.sceneLoaded += SceneWasLoaded;
                ApplicationManager.sceneUnloaded += SceneWasUnloaded;

                // GetComponent returns null when this object has no Camera, and LateUpdate checks
                // for that.
                targetCamera = GetComponent<Camera>();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // Update is called once per frame
        public virtual void LateUpdate()
        {
            // Outside XR the target camera's local position and rotation are reset to identity
            // relative to its parent every frame. Subclasses call this first and apply their own
            // movement afterwards. In XR the pose is left to the XR update methods.
            if(XRSettings.enabled == false)
            {
                if(m_TargetCamera != null)
                {
                    m_TargetCamera.transform.localPosition = Vector3.zero;
                    m_TargetCamera.transform.localRotation = Quaternion.identity;
                }
            }
        }

       /// <summary>
       /// With XR enabled, zero stereo separation renders both eyes from one viewpoint. Disabling
       /// automatic tracking lets UpdateXrCamera2d and UpdateXrCamera3d set the pose instead of the
       /// headset. Only the current and background cameras have their stereo view matrices reset
       /// here.
       /// </summary>
       void SetupXrCamera()
        {
            if (XRSettings.enabled == true)
            {
                var cameraManager = CameraManager.instance;
                if (cameraManager != null)
                {
                    if (cameraManager.currentCamera != null)
                    {
                        cameraManager.currentCamera.stereoSeparation = 0.0f;
                        cameraManager.currentCamera.ResetStereoViewMatrices();
                        XRDevice.DisableAutoXRCameraTracking(cameraManager.currentCamera, true);
                    }
                    if (cameraManager.skyboxBackgroundCamera != null)
                    {
                        cameraManager.skyboxBackgroundCamera.stereoSeparation = 0.0f;
                        cameraManager.skyboxBackgroundCamera.ResetStereoViewMatrices();
                        XRDevice.DisableAutoXRCameraTracking(cameraManager.skyboxBackgroundCamera, true);
                    }
                    if (cameraManager.skyboxGroundCamera != null)
                    {
                        cameraManager.skyboxGroundCamera.stereoSeparation = 0.0f;
                        XRDevice.DisableAutoXRCameraTracking(cameraManager.skyboxGroundCamera, true);

                    }
                }
            }
        }

        /// <summary>
        /// Recentering the tracking origin and then keeping only the yaw of this object levels the
        /// view, so a rotation of (15, 90, 5) degrees becomes (0, 90, 0). The 2D and 3D sceneries
        /// both take the same SetupXrCamera path, and nothing more is done when no scenery is
        /// current.
        /// </summary>
        protected void ResetXR()
        {
            var applicationManager = ApplicationManager.instance;
            if(applicationManager != null)
            {
                
                if (XRSettings.enabled == true)
                {
                    InputTracking.Recenter();
                    var currentRotation = gameObject.transform.rotation;
                    var euler = currentRotation.eulerAngles;
                    euler.x = 0.0f;
                    euler.z = 0.0f;
                    transform.rotation = Quaternion.Euler(euler);
                }

                if (applicationManager.currentScenery != null)
                {

                    if (applicationManager.currentScenery.is3d == false)
                    {
                        SetupXrCamera();
                    }
                    else
                    {
                        SetupXrCamera();
                    }
                }
            }
        }

        /// <summary>
        /// Aims at the model start position before the XR reset, which then strips pitch and roll
        /// from that heading when XR is on.
        /// </summary>
        public virtual void Reset()
        {
            try
            {
                resetTime = Time.time;
               


                var applicationManager = ApplicationManager.instance;
                if (applicationManager != null)
                {
                    gameObject.transform.LookAt(applicationManager.modelStartPosition);
                    
                }

                ResetXR();

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Empty hooks; CameraControllerFPV overrides them to store and restore its angle and field
        /// of view.
        /// </summary>
        public virtual void SavePreferences()
        {
          
        }

        public virtual void LoadPreferences()
        {
           
        }

        /// <summary>
        /// The handlers reset only while this component is enabled, so a disabled controller keeps
        /// its pose through model and scene changes.
        /// </summary>
        public virtual void ModelReady(int val)
        {
            try
            {
                if (enabled == true)
                {
                    Reset();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public virtual void SceneReady(Scene scene,LoadSceneMode loadSceneMode)
        {
            try
            {
                if (enabled == true)
                {
                    Reset();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

		/// <summary>
		/// Preferences reload after every scene load, whether or not the component is enabled.
		/// </summary>
		public virtual void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
            try
            {
                if (enabled == true)
                {
                    Reset();
                }

                LoadPreferences();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public virtual void SceneWasUnloaded(Scene scene)
        {
            try
            {
                SavePreferences();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to react to named settings that arrive
        /// as strings.
        /// </summary>
        public virtual void HandleSetting(string name, string value)
        {

        }

		/// <summary>
		/// Finds the rig and its three lights by child name and sets their intensities to 2, 1 and
		/// 0.5. Each named child must be present with a Light for the lookups below to succeed.
		/// </summary>
		[Button]
		public void SetupLights()
		{
			m_LightObject = Util.FindChildByName(gameObject,"3PointLight");

			var keyLightObject = Util.FindChildByName(gameObject, "KeyLight");
			var fillLightObject = Util.FindChildByName(gameObject, "FillLight");
			var backLightObject = Util.FindChildByName(gameObject, "BackLight");

			m_KeyLight = keyLightObject.GetComponent<Light>();
			m_FillLight = fillLightObject.GetComponent<Light>();
			m_BackLight = backLightObject.GetComponent<Light>();

			m_KeyLight.intensity = 2.0f;
			m_FillLight.intensity = 1.0f;
			m_BackLight.intensity = 0.5f;


			// Quality up to medium keeps only the key light on, while high and ultra high turn all
			// three on. Any other value leaves the enabled flags as they were.
			switch (renderQuality)
			{
				case ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
				case ERenderQuality.E_RENDER_QUALITY_LOW:
				case ERenderQuality.E_RENDER_QUALITY_MEDIUM:
					{
						m_KeyLight.enabled = true;
						m_FillLight.enabled = false;
						m_BackLight.enabled = false;
					}
					break;
				case ERenderQuality.E_RENDER_QUALITY_HIGH:
				case ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
					{
						m_KeyLight.enabled = true;
						m_FillLight.enabled = true;
						m_BackLight.enabled = true;
					}
					break;
			}
		}

        /// <summary>
        /// Runs only when all three cameras exist. The headset's centre-eye rotation is applied to
        /// the ground camera at its local origin. Its world-to-camera matrix is then used for both
        /// eyes of the background and current cameras, so both eyes see one view that rotates with
        /// the head but does not translate.
        /// </summary>
        void UpdateXrCamera2d()
        {
            var cameraManager = CameraManager.instance;
            if(cameraManager != null)
            {
                if(cameraManager.currentCamera != null)
                {
                    if(cameraManager.skyboxBackgroundCamera != null)
                    {
                        if(cameraManager.skyboxGroundCamera != null)
                        {
                            Quaternion leftQuat = InputTracking.GetLocalRotation(XRNode.CenterEye);

                            cameraManager.skyboxGroundCamera.transform.localPosition = Vector3.zero;
                            cameraManager.skyboxGroundCamera.transform.localRotation = leftQuat;
                            cameraManager.skyboxGroundCamera.ResetWorldToCameraMatrix();

                            Matrix4x4 worldLeftMatrix = cameraManager.skyboxGroundCamera.worldToCameraMatrix;
                            Matrix4x4 worldRightMatrix = cameraManager.skyboxGroundCamera.worldToCameraMatrix;
                            cameraManager.skyboxBackgroundCamera.SetStereoViewMatrix(Camera.StereoscopicEye.Left, worldLeftMatrix);
                            cameraManager.skyboxBackgroundCamera.SetStereoViewMatrix(Camera.StereoscopicEye.Right, worldRightMatrix);

                            cameraManager.currentCamera.SetStereoViewMatrix(Camera.StereoscopicEye.Left, worldLeftMatrix);
                            cameraManager.currentCamera.SetStereoViewMatrix(Camera.StereoscopicEye.Right, worldRightMatrix);

                           


                            cameraManager.skyboxBackgroundCamera.transform.localRotation = leftQuat;
                            cameraManager.currentCamera.transform.localRotation = leftQuat;
                          
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pilot-eye and ground-in-view modes pin this object to the application's camera start
        /// position and keep the camera at its local origin, so head movement only turns the view.
        /// Other modes also apply the tracked centre-eye position.
        /// </summary>
        protected void UpdateXrCamera3d()
        {
            var applicationManager = ApplicationManager.instance;
            var cameraManager = CameraManager.instance;
            if (cameraManager != null)
            {
                if (cameraManager.currentCamera != null)
                {
                    var leftPos = InputTracking.GetLocalPosition(XRNode.CenterEye);
                    var leftQuat = InputTracking.GetLocalRotation(XRNode.CenterEye);

                    switch (cameraControllerType)
                    {
                        case CameraControllerType.CM_PILOT_EYE:
                        case CameraControllerType.CM_GROUND_IN_VIEW:
                            {
                                gameObject.transform.position = applicationManager.cameraStartPosition;
                                cameraManager.currentCamera.transform.localPosition = Vector3.zero;
                            }
                            break;
                        default:
                            {
                                cameraManager.currentCamera.transform.localPosition = leftPos;
                            }
                            break;
                    }

                  
                    cameraManager.currentCamera.transform.localRotation = leftQuat;
                }
            }
        }

        /// <summary>
        /// Chooses the 2D or the 3D XR update from the current scenery, and updates nothing when no
        /// scenery is current. ApplicationManager.instance must exist here.
        /// </summary>
        protected void LockTranslation()
        {
            var applicationManager = ApplicationManager.instance;
            if (applicationManager.currentScenery != null)
            {
                if (applicationManager.currentScenery.is3d == false)
                {
                    UpdateXrCamera2d();
                }
                else
                {
                    UpdateXrCamera3d();
                }
            }
        }

       

        /// <summary>
        /// Copies the pose as position and quaternion components, then the current camera's
        /// vertical field of view and its view and projection matrices as 16 floats each.
        /// Matrix4x4's single index runs column by column, so element 1 is row 1, column 0.
        /// </summary>
        public WeldetroCameraData GetData()
        {
            WeldetroCameraData data = new WeldetroCameraData();

            var position = transform.position;
            var orientation = transform.rotation;

            data.transform.position = new WeldetroVec(position.x, position.y, position.z);
            data.transform.orientation = new WeldetroVec(orientation.x, orientation.y, orientation.z, orientation.w);

            var cameraManager = CameraManager.instance;
            // A CameraManager must exist here; when it has no current camera, the field of view
            // and the matrices are not set.
            var currentCamera = cameraManager.currentCamera;
            if (currentCamera != null)
            {
                data.yFOV = cameraManager.currentCamera.fieldOfView;

                var viewMatrix = currentCamera.worldToCameraMatrix;
                data.viewMatrix = new float[16];
                for(int i=0;i<16;i++)
                {
                    data.viewMatrix[i] = viewMatrix[i];
                }

                var projectionMatrix = currentCamera.projectionMatrix;
                data.projectionMatrix = new float[16];
                for (int i = 0; i < 16; i++)
                {
                    data.projectionMatrix[i] = projectionMatrix[i];
                }
            }

            // The enum's underlying integer is exported, so reordering CameraControllerType
            // changes the exported values.
            data.type = (int)cameraControllerType;

            return data;
        }

        /// <summary>
        /// Unity calls this after this camera has rendered, so GLDebug lines are drawn once the
        /// frame is rendered, and only when their display flag is on.
        /// </summary>
        private void OnPostRender()
        {
            if(GLDebug.instance != null)
            {
                if(GLDebug.instance.displayLines == true)
                {
                    GLDebug.instance.Render();
                }
            }
        }
    }
}
