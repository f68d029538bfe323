/*
 * Holds one shared camera manager that rebuilds the active camera after each level load and passes
 * "view changed" signals on to render helpers. Awake stores the first instance in a static and
 * keeps it across scene loads. On each level load, SetupCamera destroys the previous cameras,
 * picks flight or workbench mode from the ApplicationManager state, and instantiates the prefab
 * indexed by render quality; the scene's reflection probes are then collected. SetPosition,
 * SetRotation or a delayed MakeDirty raise the view-dirty flag, and Update then flags each probe's
 * RealtimeReflection and the camera's RenderToTexture and clears it. Update also copies the stored
 * field of view to the current camera every frame.
 */
using UnityEngine;
using System.Collections;

namespace weldetro {

	public class CameraManagerDynamic : MonoBehaviour 
	{
		  /// <summary>
		  /// Update pushes this value onto the current camera every frame. The near and far clip
		  /// values below are only held here and read through properties; nothing in this class
		  /// applies them to a camera.
		  /// </summary>
		  public float m_FieldOfView = 55.0f;
        public float m_NearClipPlane = 0.001f;
        public float m_FarClipPlane = 1000.0f;

        public UnityEngine.Camera m_CurrentCamera;
        public UnityEngine.Camera m_WorkbenchCamera;
        /// <summary>
        /// SetupCamera indexes both arrays with (int)m_RenderQuality, so each array must be longer
        /// than the integer value of any quality in use, or the lookup throws
        /// IndexOutOfRangeException.
        /// </summary>
        public UnityEngine.GameObject[] m_WorkbenchCameraPrefabs;
        public UnityEngine.GameObject[] m_FlightCameraPrefabs;

        /// <summary>
        /// In workbench mode this single prefab is instantiated as the separate workbench camera,
        /// alongside the current camera that is chosen by quality.
        /// </summary>
        public UnityEngine.GameObject m_WorkbenchCameraPrefab;
        public bool m_IsFlightMode=false;
        public UnityEngine.RenderingPath m_RenderingPath=RenderingPath.Forward;
        /// <summary>
        /// These hold the last applied pose in the flipped coordinates. SetPosition and SetRotation
        /// compare new values against them to decide whether the view moved.
        /// </summary>
        public Vector3 m_LastCameraPosition = Vector3.zero;
        public Vector3 m_LastCameraRotation = Vector3.zero;
        /// <summary>
        /// The renderingPath, isFlightMode and renderQuality setters raise this flag only on a real
        /// change; Update consumes it by re-enabling the current camera.
        /// </summary>
        public bool m_IsDirty = false;
        public UnityEngine.UI.RawImage m_WorkbenchImage;
        public WeldetroTypes.ERenderQuality m_RenderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM;
        /// <summary>
        /// This flag is separate from m_IsDirty and means the rendered view moved. Update forwards
        /// it to the reflection and render-to-texture components, then clears it.
        /// </summary>
        public bool m_ViewIsDirty = false;
        public ReflectionProbe[] m_ReflectionProbes=null;
        /// <summary>
        /// Holds the first instance to run Awake; later instances never replace it.
        /// </summary>
        static CameraManagerDynamic _instance=null;

        public UnityEngine.UI.RawImage workbenchImage
        {
            get { return m_WorkbenchImage; }
            set { m_WorkbenchImage = value; }
        }

        public UnityEngine.Camera workbenchCamera
        {
            get { return m_WorkbenchCamera; }
            set { m_WorkbenchCamera = value; }
        }

        public UnityEngine.GameObject workbenchCameraPrefab
        {
            get { return m_WorkbenchCameraPrefab; }
            set { m_WorkbenchCameraPrefab = value; }
        }

        public UnityEngine.RenderingPath renderingPath
        {
            get { return m_RenderingPath; }
            set
            {
                // Assigning the same path again leaves m_IsDirty untouched, so repeated writes
                // cause no extra work.
                if (m_RenderingPath != value) {
                    m_RenderingPath = value;
                    m_IsDirty = true;
                }
            }
        }

        public ReflectionProbe[] reflectionProbes
        {
            get { return m_ReflectionProbes; }
            set { m_ReflectionProbes = value; }
        }

