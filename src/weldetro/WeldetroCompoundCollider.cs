/*
 * Builds and exports a compound collision shape made from Weldetro shape components on the
 * children of a template object. In edit mode, BuildColliders and CreateBoxes walk the template's
 * children. For each child they reuse or add a Weldetro sphere, box or mesh component, copying
 * sizes from built-in colliders or mesh bounds, and store it in m_Colliders in child order. Both
 * then hand this object to CollisionUtil.createComponentCollisionData. toJSONStructure later reads
 * that array and turns each sphere, box or mesh entry into a JSON record with its material and
 * transforms, so the array must be built before export. Other helpers add a ConcaveCollider
 * component or strip built-in Unity colliders from the template's children.
 */
using UnityEngine;

namespace weldetro
{
public class WeldetroCompoundCollider : WeldetroCollider
{
	/////////////////////////////////////////////////
	// public members
	/////////////////////////////////////////////////
	public WeldetroCollider[] m_Colliders = null;
	/// <summary>
	/// Put in front of the object name and instance id when CreateConcaveBoxes builds its mesh
	/// asset path.
	/// </summary>
	public string m_PrefixDataName = "mesh_";

	/////////////////////////////////////////////////
	// public properties
	/////////////////////////////////////////////////
	public string prefixDataName
	{
		get
		{
			return m_PrefixDataName;
		}
		set
		{
			m_PrefixDataName = value;
		}
	}

	public WeldetroCollider[] colliders
	{
		get
		{
			return m_Colliders;
		}
		set
		{
			m_Colliders = value;
		}
	}

