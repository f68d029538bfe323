/*
 * Base class for one part of a model. It holds the part's catalog identity (config id, name,
 * reference and their hashes, parent and child links), replaces the part's graphics with prefabs
 * loaded from asset bundles or Resources, keeps Selectable markers in step with the new objects,
 * and applies shadow and mipmap settings for the current render quality. Catalog properties enter
 * through Setup(Properties), which fills the fields and then calls Setup() to hash them. PostSetup
 * then links the part into its parent's child list, so the parent must already be registered with
 * the owner model. Subclasses supply the scene objects through GetGameObject and GetGameObjects,
 * which return null here, and many other virtual members are empty hooks for them to override. The
 * two static mappers turn config type or class name strings into EModelComponentType.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using weldetro.json;
using Sirenix.OdinInspector;

namespace weldetro
{
    /*
	 * Base component
	 */
	[System.Serializable]
	public class ModelComponent
	{
        /// <summary>
        /// Kinds of component, each with an explicit value. Unity serializes m_ModelComponentType
        /// as its integer value, so the explicit numbers keep saved data pointing at the same kind
        /// if members are reordered. COUNT follows the last real kind.
        /// </summary>
        public enum EModelComponentType
        {
            NONE = 0,
            MODEL_COMPONENT = 1,
            BATTERY = 2,
            BODY_SHELL = 3,
            CANOPY = 4,
            CONSTRAINT = 5,
            DEFAULT = 6,
            ESC = 7,
            ENGINE = 8,
            FLYBARLESS = 9,
            FUEL = 10,
            GLOWROPE = 11,
            GOVERNOR = 12,
            GROUNDLIGHT = 13,
            MOTOR = 14,
            MOTOR_MULTIROTOR = 15,
            MOTOR_MOUNT = 16,
            MOTORS = 17,
            MUFFLER = 18,
            LIPO = 19,
            PITCHGAUGE = 20,
            PINION = 21,
            PROP = 22,
            PROP_MULTIROTOR = 23,
            PROPS = 24,
            ROTOR = 25,
            ROTOR_MAIN = 26,
            ROTOR_TAIL = 27,
            SERVO = 28,
            SERVO_HORN = 29,
            WEAPON = 30,
            WEIGHT = 31,
            FUSELAGE = 32,
            CAB = 33,
            TRAY = 34,
            WING = 35,
            COUNT = 36
        }

        /// <summary>
        /// Backing field for id; GUIColor only tints the field in the Odin inspector.
        /// </summary>
        [SerializeField]
        [GUIColor(0.1f, 0.8f, 0.1f)]
        protected int m_Id;

        /// <summary>
        /// Filled from the 'id' property in SetupDataFromProperties. OnComponentChange copies it to
        /// the Selectables, and GetConfigurationId returns it when no usable child entry exists.
        /// </summary>
        [SerializeField]
        [GUIColor(0.1f, 0.8f, 0.1f)]
        protected int m_ConfigId;

        /// <summary>
        /// When an 'ident' property is present, SetupDataFromProperties sets this from it. Init and
        /// Setup derive m_HashName from this value.
        /// </summary>
        [SerializeField]
        protected string m_Name = string.Empty;

        /// <summary>
        /// Hash of m_Name from Util.hashInt. Init computes it only while it is still 0, but Setup
        /// always recomputes it. This value, not m_Id, is what PostSetup registers in the parent's
        /// m_ChildrenIds, and it is what an adopted 'Engine' parent contributes as parentId.
        /// </summary>
        [SerializeField]
        protected int m_HashName;

        /// <summary>
        /// Hash of m_Reference. The parameterless UpdateComponentData uses it as the key for the
        /// PluginManager lookup.
        /// </summary>
        [SerializeField]
        protected int m_HashReference;

        // parent model
        [SerializeField]
        protected Model m_Owner;

        /// <summary>
        /// Last quality level applied by SetupLOD. It starts unassigned, and ResetLOD puts it back
        /// there so that the next SetupLOD call with an assigned level gets past the equality
        /// check.
        /// </summary>
        [SerializeField]
        protected Model.ELodQuality m_LodLevel = Model.ELodQuality.E_LOD_QUALITY_UNASSIGNED;

        [SerializeField]
        protected bool m_DebugComponent = false;

        [SerializeField]
        protected int m_PrefabId = 0;

        /// <summary>
        /// Catalog type string read from 'config_type'. PostSetup compares its lowercase form
        /// against engine and motor types to choose a fallback parent.
        /// </summary>
        [SerializeField]
        protected string m_ConfigType = string.Empty;

        /// <summary>
        /// Scene node name, set from the 'scenenode' property when that property is present.
        /// </summary>
        [SerializeField]
        protected string m_GameObjectName = string.Empty;

        // reference
        [SerializeField]
        protected string m_Reference = String.Empty;

        /// <summary>
        /// Changed through isVisible, which marks the camera view dirty only when the value
        /// actually changes.
        /// </summary>
        [SerializeField]
        protected bool m_IsVisible = true;

        /// <summary>
        /// Stays MODEL_COMPONENT unless a subclass or a caller sets another kind through
        /// modelComponentType.
        /// </summary>
        [SerializeField]
        protected ModelComponent.EModelComponentType m_ModelComponentType = ModelComponent.EModelComponentType.MODEL_COMPONENT;

        /// <summary>
        /// 0 means the component has no parent. SetComponentData, PostSetup, SelectComponent and
        /// DeselectComponent all branch on this value before they look anything up.
        /// </summary>
        [SerializeField]
        protected int m_ParentId = 0;

        /// <summary>
        /// Fallback key for finding the parent when the lookup by parentId fails. It is tried as
        /// stored first, then in lowercase.
        /// </summary>
        [SerializeField]
        protected string m_ParentName = string.Empty;

        /// <summary>
        /// Hash names of child components, appended by AddChild when each child runs PostSetup.
        /// Entries are not checked for duplicates, so a child that runs PostSetup twice is listed
        /// twice, and RemoveChild removes only the first matching entry.
        /// </summary>
        [SerializeField]
        private List<int> m_ChildrenIds = new List<int>();

        [SerializeField]
        private Shader m_OriginalShader = null;

        /// <summary>
        /// Plugin-side data for this component. UpdateComponentData refreshes it through a ref
        /// argument, so the stored object may be replaced rather than edited.
        /// </summary>
        [SerializeField]
        protected WeldetroComponentData m_ComponentData = new WeldetroComponentData();

        /// <summary>
        /// Setter replaces the whole data object. Code that holds the old reference keeps seeing
        /// the old data.
        /// </summary>
        public WeldetroComponentData componentData
        {
            get { return m_ComponentData; }
            set { m_ComponentData = value; }
        }

        /*
		 * Level of detail quality
		 */
        public Model.ELodQuality lodLevel
		{ get{ return m_LodLevel; } }

		/*
		 * A configuration assigned to the component
		 */
		public int configId
		{
			set{ m_ConfigId = value; }
			get{ return m_ConfigId; }
		}

		/*
		 * This is the type that the configurator uses 
		 * to load catalog objects
		 */
		public string configType
		{
			get{ return m_ConfigType; }
			set{ m_ConfigType = value; }		
		}

		public bool debugComponent
		{
			set{ m_DebugComponent = value; }
			get{ return m_DebugComponent; }
		}

		/*
		 * Model component type like rotor
		 */
		public ModelComponent.EModelComponentType modelComponentType
		{
			get{ return m_ModelComponentType; }
			set{  m_ModelComponentType = value; }
		}

		/*
		 * Gameobject name
		 */
		public string gameObjectName
		{
			get{ return m_GameObjectName; }
			set{ m_GameObjectName = value; }
		}

        /*
        * Is the component visible within the rendering engine
        */
        public bool isVisible
        {
            get { return m_IsVisible; }
            // Assigning the current value does nothing, so no redraw is requested. When no
            // CameraManager instance exists, only the flag changes.
            set
            {
                if (m_IsVisible != value)
                {
                    m_IsVisible = value;

                    CameraManager cameraManager = CameraManager.instance;
                    if (cameraManager)
                    {
                        cameraManager.viewIsDirty = true;
                    }
                }
            }
        }

		// reference is the reference to the component we had attached to
		public string reference
		{ 
			get{ return m_Reference; } 
			set{ m_Reference = value; }
		}

		/// <summary>
		/// Not recomputed when reference is assigned. Setup() or SetupDataFromProperties must run
		/// again to bring it back in step.
		/// </summary>
		public int hashReference
		{
            set { m_HashReference = value; }
			get{ return m_HashReference; }
		}

		public int id
		{
            set{ m_Id = value; }
			get{ return m_Id; }
		}

		/*
		 * Model owner
		 */
		[ShowInInspector]
		public Model owner
		{ 
			get{ return m_Owner; } 
			set{ m_Owner = value;}
		}

        /*
		 * Component name 
		 */
        public string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

		/// <summary>
		/// Like hashReference, this stays stale after name changes until Init (only while it is 0)
		/// or Setup recomputes it.
		/// </summary>
		public int hashName
		{
            set { m_HashName = value; }
			get{ return m_HashName; }
		}

		public int prefabId
		{
            set { m_PrefabId = value; }
			get { return m_PrefabId; }
		}

		public int parentId
		{
			set{ m_ParentId = value;}
			get{ return m_ParentId; }
		}

        public string parentName
        {
            get { return m_ParentName; }
            set { m_ParentName = value; }
        }

        /// <summary>
        /// The setter swaps in the caller's list itself, so later AddChild and RemoveChild calls
        /// change that list.
        /// </summary>
        public List<int> childrenIds
        {
            get { return m_ChildrenIds; }
            set { m_ChildrenIds = value; }
        }

        /// <summary>
        /// Computes the name hash only when none is set yet, so a hash from Setup or from
        /// deserialized data is kept. Setup, by contrast, always overwrites it.
        /// </summary>
        public virtual void Init()
		{
			if(m_HashName == 0)
			{
				m_HashName = Util.hashInt(m_Name);
			}
		}

        /// <summary>
        /// Per-frame and editor update hooks with empty bodies, so calling them on a plain
        /// ModelComponent is harmless.
        /// </summary>
        public virtual void OnLateUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnUpdate () { }
        public virtual void OnUpdateEditor() { }
        public virtual void Update() { }

        /// <summary>
        /// An override should call base.OnDestroy so the LOD material teardown still runs.
        /// </summary>
        public virtual void OnDestroy ()
		{
            DestroyLodMaterials();
		}

		private void swap()
		{

		}

		/// <summary>
		/// Replaces the graphics under the scene object named by componentData.objectReference with
		/// a fresh instance of componentData.prefab from the catalog's asset bundle. Selection
		/// markers are carried over to the new objects. OnComponentChangeStart runs before the
		/// search and OnComponentChange after the swap. An empty objectReference or a prefab that
		/// cannot be loaded throws; a target that cannot be found is only logged.
		/// </summary>
		public void ComponentChange(ref json.component_data componentData)
		{	
            ApplicationManager applicationManager = ApplicationManager.instance;
            LoadingManager loadingManager = LoadingManager.instance;

            // load appropriate bundle from catalog type
            AssetBundle assetBundle = loadingManager.LoadComponentBundle(Model.GetBundleType(componentData));

			/*
			 * Find the properties, there should only be one resource which matters
			 */
			Properties properties = new Properties();
			// Copies every catalog property into a Properties bag so that values can be read by
			// name with a default.
			foreach(json.Property prop in componentData.properties.properties)
			{
				properties.SetPropertyValue(prop.name, prop.value);
			}	
			string propertyResource = properties.GetPropertyValue("Resource", string.Empty);
			string propertyResourceGroup = properties.GetPropertyValue("resourceGroup", string.Empty);
			string propertyMesh = properties.GetPropertyValue("mesh", string.Empty);
			string propertyScene = properties.GetPropertyValue("Scene", string.Empty);
			string propertyMaterial = properties.GetPropertyValue("material");
			string lcPropResource = propertyResource.ToLower();
			// An empty objectReference is rejected before any hook runs or any scene object is
			// touched.
			if(componentData.objectReference.Length == 0 || componentData.objectReference == string.Empty)
			{
				throw new System.ArgumentException("Parameter cannot be null", "componentData.objectReference");
			}

			// Runs before the target is searched for, so it runs even when no target is found
			// later and OnComponentChange is never reached.
			OnComponentChangeStart(componentData);
			{
                // Searches the owner's hierarchy by name, so owner must be set before this call.
                GameObject componentGameObject = Util.FindChildByName(owner.gameObject, componentData.objectReference);
                if(!componentGameObject)
                {
                    // try and find the underscore version
                    string ur = componentData.objectReference.Replace('.',  '_');
                    componentGameObject = Util.FindChildByName(owner.gameObject, ur);
                }
				/*
				 * If object reference not found then do a brute force reset for killing associated gameobject
				 */
				if(!componentGameObject)
				{
					// Last resort is the subclass's primary object. The base GetGameObject returns
					// null, so a component that does not override it ends up at the error log
					// below.
					componentGameObject = GetGameObject();
				}

                if(componentGameObject)
				{
					/*
					 * Load the gameobject
					 */
					string prefabNameresource = System.IO.Path.GetFileName(componentData.prefab);
					
					// The bundle is searched by file name only, since Path.GetFileName strips
					// folders (e.g. 'parts/rotors/Blade' becomes 'Blade'). The name is tried as
					// written first, then in lowercase.
					GameObject prefabGameObject = assetBundle.LoadAsset<GameObject>(prefabNameresource);
					if(prefabGameObject == null)
					{
						prefabGameObject = assetBundle.LoadAsset<GameObject>(prefabNameresource.ToLower());
					}

					if(prefabGameObject)
					{
						// find mesh filter
						MeshFilter meshFilter = componentGameObject.GetComponent<MeshFilter>();
						// The target's own mesh filter and renderer are removed so that only the
						// new instance draws; the target itself stays as the anchor for the new
						// instance.
						if(meshFilter)
						{
							Util.Destroy(meshFilter);
						}
						// find mesh renderer
						MeshRenderer meshRenderer = componentGameObject.GetComponent<MeshRenderer>();
						if(meshRenderer)
						{
							Util.Destroy(meshRenderer);
						}

						/*
						 * Remove any children from here
						 */
						foreach (Transform child in componentGameObject.transform.Cast<Transform>().ToList())
						{
							// The child list is copied with ToList before the loop because
							// detaching children changes the transform's child set during
							// enumeration. Detaching first takes each child out of the hierarchy
							// at once, so later searches under the target cannot find it even if
							// its destruction is deferred.
							child.gameObject.transform.SetParent(null, false);
							Util.Destroy(child.gameObject);
						}

						// The instance is parented without keeping its world pose, then given the
						// target's world position and rotation. It ends up at the target's local
						// origin with identity local rotation, and it keeps the prefab's own local
						// scale.
						GameObject newGameObject = UnityEngine.Object.Instantiate(prefabGameObject);

						newGameObject.transform.SetParent(componentGameObject.transform, false);
						newGameObject.transform.position = componentGameObject.transform.position;
						newGameObject.transform.rotation = componentGameObject.transform.rotation;
                        // Only the new root is put on the 'Model' layer; its children keep their
                        // prefab layers. SetupQuality's ultra-low pass handles only objects on
                        // this layer.
                        newGameObject.layer = LayerMask.NameToLayer("Model");

                        // Markers are copied only when the target carries a Selectable and the new
                        // root has none. The root and every descendant then get a new Selectable
                        // with the target's objectReference. componentConfigId is not copied here;
                        // OnComponentChange sets it next.
                        Selectable selectable = componentGameObject.GetComponent<Selectable>();
                        if (selectable)
                        {
                            Selectable childSelectable = newGameObject.GetComponent<Selectable>();
                            if(!childSelectable)
                            {
                                childSelectable = newGameObject.AddComponent<Selectable>();
                                childSelectable.objectReference = selectable.objectReference;
                                // update all children
                                List<GameObject> allChildren = Util.GetAllChildren(newGameObject);
                                foreach(GameObject child in  allChildren)
                                {
                                    Selectable childChildSelectable = child.AddComponent<Selectable>();
                                    childChildSelectable.objectReference = selectable.objectReference;
                                }
                            }
                        }

                        // Called after the new graphics exist, so GetGameObjects sees them. The
                        // base version then overwrites each objectReference with its root object's
                        // name and stamps configId.
                        OnComponentChange(componentData);

                        CameraManager cameraManager = CameraManager.instance;
                        // Requests a redraw so the swapped graphics show even when nothing else in
                        // the view changes.
                        if (cameraManager)
                        {
                            cameraManager.MakeViewDirty(0.25f);
                        }
                    }
                    else
                    {
					    // A missing prefab throws only after the target's old mesh parts are kept
					    // intact, since nothing is removed until a prefab has been loaded.
					    throw new System.ArgumentException("Cannot change component. Prefab null. Prefab name: "  + componentData.prefab, "prefabObject");
                    }
				}
				else
				{
					// A target that cannot be found is logged, not thrown, unlike an empty
					// reference or a missing prefab.
					Debug.LogError("ComponentGameObject not found: " + componentData.objectReference);
				}
			}

	 	}

		/// <summary>
		/// Routes new component data. A root component (parentId 0) hands itself to
		/// owner.DefaultComponentChange. A child of an engine on a nitro model hands over the
		/// engine instead, and on a plane a child of a rotor forwards the data to that rotor's
		/// SetComponentData. A child that matches neither case changes nothing. Exceptions, such as
		/// a missing owner, are logged and swallowed.
		/// </summary>
		public virtual void SetComponentData(json.component_data componentData)
		{
            try
            {
                // we need to make sure we use the right type of game object here to set the componentdata
                if (m_ParentId != 0)
                {
                    // The parent may be null; the 'as' casts below then yield null, so neither
                    // branch runs.
                    ModelComponent parent = owner.GetComponentById(m_ParentId);

                    EngineComponent engineComponent = parent as EngineComponent;
                    if (engineComponent != null && owner.isNitro)
                    {
                        // Passed by ref, so if DefaultComponentChange replaces the data, the plane
                        // branch below receives the replacement.
                        owner.DefaultComponentChange(ref componentData, engineComponent);
                        
                    }

                    if (owner.modelType == Model.ModelType.E_MODEL_TYPE_PLANE)
                    {
                        RotorComponent rotorComponent = parent as RotorComponent;
                        if (rotorComponent != null)
                        {
                            rotorComponent.SetComponentData(componentData);
                        }
                    }
                }
                // we need to make sure we use the right type of game object here to set the componentdata
                else if (m_ParentId == 0)
                {
                    owner.DefaultComponentChange(ref componentData, this);
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Empty here. The ref parameter lets an override replace the caller's string.
        /// </summary>
        public virtual void SetComponentDataFromJson(ref string jsonData1)
        {
                    
        }

        /// <summary>
        /// Recomputes both hashes from the current name and reference on every call, overwriting
        /// earlier values, whereas Init keeps an existing name hash. Setup(Properties) calls this
        /// right after SetupDataFromProperties, which has already stored the same hashes.
        /// </summary>
        public virtual void Setup()
		{
            hashName = Util.hashInt(name);
            hashReference = Util.hashInt(reference);
        }

        /*
         * Should be overrided for post setup behaviours
         */
        public virtual void PostSetup()
        {
            // Links this component into its parent's child list. The parent must already be
            // registered with owner for the lookups to succeed. The parent is looked up by
            // parentId first, then by parentName, then by lowercased parentName. Failures,
            // including a null owner or a null parentName, are logged and swallowed.
            try
            {
                ModelComponent parent = null;
                if (parentId != 0)
                {
                    parent = owner.GetComponentById(parentId);
                    // look by name if possible
                    if (parent == null)
                    {
                        parent = owner.GetComponentByName(parentName);
                    }
                    if (parent == null)
                    {
                        parent = owner.GetComponentByName(parentName.ToLower());
                    }
                }

                // Also reached by root components (parentId 0), so a root engine or motor type can
                // be attached under an 'Engine' component here as well.
                if (parent == null && !string.IsNullOrEmpty(configType))
                {
                    // ToLower makes the match ignore case, e.g. both 'WBEngine' and 'wbengine'
                    // qualify.
                    if (configType.ToLower() == "wbengine" || configType.ToLower() == "wbfixedwingengine" || configType.ToLower() == "wbmotor")
                    {
                        // The two spellings are tried in order, and the first component found
                        // wins.
                        List<string> equivalents = new List<string>();
                        equivalents.Add("Engine");
                        equivalents.Add("engine");
                        foreach(string target in equivalents)
                        {
                            parent = owner.GetComponentByName(target);
                            if (parent != null)
                            {
                                // The adopted parent is written back as its name hash and name, so
                                // later SelectComponent and DeselectComponent calls find it by id
                                // without this fallback.
                                parentId = parent.hashName;
                                parentName = parent.name;
                                break;
                            }
                        }
                    }
                }

                if (parent != null)
                {
                    // Registers this component's hashName, not its id, in the parent.
                    parent.AddChild(hashName);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

		/// <summary>
		/// Empty base hook, called by ComponentChange before the target is searched for.
		/// </summary>
		public virtual void OnComponentChangeStart(json.component_data componentData)
		{
            
        }

        /// <summary>
        /// Re-stamps selection markers after a swap. For each object from GetGameObjects, its own
        /// Selectable and every descendant's Selectable get objectReference set to that root
        /// object's name and componentConfigId set to configId. Descendants without a Selectable
        /// are skipped, not given one. If GetGameObjects returns null, the loop throws and the
        /// exception is only logged.
        /// </summary>
        public virtual void OnComponentChange(json.component_data componentData)
		{
            try
            {
                // add a selectable
                GameObject[] gameObjects = GetGameObjects();
                foreach(GameObject gameObject in gameObjects)
                {
                    Selectable selectable = gameObject.GetComponent<Selectable>();
                    if (selectable)
                    {
                        selectable.objectReference = gameObject.name;
                        selectable.componentConfigId = configId;
                    }

                    List<GameObject> gameObjectChildren = Util.GetAllChildren(gameObject);
                    foreach (GameObject child in gameObjectChildren)
                    {
                        Selectable childSelectable = child.GetComponent<Selectable>();
                        if (childSelectable)
                        {
                            childSelectable.objectReference = gameObject.name;
                            childSelectable.componentConfigId = configId;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /*
		 * Used for networking
		 */
        public virtual void SerializeView(PhotonStream stream, PhotonMessageInfo info)
        {

        }

        /// <summary>
        /// Empty base hooks for moving component state in and out of model_network_data.
        /// </summary>
        public virtual void WriteNetworkData(json.model_network_data data)
        {

        }

        public virtual void ReadNetworkData(json.model_network_data data)
        {

        }

        /// <summary>
        /// Empty shadow, material LOD and level-load hooks; the base class applies shadows only
        /// through SetupQuality.
        /// </summary>
        public virtual void SetupShadowCasting()
        {

        }

        public virtual void SetupShadowCastingMaterial(GameObject go)
        {

        }
        
        public virtual void SetupMaterialLOD()
        {

        }

		public virtual void levelLoaded(int levelIdx)
		{
            
        }

        /// <summary>
        /// Performs the same replacement as ComponentChange, but on a given object with a given
        /// prefab path. It returns the new instance instead of calling the change hooks. Every
        /// failure, including a missing prefab, is logged and returns null, so callers must check
        /// the result.
        /// </summary>
        public GameObject SwapGraphics(GameObject parentGameObject, string prefabName, json.component_data componentData)
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                LoadingManager loadingManager = LoadingManager.instance;

                // load appropriate bundle from catalog type
                AssetBundle assetBundle = loadingManager.LoadComponentBundle(Model.GetBundleType(componentData));

                // A null or destroyed object returns null before anything changes, although the
                // bundle has already been loaded by then.
                GameObject gameObject = parentGameObject;
                if (!gameObject)
                {
                    Debug.LogError("null object");
                    return null;
                }

                if (gameObject)
                {
                    string prefabNameresource = System.IO.Path.GetFileName(prefabName);

                    GameObject prefabGameObject = null;
                    // Resources.Load is tried first with the full path, which must be relative to
                    // a Resources folder and have no extension. On a miss it returns null and the
                    // bundle is searched by file name, first as written and then in lowercase.
                    prefabGameObject = Resources.Load<GameObject>(prefabName);
                    if (prefabGameObject == null)
                    {
                        prefabGameObject = assetBundle.LoadAsset<GameObject>(prefabNameresource);
                        if (prefabGameObject == null)
                        {
                            prefabGameObject = assetBundle.LoadAsset<GameObject>(prefabNameresource.ToLower());
                        }
                    }

                    if (prefabGameObject)
                    {
                        // find mesh filter
                        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
                        // As in ComponentChange, the old mesh filter and renderer go, so only the
                        // new instance draws.
                        if (meshFilter)
                        {
                            Util.Destroy(meshFilter);
                        }

                        // find mesh renderer
                        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
                        if (meshRenderer)
                        {
                            Util.Destroy(meshRenderer);
                        }

                        /*
                                         * Remove any children from here
                                         */
                        foreach (Transform child in gameObject.transform.Cast<Transform>().ToList())
                        {
                            child.gameObject.transform.SetParent(null, false);
                            Util.Destroy(child.gameObject);
                        }

                        // Placement matches ComponentChange: the instance sits at the target's
                        // local origin with identity rotation and keeps the prefab's local scale.
                        GameObject newGameObject = UnityEngine.Object.Instantiate(prefabGameObject);

                        newGameObject.transform.SetParent(gameObject.transform, false);
                        newGameObject.transform.position = gameObject.transform.position;
                        newGameObject.transform.rotation = gameObject.transform.rotation;
                        newGameObject.layer = LayerMask.NameToLayer("Model");

                        // class selectable
                        try
                        {
                            // Unlike ComponentChange, existing Selectables on the new root or its
                            // descendants are reused rather than added again. Both objectReference
                            // and componentConfigId are copied from the target's Selectable. An
                            // error here logs only the stack trace and does not stop the redraw or
                            // the return of the new object.
                            Selectable selectable = gameObject.GetComponent<Selectable>();
                            if (selectable && newGameObject)
                            {
                                Selectable childSelectable = newGameObject.GetComponent<Selectable>();
                                if (!childSelectable)
                                {
                                    childSelectable = newGameObject.AddComponent<Selectable>();
                                }

                                if (childSelectable)
                                {
                                    childSelectable.objectReference = selectable.objectReference;
                                    childSelectable.componentConfigId = selectable.componentConfigId;
                                }                                

                                // update all children
                                List<GameObject> allChildren = Util.GetAllChildren(newGameObject);
                                foreach (GameObject child in allChildren)
                                {
                                    Selectable childChildSelectable = child.GetComponent<Selectable>();
                                    if (!childChildSelectable)
                                    {
                                        childChildSelectable = child.AddComponent<Selectable>();
                                    }

                                    if (childChildSelectable)
                                    {
                                        childChildSelectable.objectReference = selectable.objectReference;
                                        childChildSelectable.componentConfigId = selectable.componentConfigId;
                                    }
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            Debug.LogError(e.StackTrace);
                        }

                        // redraw
                        CameraManager cameraManager = CameraManager.instance;
                        if (cameraManager)
                        {
                            cameraManager.MakeViewDirty(0.25f);
                        }

                        // The new root is returned so the caller can run its own set-up on it,
                        // since no change hooks run here.
                        return newGameObject;
                    }
                    else
                    {
                        // Caught by the handler below, so the caller gets null rather than this
                        // exception.
                        throw new System.ArgumentException("Cannot change component. Parameter cannot be null. Prefab name: " + prefabName, "prefabObject");
                    }
                }
                else
                {
                    Debug.LogError("ComponentGameObject not found: ");
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
            
            return null;
        }


        public void SetAttribute(string name, string value)
		{

		}

		public string GetAttribute(string name)
		{
			// Returns an empty string for every name.
			return string.Empty;
		}

		/// <summary>
		/// Asks the application database whether the currently configured model
		/// (applicationManager.modelConfigId, not this component's configId) has an attribute row
		/// with the given title. Both values pass through EscapeSql before they are spliced into
		/// the quoted SQL text. Returns false when no ApplicationManager exists.
		/// </summary>
		public bool HasAttribute(string name)
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			if (applicationManager)
			{
				string query = "SELECT * FROM attribs WHERE " + "configured_model_id = '" + EscapeSql(Convert.ToString(applicationManager.modelConfigId)) + "' AND " +
						   "title = '" + EscapeSql(name) + "'";

				json.query response = applicationManager.ExecuteQuery(query);
				// True when at least one row matches; any number of matching rows gives the same
				// result.
				return response.rows.Count > 0;
			}
			return false;
		}

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, e.g. it's
        /// becomes it''s. A null value becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

		public void DestroyLodMaterials()
		{
		}

		/// <summary>
		/// Returns at once during play mode or in a built player, so it runs only in the editor
		/// outside play. A level equal to the stored one is ignored, so ResetLOD is needed to force
		/// a re-run at the same level. The level is stored before GetGameObjects is copied, so a
		/// null array throws, is logged, and still leaves the level recorded.
		/// </summary>
		public void SetupLOD(Model.ELodQuality lodLevel)
		{
            try
            {
                if (Application.isPlaying || !Application.isEditor)
                {
                    return;
                }

                if (m_LodLevel != lodLevel)
                {
                    m_LodLevel = lodLevel;
                    // destroy all materials first to get one off instances
                    DestroyLodMaterials();

                    ApplicationManager applicationManager = ApplicationManager.instance;

                    // Collects every descendant of every object first, so the material pass below
                    // covers the whole component.
                    List<GameObject> allGameObjects = new List<GameObject>(GetGameObjects());
                    List<GameObject> children = new List<GameObject>();
                    foreach (GameObject go in allGameObjects)
                    {
                        children.AddRange(Util.GetAllChildren(go));
                    }

                    foreach (GameObject child in children)
                    {
                        // If no 'RotorDisc' layer is defined, NameToLayer returns -1, which no
                        // object's layer equals, so nothing is skipped here.
                        if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                        {
                            continue;
                        }

                        Renderer renderer = child.GetComponent<Renderer>();
                        if (renderer)
                        {
                            foreach (Material mat in renderer.sharedMaterials)
                            {
                                if (!mat)
                                {
                                    continue;
                                }
                                // Contains is case-sensitive, which is why 'Rotor' and 'rotor' are
                                // listed separately; a name like 'ROTOR' would not match.
                                if (mat.name.Contains("Rotor") || mat.name.Contains("Prop") || mat.name.Contains("rotor") || mat.name.Contains("AtSpeed") || mat.name.Contains("Static") || mat.name.Contains("Glass"))
                                {
                                    continue;
                                }

                                if (mat.shader)
                                {
                                    // Shader names are matched the same way; both 'Uber' and
                                    // 'UBER' are listed because of the case-sensitive test.
                                    if (mat.shader.name.Contains("Rotor") || mat.shader.name.Contains("rotor") || mat.shader.name.Contains("Prop") || mat.shader.name.Contains("prop") || mat.shader.name.Contains("GUI") || mat.shader.name.Contains("Particles") || mat.shader.name.Contains("Glass") || mat.shader.name.Contains("Uber") || mat.shader.name.Contains("UBER"))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Forgets the applied level so that the next SetupLOD call does its work even at the same
        /// quality.
        /// </summary>
        public void ResetLOD()
        {
            m_LodLevel = Model.ELodQuality.E_LOD_QUALITY_UNASSIGNED;
        }

        /// <summary>
        /// Maps a catalog config type string to a component kind by testing rules in order; the
        /// first match wins. A few WB-prefixed spellings are matched exactly, and the rest are
        /// case-sensitive substring tests. Because the 'engine'/'motor' rule comes early,
        /// 'wbmotormount' gives ENGINE; only the exact spelling 'WBMotorMount' gives MOTOR_MOUNT.
        /// Null, empty and unmatched strings all give DEFAULT.
        /// </summary>
        public static EModelComponentType GetComponentFromConfig(string configType)
        {
            if (string.IsNullOrEmpty(configType))
            {
                return ModelComponent.EModelComponentType.DEFAULT;
            }

            if (configType == "WBMotorMount" || configType == "WBMotorMount")
            {
                return EModelComponentType.MOTOR_MOUNT;
            }
            if (configType == "wbpinion" || configType == "WBpinion")
            {
                return EModelComponentType.PINION;
            }
            if (configType == "wbservo" || configType == "WBservo")
            {
                return EModelComponentType.SERVO;
            }
            if (configType == "WBweight" || configType == "WBWeight")
            {
                return EModelComponentType.WEIGHT;
            }

            // Tested before the 'motor' substring rule; otherwise 'WBdronemotor' would be classed
            // as ENGINE.
            if (configType == "WBdronemotor" || configType == "WBDroneMotor")
            {
                return EModelComponentType.MOTOR_MULTIROTOR;
            }
            // Case-sensitive: 'wbengine' matches here, but 'WBEngine' matches no rule below and
            // ends as DEFAULT.
            if (configType.Contains("engine") || configType.Contains("motor"))
            {
                return EModelComponentType.ENGINE;
            }
            if (configType.Contains("battery"))
            {
                return EModelComponentType.BATTERY;
            }
            // The servohorn exclusion keeps e.g. 'wbservohorn' out of SERVO, so it reaches the
            // SERVO_HORN rule next.
            if (configType.Contains("servo") && !configType.Contains("servohorn"))
            {
                return EModelComponentType.SERVO;
            }
            if (configType.Contains("servohorn"))
            {
                return EModelComponentType.SERVO_HORN;
            }
            // Exact match. Other strings containing 'muffler' are caught by the later substring
            // rule with the same result.
            if (configType == "muffler")
            {
                return EModelComponentType.MUFFLER;
            }
            if (configType.Contains("pitchgauge"))
            {
                return ModelComponent.EModelComponentType.PITCHGAUGE;
            }
            if (configType.Contains("canopy"))
            {
                return ModelComponent.EModelComponentType.CANOPY;
            }
            // 'NightLights' and 'nightlights' also map to GLOWROPE, but 'Nightlights' does not
            // match.
            if (configType.Contains("glowrope") || configType.Contains("NightLights") || configType.Contains("nightlights"))
            {
                return ModelComponent.EModelComponentType.GLOWROPE;
            }
            if (configType.Contains("modellight"))
            {
                return ModelComponent.EModelComponentType.GROUNDLIGHT;
            }
            if (configType.Contains("pitchgauge"))
            {
                return ModelComponent.EModelComponentType.PITCHGAUGE;
            }
            if (configType.Contains("canopy"))
            {
                return ModelComponent.EModelComponentType.CANOPY;
            }
            // Blade sets return DEFAULT explicitly, before the bodyshell, fuselage, muffler and
            // weapon rules can see them.
            if (configType.Contains("tailblades"))
            { 
                return ModelComponent.EModelComponentType.DEFAULT;
            }
            if (configType.Contains("mainblades"))
            {
                return ModelComponent.EModelComponentType.DEFAULT;
            }
            if (configType.Contains("bodyshell"))
            {
                return ModelComponent.EModelComponentType.BODY_SHELL;
            }
            // Only this rule and the weapon rule lowercase the input, so 'Fuselage' and 'FUSELAGE'
            // both match here.
            if (configType.ToLower().Contains("fuselage"))
            {
                return ModelComponent.EModelComponentType.FUSELAGE;
            }
            if (configType.Contains("muffler"))
            {
                return EModelComponentType.MUFFLER;
            }
            if (configType.Contains("weapon") || configType.ToLower().Contains("weapon"))
            {
                return EModelComponentType.WEAPON;
            }

            return ModelComponent.EModelComponentType.DEFAULT;
        }

        /*
        * Get this component type from class name
        */
        public static EModelComponentType GetComponentFromClassName(string configType)
        {
            // Uses the same ordered rules as GetComponentFromConfig, plus exact 'rotor' for ROTOR,
            // exact 'multirotorprop' for PROP_MULTIROTOR and a 'constraint' substring rule for
            // CONSTRAINT. The NightLights and blade rules are absent. Null or empty input still
            // gives DEFAULT, but an unmatched string gives NONE.
            if (string.IsNullOrEmpty(configType))
            {
                return ModelComponent.EModelComponentType.DEFAULT;
            }

            if (configType == "WBMotorMount" || configType == "WBMotorMount")
            {
                return EModelComponentType.MOTOR_MOUNT;
            }
            if (configType == "wbpinion" || configType == "WBpinion")
            {
                return EModelComponentType.PINION;
            }
            if (configType == "wbservo" || configType == "WBservo")
            {
                return EModelComponentType.SERVO;
            }
            if (configType == "WBweight" || configType == "WBWeight")
            {
                return EModelComponentType.WEIGHT;
            }

            if (configType == "WBdronemotor" || configType == "WBDroneMotor")
            {
                return EModelComponentType.MOTOR_MULTIROTOR;
            }
            if (configType.Contains("engine") || configType.Contains("motor"))
            {
                return EModelComponentType.ENGINE;
            }
            if (configType.Contains("battery"))
            {
                return EModelComponentType.BATTERY;
            }
            if (configType.Contains("servo") && !configType.Contains("servohorn"))
            {
                return EModelComponentType.SERVO;
            }
            if (configType.Contains("servohorn"))
            {
                return EModelComponentType.SERVO_HORN;
            }
            if (configType == "muffler")
            {
                return EModelComponentType.MUFFLER;
            }
            // Exact only, so a name like 'tailrotor' does not reach ROTOR; unless a later
            // substring rule matches, it ends as NONE.
            if (configType == "rotor")
            {
                return EModelComponentType.ROTOR;
            }
            if(configType == "multirotorprop")
            {
                return EModelComponentType.PROP_MULTIROTOR;
            }
            if (configType.Contains("pitchgauge"))
            {
                return ModelComponent.EModelComponentType.PITCHGAUGE;
            }
            if (configType.Contains("canopy"))
            {
                return ModelComponent.EModelComponentType.CANOPY;
            }
            if (configType.Contains("glowrope"))
            {
                return ModelComponent.EModelComponentType.GLOWROPE;
            }
            if (configType.Contains("modellight"))
            {
                return ModelComponent.EModelComponentType.GROUNDLIGHT;
            }
            if (configType.Contains("pitchgauge"))
            {
                return ModelComponent.EModelComponentType.PITCHGAUGE;
            }
            if (configType.Contains("canopy"))
            {
                return ModelComponent.EModelComponentType.CANOPY;
            }
            // Placed after the exact names and before bodyshell, so a string with both
            // 'constraint' and 'bodyshell' becomes CONSTRAINT.
            if(configType.Contains("constraint"))
            {
                return ModelComponent.EModelComponentType.CONSTRAINT;
            }
            if (configType.Contains("bodyshell"))
            {
                return ModelComponent.EModelComponentType.BODY_SHELL;
            }
            if(configType.ToLower().Contains("fuselage"))
            {
                return ModelComponent.EModelComponentType.FUSELAGE;
            }
            if (configType.Contains("muffler"))
            {
                return EModelComponentType.MUFFLER;
            }
            if (configType.Contains("weapon") || configType.ToLower().Contains("weapon"))
            {
                return EModelComponentType.WEAPON;
            }

            // NONE lets callers tell an unrecognised class name apart from empty input, which
            // gives DEFAULT.
            return ModelComponent.EModelComponentType.NONE;
        }

        /*
		 * Setup properties. Since we now support our new direct model format, this function is context
		 * specific and is used just from within the component model context
		 */
        protected void SetupDataFromProperties(Properties properties)
        {
            // Fills identity fields from catalog properties in a fixed order, and a later source
            // overrides an earlier one. For example, 'scenenode', when present, replaces the
            // reference taken from 'ident' or 'reference'. A non-numeric 'id' makes int.Parse
            // throw before any other field is set; the exception is only logged, and the old name,
            // parent, hashes and configType stay.
            try
            {
                string idString = properties.GetPropertyValue("id");
                int idInt = int.Parse(idString);
                configId = idInt;

                // 'ident' takes priority over separate 'name' and 'reference' properties and sets
                // both to the same value, e.g. ident 'tail_servo' gives name and reference
                // 'tail_servo'.
                string identString = properties.GetPropertyValue("ident");
                if (!string.IsNullOrEmpty(identString))
                {
                    m_Name = identString;
                    reference = identString;
                }
                else
                {
                    m_Name = properties.GetPropertyValue("name");
                    reference = properties.GetPropertyValue("reference");
                }

                // The scene node name becomes both gameObjectName and reference; name keeps the
                // value set above.
                string scenenode = properties.GetPropertyValue("scenenode");
                if (!string.IsNullOrEmpty(scenenode))
                {
                    gameObjectName = scenenode;
                    reference = scenenode;
                }

                // Lowercase 'parent' is tried before 'Parent'.
                string parentstring = properties.GetPropertyValue("parent");
                if (string.IsNullOrEmpty(parentstring))
                {
                    parentstring = properties.GetPropertyValue("Parent");
                }

                // The parent is stored as a hash of the parent's name, not as its id; no parent is
                // 0. PostSetup, SelectComponent and DeselectComponent look it up by that value
                // first, then fall back to the plain name.
                parentId = string.IsNullOrEmpty(parentstring) ? 0 : Util.hashInt(parentstring);
                // Kept as written so that PostSetup and selection can fall back to a name lookup
                // when the hash lookup fails.
                parentName = parentstring;

                // Hashed only after reference has its final value, so hashReference matches the
                // 'scenenode' value when that property exists.
                hashName = Util.hashInt(name);
                hashReference = Util.hashInt(reference);

                // Set last, so a failure above leaves the previous configType in place.
                configType = properties.GetPropertyValue("config_type");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The call to Setup() is virtual, so subclass set-up runs here too, after the fields are
        /// filled. Exceptions from either step are logged and swallowed, and a partly set-up
        /// component is kept.
        /// </summary>
        public virtual void Setup(Properties properties)
		{
            try
            {
                /**
                 * Lets get our properties working here
                 * */
                SetupDataFromProperties(properties);

                // setup additional
                Setup();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
		}

        // assumes that we have some kind of model set
        public virtual void SetupSound()
        {
            
        }

        public virtual void OnToggleMesh(bool isVisible)
        {

        }

        public virtual void OnChildComponentChanged(ModelComponent child)
        {
        }

        /// <summary>
        /// No duplicate check; see m_ChildrenIds.
        /// </summary>
        public virtual void AddChild(int id)
        {
            m_ChildrenIds.Add(id);
        }

        /// <summary>
        /// Removes only the first matching entry, and does nothing if the id is absent.
        /// </summary>
        public virtual void RemoveChild(int id)
        {
            m_ChildrenIds.Remove(id);
        }

        public virtual void OnEnterFullscreenMenu()
        {

        }
        public virtual void OnLeaveFullscreenMenu()
        {

        }

        /// <summary>
        /// Returns the first child entry that is not -1, else configId. For example, children [-1,
        /// 734] give 734, while an empty list or a list of only -1 entries gives configId. The
        /// entries are the children's name hashes added by PostSetup.
        /// </summary>
        public virtual int GetConfigurationId()
        {
            if (m_ChildrenIds.Count > 0)
            {
                foreach (int id in m_ChildrenIds)
                {
                    if (id != -1)
                    {
                        return id;
                    }
                }
            }
            return configId;
        }

        /// <summary>
        /// Sets shadows on every descendant of each object from GetGameObjects, driven by
        /// CameraManager.renderQuality. SetupMipmapBias reads ApplicationManager's renderQuality
        /// instead. Ultra low turns off shadows on Model-layer objects and hides those named with
        /// 'SV'. Low and medium turn on 'SV'/'Shadow' objects as two-sided shadow casters and turn
        /// off shadows on the rest. High and ultra high hide 'SV' objects and give the rest full
        /// shadows.
        /// </summary>
        public void SetupQuality()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                GameObject[] gameObjects = GetGameObjects();
                if (gameObjects != null)
                {
                    foreach (GameObject g in gameObjects)
                    {
                        if (!g)
                        {
                            continue;
                        }

                        // Fetched once per object; without a CameraManager nothing is changed.
                        CameraManager cameraManager = CameraManager.instance;
                        if (cameraManager)
                        {
                            switch (cameraManager.renderQuality)
                            {
                                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                                    {
                                        List<GameObject> children = Util.GetAllChildren(g);
                                        foreach (GameObject child in children)
                                        {
                                            // Ultra low touches only objects on the 'Model' layer;
                                            // objects on other layers keep whatever an earlier
                                            // quality set.
                                            if (child.layer != LayerMask.NameToLayer("Model"))
                                            {
                                                continue;
                                            }

                                            Renderer renderer = child.GetComponent<Renderer>();
                                            if (renderer)
                                            {
                                                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                renderer.receiveShadows = false;
                                            }

                                            if (child.name.Contains("SV"))
                                            {
                                                // Disabled here; only the low/medium branch turns
                                                // such objects on again.
                                                child.SetActive(false);
                                            }
                                        }
                                    }
                                    break;
                                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                                    {
                                        List<GameObject> children = Util.GetAllChildren(g);
                                        foreach (GameObject child in children)
                                        {
                                            // Rotor discs never cast shadows at low and above; at
                                            // low and medium they also receive none.
                                            if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                            {
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                    renderer.receiveShadows = false;
                                                }
                                                continue;
                                            }

                                            // 'Shadow' in a name counts only in this branch; the
                                            // other branches test 'SV' alone.
                                            if (child.name.Contains("SV") || child.name.Contains("Shadow"))
                                            {
                                                child.SetActive(true);
                                                // Moving the object to ShadowVolume takes it off the
                                                // Model layer, so a later switch to ultra low, which
                                                // handles only Model-layer objects, leaves it as set
                                                // here.
                                                child.layer = LayerMask.NameToLayer("ShadowVolume");

                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                                                    renderer.receiveShadows = false;
                                                }
                                            }
                                            else
                                            {
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                    renderer.receiveShadows = false;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                                    {
                                        List<GameObject> children = Util.GetAllChildren(g);
                                        foreach (GameObject child in children)
                                        {
                                            if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                            {
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                    // At high and ultra high, rotor discs receive
                                                    // shadows but still cast none.
                                                    renderer.receiveShadows = true;
                                                }
                                                continue;
                                            }

                                            if (child.name.Contains("SV"))
                                            {
                                                // Hidden here, and ordinary objects take over shadow
                                                // casting with ShadowCastingMode.On.
                                                child.SetActive(false);
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                    renderer.receiveShadows = false;
                                                }
                                            }
                                            else
                                            {
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                                                    renderer.receiveShadows = true;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                                    {
                                        List<GameObject> children = Util.GetAllChildren(g);
                                        foreach (GameObject child in children)
                                        {
                                            if (child.layer == LayerMask.NameToLayer("RotorDisc"))
                                            {
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                    renderer.receiveShadows = true;
                                                }
                                                continue;
                                            }

                                            if (child.name.Contains("SV"))
                                            {
                                                child.SetActive(false);
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                                    renderer.receiveShadows = false;
                                                }
                                            }
                                            else
                                            {
                                                Renderer renderer = child.GetComponent<Renderer>();
                                                if (renderer)
                                                {
                                                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                                                    renderer.receiveShadows = true;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /**
         * When we detect a level in the catalog type
         * */
        public virtual void OnSceneLoadStart()
        {

        }

        public virtual void OnSceneLoadEnd()
        {

        }

        public virtual void SetupCollision()
        {

        }

        public virtual void Reload(json.component_data componentData)
		{

		}

		public virtual void OnEnable ()
		{
			
		}

        public virtual void OnDisable ()
		{
			
		}

        public virtual void OnReset()
        {

        }

        public virtual void OnEnterModelState(Model.ModelStates state)
		{
            
        }

        public virtual void OnLeaveModelState(Model.ModelStates state)
		{
            
        }

        /// <summary>
        /// No state has any effect in the base class; each case only breaks.
        /// </summary>
        public virtual void OnEnterWorkbenchState(Model.ModelWorkbenchStates state)
		{
			switch (state) 
			{
                // normal state of the workbench
			    case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL: break;
				default: break;
			}
		}

        public virtual void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state)
		{
			switch (state) 
			{
                    // normal state of the workbench
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL: break;
			    default: break;
			}
		}

        public virtual void OnEnterFlightState(Model.ModelFlightStates state)
		{
			switch (state) 
			{
			    // normal state of the flight
			    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL: break;
			    default: break;
			}
		}

        public virtual void OnLeaveFlightState(Model.ModelFlightStates state)
		{
			switch (state) 
			{
			    // normal state of the flight
			    case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL: break;
			    default: break;
			}
		}

        public virtual void BuildTransformationData()
        {

        }

        public virtual void UpdateSetup()
        {
            
        }

        /// <summary>
        /// Returns a new, empty component_data; subclasses with state to save override it.
        /// </summary>
        public virtual json.component_data ToJson()
        {
            json.component_data data = new json.component_data();
            return data;
        }

        /// <summary>
        /// Delegates to the owner model; without an owner the call does nothing.
        /// </summary>
        public virtual void SetComponentDataFromSetupData(int configId, string path, bool bSaveSetup)
        {   
            if (owner)
            {
                owner.SetDefaultComponentDataFromSetupData(configId, path, bSaveSetup);
            }
        }

        /*
		 * This returns the primary gameobject attached to this component
		 */
        public virtual GameObject GetGameObject()
        {
            // Null in the base class. ComponentChange uses it as its last way to find a target.
            return null;
        }

        public virtual GameObject[] GetGameObjects()
        {
            // Null in the base class. GetSelectable, GetSelectables and SetupQuality check for
            // null, while OnComponentChange, SetupLOD and SetupMipmapBias() iterate it directly
            // and only log the resulting exception.
            return null;
        }

        public virtual Selectable GetSelectable()
        {
            // Looks only at the root objects, not their descendants, and returns the first
            // Selectable found on a root that is still alive; null when none has one.
            try
            {
                GameObject[] gameObjects = GetGameObjects();
                if (gameObjects != null)
                {
                    foreach (GameObject g in gameObjects)
                    {
                        if (!g)
                        {
                            continue;
                        }

                        Selectable selectable = g.GetComponent<Selectable>();
                        if (selectable)
                        {
                            return selectable;
                        }
                    }
                }
            } catch(Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }

        public virtual Selectable[] GetSelectables()
        {
            try
            {
                // Collects root Selectables first, each followed by its descendants' Selectables,
                // in the order of GetGameObjects. A null array gives an empty result; null is
                // returned only after a caught exception.
                List<Selectable> selectables = new List<Selectable>();

                GameObject[] gameObjects = GetGameObjects();
                if (gameObjects != null)
                {
                    foreach (GameObject g in gameObjects)
                    {
                        if (!g)
                        {
                            continue;
                        }

                        Selectable selectable = g.GetComponent<Selectable>();
                        if (selectable)
                        {
                            selectables.Add(selectable);
                        }

                        List<GameObject> allChildren = Util.GetAllChildren(g);
                        foreach (GameObject child in allChildren)
                        {
                            Selectable childSelectable = child.GetComponent<Selectable>();
                            if (childSelectable)
                            {
                                selectables.Add(childSelectable);
                            }
                        }
                    }
                }

                return selectables.ToArray();

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }

        public virtual void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {

        }

        public virtual void SceneUnloaded(Scene scene)
        {

        }

        /// <summary>
        /// Selection climbs the parent chain. When the parent resolves (by id, then name, then
        /// lowercase name), the call moves up to it, so selecting any part selects the whole
        /// top-level component. Only a root, or a child whose parent cannot be found, marks its own
        /// Selectables and all their descendants as selected.
        /// </summary>
        public virtual void SelectComponent()
        {
            ModelComponent parent = null;
            if (parentId != 0)
            {
                parent = owner.GetComponentById(parentId);
                // look by name if possible
                if (parent == null)
                {
                    parent = owner.GetComponentByName(parentName);
                }
                if (parent == null)
                {
                    parent = owner.GetComponentByName(parentName.ToLower());
                }
            }

            if (parentId == 0 || parent == null)
            {
                Selectable[] selectables = GetSelectables();
                foreach(Selectable selectable in selectables)
                {
                    selectable.isSelected = true;
                    List<GameObject> allChildren = Util.GetAllChildren(selectable.gameObject);
                    foreach(GameObject go in allChildren)
                    {
                        Selectable childSelectable = go.GetComponent<Selectable>();
                        if (childSelectable)
                        {
                            childSelectable.isSelected = true;
                        }
                    }
                }
            }
            else
            {
                parent.SelectComponent();
            }
        }

        /// <summary>
        /// Mirror of SelectComponent: deselection is also passed up to the top-most parent that can
        /// be found, so deselecting a child clears the whole top-level component.
        /// </summary>
        public virtual void DeselectComponent()
        {
            ModelComponent parent = null;
            if (parentId != 0)
            {
                parent = owner.GetComponentById(parentId);
                // look by name if possible
                if (parent == null)
                {
                    parent = owner.GetComponentByName(parentName);
                }
                if (parent == null)
                {
                    parent = owner.GetComponentByName(parentName.ToLower());
                }
            }

            if (parentId == 0 || parent == null)
            {
                Selectable[] selectables = GetSelectables();
                foreach (Selectable selectable in selectables)
                {
                    selectable.isSelected = false;
                    List<GameObject> allChildren = Util.GetAllChildren(selectable.gameObject);
                    foreach (GameObject go in allChildren)
                    {
                        Selectable childSelectable = go.GetComponent<Selectable>();
                        if (childSelectable)
                        {
                            childSelectable.isSelected = false;
                        }
                    }
                }
            }
            else
            {
                parent.DeselectComponent();
            }
        }

		public virtual void OnValidate()
		{

		}

        public virtual void WriteToDatabase()
        {
            
        }

        public virtual void OnGUI()
        {
            
        }

        public virtual void SetupInput()
        {
        }

        public virtual void OnFunctionActivate(int functionId, bool bActive)
        {

        }

        public virtual void SetupVolume()
        {

        }


        /**
         * Sets up a default network for this component
         */
        [Button]
        public virtual void SetupComponentNetworkDefaults()
        {

        }

        public bool UpdateComponentData()
        {
            // Refreshes m_ComponentData from PluginManager using this component's hashReference as
            // the key. The bool comes straight from GetComponentDataById.
            return PluginManager.instance.GetComponentDataById(m_HashReference, ref m_ComponentData);
        }

        public bool UpdateComponentData(int hashReference)
        {
            // Same lookup with an explicit key, such as another component's hashReference; the
            // result still goes into this component's m_ComponentData.
            return PluginManager.instance.GetComponentDataById(hashReference, ref m_ComponentData);
        }

        /**
         * Sets up the mipmapbias to optimise performance under lower quality
         * */
        public void SetupMipmapBias(GameObject gameObject)
        {
            // Sets mipMapBias on the main texture of each material under gameObject, based on
            // ApplicationManager.renderQuality. Positive values pick coarser mip levels and
            // negative values finer ones: 0.5 at ultra low, 0 at medium, -2 at ultra high. The
            // bias belongs to the Texture asset, so every material and object that shares the
            // texture changes too.
            ApplicationManager applicationManager = ApplicationManager.instance;

            List<GameObject> allChildren = Util.GetAllChildren(gameObject);
            foreach(GameObject child in allChildren)
            {

                // GetComponentsInChildren already includes the child's own renderer, so that
                // renderer can be handled twice; each write sets the same value.
                List<Renderer> renderers = new List<Renderer>(child.GetComponentsInChildren<Renderer>());
                Renderer renderer = child.GetComponent<Renderer>();
                if(renderer)
                {
                    renderers.Add(renderer);
                }

                /**
                 * Get all materials and set their mipmap bias
                 * */
                foreach(Renderer r in renderers)
                {
                    foreach(Material mat in r.sharedMaterials)
                    {
                        // Materials without a _MainTex property are skipped, so only their main
                        // texture is ever changed.
                        if(mat.HasProperty("_MainTex"))
                        {
                            Texture tex = mat.mainTexture;
                            if(tex)
                            {
                                switch(applicationManager.renderQuality)
                                {
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW: tex.mipMapBias = 0.5f; break;
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW: tex.mipMapBias = 0.25f; break;
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM: tex.mipMapBias = 0.0f; break;
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH: tex.mipMapBias = -0.5f; break;
                                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH: tex.mipMapBias = -2.0f; break;
                                    default: break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the bias to each object from GetGameObjects in turn. An exception on any object
        /// stops the remaining ones and is logged.
        /// </summary>
        public virtual void SetupMipmapBias()
        {
            try
            {
                GameObject[] gameObjects = GetGameObjects();
                foreach (GameObject go in gameObjects)
                {
                    SetupMipmapBias(go);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
}
