/*
 * Marks where the model sits over the ground. FixedUpdate samples the surface under this marker
 * into a collision plane every 0.25 seconds. Update drops a ray from just above the model onto
 * that plane and moves the marker there. The hover state recolours the marker green or red.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace weldetro
{
    public class ModelSpot : MonoBehaviour
    {
        [SerializeField]
        private Material m_Material;
        [SerializeField]
        private bool m_IsHovering;
        [SerializeField]
        private LayerMask m_LayerMask;
        [SerializeField]
        private float m_NextCollisionTime;
        /// <summary>
        /// Written by Start and FixedUpdate, and read by Update to place the marker.
        /// </summary>
        [SerializeField]
        private Plane m_CollisionPlane = new Plane();

        // Unity Properties
        public Material material
        {
            get
            {
                return m_Material;
            }
            set
            {
                m_Material = value;
            }
        }

        public bool isHovering
        {
            get
            {
                return m_IsHovering;
            }

            set
            {
                if (m_IsHovering != value)
                {
                    m_IsHovering = value;
                    OnHoverStateChanged();
                }
            }
        }

        // Messages
        void Start()
        {
            try
            {
                // Only a change recolours through the setter, so the initial colour is applied
                // here.
                OnHoverStateChanged();

                // Until the first surface sample, this is a horizontal plane at y −1.7.
                m_CollisionPlane.SetNormalAndPosition(Vector3.up, Vector3.down * 1.7f);

                SetupRenderQueue();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Methods
        private void OnHoverStateChanged()
        {
            if (isHovering)
            {
                Color color = Color.green;
                color.a = 0.25f;

                m_Material.color = color;
            }
            else
            {
                Color color = Color.red;
                color.a = 0.25f;

                m_Material.color = color;
            }
        }

        void FixedUpdate()
        {
            float collisionPlaneHeight = 3.0f;
            // The ray starts 3 units above the marker, so a surface slightly above the marker is
            // still found.
            Ray r = new Ray(transform.position + Vector3.up * collisionPlaneHeight, Vector3.down);

            // Throttles RaycastAll to once per 0.25 s; the other fixed steps keep the last plane.
            if (m_NextCollisionTime < Time.time)
            {
                RaycastHit[] hits = Physics.RaycastAll(r, 1000);

                float minDist = 1.0e10f;
                GameObject firstObj = null;

                foreach (RaycastHit hit in hits)
                {
                    // Uses the same name and layer filter as HoverTrainingGame.SetupCollision, but
                    // against m_LayerMask, with this object as the only object excluded by
                    // reference.
                    if ((1 << hit.collider.gameObject.layer & m_LayerMask) != 0 && hit.collider.gameObject != gameObject && !hit.collider.gameObject.name.Contains("Model") && !hit.collider.gameObject.name.Contains("ModelSpot") && !hit.collider.gameObject.name.Contains("HoverSpot") && !hit.collider.gameObject.name.Contains("Rotor") && hit.distance < minDist)
                    {
                        // The nearest accepted hit wins; with none, the previous plane stays.
                        m_CollisionPlane.SetNormalAndPosition(hit.normal, hit.point);
                        minDist = hit.distance;
                    }
                }

                const float delay = 0.25f;
                m_NextCollisionTime = Time.time + delay;
            }
        }

        void Update()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            ModelController modelController = appManager.modelController;
            Vector3 modelPosition = modelController.gameObject.transform.position;

            float collisionPlaneHeight = 1.0f;
            // Starting 1 unit above the model lets the ray reach the plane even when the model
            // sits slightly below the ray's start.
            Ray r = new Ray(modelPosition + Vector3.up * collisionPlaneHeight, Vector3.down);

            float dist = 0.0f;

            // When the ray does not hit the plane ahead of its origin, such as when the plane is
            // parallel to the ray, the marker stays where it was.
            if (m_CollisionPlane.Raycast(r, out dist))
            {
                float radius = 0.005f;
                // Backs off 0.005 along the ray, so the centre sits just above the plane. Example:
                // a model at y 2 over a plane at y 0 gives dist 3 and a centre at y 0.005.
                Vector3 boxCenter = r.origin + r.direction * (dist - radius);
                gameObject.transform.position = boxCenter;
            }
        }

        [Button]
        public void SetupRenderQueue()
        {
            try
            {
                RenderQueueManager rqm = RenderQueueManager.instance;

                List<GameObject> children = Util.GetAllChildren(gameObject);

                foreach (GameObject child in children)
                {
                    Renderer r = child.GetComponent<Renderer>();

                    if (r)
                    {
                        Material[] materials = r.sharedMaterials;

                        foreach (Material material in materials)
                        {
                            if (material)
                            {
                                // The +1 puts this marker one queue above HoverSpot for the same
                                // manager value.
                                material.renderQueue = 2000 + rqm.trainingSceneObjectsRenderQueue + 1;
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
    }
}