	/////////////////////////////////////////////////
	// public functions
	/////////////////////////////////////////////////
	public void BuildColliders()
	{
		// Any exception is caught and only its stack trace is logged, so an exception partway
		// through the loop leaves m_Colliders only partly filled.
		try
		{
			if(templateGameObject)
			{
				// Components are added or rewritten only in the editor outside play mode. In play
				// mode or a built player this method does nothing and leaves m_Colliders
				// unchanged.
				if(Application.isEditor && !Application.isPlaying)
				{
					// get all children in child heirarchy
					var children = Util.GetAllChildren(templateGameObject);

					// create array of colliders
					m_Colliders = new WeldetroCollider[children.Count];

					// loop though children and add colliders
					int i = 0;
					// The index i advances once per child whichever branch runs, so slot i always
					// belongs to the i-th child and every slot is written.
					foreach(GameObject child in children)
					{
						WeldetroSphereCollider weldetroSphereCollider = child.GetComponent<WeldetroSphereCollider>();
						WeldetroBoxCollider weldetroBoxCollider = child.GetComponent<WeldetroBoxCollider>();
						WeldetroMeshCollider weldetroMeshCollider = child.GetComponent<WeldetroMeshCollider>();
						// Built-in shapes are checked in the order sphere, box, then mesh filter.
						// For example, a child with both a SphereCollider and a MeshFilter becomes
						// a sphere.
						SphereCollider sphereCollider = child.GetComponent<SphereCollider>();
						BoxCollider boxCollider = child.GetComponent<BoxCollider>();
						MeshFilter meshFilter = child.GetComponent<MeshFilter>();

						// Existing Weldetro components win over built-in ones, so a child that
						// already has one keeps its hand-edited values and is never overwritten
						// from a SphereCollider, BoxCollider or MeshFilter.
						if(weldetroSphereCollider)
						{
							// An existing Weldetro component is reused as is; its center, radius
							// or size are not recopied from any built-in collider on the same
							// child.
							m_Colliders[i] = weldetroSphereCollider;
						}
						else if(weldetroBoxCollider)
						{
							m_Colliders[i] = weldetroBoxCollider;
						}
						else if(weldetroMeshCollider)
						{
							m_Colliders[i] = weldetroMeshCollider;
						}
						else if(sphereCollider)
						{
							// This lookup repeats the one above, which already found no
							// WeldetroSphereCollider, so in practice a new component is added here.
							WeldetroSphereCollider sphere = child.GetComponent<WeldetroSphereCollider>();	
							if(!sphere)
							{
								sphere = child.AddComponent<WeldetroSphereCollider>();
							}

							WeldetroMeshCollider mesh = child.GetComponent<WeldetroMeshCollider>();	
							// A child may hold only one Weldetro shape, so a mesh collider from an
							// earlier build is removed once a sphere is chosen.
							if(mesh)
							{
								// if mesh component already created delete it
								Object.Destroy(mesh);
							}
							
							if(sphere)
							{
								sphere.templateGameObject = child;
								// Center and radius are copied unchanged from the SphereCollider,
								// in that collider's local space; the child's transform is read
								// separately at export time.
								sphere.center = sphereCollider.center;
								sphere.radius = sphereCollider.radius;
							}

							m_Colliders[i] = sphere;
						}
						else if(boxCollider)
						{
							// The box branch follows the sphere pattern: reuse or add a
							// WeldetroBoxCollider, remove any WeldetroMeshCollider so the child
							// keeps a single Weldetro shape, then copy center and size from the
							// BoxCollider.
							WeldetroBoxCollider box = child.GetComponent<WeldetroBoxCollider>();	
							if(!box)
							{
								box = child.AddComponent<WeldetroBoxCollider>();
							}
							
							WeldetroMeshCollider mesh = child.GetComponent<WeldetroMeshCollider>();	
							if(mesh)
							{
								// if mesh component already created delete it
								Object.Destroy(mesh);
							}
							
							if(box)
							{
								box.templateGameObject = child;
								box.center = boxCollider.center;
								box.size = boxCollider.size;
							}

							m_Colliders[i] = box;
						}
						else if(meshFilter)
						{
							// A mesh child keeps any other components it has. The mesh is assigned
							// by reference, so later edits to that mesh asset also show through
							// this component.
							WeldetroMeshCollider mesh = child.GetComponent<WeldetroMeshCollider>();	
							if(!mesh)
							{
								mesh = child.AddComponent<WeldetroMeshCollider>();
							}
							
							if(mesh)
							{
								mesh.templateGameObject = child;
								mesh.sharedMesh = meshFilter.sharedMesh;
							}

							m_Colliders[i] = mesh;
						}
						else
						{
							// Children with no shape still get a plain WeldetroCollider so the
							// array has no null slots; toJSONStructure skips these entries because
							// they match no shape type.
							WeldetroCollider collider = child.GetComponent<WeldetroCollider>();
							
							if(!collider)
							{
								collider = child.AddComponent<WeldetroCollider>();
							}

							m_Colliders[i] = collider;
						}

						++i;
					}

					// edit compound collision data
					GameObject self = gameObject;
					// self is copied into a local variable because the call takes its argument by
					// ref, and a property such as gameObject cannot be passed by ref in C#.
					CollisionUtil.createComponentCollisionData(ref self);
				}
			}
			else
			{
				// Without a template nothing is built and only a message is logged; m_Colliders
				// keeps its previous contents.
				Debug.Log("No templateGameObject");
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError(e.StackTrace);
		}
	}


	/// <summary>
	/// The compound shape does nothing here; its child entries are set up by BuildColliders or
	/// CreateBoxes instead.
	/// </summary>
	public override void UpdateCollisionData()
	{
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void Log(string message)
	{
		Debug.Log(message);
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void Progress(string message, float fPercent)
	{
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void CreateConcave()
	{
		// Only makes sure a ConcaveCollider exists on this object, reusing one already present;
		// none of its settings are changed.
		ConcaveCollider concaveCollider = gameObject.GetComponent<ConcaveCollider>();
		if (!concaveCollider)
			concaveCollider = gameObject.AddComponent<ConcaveCollider>();
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void CreateConcaveBoxes()
	{
		ConcaveCollider concaveCollider = gameObject.GetComponent<ConcaveCollider>();
		if (!concaveCollider)
			concaveCollider = gameObject.AddComponent<ConcaveCollider>();

		// Sets the hull limits to eight and turns on mesh asset creation. On a reused
		// ConcaveCollider these values overwrite whatever was set before.
		concaveCollider.MaxHullVertices = 8;
		concaveCollider.MaxHulls = 8;
		concaveCollider.CreateMeshAssets = true;
		// For example, prefix mesh_ with an object named Rock and instance id 1234 gives
		// Assets/_game/concave_data/mesh_Rock1234.asset. The instance id keeps two objects with
		// the same name from sharing a file.
		concaveCollider.strMeshAssetPath = "Assets/_game/concave_data/" + prefixDataName + gameObject.name + gameObject.GetInstanceID().ToString() + ".asset";
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void CreateConcaveFromLOD()
	{
	}


	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void CreateSpheres()
	{
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void CreateBoxes()
	{
		// Runs the same edit-mode steps as BuildColliders, but gives every child that has a
		// MeshFilter a box fitted to its mesh bounds. Any sphere, mesh or built-in collider
		// already on that child is ignored, while an existing WeldetroBoxCollider is reused and
		// resized.
		try
		{
			if(templateGameObject)
			{
				if(Application.isEditor && !Application.isPlaying)
				{
					// get all children in child heirarchy
					var children = Util.GetChildren(templateGameObject);
					
					// create array of colliders
					m_Colliders = new WeldetroCollider[children.Count];
					
					// loop though children and add box colliders
					int i = 0;
					foreach(GameObject child in children)
					{
						MeshFilter meshFilter = child.GetComponent<MeshFilter>();

						if(meshFilter)
						{
							WeldetroBoxCollider box = child.GetComponent<WeldetroBoxCollider>();
							if(!box)
							{
								box = child.AddComponent<WeldetroBoxCollider>();
							}

							if(box)
							{
								box.templateGameObject = child;
								// Mesh bounds are in the mesh's local space. For example, a mesh
								// with bounds centred at (0,1,0) and extents of 0.5 gives center
								// (0,1,0) and size (1,1,1); the child's transform is applied only
								// at export.
								box.center = meshFilter.sharedMesh.bounds.center;
								box.size = meshFilter.sharedMesh.bounds.size;
							}

							m_Colliders[i] = box;
						}
						else
						{
							// A child without a mesh still gets a plain WeldetroCollider so its
							// slot is filled, and export then skips it.
							WeldetroCollider collider = child.GetComponent<WeldetroCollider>();
							
							if(!collider)
							{
								collider = child.AddComponent<WeldetroCollider>();
							}

							m_Colliders[i] = collider;
						}
						
						++i;
					}
					
					// edit compound collision data
					GameObject self = gameObject;
					CollisionUtil.createComponentCollisionData(ref self);
				}
			}
			else
			{
				Debug.Log("No templateGameObject");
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
		// The compound record carries only the trigger flag and type. Each child shape is appended
		// to the list for its kind, so array order survives only within one kind: entries sphere,
		// box, sphere put two records into sphereColliders and one into boxColliders.
		weldetro.json.compond_collider component = new weldetro.json.compond_collider();
		
		component.isTrigger = isTrigger;
		component.colliderType = "compound";

		// loop through all colliders
		foreach (WeldetroCollider collider in colliders)
		{
			// For other types the as casts give null, which tests false. Because the checks are
			// chained with else, at most one branch runs for each entry.
			WeldetroSphereCollider sphereCollider = collider as WeldetroSphereCollider;
			WeldetroBoxCollider boxCollider = collider as WeldetroBoxCollider;
			WeldetroMeshCollider meshCollider = collider as WeldetroMeshCollider;

			if (sphereCollider)
			{
				weldetro.json.sphere_collider json_collider = new weldetro.json.sphere_collider();
				
				json_collider.colliderType = "sphere";
				json_collider.physicsMaterial = sphereCollider.GetJsonMaterial();
				
				Vector3 center = sphereCollider.center;
				float radius = sphereCollider.radius;

				json_collider.center = new weldetro.json.vec4(center.x, center.y, center.z);
				json_collider.radius = radius;

				// Both the local transform, relative to the child's parent, and the world
				// transform are sent. lossyScale is Unity's approximate world scale.
				Vector3 localPosition = sphereCollider.transform.localPosition;
				Vector3 localScale = sphereCollider.transform.localScale;
				Quaternion localOrientation = sphereCollider.transform.localRotation;	
				
				Vector3 position = sphereCollider.transform.position;
				Vector3 scale = sphereCollider.transform.lossyScale;
				Quaternion orientation = sphereCollider.transform.rotation;
				
				json_collider.localTransform.position = new weldetro.json.vec4(localPosition.x, localPosition.y, localPosition.z);
				json_collider.localTransform.scale = new weldetro.json.vec4(localScale.x, localScale.y, localScale.z);
				json_collider.localTransform.orientation = new weldetro.json.vec4(localOrientation.x, localOrientation.y, localOrientation.z, localOrientation.w);
				
				json_collider.worldTransform.position = new weldetro.json.vec4(position.x, position.y, position.z);
				json_collider.worldTransform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z);
				json_collider.worldTransform.orientation = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);
				
				component.sphereColliders.Add(json_collider);
			}
			else if (boxCollider)
			{
				weldetro.json.box_collider json_collider = new weldetro.json.box_collider();
				
				json_collider.colliderType = "box";
				
				// Unlike the sphere record, the box record also gets this compound's own isTrigger
				// value.
				json_collider.isTrigger = isTrigger;
				json_collider.physicsMaterial = boxCollider.GetJsonMaterial();
				
				Vector3 center = boxCollider.center;
				Vector3 size = boxCollider.size;

				json_collider.center = new weldetro.json.vec4(center.x, center.y, center.z);
				json_collider.size = new weldetro.json.vec4(size.x, size.y, size.z);

				Vector3 localPosition = boxCollider.transform.localPosition;
				Vector3 localScale = boxCollider.transform.localScale;
				Quaternion localOrientation = boxCollider.transform.localRotation;	
				
				Vector3 position = boxCollider.transform.position;
				Vector3 scale = boxCollider.transform.lossyScale;
				Quaternion orientation = boxCollider.transform.rotation;
				
				json_collider.localTransform.position = new weldetro.json.vec4(localPosition.x, localPosition.y, localPosition.z);
				json_collider.localTransform.scale = new weldetro.json.vec4(localScale.x, localScale.y, localScale.z);
				json_collider.localTransform.orientation = new weldetro.json.vec4(localOrientation.x, localOrientation.y, localOrientation.z, localOrientation.w);
				
				json_collider.worldTransform.position = new weldetro.json.vec4(position.x, position.y, position.z);
				json_collider.worldTransform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z);
				json_collider.worldTransform.orientation = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);
				
				component.boxColliders.Add(json_collider);
			}
			else if (meshCollider)
			{
				weldetro.json.mesh_collider json_collider = new weldetro.json.mesh_collider();
				
				json_collider.colliderType = "mesh";
				
				json_collider.physicsMaterial = meshCollider.GetJsonMaterial();
				// The file path comes from GetMeshCollisionName applied to the mesh child's game
				// object.
				json_collider.filePath = GetMeshCollisionName(meshCollider.gameObject);
				
				// if mesh template gameobject assigned
				if(meshCollider.templateGameObject)
				{
					Vector3 position = meshCollider.templateGameObject.transform.localPosition;
					// Position and scale are written with a w of 0, while orientation keeps the
					// quaternion's own w.
					json_collider.localTransform.position = new weldetro.json.vec4(position.x, position.y, position.z, 0.0f);
					
					Quaternion orientation = meshCollider.templateGameObject.gameObject.transform.localRotation;
					json_collider.localTransform.orientation = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);
					
					Vector3 scale = meshCollider.templateGameObject.gameObject.transform.localScale;
					json_collider.localTransform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z, 0.0f);
				}
				else // no template collider so no local transform
				{
					// Identity values: position (0,0,0), orientation (0,0,0,1) and scale (1,1,1).
					Vector3 position = Vector3.zero;
					json_collider.localTransform.position = new weldetro.json.vec4(position.x, position.y, position.z, 0.0f);
					
					Quaternion orientation = Quaternion.identity;
					json_collider.localTransform.orientation = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);
					
					Vector3 scale = Vector3.one;
					json_collider.localTransform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z, 0.0f);
				}

				json_collider.isConvex = meshCollider.convex;

				component.meshColliders.Add(json_collider);
			}
		}

		return component;
	}

	/////////////////////////////////////////////////
	/////////////////////////////////////////////////
	public void DestroyBuiltInColliders()
	{
		// Removes built-in Unity colliders under the template so that only Weldetro shapes remain.
		var children = Util.GetAllChildren(templateGameObject);
		// Each child's components are collected first and then destroyed one by one. Every
		// built-in Unity collider type matches the Collider cast.
		foreach(GameObject child in children)
		{
			// find any built in colliders
			Component[] components = child.GetComponents<Component>();
			
			foreach(Component component in components)
			{
				Collider collider = component as Collider;
				
				if(collider)
				{
					// DestroyImmediate is used in edit mode because a deferred Destroy would not
					// run outside play; in play mode removal waits until the end of the frame.
					if(Application.isPlaying)
						Object.Destroy(collider);
					else
						Object.DestroyImmediate(collider);
				}
			}
		}
	}
}
}
