/*
 * Colours a translucent target marker green while hovered and red otherwise, and moves its
 * children's materials into a render queue offset from the RenderQueueManager value. isHovering
 * recolours only on a real change, so Start applies the colour once to match the serialized state.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace weldetro
{
    public class HoverSpot : MonoBehaviour
    {
        [SerializeField]
        private Material m_Material;
        [SerializeField]
        private bool m_IsHovering;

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
                // Skipping equal values avoids rewriting the material colour every frame, since
                // the games assign this property in each Update.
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
            OnHoverStateChanged();
            SetupRenderQueue();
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

        /// <summary>
        /// Button exposes this method in the Odin inspector, so the queue can be reapplied from the
        /// editor.
        /// </summary>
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
                        // sharedMaterials are the material assets themselves, so the change
                        // reaches every renderer that uses them.
                        Material[] materials = r.sharedMaterials;

                        foreach (Material material in materials)
                        {
                            if (material)
                            {
                                // With trainingSceneObjectsRenderQueue 10 this gives 2010.
                                // ModelSpot uses one more, 2011, so it draws after this spot.
                                material.renderQueue = 2000 + rqm.trainingSceneObjectsRenderQueue;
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
