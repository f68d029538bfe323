/*
 * Holds one foliage type's patch objects, filled through AddObject by LAMBatchedFoliage. During
 * play it also runs a CullingGroup with one bounding sphere per patch, placed at the centre of the
 * patch on the terrain surface. Setup is lazy: the first PrepareCull call finds the parent
 * component and this holder's type index by searching Types for itself. In distance band 0 a patch
 * renders with the prefab's shadow mode, in band 1 without shadows, and beyond that its renderer
 * is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace NorvoLor.LAM
{
    public class LAMBatchedFoliage_PatchesHolder : MonoBehaviour
    {
        /// <summary>
        /// Filled for a patch by PrepareCull. Cull skips patches whose renderer has not been cached
        /// yet.
        /// </summary>
        struct PatchCullData
        {
            public MeshRenderer Renderer;
        }

        public GameObject[] PatchObjects;
        private PatchCullData[] m_PatchCull;
        private CullingGroup m_Culling;
        private LAMBatchedFoliage m_BatchedFoliage;
        private int m_LayerIndex;
        /// <summary>
        /// Set before any check, so a failed setup is not tried again.
        /// </summary>
        private bool m_Initialized;
        private ShadowCastingMode m_DefaultShadowMode;
        /// <summary>
        /// In edit mode it stops after locating its type, so no CullingGroup exists and PrepareCull
        /// returns early.
        /// </summary>
        private void Initialize(LAMBatchedFoliage foliage)
        {
            if (m_Initialized)
            {
                return;
            }
            m_Initialized = true;
            m_BatchedFoliage = foliage ?? GetComponentInParent<LAMBatchedFoliage>();
            if (!m_BatchedFoliage)
            {
                Debug.LogError("LAMBatchedFoliage_PatchesHolder cannot find parent LAMBatchedFoliage script. Disabling.", this);
                enabled = false;
                return;
            }
            m_LayerIndex = Array.FindIndex(m_BatchedFoliage.Types, l => l.PatchesHolder == this);
            if (m_LayerIndex < 0)
            {
                Debug.LogError("LAMBatchedFoliage_PatchesHolder cannot find its corresponding layer. Disabling.", this);
                enabled = false;
                return;
            }
            if (!Application.isPlaying)
            {
                return;
            }
            var type = m_BatchedFoliage.Types[m_LayerIndex];
            m_DefaultShadowMode = type.PatchPrefab.GetComponent<Renderer>().shadowCastingMode;
            m_PatchCull = new PatchCullData[PatchObjects.Length];
            // With an override, the shadow band keeps the definition's ratio. For example, an
            // override of 100 with distances 40/80 gives a half distance of 50 and a maximum of
            // 100.
            float halfDistance = type.OverrideCullDistance <= 0f ? type.ShadowCullDistance : type.OverrideCullDistance * (type.ShadowCullDistance / type.CullDistance);
            float maxDistance = type.OverrideCullDistance <= 0f ? type.CullDistance : type.OverrideCullDistance;
            SetupCullingGroup(halfDistance, maxDistance);
        }
        /// <summary>
        /// The radius is half the patch diagonal, so each sphere covers its square. A 1000×1000
        /// terrain at resolution 64 gives about 11.05. Sphere index x * resolution + y matches the
        /// patch index. The camera distance reference is Camera.main at setup time.
        /// </summary>
        private void SetupCullingGroup(float halfDistance, float maxDistance)
        {
            int resolution = m_BatchedFoliage.PatchesResolution;
            var terrainDetails = m_BatchedFoliage.GetComponent<Terrain>().terrainData;

            float boundingRadius;
            {
                var patchSizeVec = new Vector2(terrainDetails.size.x, terrainDetails.size.z) / resolution;
                boundingRadius = patchSizeVec.magnitude / 2;
            }

            if (m_Culling != null)
                m_Culling.Dispose();
            m_Culling = new CullingGroup();
            var spheres = new BoundingSphere[resolution * resolution];
            for (int x = 0; x < resolution; ++x)
            {
                for (int y = 0; y < resolution; ++y)
                {
                    var pRect = m_BatchedFoliage.GetPatchRect(x, y);
                    var posInTerrain = m_BatchedFoliage.UvToTerrain(pRect.center);
                    int patchIndex = x * resolution + y;
                    spheres[patchIndex].position = posInTerrain + transform.position;
                    spheres[patchIndex].radius = boundingRadius;
                }
            }
            m_Culling.SetBoundingSpheres(spheres);
            m_Culling.SetBoundingSphereCount(spheres.Length);
            m_Culling.onStateChanged = OnPatchCullingStateChanged;
            m_Culling.SetBoundingDistances(new float[] { halfDistance, maxDistance });
            m_Culling.SetDistanceReferencePoint(Camera.main.transform);
            m_Culling.targetCamera = Camera.main;
        }
        private void OnPatchCullingStateChanged(CullingGroupEvent evt)
        {
            Cull(evt.index, evt.currentDistance);
        }
        /// <summary>
        /// Band 0 is closer than halfDistance and band 1 lies between the two distances. Band 2 and
        /// above is beyond maxDistance, where the renderer is turned off.
        /// </summary>
        private void Cull(int objIndex, int distance)
        {
            var patchObj = PatchObjects[objIndex];
            if (!patchObj)
            {
                return;
            }
            var renderer = m_PatchCull[objIndex].Renderer;
            if (!renderer)
            {
                return;
            }
            m_PatchCull[objIndex].Renderer.enabled = distance < 2;
            if (distance < 2)
            {
                m_PatchCull[objIndex].Renderer.shadowCastingMode = distance == 0
                   ? m_DefaultShadowMode
                   : ShadowCastingMode.Off;
            }
        }
        /// <summary>
        /// CullingGroup holds native resources that are released only through Dispose.
        /// </summary>
        private void OnDestroy()
        {
            if (m_Culling != null)
            {
                m_Culling.Dispose();
                m_Culling = null;
            }
        }

        public void AddObject(int patchIndex, GameObject go)
        {
            PatchObjects[patchIndex] = go;
        }
        /// <summary>
        /// Applies the patch's current band at once, because onStateChanged fires only when a band
        /// or visibility changes.
        /// </summary>
        public void PrepareCull(int patchIndex, LAMBatchedFoliage foliage)
        {
            Initialize(foliage);

            if (m_Culling == null) // not light patch, no culling group is created
            {
                return;
            }

            m_PatchCull[patchIndex].Renderer = PatchObjects[patchIndex].GetComponent<MeshRenderer>();
            Cull(patchIndex, m_Culling.GetDistance(patchIndex));
        }
        /// <summary>
        /// Affects only a group that already exists. Before initialization the values are ignored,
        /// and setup uses the type's own distances.
        /// </summary>
        public void UpdateCullDistances(float halfDistance, float maxDistance)
        {
            if (m_Initialized && m_Culling != null)
            {
                m_Culling.SetBoundingDistances(new float[] { halfDistance, maxDistance });
            }
        }
    }
}
