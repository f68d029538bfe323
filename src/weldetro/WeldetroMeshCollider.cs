/*
 * A mesh collision shape that finds its mesh and a collision mesh name, then exports them as a
 * JSON mesh record. UpdateCollisionData fills sharedMesh from a MeshFilter on the template object,
 * or on this object when no template is set. Failing that, it uses the first MeshFilter among that
 * object's descendants, and it fills collisionMeshName from the mesh name when the name is empty.
 * toJSONStructure writes the inherited transform and material, the convex flag and a file path.
 * GetMeshCollisionName builds that path from a media folder, the loaded scene name and the
 * collision mesh name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace weldetro
{
[System.Serializable]
public class WeldetroMeshCollider : WeldetroCollider
{
	/////////////////////////////////////////////////
	// public members
	/////////////////////////////////////////////////
	public bool convex = false;
	public Mesh sharedMesh = null;
	/// <summary>
	/// When this is empty or equals CombineMesh, GetMeshCollisionName uses the object's name
	/// instead.
	/// </summary>
	public string collisionMeshName = null;

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public override void UpdateCollisionData()
	{
		try
		{
			// setup temporary gameobject
			GameObject tempGameObject = templateGameObject;

			// if templateGameObject not assigned
			if(!tempGameObject)
			{
				tempGameObject = gameObject;
			}

			// resume if there is a game object to work with
			if(tempGameObject)
			{
				// attempt to fill mesh with a mesh filter
				if(!sharedMesh)
				{
					// look for mesh filter on gameObject
					MeshFilter meshFilter = tempGameObject.GetComponent<MeshFilter>();

					// if no mesh filter check children
					if(!meshFilter)
					{
						// assign the first mesh filter in the hierarchy
						List<GameObject> children = Util.GetAllChildren(tempGameObject);
						// The search stops at the first MeshFilter in the order
						// Util.GetAllChildren returns.
						foreach(GameObject child in children)
						{
							MeshFilter meshFilterComponent = child.GetComponent<MeshFilter>();
						
							if(meshFilterComponent)
							{
								meshFilter = meshFilterComponent;
								break;
							}
						}
					}

					// if mesh filter exists use it
					if(meshFilter)
					{
						sharedMesh = meshFilter.sharedMesh;

						// In the editor outside play mode, the name is overwritten from the newly
						// found mesh; elsewhere only an empty name is filled, further down.
						if(Application.isEditor && !Application.isPlaying)
						{
							if(sharedMesh)
								collisionMeshName = sharedMesh.name;
						}
					}
				}

				// if shared mesh exists use its name
				if(sharedMesh)
				{
					// A name that is already set is kept here, even when sharedMesh was assigned
					// earlier.
					if(string.IsNullOrEmpty(collisionMeshName))
					{
						collisionMeshName = sharedMesh.name;
					}
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError(e.StackTrace);
		}
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public override weldetro.json.collider toJSONStructure()
	{
		weldetro.json.mesh_collider component = new weldetro.json.mesh_collider();
		
		component.isTrigger = isTrigger;

		component.physicsMaterial = GetJsonMaterial();
		
		// position, scale and rotation are inherited members, written as they stand without
		// reading this object's transform here.
		component.transform.position = new weldetro.json.vec4(position.x, position.y, position.z);
		component.transform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z);
		component.transform.orientation = new weldetro.json.vec4(rotation.x, rotation.y, rotation.z, rotation.w);

		component.colliderType = "mesh";

		component.filePath = GetMeshCollisionName();

		component.isConvex = convex;

		return component;
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public string GetMeshCollisionName()
	{
		ApplicationManager _ApplicationManager = ApplicationManager.instance;
		
		bool isCustomerRelease = false;

		if (_ApplicationManager)
		{
			isCustomerRelease = _ApplicationManager.isCustomerRelease;
		}

		// The loaded scene's name becomes the folder. For example, scene Harbor with collision
		// mesh Rock gives ../../media/collision/Harbor/Rock.collisionmesh, or
		// Harbor/Rock.collisionmesh in a customer release.
		string levelPath = Application.loadedLevelName;

		string collisionLevelFolder = levelPath;

		string meshName = gameObject.name + ".collisionmesh";

		// The component is looked up on its own object rather than through this, so with several
		// WeldetroMeshCollider components the first one's name is used.
		WeldetroMeshCollider _MeshCollider = gameObject.GetComponent<WeldetroMeshCollider>();
		if(_MeshCollider && _MeshCollider.collisionMeshName != "CombineMesh" && _MeshCollider.collisionMeshName != string.Empty)
		{
			meshName = _MeshCollider.collisionMeshName + ".collisionmesh";
		}

		string dataPrefix = "../../media/collision/";

		if (isCustomerRelease == true)
		{
			dataPrefix = "";
		}

		string strLevelPath = dataPrefix + "" + collisionLevelFolder;

		return strLevelPath + "/" + meshName;
	}
}
}
