/*
 * Binds a scene GameObject to an editor type and snaps it onto the surface below it. Snapping is a
 * chain of steps that must run in order. UpdateCollisionRay casts a ray straight down from
 * rayOffset above the object. UpdateCollisionPlane raycasts physics along that ray and keeps a
 * plane through the nearest hit. UpdateObjectHeight or UpdateObjectPosition then intersects the
 * ray with that plane and moves the object, or, for a Camera, sets its SceneEditorCamera target.
 * The ray and plane are stored fields, so each step uses whatever the earlier steps last stored.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System;

namespace weldetro
{
	[System.Serializable]
    public class SceneEditorObject
	{
        public enum SceneEditorObjectType
        {
            None,
            Camera,
            Cursor,
            Terrain,
            PhysicsPlane,
            DirectionalLight,
            Skybox,
            TerrainMaterial,
            TerrainMap,

            Track,
            Lighting,
            Water,

            /// <summary>
            /// Count sits after the last entry, so its value, 12, equals the number of entries
            /// before it, None included.
            /// </summary>
            Count
        }
        [SerializeField] private GameObject m_SceneObject = null;
        [SerializeField] private float m_GroundOffset = 0.0f;
        [SerializeField] private SceneEditorObjectType m_Type = SceneEditorObjectType.None;
        [SerializeField] private int m_Seed = 0;
        [SerializeField] private Plane m_CollisionPlane = new Plane();
        [SerializeField] private Ray m_CollisionRay = new Ray();
        /// <summary>
        /// Height above the object where the downward ray starts; with 100, the ray begins 100
        /// units up, so a surface up to that far above the object can still be hit.
        /// </summary>
        [SerializeField] private float m_RayOffset = 100.0f;
        /// <summary>
        /// ~0 sets every bit, so by default the plane raycast tests all layers.
        /// </summary>
        [SerializeField] private LayerMask m_LayerMask = ~0;

        [SerializeField] private string m_ResourceName = string.Empty;

        public GameObject sceneObject
        {
            get { return m_SceneObject; }
            set { m_SceneObject = value; }
        }
        
        public Plane collisionPlane
        {
            get { return m_CollisionPlane; }
            set { m_CollisionPlane = value; }
        }

        public Ray collisionRay
        {
            get { return m_CollisionRay; }
            set { m_CollisionRay = value; }
        }
        
        public float rayOffset
        {
            get { return m_RayOffset; }
            set { m_RayOffset = value; }
        }

        public float groundOffset
        {
            get { return m_GroundOffset; }
            set { m_GroundOffset = value; }
        }

        public LayerMask layerMask
        {
            get { return m_LayerMask; }
            set { m_LayerMask = value; }
        }
        
        
        public SceneEditorObjectType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public int seed
        {
            get { return m_Seed; }
            set { m_Seed = value; }
        }

        public string resourceName
        {
            get { return m_ResourceName; }
            set { m_ResourceName = value; }
        }

        #region Misc Functions

        public void SetObjectProperty(string name, string value)
        {
           
        }

        public string GetObjectProperty(string name)
        {
            return string.Empty;
        }

        #endregion

        #region Buttons

        [Button]
        public void UpdateCollisionRay()
        {
            try
            {
                // An unset sceneObject throws here; the catch logs it and collisionRay keeps its
                // previous value.
                collisionRay = new Ray(sceneObject.transform.position + Vector3.up * rayOffset, Vector3.down);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Button]
        public void UpdateCollisionPlane()
        {
            try
            {
                // d holds the nearest hit distance so far. RaycastAll returns hits in no
                // guaranteed order, so each hit is compared instead of taking the first.
                float d = 1e10f;
                // Hits beyond 1000 units along the ray are ignored. With no hits the loop does
                // nothing and the previous plane stays.
                RaycastHit[] hitInfos = Physics.RaycastAll(collisionRay, 1000, layerMask);
                foreach (RaycastHit hitInfo in hitInfos)
                {
                    if(hitInfo.distance < d)
                    {
                        // The plane passes through the hit point with the surface normal there, so
                        // the later ray intersection treats the surface as flat at that point.
                        m_CollisionPlane.SetNormalAndPosition(hitInfo.normal, hitInfo.point);
                        d = hitInfo.distance;
                    }
                    
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Button]
        public void UpdateObjectHeight()
        {
            float enter = 0.0f;
            // Raycast returns false when the ray is parallel to the plane or points away from it,
            // and then nothing moves.
            if (m_CollisionPlane.Raycast(m_CollisionRay, out enter))
            {
                // Stepping back groundOffset along the downward ray leaves the point that far
                // above the plane: with origin y 110, the plane at y 0 and groundOffset 2, enter
                // is 110 and the point lands at y 2.
                Vector3 hit = m_CollisionRay.origin + m_CollisionRay.direction * (enter - groundOffset);
                Vector3 objectPosition = sceneObject.transform.position;
                // Keeping the object's own x and z means only its height changes.
                hit.x = objectPosition.x;
                hit.z = objectPosition.z;

                switch (type)
                {
                    // A camera is not moved directly; its SceneEditorCamera target is set instead,
                    // and a camera without that component is left alone.
                    case SceneEditorObjectType.Camera:
                        SceneEditorCamera camera = sceneObject.GetComponent<SceneEditorCamera>();
                        if (camera)
                        {
                            camera.m_TargetPosition = hit;
                        }
                        break;
                    default:
                        // Every other type, None included, is moved directly.
                        sceneObject.transform.position = hit;
                        break;
                }
            }
        }

        /// <summary>
        /// Same as UpdateObjectHeight but without copying the object's x and z, so the object takes
        /// the ray's x and z. These match the object's own only if it has not moved since
        /// UpdateCollisionRay.
        /// </summary>
        [Button]
        public void UpdateObjectPosition()
        {
            float enter = 0.0f;
            if (m_CollisionPlane.Raycast(m_CollisionRay, out enter))
            {
                Vector3 hit = m_CollisionRay.origin + m_CollisionRay.direction * (enter - groundOffset);

                switch (type)
                {
                    case SceneEditorObjectType.Camera:
                        SceneEditorCamera camera = sceneObject.GetComponent<SceneEditorCamera>();
                        if (camera)
                        {
                            camera.m_TargetPosition = hit;
                        }
                        break;
                    default:
                        sceneObject.transform.position = hit;
                        break;
                }
            }
        }
        #endregion
    }
}
