/*
 * Base component for scripted colliders. It holds the template object, trigger flag, physics
 * material and a serialized position, rotation and scale, registers itself with WeldetroUtil on
 * Start and unregisters on destroy. Subclasses override UpdateCollisionData and toJSONStructure;
 * the base toJSONStructure exports only the trigger flag, material and stored transform.
 * GetJsonMaterial copies the assigned physics material into its JSON form. GetMeshCollisionName
 * builds the relative path of a collision mesh file for a given object in the loaded scene.
 */
using UnityEngine;

namespace weldetro
{
	//************************************************************************
	// Name				:	WeldetroCollider
	// Description		:	Base collider class
	//************************************************************************

	[ExecuteInEditMode]
	public class WeldetroCollider : MonoBehaviour
	{
	    public bool m_AutoUpdateBounds = true;
		public GameObject m_TemplateGameObject;
		public bool m_IsTrigger;

		public WeldetroPhysicsMaterial m_Material;

		/// <summary>
		/// These three are serialized but private, so they are set in the Inspector or through the
		/// position, rotation and scale properties. Their defaults form an identity transform.
		/// </summary>
		[SerializeField] private Vector3 m_Position = Vector3.zero;
		[SerializeField] private Quaternion m_Rotation = Quaternion.identity;
		[SerializeField] private Vector3 m_Scale = Vector3.one;

		public GameObject templateGameObject
		{
			get { return m_TemplateGameObject; }
			set { m_TemplateGameObject = value; }
		}

		public bool autoUpdateBounds
		{
			get { return m_AutoUpdateBounds; }
			set { m_AutoUpdateBounds = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		public Vector3 position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		public Quaternion rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}

		public Vector3 scale
		{
			get { return m_Scale; }
			set { m_Scale = value; }
		}

		/// <summary>
		/// With ExecuteInEditMode, Start and OnDestroy also run in the editor, so registration with
		/// WeldetroUtil happens there too.
		/// </summary>
		void Start()
		{
			WeldetroUtil.ComponentStart(this);
		}

	    void OnDestroy()
        {
            WeldetroUtil.ComponentDestroy(this);
        }

		/// <summary>
		/// Does nothing here. Subclasses such as WeldetroBoxCollider recompute their shape data in
		/// their own versions.
		/// </summary>
		public virtual void UpdateCollisionData() {}

		/// <summary>
		/// Base record with no collider type. Subclasses such as WeldetroBoxCollider fill in their
		/// own shape fields.
		/// </summary>
		public virtual weldetro.json.collider toJSONStructure()
		{
			weldetro.json.collider collider = new weldetro.json.collider();
			collider.isTrigger = isTrigger;
			
            weldetro.json.physics_material jsonMat = GetJsonMaterial();
			collider.physicsMaterial = jsonMat;

			// Values come from the serialized fields, not from the GameObject's Transform.
			collider.transform.position = new weldetro.json.vec4(m_Position.x, m_Position.y, m_Position.z);
			collider.transform.scale = new weldetro.json.vec4(m_Scale.x, m_Scale.y, m_Scale.z);
			collider.transform.orientation = new weldetro.json.vec4(m_Rotation.x, m_Rotation.y, m_Rotation.z, m_Rotation.w);

 			return collider;
		}

		public virtual weldetro.json.physics_material GetJsonMaterial()
		{
            weldetro.json.physics_material jsonMat = new weldetro.json.physics_material();
			// With no material assigned, a default-constructed record is returned, so this
			// implementation never returns null.
			if (m_Material)
			{
				jsonMat.dynamicFriction = m_Material.dynamicFriction;
				jsonMat.staticFriction = m_Material.staticFriction;
				jsonMat.restitution = m_Material.restitution;
                jsonMat.roughness = m_Material.roughness;
			}
            return jsonMat;
        }

        /// <summary>
        /// Example: an object named Rock in scene Harbor, outside a customer release and with no
        /// usable collisionMeshName, gives ../../media/collision/Harbor/Rock.collisionmesh. In a
        /// customer release the same object gives Harbor/Rock.collisionmesh.
        /// </summary>
        public string GetMeshCollisionName(GameObject go)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            bool enableDLL = false;
            bool customerRelease = false;
			// Without an ApplicationManager instance both flags stay false, so the non-customer
			// path is used.
			if (applicationManager)
			{
	            enableDLL = applicationManager.m_EnableDLL;
	            customerRelease = applicationManager.isCustomerRelease;
			}

            string fullSceneryPath = Application.dataPath;
            // The folder is the name of the currently loaded scene, so the result depends on which
            // scene is active at call time.
            string sceneryName = Application.loadedLevelName;
            string sceneryFolder = sceneryName;
            string collisionFileName = go.name + ".collisionmesh";

            // grab prefix if any
            WeldetroMeshCollider meshCollider = go.GetComponent<WeldetroMeshCollider>();
            // A WeldetroMeshCollider's collisionMeshName replaces the object name unless that name
            // is empty or "CombineMesh".
            if (meshCollider && meshCollider.collisionMeshName != "CombineMesh" && meshCollider.collisionMeshName != string.Empty)
            {
                collisionFileName = meshCollider.collisionMeshName + ".collisionmesh";
            }

            string relativeResourcePath = "../../../media/collision/";
            relativeResourcePath = "../../media/collision/";
            if (customerRelease == true)
            {
                // Customer releases drop the relative prefix, so the path starts at the scene
                // folder.
                relativeResourcePath = string.Empty;
            }

            string fullPath = fullSceneryPath + "/" + relativeResourcePath + sceneryFolder;
            string stagingArea = fullPath + "/" + collisionFileName;
            // Only the relative path is returned. go must be non-null, because go.name is read
            // before any check.
            return relativeResourcePath + sceneryFolder + "/" + collisionFileName;
        }
	}
}
