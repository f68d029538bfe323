/*
 * Registers a rigid body with the native Weldetro plugin. In Awake it serializes its settings,
 * bounds, collidable layers, world transform and every attached WeldetroCollider into JSON, then
 * sends that as a createRigidBody event through ApplicationManager. Each Update, a kinematic body
 * pushes its transform to the plugin, and a non-static body in play mode copies the plugin's
 * position and orientation back. It also builds collision file paths under
 * media/collision/<scene>, writes those files for its hierarchy, and removes its collision mesh
 * ids on destroy. ExecuteInEditMode makes Awake and Update run in the editor as well.
 */
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
	[ExecuteInEditMode]	//using execute in edit mode, will call the update in editor!
	public class WeldetroRigidBody : MonoBehaviour
	{
		public static  int m_IdExt = 1;

		/// <summary>
		/// Plugin key for this body. CreateRigidBody sets it to the component's instance ID, and
		/// every plugin call below passes it through the id property. Until then it holds its
		/// serialized value.
		/// </summary>
		public 		int			m_Id;

		//rigidbody settings
		public		int				m_NumSolverIterations = 10;

		public 		float			m_Mass = 1f; //in kg
		public		float			m_Drag;
		public		float			m_AngularDrag = 0.05f;

		public 		bool			m_UseGravity = true;

		/// <summary>
		/// Kinematic takes precedence in Update: the body's own transform is pushed to the plugin
		/// each frame instead of being read back.
		/// </summary>
		public 		bool			m_IsKinematic;
		/// <summary>
		/// Static bodies are never read back from the plugin in Update; only non-static bodies have
		/// their transform overwritten in play mode.
		/// </summary>
		public		bool			m_IsStatic = true;

		public		bool			m_AutoWind = true;
		public		bool			m_AutoBouyancy = true;

		public		Vector3			m_CenterOfMass = Vector3.zero;

		/// <summary>
		/// Plugin ids of collision meshes tied to this body. OnDestroy removes each of them from
		/// the plugin and then clears the list.
		/// </summary>
		private		List <int>		m_CollisionMeshes = new List <int>();
		/// <summary>
		/// Terrain collision ids. OnDestroy removes them through the same RemoveCollisionMesh call
		/// as mesh ids.
		/// </summary>
		private		List <int>		m_TerrainMeshes = new List <int>();

		public int id
		{
			get	{ return m_Id; }
		}

		/// <summary>
		/// Like the other settings below, this setter only stores the value. CreateRigidBody copies
		/// these fields into the JSON once, during Awake.
		/// </summary>
		public int numSolverIterations
		{
			get	{ return m_NumSolverIterations; }
			set
			{
				m_NumSolverIterations = value;
			}
		}

		public float mass
		{
			get { return m_Mass; }
			set
			{
				m_Mass = value;
			}
		}

		public float drag
		{
			get { return m_Drag; }
			set
			{
				m_Drag = value;
			}
		}

		public float angularDrag
		{
			get { return m_AngularDrag; }
			set
			{
				m_AngularDrag = value;
			}
		}

		public bool useGravity
		{
			get { return m_UseGravity; }
			set
			{
				m_UseGravity = value;
			}
		}

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set
			{
				m_IsKinematic = value;
			}
		}

		public bool isStatic
		{
			get { return m_IsStatic; }
			set
			{
				m_IsStatic = value;
			}
		}

		public bool autoWind
		{
			get { return m_AutoWind; }
			set
			{
				m_AutoWind = value;
			}
		}

		public bool autoBouyancy
		{
			get { return m_AutoBouyancy; }
			set
			{
				m_AutoBouyancy = value;
			}
		}

		/// <summary>
		/// The setter replaces the list outright, so ids in the previous list are no longer removed
		/// by OnDestroy.
		/// </summary>
		public List <int> collisionMeshes
		{
			get { return m_CollisionMeshes; }
			set { m_CollisionMeshes = value; }
		}

		public List <int> terrainMeshes
		{
			get { return m_TerrainMeshes; }
			set { m_TerrainMeshes = value; }
		}

		/// <summary>
		/// Unlike the other setters, this one also sends the new value to the plugin at once
		/// through SetCenterOfMass.
		/// </summary>
		public Vector3 centerOfMass
		{
			get { return m_CenterOfMass; }
			set
			{
				m_CenterOfMass = value;
				SetCenterOfMass( value );
			}
		}

		/// <summary>
		/// Builds the relative path of a GameObject's collision mesh file. The file name is the
		/// WeldetroMeshCollider's collisionMeshName when that is set and is not "CombineMesh";
		/// otherwise it is the GameObject name. Either way ".collisionmesh" is appended. Without an
		/// ApplicationManager the release flag stays false.
		/// </summary>
		public string GetMeshCollisionName( GameObject go )
		{
			ApplicationManager appManager = ApplicationManager.instance;

			bool enableDLL = false;
			bool isCustomerRelease = false;

			if ( appManager )
			{
				enableDLL = appManager.m_EnableDLL;
				isCustomerRelease = appManager.isCustomerRelease;
			}

			string levelPath = Application.dataPath;
			string loadedLevel = Application.loadedLevelName;
			string sceneName = loadedLevel;

			string meshName = go.name + ".collisionmesh";
			WeldetroMeshCollider meshCollider = go.GetComponent <WeldetroMeshCollider>();

			if ( meshCollider && ( ( meshCollider.collisionMeshName != "CombineMesh" ) && ( meshCollider.collisionMeshName != string.Empty ) ) )
			{
				meshName = meshCollider.collisionMeshName + ".collisionmesh";
			}

			string extension = "../../../media/collision/";
			extension = "../../media/collision/";

			// In a customer release the path starts directly at the scene folder.
			if ( isCustomerRelease == true )
			{
				extension = string.Empty;
			}

			string folderPath = levelPath + "/" + extension + sceneName;
			string meshPath = folderPath + "/" + meshName;

			// For GameObject "Rock" in scene "Level1" this returns
			// "../../media/collision/Level1/Rock.collisionmesh". In a customer release it returns
			// "Level1/Rock.collisionmesh".
			return ( extension + sceneName + "/" + meshName );
		}

		/// <summary>
		/// Same naming rule as the overload above, applied to this component's own GameObject;
		/// CreateMeshCollision uses this form.
		/// </summary>
		public string GetMeshCollisionName()
		{
			ApplicationManager appManager = ApplicationManager.instance;

			bool enableDLL = false;
			bool isCustomerRelease = false;

			if ( appManager )
			{
				enableDLL = appManager.m_EnableDLL;
				isCustomerRelease = appManager.isCustomerRelease;
			}

			string levelPath = Application.dataPath;
			string loadedLevel = Application.loadedLevelName;
			string sceneName = loadedLevel;

			string meshName = gameObject.name + ".collisionmesh";
			WeldetroMeshCollider meshCollider = gameObject.GetComponent <WeldetroMeshCollider>();

			if ( meshCollider && ( ( meshCollider.collisionMeshName != "CombineMesh" ) && ( meshCollider.collisionMeshName != string.Empty ) ) )
			{
				meshName = meshCollider.collisionMeshName + ".collisionmesh";
			}

			string extension = "../../../media/collision/";
			extension = "../../media/collision/";

			if (isCustomerRelease == true)
			{
				extension = string.Empty;
			}

			string folderPath = levelPath + "/" + extension + sceneName;
			string meshPath = folderPath + "/" + meshName;

			return (extension + sceneName + "/" + meshName);
		}

		/// <summary>
		/// Loads this body's collision mesh file in the plugin, places it with this GameObject's
		/// world position, lossy scale and rotation, then builds it. Returns the plugin's mesh id,
		/// or 0 when mesh is null or the DLL flag is off.
		/// </summary>
		private int CreateMeshCollision( Mesh mesh )
		{
			int meshId = 0;

			ApplicationManager appManager = ApplicationManager.instance;
			PluginManager pluginManager = appManager.pluginManager;

			// Load file from the CollisionMesh folder if it exist
			bool enableDLL = false;
			bool isCustomerRelease = false;

			if ( appManager )
			{
				enableDLL = appManager.m_EnableDLL;
				isCustomerRelease = appManager.isCustomerRelease;
			}

			if ( mesh )
			{
				string collisionMeshName = GetMeshCollisionName();

				if ( enableDLL == true )
				{
					if ( pluginManager )
					{
						// meshId is whatever the plugin returns for the path built by
						// GetMeshCollisionName; the transform and build calls below use that id.
						meshId = pluginManager.LoadCollisionMeshFromFile( collisionMeshName );
					}

					WeldetroVec pos = WeldetroVec.zero;
					WeldetroVec scale = WeldetroVec.zero;
					WeldetroVec rot = WeldetroVec.zero;

					if ( transform )
					{
						pos.x = transform.position.x;
						pos.y = transform.position.y;
						pos.z = transform.position.z;

						scale.x = transform.lossyScale.x;
						scale.y = transform.lossyScale.y;
						scale.z = transform.lossyScale.z;

						// WeldetroVec carries the rotation quaternion as w, x, y, z. Unlike the
						// read-back in Update, no axis is negated here.
						rot.w = transform.rotation.w;
						rot.x = transform.rotation.x;
						rot.y = transform.rotation.y;
						rot.z = transform.rotation.z;
					}
					else
					{
						// Without a transform, the identity placement is used: the origin, unit
						// scale and identity rotation (w = 1).
						pos.x = 0.0f;
						pos.y = 0.0f;
						pos.z = 0.0f;

						scale.x = 1.0f;
						scale.y = 1.0f;
						scale.z = 1.0f;

						rot.w = 1.0f;
						rot.x = 0.0f;
						rot.y = 0.0f;
						rot.z = 0.0f;
					}

					pluginManager.SetCollisionTransform( meshId, pos, scale, rot );

					for ( int i = 0; i < mesh.subMeshCount; ++i )
					{
					}

					// Building happens after the transform is set, on the same id.
					pluginManager.BuildCollisionMesh( meshId );
				}
			}

			return meshId;
		}

		/// <summary>
		/// Terrain counterpart of GetMeshCollisionName. The file is named after the
		/// WeldetroTerrainCollider's name unless that is "CombineMesh", and ".collisionterrain" is
		/// appended.
		/// </summary>
		public string GetTerrainCollisionName()
		{
			ApplicationManager appManager = ApplicationManager.instance;

			bool enableDLL = false;
			bool isCustomerRelease = false;

			if ( appManager )
			{
				enableDLL = appManager.m_EnableDLL;
				isCustomerRelease = appManager.isCustomerRelease;
			}

			string levelPath = Application.dataPath;
			string loadedLevel = Application.loadedLevelName;
			string sceneName = loadedLevel;

			string terrainName = gameObject.name + ".collisionterrain";
			WeldetroTerrainCollider terrainCollider = gameObject.GetComponent <WeldetroTerrainCollider>();

			if ( terrainCollider && ( terrainCollider.name != "CombineMesh" ) )
			{
				terrainName = terrainCollider.name + ".collisionterrain";
			}

			string extension = "../../../media/collision/";
			extension = "../../media/collision/";

			if ( isCustomerRelease == true )
			{
				extension = string.Empty;
			}

			string folderPath = levelPath + "/" + extension + sceneName;
			string meshPath = folderPath + "/" + terrainName;

			// "Hills" in scene "Level1" gives
			// "../../media/collision/Level1/Hills.collisionterrain", or
			// "Level1/Hills.collisionterrain" in a customer release.
			return ( extension + sceneName + "/" + terrainName );
		}

		/// <summary>
		/// Same load, place and build sequence as CreateMeshCollision, but for the terrain file.
		/// There is no mesh check here, so only the DLL flag decides whether anything is loaded.
		/// </summary>
		private int CreateTerrainCollision( WeldetroTerrainCollider terrainCollider )
		{
			int meshId = 0;

			ApplicationManager appManager = ApplicationManager.instance;
			PluginManager pluginManager = appManager.pluginManager;

			// Load file from the CollisionMesh folder if it exist
			bool enableDLL = false;
			bool isCustomerRelease = false;

			if ( appManager )
			{
				enableDLL = appManager.m_EnableDLL;
				isCustomerRelease = appManager.isCustomerRelease;
			}

			string collisionMeshName = GetTerrainCollisionName();

			if ( enableDLL == true )
			{
				meshId = pluginManager.LoadCollisionTerrainFromFile( collisionMeshName );

				WeldetroVec pos = WeldetroVec.zero;
				WeldetroVec scale = WeldetroVec.zero;
				WeldetroVec rot = WeldetroVec.zero;

				if ( transform )
				{
					pos.x = transform.position.x;
					pos.y = transform.position.y;
					pos.z = transform.position.z;

					scale.x = transform.lossyScale.x;
					scale.y = transform.lossyScale.y;
					scale.z = transform.lossyScale.z;

					rot.w = transform.rotation.w;
					rot.x = transform.rotation.x;
					rot.y = transform.rotation.y;
					rot.z = transform.rotation.z;
				}
				else
				{
					pos.x = 0.0f;
					pos.y = 0.0f;
					pos.z = 0.0f;

					scale.x = 1.0f;
					scale.y = 1.0f;
					scale.z = 1.0f;

					rot.w = 1.0f;
					rot.x = 0.0f;
					rot.y = 0.0f;
					rot.z = 0.0f;
				}

				pluginManager.SetCollisionTerrainTransform( meshId, pos, scale, rot );

				pluginManager.BuildTerrainCollisionMesh( meshId );
			}

			return meshId;
		}

		/// <summary>
		/// Because of ExecuteInEditMode, this also runs in the editor outside play mode, so
		/// CreateRigidBody runs there too.
		/// </summary>
		void Awake()
		{
			CreateRigidBody();
		}

		/// <summary>
		/// Returns a freshly constructed WeldetroActorEventData with no fields filled in.
		/// </summary>
		WeldetroActorEventData GetEventData()
		{
			WeldetroActorEventData	data = new WeldetroActorEventData();

			return data;
		}

		private void CreateRigidBodyFromBinary()
		{
		}

		/// <summary>
		/// Serializes this body into weldetro.json.actor_event_data and sends it as a
		/// createRigidBody plugin event. Any exception is caught and logged, so Awake never throws
		/// from here.
		/// </summary>
		private void CreateRigidBody()
		{
			try
			{
				ApplicationManager appManager = ApplicationManager.instance;

				// m_Id must be set before componentId is filled, because the id property returns
				// it. actorId, by contrast, is the GameObject's instance ID.
				m_Id = GetInstanceID();

				weldetro.json.actor_event_data	data = new weldetro.json.actor_event_data();

				// Actor
				data.actorData.actorId = gameObject.GetInstanceID();
				data.actorData.actorName = gameObject.name;

				// Component - Rigidbody
				data.componentData.componentId = id;
				data.componentData.rigidBody.numSolverIterations = numSolverIterations;
				data.componentData.rigidBody.mass = mass;
				data.componentData.rigidBody.drag = drag;
				data.componentData.rigidBody.angularDrag = angularDrag;
				data.componentData.rigidBody.useGravity = useGravity;
				data.componentData.rigidBody.isKinematic = isKinematic;
				data.componentData.rigidBody.isStatic = isStatic;
				data.componentData.rigidBody.autoWind = autoWind;
				data.componentData.rigidBody.autoBouyancy = autoBouyancy;

				// Rigidbodys GameObject
				data.componentData.rigidBody.layer.value = gameObject.layer;
				data.componentData.rigidBody.layer.name = LayerMask.LayerToName( gameObject.layer );

				// Bounds are sent as min and max corners. With center (0, 1, 0) and extents (1, 1,
				// 1), min is (0, 0, 0) and max is (2, 2, 2).
				Bounds meshBounds = Util.GetBounds( gameObject );
				Vector3 gameObjectCenter = meshBounds.center;
				Vector3 gameObjectExtents = meshBounds.extents;
				Vector3 minExtents = gameObjectCenter - gameObjectExtents;
				Vector3 maxExtents = gameObjectCenter + gameObjectExtents;

				data.componentData.rigidBody.bounds.minExtents = new weldetro.json.vec4( minExtents.x, minExtents.y, minExtents.z );
				data.componentData.rigidBody.bounds.maxExtents = new weldetro.json.vec4( maxExtents.x, maxExtents.y, maxExtents.z );

				// Indices 0 through 31 inclusive cover all 32 Unity layers. Only named layers
				// whose collision with this object's layer is not ignored are listed as
				// collidable.
				int numLayers = 31;

				for ( int n = 0; n <= numLayers; ++n )
				{
					bool ignoreLayerCollision = Physics.GetIgnoreLayerCollision( gameObject.layer, n );

					if ( ignoreLayerCollision == false )
					{
						string layerName = LayerMask.LayerToName( n );

						// LayerToName gives an empty string for unnamed layers, which are skipped.
						if ( layerName.Length > 0 )
						{
							weldetro.json.layer_data	layerData = new weldetro.json.layer_data();

							layerData.value = n;
							layerData.name = layerName;

							data.componentData.rigidBody.collidableLayers.Add( layerData );
						}
					}
				}

				// Actor Transform
				Vector3 position = gameObject.transform.position;
				// Position and scale are sent with w = 0 and orientation as x, y, z, w, all in
				// Unity's coordinates without any axis flip.
				data.actorData.transformData.position = new weldetro.json.vec4( position.x, position.y, position.z, 0 );

				Quaternion rot = gameObject.transform.rotation;
				data.actorData.transformData.orientation = new weldetro.json.vec4( rot.x, rot.y, rot.z, rot.w );

				Vector3 scale = gameObject.transform.lossyScale;
				data.actorData.transformData.scale = new weldetro.json.vec4( scale.x, scale.y, scale.z, 0 );

				// Collider Data
				WeldetroCollider [] 				colliders = gameObject.GetComponents <WeldetroCollider>();
				foreach ( WeldetroCollider col in colliders )
				{
					// Each collider serializes itself, and its colliderType string selects the
					// list it joins. A type outside these six is left out of the record.
					weldetro.json.collider	collider = col.toJSONStructure();

					if ( collider.colliderType == "sphere" )
					{
						data.componentData.rigidBody.sphereColliders.Add( collider as weldetro.json.sphere_collider );
					}

					if ( collider.colliderType == "plane" )
					{
						data.componentData.rigidBody.planeColliders.Add( collider as weldetro.json.plane_collider );
					}

					if ( collider.colliderType == "box" )
					{
						data.componentData.rigidBody.boxColliders.Add( collider as weldetro.json.box_collider );
					}

					if ( collider.colliderType == "compound" )
					{
						data.componentData.rigidBody.compondColliders.Add( collider as weldetro.json.compond_collider );
					}

					if ( collider.colliderType == "mesh" )
					{
						data.componentData.rigidBody.meshColliders.Add( collider as weldetro.json.mesh_collider );
					}

					if ( collider.colliderType == "terrain" )
					{
						data.componentData.rigidBody.terrainColliders.Add( collider as weldetro.json.terrain_collider );
					}
				}

				// The event goes out only when at least one WeldetroCollider is attached and an
				// ApplicationManager exists; otherwise nothing reaches the plugin.
				if ( colliders.Length > 0 )
				{
					string jsonData = JsonUtility.ToJson( data );
					PluginEvent evt = new PluginEvent();
					evt.arg1 = jsonData;

					if ( appManager )	appManager.SendPluginEvent( "createRigidBody", evt );
				}
				else
				{
					Debug.Log( "no colliders. " + gameObject.name );
				}
			}
			catch ( System.Exception e )
			{
				Debug.Log( e.Message + " trace: " + e.StackTrace );
			}
		}

		void Start()
		{
			WeldetroUtil.ComponentStart( this );
		}

		/// <summary>
		/// Without an ApplicationManager this returns before anything is removed, leaving both id
		/// lists as they are.
		/// </summary>
		void OnDestroy()
		{
			ApplicationManager appManager = ApplicationManager.instance;
			if ( !appManager )
				return;

			PluginManager	pluginManager = appManager.pluginManager;

			// DELETE COLLISION MESHES
			foreach ( int i in collisionMeshes )
			{
				pluginManager.RemoveCollisionMesh( i );
			}
			foreach ( int i in terrainMeshes )
			{
				//Due to the nature of collisionMesh, meshes and terrain are using the same data structure to detect collision mesh (they are both static
				//non moving)
				pluginManager.RemoveCollisionMesh( i );
			}

			// Clearing the lists means a second call would not remove the same ids again.
			collisionMeshes.Clear();
			terrainMeshes.Clear();

			WeldetroUtil.ComponentDestroy( this );
		}

		/// <summary>
		/// Kinematic bodies push their transform to the plugin. Non-kinematic, non-static bodies in
		/// play mode take their position and orientation from the plugin. Outside play mode,
		/// non-kinematic bodies are left alone.
		/// </summary>
		void Update()
		{
			ApplicationManager appManager = ApplicationManager.instance;
			PluginManager pluginManager = PluginManager.instance;

			if ( pluginManager )
			{
				// In editor play mode without an ApplicationManager the component disables itself,
				// so Update stops being called until it is re-enabled.
				if ( ( Application.isEditor == true ) && ( Application.isPlaying == true ) && ( !appManager ) )
				{
					enabled = false;
					return;
				}

				if ( isKinematic == true )
				{
					appManager.SetKinematicTransform( this.m_Id, transform.position, transform.rotation );
				}
				else if ( Application.isEditor == true )
				{
					if ( ( Application.isPlaying == true ) && ( isStatic == false ) )
					{
						WeldetroRigidBodyData data = pluginManager.GetWeldetroRigidBodyData( id );
						// Position z and quaternion x and y are negated, a mirror across the XY
						// plane between the plugin's frame and Unity's. For example, plugin
						// position (1, 2, 3) becomes (1, 2, -3).
						gameObject.transform.position = new Vector3( data.position.x, data.position.y, -data.position.z );
						gameObject.transform.rotation = new Quaternion( -data.orientation.x, -data.orientation.y, data.orientation.z, data.orientation.w );
					}
				}
				else if ( ( Application.isPlaying == true ) && ( isStatic == false ) )
				{
					WeldetroRigidBodyData data = pluginManager.GetWeldetroRigidBodyData( id );
					gameObject.transform.position = new Vector3( data.position.x, data.position.y, -data.position.z );
					gameObject.transform.rotation = new Quaternion( -data.orientation.x, -data.orientation.y, data.orientation.z, data.orientation.w );
				}
			}
		}

		/// <summary>
		/// Writes collision files for go and, recursively, for every descendant. A MeshCollider
		/// with a mesh yields &lt;name&gt;.collisionmesh and a TerrainCollider yields
		/// &lt;name&gt;.collisionterrain, both in media/collision/&lt;scene&gt; one level above
		/// Application.dataPath. Files are named by GameObject name, so two objects with the same
		/// name in one scene write to the same file.
		/// </summary>
		void WriteGameObjectFile( GameObject go )
		{
			Transform	t = go.transform;

			//Mesh Collider
			MeshCollider meshCollider = go.GetComponent <MeshCollider>();
			if ( meshCollider )
			{
				Mesh	mesh = SceneryManager.GetMesh( go );
				if ( mesh )
				{
					string levelPath = Application.dataPath;
					string levelName = Application.loadedLevelName + ".unity";
					string extension = ".unity";
					// levelName carries the ".unity" extension, which Substring strips to leave
					// the scene name.
					string sceneName = levelName.Substring(0, levelName.Length - extension.Length);
					string filename = go.name + ".collisionmesh";

					string folder = "/../media/collision/";

					string folderPath = levelPath + folder + sceneName;

					// CreateDirectory also creates missing parent folders and does nothing when
					// the folder already exists.
					System.IO.Directory.CreateDirectory( folderPath );

					string meshPath = folderPath + "/" + filename;
					CollisionUtil.WriteMeshFile( meshPath, mesh );
				}
			}

			TerrainCollider terrainCollider = go.GetComponent <TerrainCollider>();
			if ( terrainCollider )
			{	//Terrain
				TerrainData terrainData = terrainCollider.terrainData;
				Vector3	terrainScale = terrainData.size;

				// The heights come back as a resolution × resolution grid and are flattened with
				// the first index outermost, so element [a, b] lands at a × res + b. A 513
				// heightmap gives 263169 values.
				float[,] terrainHeight = terrainData.GetHeights( 0, 0, terrainData.heightmapResolution, terrainData.heightmapResolution );
				float[] terrainArray = new float[ terrainData.heightmapResolution * terrainData.heightmapResolution ];

				int index = 0;
				for ( int x = 0; x < terrainData.heightmapResolution; ++x )
				{
					for ( int y = 0; y < terrainData.heightmapResolution; ++y )
					{
						terrainArray[ index ] = terrainHeight[ x, y ];
						++index;
					}
				}

				string levelPath = Application.dataPath;
				string levelName = Application.loadedLevelName + ".unity";
				string extension = ".unity";
				string sceneName = levelName.Substring(0, levelName.Length - extension.Length);
				string filename = go.name + ".collisionterrain";

				string folder = "/../media/collision/";

				string folderPath = levelPath + folder + sceneName;

				System.IO.Directory.CreateDirectory( folderPath );

				string terrainPath = folderPath + "/" + filename;

				// Width and height are both the heightmap resolution. terrainScale is the
				// terrain's full size, and heightmapScale is the size of one sample cell.
				CollisionUtil.WriteTerrainFile( terrainPath, terrainData.heightmapResolution, terrainData.heightmapResolution, terrainScale, terrainData.heightmapScale, terrainArray );
			}

			for ( int i = 0; i < t.childCount; ++i )
			{
				Transform		child = t.GetChild( i );
				WriteGameObjectFile( child.gameObject );
			}
		}

		/// <summary>
		/// Entry point that writes collision files for this GameObject and its whole hierarchy.
		/// </summary>
		public void WritePhysicsData()
		{
			WriteGameObjectFile( this.gameObject );
		}

		/// <summary>
		/// This and the two methods below forward to the plugin keyed by id, so they address the
		/// body registered in CreateRigidBody. Each reads pluginManager through
		/// ApplicationManager.instance.
		/// </summary>
		public void	AddForceAtPosition( Vector3 force, Vector3 position )
		{
			ApplicationManager appManager = ApplicationManager.instance;

			appManager.pluginManager.AddForceAtPosition( id, force, position );
		}

		public Vector3	GetPointVelocity( Vector3 worldPoint )
		{
			ApplicationManager appManager = ApplicationManager.instance;

			Vector3 val = appManager.pluginManager.GetPointVelocity( id, worldPoint );
			return val;
		}

		public void SetCenterOfMass( Vector3 pos )
		{
			ApplicationManager appManager = ApplicationManager.instance;

			appManager.pluginManager.SetCenterOfMass( id, pos );
		}
	}
}