        public bool viewIsDirty
        {
            get { return m_ViewIsDirty; }
            set { m_ViewIsDirty = value; }
        }

        public UnityEngine.Camera currentCamera
        {
            get { return m_CurrentCamera; }
            set { m_CurrentCamera = value; }
        }

        public float FieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float NearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float FarClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value;  }
        }

        public bool isFlightMode
        {
            get { return m_IsFlightMode; }
            set
            {
                if (m_IsFlightMode != value)
                {
                    m_IsFlightMode = value;
                    m_IsDirty = true;
                }
            }
        }

        public bool isDirty
        {
            get { return m_IsDirty; }
            set { m_IsDirty = value; }
        }

        public WeldetroTypes.ERenderQuality renderQuality
        {
            set
            {
                if(m_RenderQuality != value)
                {
                    m_RenderQuality = value;
                    m_IsDirty = true;
                }
            }
            get { return m_RenderQuality; }
        }

        public static CameraManagerDynamic instance
        {
            get
            {
                return _instance;
            }
        }


        void MakeCameraIndestructible()
        {
        }

        // Use this for initialization
        void Awake () 
        {
            try
            {
                // Only the first instance registers and is kept across loads by DontDestroyOnLoad;
                // any later copy is left as an ordinary object and is not destroyed here.
                if (_instance == null) {
                    _instance = this;
                    DontDestroyOnLoad(this);
                }                
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        void Start () 
        {
			
		}
		// Update is called once per frame
        void Update()
        {
            // This branch also runs when there is no camera; in that case it only clears the flag,
            // so a change made before a camera exists is dropped.
            if (isDirty || currentCamera==null)
            {
                if (currentCamera) {
                    currentCamera.enabled=true;
                }
                isDirty=false;
                
            }
            // Because the value is copied every frame, anything else that writes the camera's
            // fieldOfView directly is overwritten by m_FieldOfView.
            if (currentCamera) {
                currentCamera.fieldOfView = m_FieldOfView;
            }
            if (viewIsDirty) {
                ApplicationManager applicationManager=ApplicationManager.instance;
                if (applicationManager && applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                }

                // Each probe is checked for a RealtimeReflection component, and only those are
                // flagged. The array is filled in OnLevelWasLoaded.
                foreach (ReflectionProbe reflectionProbe in reflectionProbes)
                {
                    RealtimeReflection realTimeReflection = reflectionProbe.gameObject.GetComponent<RealtimeReflection>();
                    if (realTimeReflection)
                    {
                        realTimeReflection.isDirty = true;
                    }
                }
                if (currentCamera) {
                    RenderToTexture renderToTexture = currentCamera.GetComponent<RenderToTexture>();
                    if(renderToTexture) {
                        renderToTexture.isDirty = true;
                    }
                }

                // Clearing the flag after forwarding means any number of SetPosition or
                // SetRotation changes within one frame cause a single refresh.
                viewIsDirty = false;
            }
        }

        public void SetPosition(WeldetroVec pos)
        {
            // The z axis is flipped, so an input of (1, 2, 3) becomes (1, 2, -3).
            Vector3 position = new Vector3(pos.x, pos.y, -pos.z);
            // Once the flag is set, the comparison is skipped and the stored position is
            // overwritten on every call until Update clears the flag. Otherwise a position is
            // stored only when it differs.
            if (!m_ViewIsDirty)
            {
                m_ViewIsDirty = m_LastCameraPosition != position;
            }
            if (m_ViewIsDirty)
            {
                m_LastCameraPosition = position;
            }
            transform.position = position;
        }

        public void SetRotation(WeldetroVec pos)
        {
            // The x and y components are negated while z and w are kept; this is the rotation
            // counterpart of flipping z in SetPosition.
            Quaternion rotation = new Quaternion(-pos.x, -pos.y, pos.z, pos.w);
            if (!m_ViewIsDirty)
            {
                // The Euler angles are compared with Vector3 inequality, so only a near-identical
                // rotation counts as unchanged.
                m_ViewIsDirty = m_LastCameraRotation != rotation.eulerAngles;
            }
            if (m_ViewIsDirty)
            {
                m_LastCameraRotation = rotation.eulerAngles;
            }
            transform.rotation = rotation;
        }

        public void SetSkyboxEnable(bool val,Color clearColour)
        {
        }

        void SetupCamera()
        {
            if (m_CurrentCamera)
            {
                // The old camera objects are destroyed first so that repeated level loads do not
                // pile up cameras. Unity's Destroy takes effect at the end of the frame.
                Destroy(m_CurrentCamera.gameObject);
            }
            if (m_WorkbenchCamera)
            {
                Destroy(m_WorkbenchCamera.gameObject);
            }
        
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager)
            {
                // The mode is taken from the application state only when an ApplicationManager
                // exists; otherwise the previous mode is kept. A change here also raises m_IsDirty
                // through the setter.
                isFlightMode = applicationManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT;
            }
            if (isFlightMode)
            {
                GameObject referencePrefab = m_FlightCameraPrefabs[(int)m_RenderQuality];
                if (referencePrefab)
                {
                    GameObject currentCameraGameObject = GameObject.Instantiate(referencePrefab, Vector3.zero, Quaternion.identity);
                    if (currentCameraGameObject)
                    {
                        currentCamera = currentCameraGameObject.GetComponent<UnityEngine.Camera>();
                    }
                }
                // Flight mode deactivates the workbench camera object and hides the RawImage that
                // displays it; workbench mode below does the reverse.
                if (m_WorkbenchCamera)
                {
                    m_WorkbenchCamera.gameObject.SetActive(false);
                }
                if (m_WorkbenchImage)
                {
                    m_WorkbenchImage.enabled = false;
                    m_WorkbenchImage.gameObject.SetActive(false);
                }
            }
            else
            {
                // Workbench mode creates two cameras: one from the single workbench prefab, and
                // the current camera from the quality-indexed array.
                if (workbenchCameraPrefab)
                {
                    GameObject workbenchCameraInstance = GameObject.Instantiate(workbenchCameraPrefab,Vector3.zero,Quaternion.identity);
                    if (workbenchCameraInstance)
                    {
                        workbenchCamera = workbenchCameraInstance.GetComponent<UnityEngine.Camera>();
                    }
                }

                GameObject referencePrefab = m_WorkbenchCameraPrefabs[(int)m_RenderQuality];
                if (referencePrefab)
                {
                    GameObject currentCameraGameObject = GameObject.Instantiate(referencePrefab, Vector3.zero, Quaternion.identity);
                    if (currentCameraGameObject)
                    {
                        currentCamera = currentCameraGameObject.GetComponent<UnityEngine.Camera>();
                    }
                }
                
                if (m_WorkbenchCamera)
                {
                    m_WorkbenchCamera.gameObject.SetActive(true);
                }
                if (m_WorkbenchImage)
                {
                    m_WorkbenchImage.enabled = true;
                    m_WorkbenchImage.gameObject.SetActive(true);
                }
            }
            
            if (currentCamera)
            {
                RenderToTexture rtt = currentCamera.GetComponent<RenderToTexture>();
                if (rtt)
                {
                }
            }
        }

        /// <summary>
        /// Unity sends this message after each scene load. The camera is rebuilt first, then the
        /// new scene's probes are gathered, then any pending view refresh raised before the load is
        /// discarded.
        /// </summary>
        public void OnLevelWasLoaded(int level)
        {
            try
            {
                SetupCamera();
                reflectionProbes = UnityEngine.ReflectionProbe.FindObjectsOfType<UnityEngine.ReflectionProbe>();
                viewIsDirty = false;
            }catch(System.Exception e)
            {
                // A failure here is logged with its stack trace and does not stop the load, so the
                // camera or probe list may be left unset.
                Debug.Log(e.Message + " trace: "+e.StackTrace);
            }
        }

        IEnumerator MakeDirtyCoroutine(float delaySeconds)
        {
            // WaitForSeconds uses scaled time, so a timeScale of 0 postpones the flag
            // indefinitely.
            yield return new WaitForSeconds(delaySeconds);
            viewIsDirty = true;
        }

        public void MakeDirty(float delaySeconds)
        {
            // Each call starts its own coroutine, so three calls lead to three later refreshes.
            // The coroutine stops if this component's object is destroyed or deactivated.
            StartCoroutine(MakeDirtyCoroutine(delaySeconds));
        }

	}
}
