/*
 * Coordinates one vehicle's runtime state: three integer-backed state machines (model, flight,
 * workbench) whose setters run leave and enter handlers, which forward each change to the Model
 * avatar and the ModelControllerView. Per-frame work runs only when a caller invokes
 * UpdateModelController; it pulls component JSON and reference ids from ApplicationManager,
 * decides by network role whether interpolation and the name tag are enabled, then updates the
 * view and the avatar. Physics-step work arrives through FixedUpdateModelController, and
 * LateUpdate is the only per-frame Unity message handled here. Awake registers the instance in the
 * static list and subscribes to sceneLoaded, Start subscribes to modelReset, and OnDestroy undoes
 * all three and asks ApplicationManager to destroy the avatar entry keyed by modelDataId.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.


namespace weldetro
{
	using weldetro.json;
	
	using fm = System.IO.File;  
	using ObjectInterpolation = weldetro.ModelInterpolation;

	public class ModelController : MonoBehaviour 
	{
        /// <summary>
        /// Registry of live controllers: Awake adds each instance and OnDestroy removes it. Being
        /// static, it persists across scene loads.
        /// </summary>
        public static List<ModelController> modelControllers = new List<ModelController>();

        [Header("FiniteStateMachines")]
		[SerializeField] [Sirenix.OdinInspector.InlineEditor(Sirenix.OdinInspector.InlineEditorModes.FullEditor)] private PRIBETRO.FBFiniteStateMachine  m_ModelFSM;
		/// <summary>
		/// Backs modelFlightState. IsReady requires its timeSinceStateChange to exceed one second
		/// before a flying model counts as ready.
		/// </summary>
		[SerializeField] [Sirenix.OdinInspector.InlineEditor(Sirenix.OdinInspector.InlineEditorModes.FullEditor)] private PRIBETRO.FBFiniteStateMachine  m_FlightFSM;
        /// <summary>
        /// Backs modelWorkbenchState. IsReady waits more than three seconds after its last change.
        /// </summary>
        [SerializeField] [Sirenix.OdinInspector.InlineEditor(Sirenix.OdinInspector.InlineEditorModes.FullEditor)] private PRIBETRO.FBFiniteStateMachine  m_WorkbenchFSM;
        /// <summary>
        /// Replaced wholesale by JsonUtility.FromJson each time an update path finds a non-empty
        /// componentData; fields are not merged.
        /// </summary>
        [SerializeField] private weldetro.json.model_data    m_ModelData;
        /// <summary>
        /// If unassigned, Start and Setup look it up on a child named WindZone. UpdateRotorWind
        /// eases its windMain, and the grass shaders read its position and radius.
        /// </summary>
        [SerializeField] public WindZone m_RotorWindZone;
        /// <summary>
        /// When true, update paths let the client that owns the PhotonView copy componentData, and
        /// a reference id, from the application or the avatar each call.
        /// </summary>
        public Boolean                                      m_SyncApplicationData = true;
        /// <summary>
        /// Key for ApplicationManager's external avatar calls. Zero skips the transform and data
        /// pushes, but OnDestroy passes the value to DestroyModelAvatar whatever it is.
        /// </summary>
        public int                                          m_ModelDataId;
        public int                                          m_ModelReferenceId;

        [Header("Cached Objects")]
        public GameObject                                   m_ModelGameObject;


        [Header("Graphical Objects")]
        [SerializeField] private Model                      m_ModelAvatar;
        [SerializeField] private ModelControllerView        m_ModelControllerView;

        /// <summary>
        /// Hidden in Start. UpdateModelController shows it while in a multiplayer room and hides it
        /// otherwise, and UpdateMultiPlayer writes the player name into its RacerName.
        /// </summary>
        [SerializeField] private GameObject m_PlayerNameObject;
		[Header("Smoke")]
		[SerializeField] private GameObject m_SmokeParent;
		[SerializeField] private ParticleSystem m_Smoke;

		/// <summary>
		/// Fetched lazily. This class only ever disables it: for the owning client in a room, and
		/// always when not in a room.
		/// </summary>
		[SerializeField] protected ObjectInterpolation     m_ObjectInterpolation;
		/// <summary>
		/// UpdateModelController fills this via PhotonView.Get when it is null. Several other
		/// methods call PhotonView.Get directly rather than using this field.
		/// </summary>
		[SerializeField] protected PhotonView              m_PhotonView;

		/// <summary>
		/// Rebuilt by SceneWasLoaded from the VolumeGrass objects found after each load.
		/// </summary>
		public VolumeGrass[]                               m_VolumeGrass;
		/// <summary>
		/// Parallel to m_VolumeGrass by index. UpdateRotorWind writes the wind affector into each
		/// entry's shared material.
		/// </summary>
		public Renderer[]                                  m_VolumeGrassRenderers;

        [Header("Properties")]
        [SerializeField] private string                     m_PlayerName = System.String.Empty;

        /// <summary>
        /// Shown in the inspector without being serialized, so edits there are not saved with the
        /// object.
        /// </summary>
        [Sirenix.OdinInspector.ShowInInspectorAttribute] private string m_ModelPrefabName = System.String.Empty;
        /// <summary>
        /// JSON text for model_data, copied from ApplicationManager. While it is empty, nothing is
        /// parsed and m_ModelData keeps its previous value.
        /// </summary>
        [SerializeField] private string m_ComponentData = System.String.Empty;
        /// <summary>
        /// Keys passed to Model.UpdateComponentData to pick the rotor component. Setup recomputes
        /// both, which restores the defaults after inspector edits.
        /// </summary>
        public int                      m_MainRotorHashName = Util.hashInt("MainRotor");
        public int                      m_TailRotorHashName = Util.hashInt("TailRotor");

        [Header("Misc")]
        public bool                                         m_EnabledExternalAvatar = false;
        public bool                                         m_IsNetworkPlayer = false;
        public bool                                         m_IsAiPlayer = false;
        public bool                                         m_IsVisible = true;
        public bool                                         m_IsSpectator = false;
        [SerializeField] private bool                       m_IsReady = false;
        [SerializeField] private bool                       m_IsLoading = false;
        public int                                          m_PlayerId = 0;
        public float                                        m_NextModelDataUpdate = 0;
        /// <summary>
        /// Stamped with Time.time when the flight state enters RESET. timeSinceReset and
        /// UnloadUnusedAssets measure from it.
        /// </summary>
        public float                                        m_ResetTime = 0;
        [SerializeField] private float m_NextShadowTime = 0;


		[Header("LOD Control")]
		public int m_LodIndex = -1;

		[Header("States")]
        public WeldetroTypes.ApplicationState        m_ApplicationState = WeldetroTypes.ApplicationState.WELDETRO_STATE_NONE;
        /// <summary>
        /// Reused on every UpdateRotorWind call and filled by ref, so between calls it holds the
        /// main rotor's last sampled rpm and value.
        /// </summary>
        [SerializeField] protected WeldetroComponentData     m_RotorComponentData = new WeldetroComponentData();

        [Header("Effects")]
        public float m_MainRotorWindStrength = 0.1f;

        /// <summary>
        /// Plain stored values. setPosition and setRotation write the transform directly and leave
        /// these untouched.
        /// </summary>
        public Vector3                                      m_Position = Vector3.zero;
        public Quaternion                                   m_Rotation = Quaternion.identity;
        public Vector3                                      m_StartPosition = Vector3.zero;
        public Quaternion                                   m_StartRotation = Quaternion.identity;
        public Vector3                                      m_LinearVelocity = Vector3.zero;
        public Vector3                                      m_AngularVelocity = Vector3.zero;

        public Int32                                        m_ModelNameHash = Util.hashInt("Model");

        [SerializeField] private Plane                       m_ShadowPlane = new Plane();
        [SerializeField] private LayerMask                   m_ShadowLayerMask = -1;

        public int modelDataId
        {
            get { return m_ModelDataId; }
            set { m_ModelDataId = value; }
        }
        public int modelReferenceId
        {
            get { return m_ModelReferenceId; }
            set { m_ModelReferenceId = value; }
        }

        public GameObject playerNameObject
        {
            set { m_PlayerNameObject = value; }
            get { return m_PlayerNameObject; }
        }
        public PRIBETRO.FBFiniteStateMachine modelFSM
        {
            set { m_ModelFSM = value; }
            get { return m_ModelFSM; }
        }
        public PRIBETRO.FBFiniteStateMachine flightFSM
        {
            set { m_FlightFSM = value; }
            get { return m_FlightFSM; }
        }
        public PRIBETRO.FBFiniteStateMachine workbenchFSM
        {
            set { m_WorkbenchFSM = value; }
            get { return m_WorkbenchFSM; }
        }

        /// <summary>
        /// The setter fires TriggerModelLoaded on every actual change, whether to true or to false.
        /// Assigning the current value does nothing.
        /// </summary>
        public bool isLoading
        {
            get
            {
                return m_IsLoading;
            }
            set
            {
                if(m_IsLoading != value)
                {
                    m_IsLoading = value;

                    if(modelControllerView)
                    {
                        modelControllerView.TriggerModelLoaded();
                    }
                }
            }
        }

        public WeldetroComponentData rotorComponentData { set { m_RotorComponentData = value; } get { return m_RotorComponentData; } }

        public PhotonView photonView
        {
            set { m_PhotonView = value; }
            get { return m_PhotonView; }
        }
        public GameObject smokeParent
        {
            set { m_SmokeParent = value; }
            get { return m_SmokeParent; }
        }
        public ParticleSystem smoke
        {
            set { m_Smoke = value; }
            get { return m_Smoke; }
        }
        public float resetTime
        {
            set { m_ResetTime = value; }
            get { return m_ResetTime; }
        }
        /// <summary>
        /// Seconds since the last reset stamp. While resetTime is still 0, it equals Time.time; for
        /// example, at Time.time 30 it reads 30.
        /// </summary>
        public float timeSinceReset
        {
            get { return Time.time - m_ResetTime; }
        }
        public String playerName { get { return m_PlayerName; } set { m_PlayerName = value; } }
        public String componentData { get { return m_ComponentData; } set { m_ComponentData = value; } }
        public ObjectInterpolation objectInterpolation
        {
            set { m_ObjectInterpolation = value; }
            get { return m_ObjectInterpolation; }
        }

        /// <summary>
        /// Assigning the current state is a no-op. Otherwise OnLeaveState runs before the FSM
        /// integer changes and OnEnterState after, so leave handlers that read modelState still see
        /// the old state.
        /// </summary>
        public Model.ModelStates modelState
        {
            // The raw FSM integer is cast without checking, so the FSM must hold a valid
            // ModelStates value.
            set { Model.ModelStates state = (Model.ModelStates)m_ModelFSM.state;
                if (state != value)
                {
                    OnLeaveState((int)state);
                    m_ModelFSM.state = (int)value;
                    OnEnterState((int)value);
                }
            }
            get
            {
                return (Model.ModelStates)m_ModelFSM.state;
            }
        }

        /// <summary>
        /// Same leave, store, enter order as modelState, but the handlers take the enum directly.
        /// </summary>
        public Model.ModelFlightStates modelFlightState
        {
            set { Model.ModelFlightStates state = (Model.ModelFlightStates)m_FlightFSM.state;
                if (state != value)
                {
                    OnLeaveFlightState(state);
                    m_FlightFSM.state = (int)value;
                    OnEnterFlightState(value);
                }
            }
            get
            {
                return (Model.ModelFlightStates)m_FlightFSM.state;
            }
        }

        /// <summary>
        /// Same guarded leave, store, enter sequence; IsResetting and IsReady read this state while
        /// in the workbench model state.
        /// </summary>
        public Model.ModelWorkbenchStates modelWorkbenchState
        {
            set
            {
                Model.ModelWorkbenchStates state = (Model.ModelWorkbenchStates)m_WorkbenchFSM.state;
                if (state != value)
                {
                    OnLeaveWorkbenchState(state);
                    m_WorkbenchFSM.state = (int)value;
                    OnEnterWorkbenchState(value);
                }
            }
            get
            {
                return (Model.ModelWorkbenchStates)m_WorkbenchFSM.state;
            }
        }

        /// <summary>
        /// Entering NORMAL reapplies the ModelHue preset, while RESET and other values do nothing
        /// locally. Then the avatar is notified, then the view. An exception at any step is logged
        /// and skips the notifications after it.
        /// </summary>
        private void OnEnterWorkbenchState(Model.ModelWorkbenchStates state)
        {
            try
            {
                switch (state)
                {
                    case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_RESET: break;
                    case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                        ModelHue hue = this.GetComponent<ModelHue>();
                        hue.ApplyPreset();
                        break;
                }

                if (modelAvatar)
                {
                    modelAvatar.OnEnterWorkbenchState(state);
                }

                if (modelControllerView)
                {
                    modelControllerView.OnEnterWorkbenchState(state);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Does no local work for any state and only forwards the leave notification, avatar first
        /// and view second, under the same logging try.
        /// </summary>
        private void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state)
        {
            try
            {
                switch (state)
                {
                    case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_RESET: break;

                }

                if (modelAvatar)
                {
                    modelAvatar.OnLeaveWorkbenchState(state);
                }

                if (modelControllerView)
                {
                    modelControllerView.OnLeaveWorkbenchState(state);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public bool isReady { set { m_IsReady = value; } get { return m_IsReady; } }
        public Vector3 linearVelocity
        {
            set
            {
                m_LinearVelocity = value;

                if (PhotonNetwork.inRoom)
                {
                    PhotonView pView = PhotonView.Get(this);
                    if (pView && pView.isMine)
                    {
                        if (m_LinearVelocity == Vector3.zero)
                        {
                            int xxx = 0;
                            xxx = 0;
                        }
                    }
                }
            }
            get { return m_LinearVelocity; }
        }
        public Vector3 angularVelocity { set { m_AngularVelocity = value; } get { return m_AngularVelocity; } }
        public Int32 playerId { set { m_PlayerId = value; } get { return m_PlayerId; } }
        public float mainRotorWindStrength { set { m_MainRotorWindStrength = value; } get { return m_MainRotorWindStrength; } }


        public VolumeGrass[] volumeGrass
        {
            set { m_VolumeGrass = value; }
            get { return m_VolumeGrass; }
        }
        public UnityEngine.Renderer[] volumeGrassRenderers
        {
            set { m_VolumeGrassRenderers = value; }
            get { return m_VolumeGrassRenderers; }
        }

        public Int32 modelNameHash { set { m_ModelNameHash = value; } get { return m_ModelNameHash; } }

        public WeldetroTypes.ApplicationState applicationState
        {
            set { m_ApplicationState = value; }
            get { return m_ApplicationState; }
        }

        public String modelPrefabName
        {
            set
            {
                if (m_ModelPrefabName != value)
                {
                    m_ModelPrefabName = value;
                }
            }
            get { return m_ModelPrefabName; }
        }
        public Vector3 position
        {
            set { m_Position = value; }
            get { return m_Position; }
        }
        public Quaternion rotation { set { m_Rotation = value; }
                                     get { return m_Rotation; }
        }

        public Vector3 startPosition { set { m_StartPosition = value; } get { return m_StartPosition; } }
        public Quaternion startRotation { set { m_StartRotation = value; }
                                          get { return m_StartRotation; }
        }

		public GameObject modelGameObject
        {
            set { m_ModelGameObject = value; }
            get { return m_ModelGameObject; }
        }
        /// <summary>
        /// Chooses the control script by avatar type: cars enable Car_Controller and disable
        /// Drone_Controller, and multi-rotors do the reverse. Any other type, or no avatar, leaves
        /// both scripts as they were. The modelAvatar setter calls this, so swapping the avatar
        /// reselects control.
        /// </summary>
        private void SetupAiControl()
        {
            if (m_ModelAvatar)
            {
                if (m_ModelAvatar.modelType == Model.ModelType.E_MODEL_TYPE_CAR)
                {
                    Car_Controller cc = this.GetComponent<Car_Controller>();
                    if (cc)
                    {
                        cc.enabled = true;
                    }
                    Drone_Controller d_c = this.GetComponent<Drone_Controller>();
                    if (d_c)
                    {
                        d_c.enabled = false;
                    }

                }
                else if (m_ModelAvatar.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
                {
                    Car_Controller cc = this.GetComponent<Car_Controller>();
                    if (cc)
                    {
                        cc.enabled = false;
                    }
                    Drone_Controller d_c = this.GetComponent<Drone_Controller>();
                    if (d_c)
                    {
                        d_c.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The setter moves PhotonView observation from the old Model to the new one, so network
        /// serialization follows the current avatar. Assigning null removes the old avatar and adds
        /// nothing. SetVisible(false) writes m_ModelAvatar directly and bypasses this bookkeeping.
        /// </summary>
        public Model modelAvatar
        {
            set { if (m_ModelAvatar)
                {
                    PhotonView pView = PhotonView.Get(this);
                    if (pView)
                    {
                        pView.ObservedComponents.Remove(m_ModelAvatar);
                    }
                }
                m_ModelAvatar = value;

                // Runs after the field is updated, so the type check sees the new avatar.
                SetupAiControl();
                if (m_ModelAvatar) {
                    PhotonView pView = PhotonView.Get(this);
                    if (pView)
                    {
                        pView.ObservedComponents.Add(m_ModelAvatar);
                    }
                }
                }
            get { return m_ModelAvatar; }
        }

        public ModelControllerView modelControllerView
        {
            set { m_ModelControllerView = value; }
            get { return m_ModelControllerView; }
        }

        public float nextModelDataUpdate { set { m_NextModelDataUpdate = value; } get { return m_NextModelDataUpdate; } }

        public bool isSpectator { set { m_IsSpectator = value; } get { return m_IsSpectator; } }

        /// <summary>
        /// Adapter for ApplicationManager.modelReset, subscribed in Start and removed in OnDestroy;
        /// the int payload is ignored.
        /// </summary>
        void OnResetEvent(int data)
        {
            OnReset();
        }

        /// <summary>
        /// Does nothing until more than 20 seconds have passed since the last reset. After that,
        /// and only while outside a room, it unloads all component bundles in flight state and
        /// unused model bundles in any state. Example: with resetTime 100, Time.time 115 gives 15
        /// and the call is skipped, while 125 gives 25 and it proceeds. A missing
        /// ApplicationManager throws, and the exception is logged.
        /// </summary>
        public void UnloadUnusedAssets()
        {
            try
            {
                if (timeSinceReset > 20.0f)
                {
                    ApplicationManager app = ApplicationManager.instance;
                    LoadingManager loader = LoadingManager.instance;

                    if (app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                    {
                        if (MultiplayerConnector.inRoom == false)
                        {
                            loader.UnloadAllComponentBundles();
                        }
                    }

                    if (MultiplayerConnector.inRoom == false)
                    {
                        loader.UnloadUnusedModelBundles();
                    }
                    
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Order: the view refreshes network avatar visibility, the avatar resets, the view resets
        /// and the camera is told, then the transform is repositioned. If
        /// ApplicationManager.instance is null, the exception comes at the repositioning step after
        /// every notification has run, and it is logged.
        /// </summary>
        void OnReset()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;

                if (modelControllerView)
                {
                    modelControllerView.UpdateNetworkAvatarVisibility();
                }

                if(modelAvatar)
                {
                    modelAvatar.OnReset();
                }
                if (modelControllerView)
                {
                    modelControllerView.OnReset();
                }

                CameraManager camMgr = CameraManager.instance;
                if (camMgr)
                {
                    camMgr.OnModelReset(true);
                }

                Model model = modelAvatar;
                if (model)
                {
                    // Plane physics keeps its pose. Every other physics type is placed 5 units
                    // above the start position with identity rotation; for example, a
                    // modelStartPosition of (10, 0, 3) gives (10, 5, 3).
                    if (model.referenceModelSetupData.physicsType != Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
                    {
                        transform.position = app.modelStartPosition + (Vector3.up * 5);
                        transform.rotation = Quaternion.identity;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Entering FLIGHT resets the automatic frame rate and reapplies the hue preset, and
        /// entering WORKBENCH stops child sound emitters. The avatar and view are notified
        /// afterwards, in that order.
        /// </summary>
        private void OnEnterState(int state)
        {
            try
            {
                Model.ModelStates modelState = (Model.ModelStates)state;
                switch (modelState)
                {
                    case Model.ModelStates.MODEL_STATE_FLIGHT:
                        {
                            AutomaticTargetFrameRate autoFrameRate = AutomaticTargetFrameRate.instance;
                            if (autoFrameRate)
                            {
                                autoFrameRate.Reset();
                            }

                            ModelHue modelHue = this.GetComponent<ModelHue>();
                            modelHue.ApplyPreset();
                        }
                        break;
                    case Model.ModelStates.MODEL_STATE_WORKBENCH:
                        {
                            // GetComponentsInChildren without an argument skips inactive objects,
                            // so emitters on disabled children keep their state.
                            WeldetroSoundEmitter[] emitters = this.GetComponentsInChildren<WeldetroSoundEmitter>();
                            foreach(WeldetroSoundEmitter emitter in emitters)
                            {
                                emitter.Stop();
                            }
                        }
                        break;
                }


                if (modelAvatar)
                {
                    modelAvatar.OnEnterModelState(modelState);
                }

                if (modelControllerView)
                {
                    modelControllerView.OnEnterModelState(modelState);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Leaving FLIGHT resets the frame rate and stops child emitters, so moving from flight to
        /// workbench stops emitters both here and again in OnEnterState.
        /// </summary>
        private void OnLeaveState(int state)
        {
            try
            {
                Model.ModelStates modelState = (Model.ModelStates)state;
                switch (modelState)
                {
                    case Model.ModelStates.MODEL_STATE_FLIGHT:
                        {
                            AutomaticTargetFrameRate autoFrameRate = AutomaticTargetFrameRate.instance;
                            if (autoFrameRate)
                            {
                                autoFrameRate.Reset();
                            }

                            WeldetroSoundEmitter[] emitters = this.GetComponentsInChildren<WeldetroSoundEmitter>();
                            foreach (WeldetroSoundEmitter emitter in emitters)
                            {
                                emitter.Stop();
                            }
                        }
                        break;
                    case Model.ModelStates.MODEL_STATE_WORKBENCH:
                        break;
                }


                if (modelAvatar)
                {
                    modelAvatar.OnLeaveModelState(modelState);
                }

                if (modelControllerView)
                {
                    modelControllerView.OnLeaveModelState(modelState);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// NORMAL resets the frame rate, RESET stamps resetTime, and CRASH adds one to the
        /// StatsManager crash count. If StatsManager.instance is null, the exception is logged and
        /// the avatar and view are not notified.
        /// </summary>
        private void OnEnterFlightState(Model.ModelFlightStates state)
        {
            try
            {
                Model.ModelFlightStates flightState = state;
                switch (flightState)
                {
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                        {
                            AutomaticTargetFrameRate autoFrameRate = AutomaticTargetFrameRate.instance;
                            if (autoFrameRate)
                            {
                                autoFrameRate.Reset();
                            }
                        }
                        break;
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_RESET:
                        {
                            // The stamp that timeSinceReset and UnloadUnusedAssets measure from.
                            resetTime = UnityEngine.Time.time;
                        }
                        break;
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH:
                        {
                            StatsManager stats = StatsManager.instance;
                            stats.numCrashes++;
                        }
                        break;
                }

                if (modelAvatar)
                {
                    modelAvatar.OnEnterFlightState(state);
                }

                if (modelControllerView)
                {
                    modelControllerView.OnEnterFlightState(state);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Only leaving RESET does local work, another frame rate reset, before the avatar and view
        /// are notified.
        /// </summary>
        private void OnLeaveFlightState(Model.ModelFlightStates state)
        {
            try
            {
                Model.ModelFlightStates flightState = state;
                switch (flightState)
                {
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL: break;
                    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_RESET:
                        {
                            AutomaticTargetFrameRate autoFrameRate = AutomaticTargetFrameRate.instance;
                            if (autoFrameRate)
                            {
                                autoFrameRate.Reset();
                            }

                        }
                        break;
                }

                if (modelAvatar)
                {
                    modelAvatar.OnLeaveFlightState(state);
                }

                if (modelControllerView)
                {
                    modelControllerView.OnLeaveFlightState(state);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public bool isAiPlayer { set { m_IsAiPlayer = value; } get { return m_IsAiPlayer; } }
        public bool isNetworkPlayer { set { m_IsNetworkPlayer = value; } get { return m_IsNetworkPlayer; } }

        public int tailRotorHashName { set { m_TailRotorHashName = value; } get { return m_TailRotorHashName; } }
        public int mainRotorHashName { set { m_MainRotorHashName = value; } get { return m_MainRotorHashName; } }

        public bool isVisible { set { m_IsVisible = value; } get { return m_IsVisible; } }


        /// <summary>
        /// Runs only outside a room. It pulls the reference id and component data from
        /// ApplicationManager, reparses them when non-empty, and disables the cached photonView.
        /// Without an ApplicationManager, the componentData already held is parsed again.
        /// </summary>
        void UpdateGetComponentData()
        {
            if (PhotonNetwork.inRoom == false)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    modelReferenceId = app.modelReferenceId;
                    componentData = app.componentData;
                }
                if (componentData.Length > 0)
                {
                    m_ModelData = JsonUtility.FromJson<weldetro.json.model_data>(componentData);
                }
                if (photonView)
                {
                    photonView.enabled = false;
                }
            }

        }
        /// <summary>
        /// Runs only for the owner with syncing enabled. Component data comes from the application,
        /// but the reference id comes from the avatar, whereas UpdateGetComponentData and
        /// UpdateSinglePlayer take it from the application.
        /// </summary>
        void UpdateSyncApplicationData()
        {
            if (m_SyncApplicationData)
            {
                if (photonView && photonView.isMine)
                {
                    ApplicationManager app = ApplicationManager.instance;
                    if (app)
                    {
                        componentData = app.componentData;
                    }

                    if (modelAvatar)
                    {
                        modelReferenceId = modelAvatar.modelReferenceId;
                    }

                    if (componentData.Length > 0)
                    {
                        m_ModelData = JsonUtility.FromJson<weldetro.json.model_data>(componentData);
                    }
                }
            }
        }

        void UpdateRacerName()
        {
			// Looks up RacerName on this root object on every call, not on m_PlayerNameObject.
			RacerName rc = base.gameObject.GetComponent<RacerName>();
            if (rc)
            {
                rc.playerName = m_PlayerName;
            }
        }
        /// <summary>
        /// Writes this root's world pose into the application's avatar entry on every workbench
        /// update, for owned and remote copies alike, whenever modelDataId is non-zero.
        /// </summary>
        void UpdateExternalAvatarTransform()
        {
            if (modelDataId != 0)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    app.SetModelAvatarTransform(modelDataId, gameObject.transform.position, gameObject.transform.rotation);
                }
            }
        }

        /// <summary>
        /// Only copies not owned locally push their componentData into the application's avatar
        /// entry; the owner instead pulls its data from the application in
        /// UpdateSyncApplicationData.
        /// </summary>
        void UpdateExternalAvatarComponentData()
        {
            if (modelDataId != 0)
            {
                PhotonView pView = PhotonView.Get(this);
                if (pView && pView.isMine == false)
                {
                    ApplicationManager app = ApplicationManager.instance;
                    if (app)
                    {
                        app.SetModelAvatarData(modelDataId, componentData);
                    }
                }
            }
        }

        /// <summary>
        /// The data push runs before the sync and the offline pull, so SetModelAvatarData receives
        /// the componentData held before this call's pulls.
        /// </summary>
        void UpdateWorkbench()
        {
            UpdateRacerName();
            UpdateExternalAvatarTransform();
            UpdateExternalAvatarComponentData();
            UpdateSyncApplicationData();
            UpdateGetComponentData();
        }

        /// <summary>
        /// Samples the main rotor and eases windMain toward rpm × value × strength, using
        /// Time.smoothDeltaTime as the step fraction, then clamps the result to 0..1. Example: rpm
        /// 5, value 0.5 and strength 0.1 give a target of 0.25; from 0.2 with a step of 0.02,
        /// windMain becomes 0.2 + 0.05 × 0.02 = 0.201. A target of 100 from 0.2 with a step of
        /// 0.016 gives about 1.8, which clamps to 1.
        /// </summary>
        void UpdateRotorWind()
        {
            if (m_RotorWindZone)
            {
                // Position and radius are read before windMain is updated, but the shader
                // amplitude below uses the updated windMain.
                Vector3 pos = m_RotorWindZone.transform.position;

                float radius = m_RotorWindZone.radius;
                float totalWindV = 0.0f;

                ApplicationManager app = ApplicationManager.instance;
                if (app && modelAvatar)
                {
                    modelAvatar.UpdateComponentData(m_MainRotorHashName, ref m_RotorComponentData);
                    totalWindV = m_RotorComponentData.rpm * m_RotorComponentData.value * m_MainRotorWindStrength;
                    float windMain = m_RotorWindZone.windMain + (totalWindV - m_RotorWindZone.windMain) * Time.smoothDeltaTime;
                    windMain = Mathf.Clamp(windMain, 0.0f, 1.0f);
                    m_RotorWindZone.windMain = windMain;
                }

                if (volumeGrassRenderers != null)
                {
                    foreach (Renderer renderer in volumeGrassRenderers)
                    {
                        // sharedMaterial is edited without instancing, so every renderer using
                        // that material sees the change. The affector packs the wind zone's
                        // position into xyz and its radius into w.
                        renderer.sharedMaterial.SetVector("_wind_affector", new Vector4(pos.x, pos.y, pos.z, radius));
                        renderer.sharedMaterial.SetFloat("_wind_amp_affector", m_RotorWindZone.windMain);
                    }
                }
            }
        }
        /// <summary>
        /// Sync, then offline pull, then wind. Unlike the workbench path, it updates neither the
        /// name tag nor the external avatar.
        /// </summary>
        void UpdateFlight()
        {
            UpdateSyncApplicationData();
            UpdateGetComponentData();
            UpdateRotorWind();
        }

        /// <summary>
        /// Updates the name on this root's RacerName, runs the owner sync (taking the reference id
        /// from the application), runs the offline pull, and disables the PhotonView when offline.
        /// It then sets windMain directly, with no easing or clamp, at a 0.001 scale: rpm 2000,
        /// value 0.5 and strength 0.1 give 100 × 0.001 = 0.1.
        /// </summary>
        void UpdateSinglePlayer()
        {
			RacerName rc = base.gameObject.GetComponent<RacerName>();
            if (rc)
            {
                rc.playerName = m_PlayerName;
            }
            if (m_SyncApplicationData)
            {
                PhotonView pView = PhotonView.Get(this);
                if (pView && pView.isMine)
                {
                    ApplicationManager app = ApplicationManager.instance;
                    if (app)
                    {
                        modelReferenceId = app.modelReferenceId;
                        componentData = app.componentData;
                    }

                    if (componentData.Length > 0)
                    {
                        m_ModelData = JsonUtility.FromJson<weldetro.json.model_data>(componentData);
                    }
                }
            }

            if (PhotonNetwork.inRoom == false)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    modelReferenceId = app.modelReferenceId;
                    componentData = app.componentData;
                }
                if (componentData.Length > 0)
                {
                    m_ModelData = JsonUtility.FromJson<weldetro.json.model_data>(componentData);
                }
            }

            if (PhotonNetwork.inRoom == false)
            {
                PhotonView pView = PhotonView.Get(this);
                if(pView)
                {
                    pView.enabled = false;
                }
            }

            if (m_RotorWindZone)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app && modelAvatar)
                {
                    WeldetroComponentData data = new WeldetroComponentData();
                    modelAvatar.UpdateComponentData(m_MainRotorHashName, ref data);
                    m_RotorWindZone.windMain = data.rpm * data.value * m_MainRotorWindStrength * 0.001f;
                }
            }
        }

        /// <summary>
        /// Like UpdateSinglePlayer, except that the name goes to m_PlayerNameObject's RacerName and
        /// remote copies with a non-zero modelDataId first push their componentData to the
        /// application. The wind formula uses the same 0.001 scale without clamping.
        /// </summary>
        void UpdateMultiPlayer()
        {
			if (m_PlayerNameObject) {
				RacerName rc = m_PlayerNameObject.GetComponent<RacerName>();
				if (rc) {
					rc.playerName = m_PlayerName;
				}
			}

            if (modelDataId != 0)
            {
                PhotonView pView = PhotonView.Get(this);
                if (pView && pView.isMine == false)
                {
                    ApplicationManager app = ApplicationManager.instance;
					if(app)
					{
						app.SetModelAvatarData(modelDataId, componentData);
					}
                }
            }

            if (m_SyncApplicationData)
            {
                PhotonView pView = PhotonView.Get(this);
                if (pView && pView.isMine)
                {
                    ApplicationManager app = ApplicationManager.instance;
                    if (app)
                    {
                        modelReferenceId = app.modelReferenceId;
                        componentData = app.componentData;
                    }

                    if (componentData.Length > 0)
                    {
                        m_ModelData = JsonUtility.FromJson<weldetro.json.model_data>(componentData);
                    }
                }
            }

            if (PhotonNetwork.inRoom == false)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    modelReferenceId = app.modelReferenceId;
                    componentData = app.componentData;
                }
                if (componentData.Length > 0)
                {
                    m_ModelData = JsonUtility.FromJson<weldetro.json.model_data>(componentData);
                }


                PhotonView pView = PhotonView.Get(this);
                if (pView)
                {
                    pView.enabled = false;
                }
            }

            if (m_RotorWindZone)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app && modelAvatar)
                {
                    WeldetroComponentData data = new WeldetroComponentData();
                    modelAvatar.UpdateComponentData(m_MainRotorHashName, ref data);
                    m_RotorWindZone.windMain = data.rpm * data.value * m_MainRotorWindStrength *0.001f;
                }
            }
        }

        /// <summary>
        /// Runs on every ApplicationManager.sceneLoaded after Awake subscribes. It copies the
        /// player name, disables interpolation for the owned copy in a room or always when offline,
        /// rescans grass, notifies the avatar with the build index and reapplies quality.
        /// Exceptions are reported through Debug.Log with the message only, so no stack trace is
        /// logged.
        /// </summary>
        public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                if(app)
                {
                    this.playerName = app.playerName;
                }

                // Tests PhotonNetwork.room for null, while other methods test inRoom or
                // MultiplayerConnector.inRoom.
                if (PhotonNetwork.room != null) // multiplayer
                {
                    PhotonView pView = PhotonView.Get(this);
                    if (pView && pView.isMine)
                    {
                        ObjectInterpolation objInterp = base.gameObject.GetComponent<ObjectInterpolation>();
						if (objInterp)
						{
							objInterp.enabled = false;
						}
                    }
                }
                else // single player
                {
                    ObjectInterpolation objInterp = base.gameObject.GetComponent<ObjectInterpolation>();
					if(objInterp)
					{
						objInterp.enabled = false;
					}
                }

                // FindObjectsOfType returns only active objects, and an empty array when there are
                // none, which yields a zero-length renderer array. A VolumeGrass without a
                // Renderer leaves a null entry at its index.
                volumeGrass = FindObjectsOfType<VolumeGrass>();
                if(volumeGrass != null)
                {
                    volumeGrassRenderers = new Renderer[volumeGrass.Length];
                    for (int i = 0; i < volumeGrass.Length; i++)
                    {
                        VolumeGrass vg = volumeGrass[i];
                        Renderer renderer = vg.GetComponent<Renderer>();
                        volumeGrassRenderers[i] = renderer;
                    }
                }
               
	            if (modelAvatar) {
	                modelAvatar.TriggerLevelWasLoaded(scene.buildIndex);
	            }

                SetupQuality();


            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

		/// <summary>
		/// In a room, it shows the name tag and disables interpolation for the owner. Outside a
		/// room, it always disables interpolation and hides the tag. It then runs the
		/// state-specific data update, and only after that updates the view and the avatar, so both
		/// see this call's data.
		/// </summary>
		public void UpdateModelController()
		{
            ApplicationManager app = ApplicationManager.instance;
            if (MultiplayerConnector.inRoom)
            {
                if (m_PlayerNameObject)
                {
                    if (!m_PlayerNameObject.activeSelf)
                    {
                        m_PlayerNameObject.SetActive(true);
                    }
                }

                if (photonView == null)
                {
                    photonView = PhotonView.Get(this);
                }
                if (photonView && photonView.isMine)
                {

                    if (objectInterpolation == null)
                    {
                        objectInterpolation = base.gameObject.GetComponent<ObjectInterpolation>();
                    }
                    if (objectInterpolation)
                    {
                        objectInterpolation.enabled = false;
                    }
                }
            }
            else
            {
                if (objectInterpolation == null)
                {
                    objectInterpolation = base.gameObject.GetComponent<ObjectInterpolation>();
                }
                if (objectInterpolation)
                {
                    objectInterpolation.enabled = false;
                }

                if (m_PlayerNameObject)
                {
					if(m_PlayerNameObject.activeSelf)
					{
						m_PlayerNameObject.SetActive(false);
					}
                }
            }

            // With no ApplicationManager, it falls back to the workbench path. Any state other
            // than WORK_BENCH, including NONE, takes the flight path.
            if (app)
            {
                if (app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    UpdateWorkbench();
                }
                else
                {
                    UpdateFlight();
                }
            }
            else
            {
                UpdateWorkbench();
            }

            if (modelControllerView)
            {
                modelControllerView.UpdateView();
            }
            if (modelAvatar)
            {
                modelAvatar.UpdateModel();
            }
		}

        public void SetComponentTransform(WeldetroObjectTransform componentData)
        {
        }

        /// <summary>
        /// m_IsAiPlayer is read here, so it must already be set on the prefab or in the inspector;
        /// setting isAiPlayer later does not affect persistence. Only unparented, non-AI roots
        /// survive scene loads.
        /// </summary>
        void Awake()
        {
            try
            {
                if (!m_IsAiPlayer && transform.parent == null)
                {
                    PRIBETRO.FBGameObjectUtil.DontDestroyOnLoad(this.gameObject);
                }

                ApplicationManager.sceneLoaded += this.SceneWasLoaded;

                ModelController.modelControllers.Add(this);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void OnDestroy()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    app.DestroyModelAvatar(this.modelDataId);
                }

                // Removing a handler that was never added is a no-op for C# events, so this is
                // harmless even if Start never ran.
                ApplicationManager.modelReset -= OnResetEvent;
                ApplicationManager.sceneLoaded -= this.SceneWasLoaded;

                ModelController.modelControllers.Remove(this);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The only per-frame Unity message in this class. It forwards the avatar's late update
        /// once UpdateModelController has run for the frame.
        /// </summary>
        void LateUpdate()
		{
			if(modelAvatar)
			{
				modelAvatar.UpdateModelLate();
			}
		}

		public void FixedUpdateModelController()
		{
			if(modelAvatar)
			{
				modelAvatar.UpdateModelFixed();
			}
		}

		System.Collections.IEnumerator UpdateGameObjects()
		{
			ApplicationManager app = ApplicationManager.instance;
			while (true)
			{
				yield return new WaitForFixedUpdate();
			}
		}

		// Use this for initialization
		void Start()
		{
            // Caches the Model child and the WindZone if they are unassigned, hides the name tag
            // and subscribes to modelReset. Because the subscription happens here, a reset
            // broadcast between Awake and Start is not received.
            try
            {
                ApplicationManager app = ApplicationManager.instance;

                

                if (modelGameObject == null)
                {
                    modelGameObject = Util.GetChildByName(this.gameObject, "Model");
                }

                if (m_RotorWindZone == null)
                {
                    GameObject go = Util.FindChildByName(this.gameObject, "WindZone");
                    if (go)
                    {
                        m_RotorWindZone = go.GetComponent<WindZone>();
                    }
                }

                if (m_PlayerNameObject)
                {
                    m_PlayerNameObject.SetActive(false);
                }


                ApplicationManager.modelReset += OnResetEvent;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
		}

		/// <summary>
		/// Reads a material script line by line, with whitespace collapsed and trimmed. An import
		/// line recurses into the named file under Assets/Resources, with quotes removed, and then
		/// continues through the same checks. The method alternates between finding a material and
		/// finding its texture, and assigns each pair to renderers under this object.
		/// </summary>
		void getModelTextures(String materialFile)
        {
            Debug.Log("Loading material file: " + materialFile);

            string materialName = "findMaterial";
            string currentMaterialName = String.Empty;
            string currentTextureName = String.Empty;
            char[] spaceseparator = new char[] { ' ', '\t' };
            char[] textureseparator = new char[] { '/', '.' };

            // ReadAllLines throws on a missing file, and with no try block here the exception
            // reaches the caller.
            string[] lines = fm.ReadAllLines(materialFile);

            foreach (string line in lines)
            {
                String correctline = Regex.Replace(line, @"\s+", " ");
                correctline = correctline.Trim();

                //check for import
                if (correctline.IndexOf("import * from ") > -1)
                {
                    correctline = correctline.Replace("import * from ", String.Empty);
                    correctline = correctline.Replace("\"", String.Empty);
                    getModelTextures("Assets/Resources/" + correctline);
                }

                if (materialName == "findMaterial")
                {
                    if (correctline.IndexOf("material ") > -1)
                    {
                        String[] words = correctline.Split(spaceseparator);

                        // Example: "material Body" splits into ["material", "Body"] and becomes
                        // "Body (Instance)", which is the name Unity gives to material copies
                        // returned by renderer.materials.
                        currentMaterialName = words[1]; //our material name will be the second word.
                        // A name ending in an underscore is ignored, and the search for a material
                        // continues.
                        if (currentMaterialName[currentMaterialName.Length - 1] != '_')
                        {
                            currentMaterialName = currentMaterialName + " (Instance)";
                            materialName = "findTexture";
                        }
                    }
                }
                else
                {
                    if (correctline.IndexOf("texture textures/") > -1)
                    {
                        // Example: "texture textures/wood.png" split on '/' and '.' gives
                        // ["texture textures", "wood", "png"], so the texture name is "wood".
                        String[] words = correctline.Split(textureseparator);

                        currentTextureName = words[1]; //our texture name will be the second word.

                        Debug.Log("Setting material " + currentMaterialName + " to have texture " + currentTextureName);

                        assignTexture(gameObject, currentMaterialName, currentTextureName);

                        materialName = "findMaterial";
                    }
                    else if (correctline.IndexOf("material ") > -1)
                    {
                        // Inside the texture search, a new material line replaces the name, taking
                        // the whole rest of the line and adding no "(Instance)" suffix.
                        currentMaterialName = correctline.Replace("material ", String.Empty).Trim();
                    }

                }
            }
        }

        /// <summary>
        /// Walks the hierarchy by child name through GameObject.Find, which searches active objects
        /// scene-wide and returns the first match, so a same-named object elsewhere can be the one
        /// edited. It returns true for any non-null parent, and the results of the recursive calls
        /// are ignored.
        /// </summary>
        bool assignTexture(GameObject parentGO, String materialName, String textureName)
        {
            if (!parentGO)
            {
                return false;
            }
            if (parentGO.transform.childCount == 0)
            {
                return true;
            }
            GameObject childGO;
            Renderer renderer;
            foreach (Transform child in parentGO.transform)
            {
                //try to find the object in the scene
                childGO = GameObject.Find(child.name);
                if (childGO) //object was found in the scene
                {
                    //try to get a render component from the object
                    renderer = childGO.GetComponent<Renderer>();

                    if (renderer) //renderer component was found
                    {
                        //go through all materials of the renderer
                        for (int i = 0, imax = renderer.materials.Length; i < imax; i++)
                        {
                            //if the material has the name we are looking for
                            if (renderer.materials[i].name == materialName)
                            {
                                //then set the texture we got from our file.
                                Debug.Log("Setting material " + materialName);

                                // Reading renderer.materials creates per-renderer copies.
                                // Resources.Load resolves the name relative to a Resources folder
                                // and returns null when nothing matches, which clears _MainTex;
                                // the texture is loaded again for each matching material.
                                renderer.materials[i].SetTexture("_MainTex", Resources.Load(textureName) as Texture);

                            }
                        }
                    }
                }

                //recursive check for children of the objects.
                assignTexture(GameObject.Find(child.name), materialName, textureName);

            }
            return true;
        }

		public void setPosition(WeldetroVec pos)
		{
			// Negates z, so an input of (1, 2, 3) is placed at (1, 2, -3).
			Vector3 vec = new Vector3(pos.x, pos.y, -pos.z);
			gameObject.transform.position = vec;
		}
		
		public void setRotation(WeldetroVec pos)
		{
			// Negating x and y while keeping z and w mirrors the rotation across the same plane as
			// setPosition. Multiplying on the right by -90° about X then applies that turn in the
			// object's local frame. An identity input produces a pure -90° rotation about X. The
			// components are not normalized, so the input must already be a unit quaternion.
			Quaternion qq = new Quaternion(-pos.x, -pos.y, pos.z, pos.w);
			Quaternion rot = new Quaternion ();
			rot.eulerAngles = new Vector3 (-90, 0, 0);
			Quaternion qd = qq * rot;

			gameObject.transform.rotation = qd;
		}

		/// <summary>
		/// Uses the same name-based traversal as assignTexture and enables every Renderer it finds
		/// through GameObject.Find.
		/// </summary>
		bool showAllChildren(GameObject parentGO)
        {
            if (!parentGO)
            {
                return false;
            }
            if (parentGO.transform.childCount == 0)
            {
                return true;
            }
            GameObject childGO;
            UnityEngine.Renderer renderer;
            foreach (Transform child in parentGO.transform)
            {
                //try to find the object in the scene
                childGO = GameObject.Find(child.name);
                if (childGO) //object was found in the scene
                {
                    //try to get a render component from the object
                    renderer = childGO.GetComponent<UnityEngine.Renderer>();

                    if (renderer) //renderer component was found
                    {
                        renderer.enabled = true;
                    }
                }

                //recursive check for children of the objects.
                showAllChildren(GameObject.Find(child.name));

            }
            return true;
        }

		/// <summary>
		/// isVisible is updated first, and IsReady reads it. With an avatar cached, the avatar's
		/// GameObject is activated or deactivated. Without one, the first child of Model is cached,
		/// through the setter when showing and directly into the field when hiding, and its active
		/// state is not changed in this call.
		/// </summary>
		public void SetVisible(bool bIsVisible)
		{
            isVisible = bIsVisible;

            if (bIsVisible)
            {
                if (modelAvatar)
                {
                    if (modelAvatar.gameObject.activeSelf == false)
                    {
                        modelAvatar.gameObject.SetActive(true);
                    }
                }
                else
                {
                    GameObject modelGo = Util.FindChildByName(gameObject, "Model");
                    if (modelGo)
                    {
                        List<GameObject> children = Util.GetChildren(modelGo);
                        if (children.Count > 0)
                        {
                            modelAvatar = children[0].GetComponent<Model>();
                            Debug.Log("Warning: cache model avatar in ModelController.SetVisibile");
                        }
                    }
                }
            }
            else
            {
                if (modelAvatar)
                {
                    if (modelAvatar.gameObject.activeSelf == true)
                    {
                        modelAvatar.gameObject.SetActive(false);
                    }
                }
                else
                {
                    GameObject modelGo = Util.FindChildByName(gameObject, "Model");
                    if (modelGo)
                    {
                        List<GameObject> children = Util.GetChildren(modelGo);
                        if (children.Count > 0)
                        {
                            m_ModelAvatar = children[0].GetComponent<Model>();
                            Debug.Log("Warning: cache model avatar in ModelController.SetVisibile");
                        }
                    }
                }
            }
		}

		void OnCollisionEnter(Collision collision)
		{
		}

		/// <summary>
		/// Colliders tagged Rocket send a triggerCrash plugin event through ApplicationManager;
		/// other tags are ignored.
		/// </summary>
		void OnTriggerEnter(Collider other)
		{
			if(other.tag == "Rocket")
			{
				ApplicationManager app = ApplicationManager.instance;
				app.SendPluginEvent("triggerCrash", new PluginEvent());
			}
		}

		/// <summary>
		/// Forwards the change to each Model on the objects that Util.GetChildren returns for the
		/// Model child, not only to the cached avatar.
		/// </summary>
		public void OnComponentChange(json.component_data componentData)
		{
            GameObject modelGo = Util.GetChildByName(this.gameObject, "Model");
            if (modelGo)
            {
                List<GameObject> children = Util.GetChildren(modelGo);
                foreach (GameObject child in children)
                {
                    Model m = child.GetComponent<Model>();
                    if (m)
                    {
                        m.OnComponentChange(componentData);
                    }
                }
            }
		}

		/// <summary>
		/// Reads the flight or workbench sub-state that matches the current model state. Any other
		/// model state reports false.
		/// </summary>
		public bool IsResetting()
		{
			if(modelState == Model.ModelStates.MODEL_STATE_FLIGHT)
			{
				return (modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_RESET);
			}
            else if(modelState == Model.ModelStates.MODEL_STATE_WORKBENCH)
            {
                return (modelWorkbenchState == Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_RESET);
            }

			return false;
		}

		/// <summary>
		/// Plane physics is always ready. Flight needs the application in flight, visibility, no
		/// reset, both FSMs changed more than one second ago, and NORMAL or CRASH. Workbench needs
		/// the application in the workbench, visibility, the model FSM changed more than one second
		/// ago, the workbench FSM more than three seconds ago, and NORMAL. Playback, any other
		/// state, a missing avatar and a caught exception all return true. Example: model state set
		/// at t=10 and workbench state at t=10.5 means ready only after t=13.5.
		/// </summary>
		public bool IsReady()
		{
			try
			{
				Model model = this.modelAvatar;
                if(model)
                {
                    if (model.referenceModelSetupData && model.referenceModelSetupData.physicsType == Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
                    {
                        return true;
                    }

                    switch (modelState)
                    {
                        case Model.ModelStates.MODEL_STATE_FLIGHT:
                        {
                            if (ApplicationManager.instance.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
		                    {
			                    return false;
		                    }
		                    if (isVisible == false)
		                    {
			                    return false;
		                    }
		                    if (IsResetting())
		                    {
			                    return false;
		                    }

		                    if (modelFSM.timeSinceStateChange > 1.0 && flightFSM.timeSinceStateChange > 1.0)
		                    {
			                    if (modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH)
			                    {
				                    return true;
			                    }
			                    else if (modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
			                    {
				                    return true;
			                    }
		                    }
		                    return false;
                        }
                        case Model.ModelStates.MODEL_STATE_WORKBENCH:
                        {
                            if (ApplicationManager.instance.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                            {
                                return false;
                            }
                            if (isVisible == false)
                            {
                                return false;
                            }
                            if (modelFSM.timeSinceStateChange > 1.0 && workbenchFSM.timeSinceStateChange > 3.0)
                            {
                                if (modelWorkbenchState == Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL)
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                        case Model.ModelStates.MODEL_STATE_PLAYBACK:
                        {
                            return true;
                        }
                    }
		        }
			}
			catch(System.Exception ex)
			{
				Debug.LogException(ex);
			}
			return true;
		}

        public void SetupQuality()
        {
            if (modelAvatar)
            {
                modelAvatar.SetupQuality();
            }
        }

        /// <summary>
        /// True when this is the application's active controller or the owner of the cached
        /// photonView. Without an ApplicationManager it returns false, even for an owner.
        /// </summary>
        public bool IsMine()
        {
            ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
                return (app.modelController == this) || (photonView && photonView.isMine);
            }
			return false;
		}

        /// <summary>
        /// Inspector button that recomputes the rotor hashes and fills the Model and WindZone
        /// references the same way Start does, without subscribing to any events.
        /// </summary>
        [Sirenix.OdinInspector.Button()]
        public void Setup()
        {
            m_MainRotorHashName = Util.hashInt("MainRotor");
            m_TailRotorHashName = Util.hashInt("TailRotor");


            if (modelGameObject == null)
            {
                modelGameObject = Util.GetChildByName(this.gameObject, "Model");
            }
            if (m_RotorWindZone == null)
            {
                GameObject go = Util.FindChildByName(this.gameObject, "WindZone");
                if (go)
                {
                    m_RotorWindZone = go.GetComponent<WindZone>();
                }
            }
        }

    }
}
