/*
 * Holds a simulated model's part references, settings and per-part JSON data in a Unity behaviour
 * that also runs in the editor, and keeps copies of the model in step over Photon. A player calls
 * RequestModelSetup. The owner's OnEvent answers with every entry of
 * m_ModelComponentDataByReference, stamped with its view id. Receivers pass only the entries
 * carrying their own view id to ChangeComponentNetwork. Rotor and muffler state travels either
 * through OnPhotonSerializeView, which also carries wheels, or as JSON built by WriteNetworkData
 * in PostModelData and read back by ReadNetworkData. Two lookup helpers turn the name/value rows
 * of configured_model_data into Properties or value lists.
 */
using System;
using System.Collections.Generic;
using weldetro.json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace weldetro
{
    [ExecuteInEditMode]
    public partial class Model : MonoBehaviour
    {
        /// <summary>
        /// isAiPlayer reads this reference and yields false while it is unassigned.
        /// </summary>
        [ShowInInspector]
        ModelController m_ModelController;

        [SerializeField] private ModelType m_ModelType = ModelType.E_MODEL_TYPE_HELICOPTER;
        [HeaderAttribute("Components")]
        [SerializeField] private CanopyComponent m_Canopy;
        [SerializeField] private List<TruckCab> m_Cabs = new List<TruckCab>();
        [SerializeField] private List<TruckTray> m_Trays = new List<TruckTray>();
        [SerializeField] private BodyShell[] m_BodyParts;
        [SerializeField] private Fuselage[] m_Fuselages;
        [SerializeField] private GroundLightComponent m_GroundLight;
        [SerializeField] private EngineComponent[] m_Engines;
        [SerializeField] private DefaultModelComponent[] m_Batteries;
        [SerializeField] private DefaultModelComponent[] m_Servos;
        [SerializeField] private DefaultModelComponent[] m_ServoHorns;

        [SerializeField] private DefaultModelComponent[] m_Components;


        [SerializeField] private RotorComponent[] m_Rotors;
        [SerializeField] private MufflerComponent[] m_Mufflers;
        [SerializeField] private GlowRopeComponent[] m_GlowRopes;
        [SerializeField] private PitchGaugeComponent[] m_PitchGaugeComponents;
        [SerializeField] private MultiRotorCtrl m_MultiRotorCtrl;
        [SerializeField] private FourWheeledVehicle m_FourWheeledVehicle;
        [SerializeField] private ModelComponentWeapon[] m_Weapons;
        [SerializeField] private ModelWheel[] m_Wheels;

        /// <summary>
        /// Held apart from m_Rotors and set or read only through mainRotor, so it need not be one
        /// of that array's entries.
        /// </summary>
        [SerializeField] private RotorComponent m_MainRotor;
        [SerializeField] private WeldetroPhysicsMaterial m_PhysicsMaterial;

        /// <summary>
        /// Both maps are keyed by int and shown through Odin's ShowInInspector; the public
        /// modelComponents property exposes and can replace the first.
        /// </summary>
        [ShowInInspector]
        private Dictionary<int, ModelComponent> m_ModelComponents = new Dictionary<int, ModelComponent>();
        [ShowInInspector]
        private Dictionary<int, ModelComponent> m_ModelComponentsByReference = new Dictionary<int, ModelComponent>();
        [HeaderAttribute("Debug")]
        [SerializeField] private bool m_EnableComponentChanage = true;
        [HeaderAttribute("Properties")]
        [SerializeField] private bool m_EnableMovingParts = true;
        [SerializeField] private string m_CanopyReference = "Canopy";


        [SerializeField] private bool m_hasMovableSkids = true;
        [SerializeField] private bool m_IsCanopyVisible = true;

        [SerializeField] private string m_Label = String.Empty;
        [SerializeField] private string m_ResourceName = String.Empty;
        [SerializeField] private string m_NodeFileName = String.Empty;

        [SerializeField] private List<string> m_RotorNames = new List<string>();
        [SerializeField] private List<string> m_PitchGaugeReferences = new List<string>();
        [SerializeField] private List<GameObject> m_CombinedRotorMeshes = new List<GameObject>();

        [SerializeField] private ModelBuoyancy m_ModelBouyancy = new ModelBuoyancy();

        [ShowInInspector]
        private List<ModelObjectData> m_TransformationData = new List<ModelObjectData>();
        /// <summary>
        /// Starts true, so transformation data counts as stale until something clears the flag.
        /// </summary>
        [SerializeField] private bool m_IsTransformationDataDirty = true;
        [SerializeField] private int currentTransform = 0;

        [SerializeField] private int m_ModelId = 0;
        [SerializeField] private int m_ModelNameHash = 0;
        [SerializeField] private int m_CurrentLOD = 0;
        [SerializeField] private float m_NextModelDataUpdate = 0;

        [SerializeField] private Dictionary<int, WeldetroComponentData> m_ComponentDataById = new Dictionary<int, WeldetroComponentData>();
        [SerializeField] private Dictionary<int, List<WeldetroComponentData>> m_ComponentDataByClass = new Dictionary<int, List<WeldetroComponentData>>();
        [SerializeField] private string[] m_SelectionExclusion;

        [SerializeField] private ModelObjectData[] m_ModelObjectData;
        [SerializeField] private WeldetroCollider[] m_Colliders;
        [SerializeField] private GameObject[] m_CombinedModelObjects;
        [SerializeField] private GameObject[] m_CombinedShadowObjects;
        [SerializeField] private GameObject[] m_CombinedRotorObjects;

        /// <summary>
        /// Starts unassigned and is public only for reading, so outside code cannot change the
        /// quality through lodLevel.
        /// </summary>
        [SerializeField]
        private ELodQuality m_LodLevel = Model.ELodQuality.E_LOD_QUALITY_UNASSIGNED;
        public ELodQuality lodLevel => m_LodLevel;

        [SerializeField] private WeldetroLOD m_LOD;
        public WeldetroLOD lod { get => m_LOD; set => m_LOD = value; }

        [ShowInInspector]
        private List<WeldetroLOD> m_WeldetroLODs = new List<WeldetroLOD>();
        [ShowInInspector]
        private int m_WeldetroLODIndex = 0;

        [SerializeField] private GameObject m_CombinedMesh;
        [SerializeField] private GameObject m_ShadowCaster;
        [SerializeField] private Material m_SharedRotorMaterial;

        public int currentLOD
        {
            get => m_CurrentLOD;
            set => m_CurrentLOD = value;
        }

        public Dictionary<int, List<WeldetroComponentData>> componentDataByClass
        {
            get => m_ComponentDataByClass;
            set => m_ComponentDataByClass = value;
        }

        public EngineComponent[] engines
        {
            get => m_Engines;
            set => m_Engines = value;
        }

        [SerializeField]
        bool m_IsUpdatingTransformations = false;
        public bool isUpdatingTransformations
        {
            get => m_IsUpdatingTransformations;
            set => m_IsUpdatingTransformations = value;
        }

        [SerializeField] private bool m_CombinedMeshVisible;
        public bool combinedMeshVisible => m_CombinedMeshVisible;

        public GameObject[] combinedModelObjects
        {
            get => m_CombinedModelObjects;
            set => m_CombinedModelObjects = value;
        }

        /// <summary>
        /// Backed by m_ModelComponentDataByReference, declared further down; assigning here swaps
        /// the whole map that GetComponentData and ChangeComponent use.
        /// </summary>
        public Dictionary<int, json.component_data> modelComponentDataByReference
        {
            get => m_ModelComponentDataByReference;

            set => m_ModelComponentDataByReference = value;
        }

        public GameObject combinedMesh { get => m_CombinedMesh; set => m_CombinedMesh = value; }

        public Material sharedRotorMaterial { get => m_SharedRotorMaterial; set => m_SharedRotorMaterial = value; }

        public LayerMask rotorCollisionMask { get => m_RotorCollisionMask; set => m_RotorCollisionMask = value; }

        public RotorComponent[] rotors
        {
            get => m_Rotors;
            set => m_Rotors = value;
        }

        public MufflerComponent[] mufflers
        {
            get => m_Mufflers;
            set => m_Mufflers = value;
        }

        public bool enableRotorCollision { get => m_EnableRotorCollision; set => m_EnableRotorCollision = value; }

        public bool useMufflerExitOverride { get => m_UseMufflerExitOverride; set => m_UseMufflerExitOverride = value; }

        public bool hasMovableSkids { get => m_hasMovableSkids; set => m_hasMovableSkids = value; }

        [SerializeField] private bool m_HasFlybar = false;
        [SerializeField]
        private bool m_UseMufflerExitOverride = false;
        [SerializeField] private bool m_EnableRotorCollision;

        [SerializeField] private bool m_isNitro;
        /// <summary>
        /// Reference set-up data wins whenever it is assigned, by Unity's object truth test, so a
        /// destroyed asset counts as absent. The setter writes only the local flag, which stays
        /// hidden until the reference is cleared.
        /// </summary>
        public bool isNitro
        {
            get
            {
                if (m_ReferenceModelSetupData)
                {
                    return m_ReferenceModelSetupData.isNitro;
                }

                return m_isNitro;
            }

            set => m_isNitro = value;
        }

        [SerializeField] private bool m_isScale;
        public bool isScale
        {
            get => m_isScale;
            set => m_isScale = value;
        }

        [SerializeField]
        private bool m_ShowCollisionObjects;

        [SerializeField]
        private bool m_ShowConstraintObjects;
        [SerializeField]
        private bool m_ShowConstraintText;
        [SerializeField]
        private bool m_ShowConstraintLabels;
        [SerializeField]
        private bool m_ShowConstraintLabel0;
        [SerializeField]
        private bool m_ShowConstraintLabel1;

        public bool showConstraintLabel0 { get => m_ShowConstraintLabel0; set => m_ShowConstraintLabel0 = value; }
        public bool showConstraintLabel1 { get => m_ShowConstraintLabel1; set => m_ShowConstraintLabel1 = value; }
        public bool showConstraintLabels { get => m_ShowConstraintLabels; set => m_ShowConstraintLabels = value; }
        public bool showConstraintText { get => m_ShowConstraintText; set => m_ShowConstraintText = value; }

        [SerializeField] private bool m_IsModelLOD = false;

        [SerializeField] private bool m_IsDirty = false;

        [SerializeField] private bool m_IsNetworkAvatar;
        [SerializeField] private bool m_IsSkeletonView;

        /// <summary>
        /// Acts only when the value changes, so assigning the current value again does not walk the
        /// hierarchy.
        /// </summary>
        public bool isSkeletonView
        {
            get => m_IsSkeletonView;
            set
            {
                if (m_IsSkeletonView != value)
                {
                    m_IsSkeletonView = value;
                    // Entering skeleton view hides every renderer under the child named "Model"
                    // and shows every renderer under the child named "Controls". Either step is
                    // skipped when its child is not found.
                    if (m_IsSkeletonView)
                    {
                        GameObject model = Util.FindChildByName(gameObject, "Model");
                        if (model)
                        {
                            List<GameObject> children = Util.GetAllChildren(model);
                            foreach (GameObject child in children)
                            {
                                Renderer childrenRenderer = child.GetComponent<Renderer>();
                                if (childrenRenderer)
                                {
                                    childrenRenderer.enabled = false;
                                }
                            }
                        }
                        GameObject controls = Util.FindChildByName(gameObject, "Controls");
                        if (controls)
                        {
                            List<GameObject> children = Util.GetAllChildren(controls);
                            foreach (GameObject child in children)
                            {
                                Renderer childrenRenderer = child.GetComponent<Renderer>();
                                if (childrenRenderer)
                                {
                                    childrenRenderer.enabled = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Leaving skeleton view turns the "Model" renderers back on; the
                        // "Controls" renderers keep whatever state they were left in.
                        GameObject model = Util.FindChildByName(gameObject, "Model");
                        if (model)
                        {
                            List<GameObject> children = Util.GetAllChildren(model);
                            foreach (GameObject child in children)
                            {
                                Renderer childrenRenderer = child.GetComponent<Renderer>();
                                if (childrenRenderer)
                                {
                                    childrenRenderer.enabled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        [SerializeField] private bool m_PostSetupDataMultiplayer;
        [SerializeField] private bool m_RequestedSetupDataMultiplayer;

        [SerializeField] private ModelComponentConfig[] m_ModelComponentConfig;

        /// <summary>
        /// When set, this asset supplies isNitro and modelReferenceId in place of the local values.
        /// </summary>
        [SerializeField] private ModelSetupData m_ReferenceModelSetupData;
        [SerializeField] private json.model_data m_ModelData;
        /// <summary>
        /// Keyed by component id; GetComponentData reads it, ChangeComponent writes it, and a setup
        /// request sends its values to other players.
        /// </summary>
        [ShowInInspector]
        private Dictionary<int, json.component_data> m_ModelComponentDataByReference = new Dictionary<int, json.component_data>();
        public ModelComponentConfig[] modelComponentConfig
        {
            get => m_ModelComponentConfig;
            set => m_ModelComponentConfig = value;
        }

        public ModelSetupData referenceModelSetupData { get => m_ReferenceModelSetupData; set => m_ReferenceModelSetupData = value; }
        public FourWheeledVehicle fourWheeledVehicle { get => m_FourWheeledVehicle; set => m_FourWheeledVehicle = value; }
        public ModelComponentWeapon[] weapons { get => m_Weapons; set => m_Weapons = value; }

        public bool isModelLOD { get => m_IsModelLOD; set => m_IsModelLOD = value; }

        public List<ModelObjectData> transformationData { get => m_TransformationData; set => m_TransformationData = value; }

        public WeldetroCollider[] colliders { get => m_Colliders; set => m_Colliders = value; }

        public RotorComponent mainRotor { get => m_MainRotor; set => m_MainRotor = value; }

        public bool isCanopyVisible { get => m_IsCanopyVisible; set => m_IsCanopyVisible = value; }

        [SerializeField]
        private LayerMask m_RotorCollisionMask;

        [SerializeField] private WeldetroSoundEmitter m_CrashSoundEvent;
        [SerializeField] private WeldetroSoundEmitter m_ModelSoundEvent;

        /// <summary>
        /// Null-safe through Unity's object truth test: with no controller the result is false
        /// rather than an exception.
        /// </summary>
        public bool isAiPlayer => m_ModelController && m_ModelController.isAiPlayer;

        public MultiRotorCtrl multiRotorCtrl { get => m_MultiRotorCtrl; set => m_MultiRotorCtrl = value; }

        public bool postSetupDataMultiplayer { get => m_PostSetupDataMultiplayer; set => m_PostSetupDataMultiplayer = value; }
        public bool requestedSetupDataMultiplayer { get => m_RequestedSetupDataMultiplayer; set => m_RequestedSetupDataMultiplayer = value; }

        public bool isNetworkAvatar { get => m_IsNetworkAvatar; set => m_IsNetworkAvatar = value; }

        public Dictionary<int, ModelComponent> modelComponents { get => m_ModelComponents; set => m_ModelComponents = value; }

        public ModelType modelType { get => m_ModelType; set => m_ModelType = value; }

        public CanopyComponent canopy { get => m_Canopy; set => m_Canopy = value; }

        public GroundLightComponent groundLight { get => m_GroundLight; set => m_GroundLight = value; }

        public string canopyReference { get => m_CanopyReference; set => m_CanopyReference = value; }

        public int modelId { get => m_ModelId; set => m_ModelId = value; }

        /// <summary>
        /// Returns the reference asset's referenceId, or 0 when no reference set-up data is
        /// assigned.
        /// </summary>
        public int modelReferenceId
        {
            get
            {
                if (m_ReferenceModelSetupData)
                {
                    return m_ReferenceModelSetupData.referenceId;
                }

                return 0;
            }
        }

        public string label { get => m_Label; set => m_Label = value; }

        public string resourceName { get => m_ResourceName; set => m_ResourceName = value; }

        public float nextModelDataUpdate { get => m_NextModelDataUpdate; set => m_NextModelDataUpdate = value; }

        public ModelWheel[] wheels { get => m_Wheels; set => m_Wheels = value; }

        public json.model_data modelData { get => m_ModelData; set => m_ModelData = value; }

        public string nodeFileName { get => m_NodeFileName; set => m_NodeFileName = value; }

        public WeldetroPhysicsMaterial physicsMaterial { get => m_PhysicsMaterial; set => m_PhysicsMaterial = value; }

        public WeldetroSoundEmitter crashSoundEvent { get => m_CrashSoundEvent; set => m_CrashSoundEvent = value; }

        public WeldetroSoundEmitter modelSoundEvent { get => m_ModelSoundEvent; set => m_ModelSoundEvent = value; }

        /// <summary>
        /// Photon streams are read in the order they were written, so both branches walk rotors,
        /// then mufflers, then wheels. Each part writes or reads its own values. Adding, removing
        /// or reordering a part type must be done in both branches, or every later value is
        /// misread.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Any exception is logged and the pass ends, so parts after a failing one are skipped
            // for that tick. A null array would fail here the same way.
            try
            {
                if (stream.isWriting)
                {

                    foreach (RotorComponent r in m_Rotors)
                    {
                        r.SerializeView(stream, info);
                    }

                    foreach (MufflerComponent r in m_Mufflers)
                    {
                        r.SerializeView(stream, info);
                    }

                    foreach (ModelWheel w in m_Wheels)
                    {
                        w.SerializeView(stream, info);
                    }
                }
                else
                {
                    foreach (RotorComponent r in m_Rotors)
                    {
                        r.SerializeView(stream, info);
                    }

                    foreach (MufflerComponent r in m_Mufflers)
                    {
                        r.SerializeView(stream, info);
                    }

                    foreach (ModelWheel w in m_Wheels)
                    {
                        w.SerializeView(stream, info);
                    }

                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }

        /// <summary>
        /// Only rotors and mufflers write into the data; wheels are not part of this JSON path.
        /// Without a photon view nothing is written, and viewId keeps its default.
        /// </summary>
        public void WriteNetworkData(json.model_network_data data)
        {
            // modelController must return a controller; a null one throws here, since there is no
            // guard before photonView is read.
            PhotonView photonView = modelController.photonView;
            if (photonView)
            {
                data.viewId = photonView.viewID;

                foreach (RotorComponent r in m_Rotors)
                {
                    r.WriteNetworkData(data);
                }

                foreach (MufflerComponent r in m_Mufflers)
                {
                    r.WriteNetworkData(data);
                }
            }
        }

        /// <summary>
        /// Data stamped with another view id is ignored, so one model_network_data received by
        /// every copy changes only the copy whose view matches.
        /// </summary>
        public void ReadNetworkData(json.model_network_data data)
        {
            PhotonView photonView = modelController.photonView;
            // A model with no photon view never applies incoming data.
            if (photonView && data.viewId == photonView.viewID)
            {
                foreach (RotorComponent r in m_Rotors)
                {
                    r.ReadNetworkData(data);
                }

                foreach (MufflerComponent r in m_Mufflers)
                {
                    r.ReadNetworkData(data);
                }
            }
        }

        /// <summary>
        /// Builds a new list, so callers can add or remove items without touching the map. Order
        /// follows the dictionary's enumeration. The component_data objects are the same ones the
        /// map holds.
        /// </summary>
        public List<json.component_data> GetComponentData()
        {
            List<json.component_data> data = new List<json.component_data>();
            foreach (json.component_data cData in m_ModelComponentDataByReference.Values)
            {
                data.Add(cData);
            }
            return data;
        }
        /// <summary>
        /// A missing id gives a fresh component_data, never null. Callers cannot tell an absent id
        /// from a default entry.
        /// </summary>
        public json.component_data GetComponentData(int id)
        {
            if (m_ModelComponentDataByReference.TryGetValue(id, out json.component_data data))
            {
                return data;
            }

            return new json.component_data();
        }

        /// <summary>
        /// The indexer adds a new id or replaces the entry for an existing one, so a duplicate id
        /// overwrites rather than throws.
        /// </summary>
        public void ChangeComponent(int id, json.component_data data)
        {
            m_ModelComponentDataByReference[id] = data;
        }

        /// <summary>
        /// Serialises the rotor and muffler state with JsonUtility and raises it as Photon event
        /// code 5. With sendReliable false the send is unreliable, so a lost update is simply
        /// replaced by the next one.
        /// </summary>
        public void PostModelData()
        {
            json.model_network_data model_network_data = new json.model_network_data();
            WriteNetworkData(model_network_data);
            string jsonData = JsonUtility.ToJson(model_network_data);
            PhotonNetwork.RaiseEvent(5, jsonData, false, null);
        }

        /// <summary>
        /// The content is an empty string because the request carries nothing: the OnEvent handler
        /// for a request reads only this model's own state.
        /// </summary>
        public void RequestModelSetup()
        {
            string message = string.Empty;

            PhotonNetwork.RaiseEvent(1, message, false, null);
        }

        /// <summary>
        /// Photon's event callback: the byte code is cast to ENetworkEvents, and codes with no
        /// matching case do nothing. Cases other than the request cast content to string.
        /// Non-string content or bad JSON throws, and is caught below.
        /// </summary>
        public void OnEvent(byte eventcode, object content, int senderid)
        {
            try
            {
                // Fetched once and shared by every case; the view id it holds decides which
                // incoming parts belong to this copy.
                PhotonView photonView = modelController.photonView;
                switch ((WeldetroTypes.ENetworkEvents)eventcode)
                {
                    case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_REQUEST_MODEL_SETUP:
                        {
                            // Another player asks for this model's set-up: its parts go out, stamped
                            // with this model's view, as the posted set-up (code 2).
                            json.model_data setup = new json.model_data();
                            setup.modelId = modelId;
                            setup.components = GetComponentData();
                            // Assigning to the loop variable's field compiles only when
                            // component_data is a reference type. So this stamping also changes
                            // the entries stored in m_ModelComponentDataByReference, not just the
                            // outgoing copies.
                            foreach (json.component_data component in setup.components)
                            {
                                component.viewId = photonView.viewID;
                            }
                            // Sent with sendReliable true, unlike PostModelData, so a set-up reply
                            // is not dropped the way a routine state update can be.
                            PhotonNetwork.RaiseEvent((byte)WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_SETUP, JsonUtility.ToJson(setup), true, null);
                        }
                        break;
                    case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_SETUP:
                        // A player's posted set-up: the parts stamped with this copy's view are changed.
                        foreach (json.component_data component in JsonUtility.FromJson<json.model_data>((string)content).components)
                        {
                            if (component.viewId == photonView.viewID)
                            {
                                ChangeComponentNetwork(component);
                            }
                        }
                        break;
                    case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_COMPONENT_SETUP:
                        {
                            // One part a player changed, for this copy when stamped with its view.
                            json.component_data component = JsonUtility.FromJson<json.component_data>((string)content);
                            if (component.viewId == photonView.viewID)
                            {
                                ChangeComponentNetwork(component);
                            }
                        }
                        break;
                    case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_DATA:
                        // The JSON of PostModelData; ReadNetworkData keeps it only for this model's view.
                        ReadNetworkData(JsonUtility.FromJson<json.model_network_data>((string)content));
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Only the stack trace is logged, not the exception message. Handling stops for
                // that one event, and later events are still processed.
                Debug.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// Looks for the first object_attributes whose id matches. Each of its rows becomes one
        /// property, built from the row's "name" and "value" fields. For example, a row with fields
        /// name=mass and value=1.2 calls SetPropertyValue("mass", "1.2"). Returns null when no
        /// object has the id.
        /// </summary>
        public Properties GetPropertiesFromModelData(configured_model_data configuredModelData, int id)
        {
            foreach (object_attributes objectAttributes in configuredModelData.objectAttributes)
            {
                if (objectAttributes.id == id)
                {
                    Properties properties = new Properties();
                    foreach (rows objectRow in objectAttributes.attributesQuery.rows)
                    {
                        // Both start empty, so a row lacking a "name" or "value" field still sets
                        // a property, keyed by or holding an empty string.
                        string name = string.Empty;
                        string value = string.Empty;

                        // Fields are scanned in order and later matches overwrite earlier ones, so
                        // a row with two "value" fields keeps the last.
                        foreach (field fieldPair in objectRow.fieldPairs)
                        {
                            if (fieldPair.name == "name")
                            {
                                name = fieldPair.value;
                            }

                            if (fieldPair.name == "value")
                            {
                                value = fieldPair.value;
                            }
                        }
                        properties.SetPropertyValue(name, value);
                    }
                    // Only the first object with a matching id is used; later objects with the
                    // same id are never read.
                    return properties;
                }
            }
            return null;
        }

        /// <summary>
        /// Gathers every field named propertyName across all rows of the first object with a
        /// matching id. For example, two rows each holding colour=red and colour=blue give ["red",
        /// "blue"].
        /// </summary>
        public List<string> GetPropertyValues(configured_model_data configuredModelData, int id, string propertyName)
        {
            List<string> strings = new List<string>();

            foreach (object_attributes objectAttributes in configuredModelData.objectAttributes)
            {
                if (objectAttributes.id == id)
                {
                    foreach (rows objectRow in objectAttributes.attributesQuery.rows)
                    {
                        foreach (field fieldPair in objectRow.fieldPairs)
                        {
                            if (fieldPair.name == propertyName)
                            {
                                strings.Add(fieldPair.value);
                            }
                        }
                    }
                    // The search ends at the first matching id, even when it produced no values.
                    return strings;
                }
            }

            // An unknown id also gives an empty list, so an empty result cannot tell a missing
            // object from an object with no such field.
            return new List<string>();
        }
    }
}
