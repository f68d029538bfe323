/*
 * Computes a box collider's center and size from the mesh bounds of a template object, scaled by
 * that object's world scale. It then exports the box, with its transforms, as a JSON collider
 * record. UpdateCollisionData refreshes the stored center and size only when a template is set and
 * auto-update is on; otherwise it keeps the last values. It draws the box for debugging whenever
 * it reaches a mesh or keeps the old values. toJSONStructure reads the stored values, so it
 * exports whatever was last assigned.
 */
using UnityEngine;
using System.Collections.Generic;

namespace weldetro
{
	//************************************************************************
	// Name				:	WeldetroBoxCollider
	// Description		:	Used to create scripted geometry from Unity
	//************************************************************************

	public class WeldetroBoxCollider : WeldetroCollider 
	{
	    /// <summary>
	    /// Public serialized backing fields for the center and size properties. Both start at the
	    /// zero vector until UpdateCollisionData or a setter fills them.
	    /// </summary>
	    public Vector3 m_Center = new Vector3();
	    public Vector3 m_Size = new Vector3();

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        //************************************************************************
        // Name				:	UpdateCollisionData
        //************************************************************************
        public override void UpdateCollisionData()
        {
            try
            {
                // If the template is missing (Unity's bool test also treats a destroyed object as
                // false) or auto-update is off, nothing is recomputed and only the stored box is
                // drawn.
                if (templateGameObject && autoUpdateBounds)
				{
					// The template's own MeshFilter is preferred. Children are searched only when
					// it has none.
					MeshFilter mf = templateGameObject.GetComponent<MeshFilter>();
					if (mf == null)
					{
						// The first child with a MeshFilter wins, in the order Util.GetAllChildren
						// returns them; later children are ignored.
						List<GameObject> allChildren = Util.GetAllChildren(templateGameObject);
						foreach (GameObject go in allChildren)
						{
							MeshFilter mfChild = go.GetComponent<MeshFilter>();
							if (mfChild)
							{
								mf = mfChild;
								break;
							}
						}
					}
					if (mf)
                    {
                        Mesh mesh = mf.sharedMesh;
						// If the filter has no shared mesh, the stored values stay as they were
						// and nothing is drawn.
						if (mesh)
                        {
                            // mesh.bounds is in the mesh's local space. Example: bounds center (0,
                            // 1, 0) and size (2, 2, 2) with a template lossyScale of (2, 1, 3)
                            // give center (0, 1, 0) and size (4, 2, 6).
                            Bounds b = mesh.bounds;
                            Vector3 center = b.center;
                            Vector3 size = b.size;

                            // this is  a bug in unity where the scale is not included in the center
							center.Scale(templateGameObject.transform.lossyScale);

                            // this is a bug in unity where scale is manually taken into account
							size.Scale(templateGameObject.transform.lossyScale);

                            // Assigning through the properties puts the result in m_Center and
                            // m_Size, which toJSONStructure later exports.
                            this.center = center;
                            this.size = size;

                            // Draws the newly computed box relative to this collider's own
                            // transform, not the template's.
                            DebugExtension.DebugLocalCube(this.gameObject.transform, size, center, 0f, true);
                        }
                    }
                    else
                    {
                        // Here center and size are the properties, so the previously stored box is
                        // drawn unchanged.
                        DebugExtension.DebugLocalCube(this.gameObject.transform, size, center, 0f, true);
                    }
                }
                else
                {
                	DebugExtension.DebugLocalCube(this.gameObject.transform, size, center, 0f, true);
                }
            }
            catch (System.Exception e)
            {
                // Only the stack trace is logged, not the message. The stored center and size keep
                // whatever was assigned before the failure.
                Debug.LogError(e.StackTrace);
            }
        }

        //************************************************************************
        // Name				:	toJSONStructure
        // Description		:	Moves all data to the expected structure
        //************************************************************************
        public override weldetro.json.collider toJSONStructure()
        {
            // Starts like the base WeldetroCollider.toJSONStructure, then adds the box shape and
            // two extra transform snapshots.
            weldetro.json.box_collider collider = new weldetro.json.box_collider();
            collider.isTrigger = isTrigger;

            weldetro.json.physics_material jsonMat = GetJsonMaterial();
            collider.physicsMaterial = jsonMat;

            // This transform comes from the base class's serialized position, rotation and scale
            // fields, not from the GameObject.
            collider.transform.position = new weldetro.json.vec4(position.x, position.y, position.z);
            collider.transform.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z);
            collider.transform.orientation = new weldetro.json.vec4(rotation.x, rotation.y, rotation.z, rotation.w);

            // Marks the record's shape kind as "box".
            collider.colliderType = "box";

            weldetro.json.vec4 jsonCenter = new weldetro.json.vec4(center.x, center.y, center.z);
            weldetro.json.vec4 jsonSize = new weldetro.json.vec4(size.x, size.y, size.z);

            // move center & collider to relative format
            collider.center = jsonCenter;
            collider.size = jsonSize;

            // localTransform copies the GameObject's transform relative to its parent. Position
            // and scale get 0 as their fourth component; orientation keeps the quaternion's w.
            Vector3 localPosition = this.gameObject.transform.localPosition;
            collider.localTransform.position = new weldetro.json.vec4(localPosition.x, localPosition.y, localPosition.z, 0f);
            Quaternion localRotation = this.gameObject.transform.localRotation;
            collider.localTransform.orientation = new weldetro.json.vec4(localRotation.x, localRotation.y, localRotation.z, localRotation.w);
            Vector3 localScale = this.gameObject.transform.localScale;
            collider.localTransform.scale = new weldetro.json.vec4(localScale.x, localScale.y, localScale.z, 0f);

            // worldTransform repeats this in world space. It uses lossyScale, which is only an
            // approximation when a parent is rotated and scaled non-uniformly.
            Vector3 worldPosition = this.gameObject.transform.position;
            collider.worldTransform.position = new weldetro.json.vec4(worldPosition.x, worldPosition.y, worldPosition.z, 0f);
            Quaternion worldRotation = this.gameObject.transform.rotation;
            collider.worldTransform.orientation = new weldetro.json.vec4(worldRotation.x, worldRotation.y, worldRotation.z, worldRotation.w);
            Vector3 worldScale = this.gameObject.transform.lossyScale;
            collider.worldTransform.scale = new weldetro.json.vec4(worldScale.x, worldScale.y, worldScale.z, 0f);

            return collider;
        }
	}

}
