/*
 * Terrain collision shape for the Weldetro plugin. Its JSON record carries no inline geometry,
 * only a path to a .collisionterrain file named after the GameObject and scene, using the same
 * naming WeldetroRigidBody uses. In the editor outside play mode, UpdateCollisionData copies the
 * terrain asset's name into collisionMeshName.
 */
using UnityEngine;

namespace weldetro
{
	public class WeldetroTerrainCollider : WeldetroCollider
	{
		public	TerrainData terrainData;
		public	PhysicMaterial material;
		public	bool	m_GenerateTreeColliders = true;
		public	string	collisionMeshName = string.Empty;

		public bool generateTreeColliders
		{
			get	{ return m_GenerateTreeColliders; }
			set
			{
				m_GenerateTreeColliders = value;
			}
		}

		/// <summary>
		/// Acts only in the editor outside play mode and only when terrainData is assigned. Any
		/// exception is logged with its stack trace instead of propagating.
		/// </summary>
		public override void UpdateCollisionData()
		{
			try
			{
				if ( ( Application.isEditor == true ) && ( Application.isPlaying == false ) )
				{
					if ( terrainData )
					{
						collisionMeshName = terrainData.name;
					}
				}
			}
			catch ( System.Exception e )
			{
				Debug.LogError( e.StackTrace );
			}
		}

		/// <summary>
		/// The record holds no height data; the plugin is given filePath from
		/// GetTerrainCollisionName instead.
		/// </summary>
		public override weldetro.json.collider toJSONStructure()
		{
			weldetro.json.terrain_collider	collider = new weldetro.json.terrain_collider();

			collider.isTrigger = isTrigger;

			collider.physicsMaterial = GetJsonMaterial();

			collider.transform.position = new weldetro.json.vec4( position.x, position.y, position.z );
			collider.transform.scale = new weldetro.json.vec4( scale.x, scale.y, scale.z );
			collider.transform.orientation = new weldetro.json.vec4( rotation.x, rotation.y, rotation.z, rotation.w );

			collider.colliderType = "terrain";

			collider.filePath = GetTerrainCollisionName();

			return collider;
		}

		/// <summary>
		/// Same path rule as WeldetroRigidBody.GetTerrainCollisionName, applied to this GameObject.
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
	}
}
