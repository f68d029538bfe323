/*
 * Keeps two sets of bit masks for a terrain, where bit i always stands for Types[i].
 * DataHolder.Data stores one long per terrain detail cell, marking which foliage types are placed
 * there. m_PatchesValidity stores one long per patch of a PatchesResolution-square grid, marking
 * which types in that patch need rebuilding. Each type owns a PatchesHolder child with one
 * GameObject slot per patch. A single BatchUpdateJob does the rebuilding: it is started per patch
 * with a type mask and then advanced within a millisecond budget. In the editor it is driven by
 * UpdateTypesSync or UpdateTypesRoutine over a UV rectangle. During play, Update rebuilds invalid
 * patches outward from the main camera and destroys runtime-built patches that are far away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace NorvoLor.LAM
{
    /// <summary>
    /// Runs in edit mode too, so Awake sizes the arrays in the editor as well. Update checks
    /// Application.isPlaying itself and does nothing outside play.
    /// </summary>
    [ExecuteInEditMode]
    public class LAMBatchedFoliage : MonoBehaviour
    {
        /// <summary>
        /// Pairs a definition asset with the holder of its patch objects. Every getter falls back
        /// to a fixed default when Definition is null. The NonSerialized fields are runtime
        /// adjustments that are not saved.
        /// </summary>
        [Serializable]
        public class FoliageType
        {
            public LAMFoliageDefinition Definition;
            public LAMBatchedFoliage_PatchesHolder PatchesHolder;
            /// <summary>
            /// Read only when a patch object is first created in ResetPatchObject, so it does not
            /// change patches that already exist.
            /// </summary>
            [NonSerialized]
            public bool ForceDisableShadows;
            /// <summary>
            /// Read by the patches holder when it sets up culling. A value of zero or less means
            /// the definition's own cull distances are used.
            /// </summary>
            [NonSerialized]
            public float OverrideCullDistance;
            [NonSerialized]
            public float DensityAdjustment = 1f;

            /// <summary>
            /// Returns "-none-" without a definition, so GetTypeName falls back to prefab names
            /// only when the definition's own name is empty.
            /// </summary>
            public string Name { get { return Definition == null ? "-none-" : Definition.name; } }
            public MeshFilter PatchPrefab { get { return Definition == null ? null : Definition.PatchPrefab; } }
            public GameObject InstancePrefab { get { return Definition == null ? null : Definition.InstancePrefab; } }
            public float MinDistance { get { return Definition == null ? 1 : Definition.MinDistance; } }
            public float RotateToNormal { get { return Definition == null ? 0 : Definition.RotateToNormal; } }
            public bool RandomRotation { get { return Definition == null ? false : Definition.RandomRotation; } }
            public MinMax ScaleVariation { get { return Definition == null ? new MinMax() : Definition.ScaleVariation; } }
            public Vector3 AdditionalRotation { get { return Definition == null ? Vector3.zero : Definition.AdditionalRotation; } }
            public Vector3 AdditionalOffset { get { return Definition == null ? Vector3.zero : Definition.AdditionalOffset; } }
            public int MaxPerPatch { get { return Definition == null ? 0 : Definition.MaxPerPatch; } }
            public bool UpdateAtRuntime { get { return Definition == null ? false : Definition.UpdateAtRuntime; } }
            public bool RuntimeCulling { get { return Definition == null ? false : Definition.RuntimeCulling; } }
            public float ShadowCullDistance { get { return Definition == null ? 0 : Definition.ShadowCullDistance; } }
            public float CullDistance { get { return Definition == null ? 0 : Definition.CullDistance; } }
            public Mesh Mesh { get { return Definition == null ? null : Definition.Mesh; } }
        }

        /// <summary>
        /// Number of patches per side. A patch index is x * PatchesResolution + y, so 64 gives 4096
        /// slots per type. Changing it makes RecreateDataArrays reset the validity flags and
        /// destroy holders of the old size.
        /// </summary>
        public int PatchesResolution = 64;
        /// <summary>
        /// Milliseconds per frame handed to the updater, both by Update and by each step of
        /// UpdateTypesRoutine.
        /// </summary>
        [Range(5f, 25f)]
        public float RuntimeFrameBudget = 10;
        /// <summary>
        /// In terrain units. Update converts it into a number of patch rings around the camera
        /// patch.
        /// </summary>
        public float RuntimeRebuildDistance = 150;
        /// <summary>
        /// In terrain units. Patches on rings at or beyond this converted radius are destroyed
        /// during play.
        /// </summary>
        public float RuntimeDestroyDistance = 150;
        public float MeshScaleMultiplier = 1;
        [Range(0, 1f)]
        public float RuntimeDensityMultiplier = 1;
        /// <summary>
        /// Zero is replaced in Awake by a random value in [0, int.MaxValue).
        /// </summary>
        public int RandomSeed = 0;

        /// <summary>
        /// The array position of a type is its bit index in every mask, so Remove shifts the stored
        /// bits whenever an entry is taken out.
        /// </summary>
        [HideInInspector, FormerlySerializedAs("Layers")]
        public FoliageType[] Types = new FoliageType[0];

        /// <summary>
        /// Index y * detailWidth + x holds one cell. Bit t is set when type t is placed in that
        /// cell.
        /// </summary>
        [HideInInspector]
        public LAMBatchedFoliage_TypeDataHolder DataHolder;
        /// <summary>
        /// Assigned only in Awake. Methods that call RecreateDataArrays log an error and return
        /// early while it is missing.
        /// </summary>
        private Terrain m_Terrain;
        // per-patch validity flags: bit = 1 if type is invalid in this patch and must be rebuilt
        private long[,] m_PatchesValidity;

        /// <summary>
        /// Returns null when the type has no holder or an empty slot array. Otherwise it indexes
        /// the array directly, so patchIndex must be in [0, PatchesResolution²).
        /// </summary>
        private GameObject GetPatchObject(int patchIndex, FoliageType type)
        {
            if (!type.PatchesHolder)
            {
                return null;
            }
            if (type.PatchesHolder.PatchObjects ==  null || type.PatchesHolder.PatchObjects.Length == 0)
            {
                return null;
            }
            return type.PatchesHolder.PatchObjects[patchIndex];
        }
        /// <summary>
        /// When the type has a Mesh, the patch's current shared mesh is destroyed first, in both
        /// modes. With alsoDestroyPatch the whole object is destroyed and its slot set to null.
        /// Otherwise only its children are removed and the object stays for reuse.
        /// </summary>
        public void ClearPatch(int patchIndex, FoliageType type, bool alsoDestroyPatch)
        {
            var layerObject = GetPatchObject(patchIndex, type);
            if (layerObject && type.Mesh) // destroy cached zero mesh per layer
            {
                DestroyImmediate(layerObject.GetComponent<MeshFilter>().sharedMesh);
            }
            if (!layerObject)
            {
                return;
            }
            if (alsoDestroyPatch) // destroy whole patch
            {
                DestroyImmediate(layerObject);
                type.PatchesHolder.PatchObjects[patchIndex] = null;
            }
            else // only clear patch object
            {
                Transform patchTransform = layerObject.transform;
                // Always takes the last child. DestroyImmediate lowers childCount at once, so the
                // loop ends when it reaches zero.
                while (patchTransform.childCount > 0)
                {
                    DestroyImmediate(patchTransform.GetChild(patchTransform.childCount - 1).gameObject);
                }
            }
        }
        /// <summary>
        /// Without a Terrain, Awake stops before the validity array exists, and MarkValidity then
        /// does nothing. Otherwise every patch starts with all UpdateAtRuntime bits set, so Update
        /// builds them near the camera. For example, with runtime types 0 and 2 every patch starts
        /// at 0b101 = 5.
        /// </summary>
        private void Awake()
        {
            m_Terrain = GetComponent<Terrain>();
            if (!m_Terrain)
            {
                return;
            }
            if (RandomSeed == 0)
            {
                RandomSeed = Random.Range(0, int.MaxValue);
            }
            RecreateDataArrays();
            long typeMask = 0;
            for (int i = 0; i < Types.Length; ++i)
            {
                if (Types[i].UpdateAtRuntime)
                {
                    typeMask |= 1L << i;
                }
            }
            for (int pi = 0; pi < PatchesResolution; ++pi)
            {
                for (int pj = 0; pj < PatchesResolution; ++pj)
                {
                    // all runtime types are invalid
                    m_PatchesValidity[pi, pj] = typeMask;
                }
            }
        }
        /// <summary>
        /// Creates the holder if needed, then copies the masks only when both arrays have the same
        /// length, which means the same detail resolution. On a mismatch it warns and leaves the
        /// current data unchanged.
        /// </summary>
        public void CopyData(LAMBatchedFoliage_TypeDataHolder otherData)
        {
            if (DataHolder == null)
            {
                RecreateDataArrays();
            }
            if (DataHolder.Data.Length == otherData.Data.Length)
            {
                Array.Copy(otherData.Data, DataHolder.Data, DataHolder.Data.Length);
            }
            else
            {
                Debug.LogWarning("Cannot copy data: incompatible resolutions", this);
            }
        }
        /// <summary>
        /// Called at the start of most edit entry points and does nothing when sizes already match.
        /// Data is reallocated, and so zeroed, whenever its length differs from detailWidth *
        /// detailHeight; a 512×512 detail map needs 262144 longs. The validity array is reallocated
        /// when PatchesResolution changes, which clears every flag.
        /// </summary>
        private void RecreateDataArrays(bool fromValidate = false)
        {
            if (!m_Terrain || !m_Terrain.terrainData)
            {
                Debug.LogError("LAMBatchedFoliage must be attached to valid terrain object", this);
                return;
            }
            if (DataHolder == null)
            {
                DataHolder = ScriptableObject.CreateInstance<LAMBatchedFoliage_TypeDataHolder>();
                DataHolder.name = "Batched foliage data";
            }
            if (DataHolder.Data == null || DataHolder.Data.Length != m_Terrain.terrainData.detailWidth * m_Terrain.terrainData.detailHeight)
            {
                DataHolder.Data = new long[m_Terrain.terrainData.detailWidth * m_Terrain.terrainData.detailHeight];
            }
            if (m_PatchesValidity == null || m_PatchesValidity.GetLength(0) != PatchesResolution)
            {
                m_PatchesValidity = new long[PatchesResolution, PatchesResolution];
                foreach (var type in Types)
                {
                    // A holder sized for another resolution would be indexed out of range, so it
                    // is destroyed. Its reference then compares equal to null, and
                    // ResetPatchObject creates a new holder.
                    if (type.PatchesHolder && type.PatchesHolder.PatchObjects.Length != PatchesResolution * PatchesResolution)
                    {
                        DestroyImmediate(type.PatchesHolder.gameObject);
                    }
                }
            }
        }
        /// <summary>
        /// Zero means no edit-time update is running. Each UpdateTypes call increments it, and a
        /// routine stops once the value differs from the one it captured. Both update methods set
        /// it back to 0 when they finish, which lets Update use the updater again.
        /// </summary>
        private int m_CurrentUpdateRoutineVersion = 0;
        /// <summary>
        /// One job object shared by Update and both UpdateTypes methods. It is created lazily by
        /// whichever runs first.
        /// </summary>
        private BatchUpdateJob m_Updater;
        /// <summary>
        /// Cancels the shared job when an edit-time update is running, with a warning, or during
        /// play, where Update may have a job in flight. It then increments the version so an older
        /// routine sees the change and exits.
        /// </summary>
        private void CheckUpdatesOverlap()
        {
            if (m_CurrentUpdateRoutineVersion > 0) // > 0 indicates that routine is currently executed
            {
                Debug.LogWarning("UpdateTypes called while another update is in progress. Cancelling previous update.");
                CancelPendingRebuild();
            }
            else if (enabled && Application.isPlaying)
            {
                CancelPendingRebuild();
            }
            m_CurrentUpdateRoutineVersion += 1;
        }
        /// <summary>
        /// Turns the UV rect into a patch range: minimums are floored and exclusive maximums
        /// ceiled. For example, at resolution 64 with x from 0.1 to 0.3, xStart is floor(6.4) = 6
        /// and xEndEx is ceil(19.2) = 20, covering patches 6..19. Each patch job is run in one call
        /// with an unbounded budget.
        /// </summary>
        public void UpdateTypesSync(long typeMask, Rect uvRect)
        {
            RecreateDataArrays();
            CheckUpdatesOverlap();

            if (m_Updater == null)
            {
                m_Updater = new BatchUpdateJob(this);
            }

            int xStart = Mathf.FloorToInt(Mathf.Clamp01(uvRect.xMin) * PatchesResolution);
            int yStart = Mathf.FloorToInt(Mathf.Clamp01(uvRect.yMin) * PatchesResolution);
            int xEndEx = Mathf.CeilToInt(Mathf.Clamp01(uvRect.xMax) * PatchesResolution);
            int yEndEx = Mathf.CeilToInt(Mathf.Clamp01(uvRect.yMax) * PatchesResolution);
            for (int x = xStart; x < xEndEx; ++x)
            {
                for (int y = yStart; y < yEndEx; ++y)
                {
                    int patchIndex = x * PatchesResolution + y;
                    m_Updater.Start(patchIndex, typeMask);
                    m_Updater.Update(float.MaxValue);
                }
            }
            m_CurrentUpdateRoutineVersion = 0;
        }
        /// <summary>
        /// Uses the same patch range as UpdateTypesSync but advances each patch in
        /// RuntimeFrameBudget slices. After every slice it yields the fraction of patches already
        /// passed.
        /// </summary>
        public IEnumerator UpdateTypesRoutine(long typeMask, Rect uvRect)
        {
            RecreateDataArrays();
            CheckUpdatesOverlap();

            // If another UpdateTypes call increments the counter after this point, the loops below
            // see the difference and stop.
            int updateIndex = m_CurrentUpdateRoutineVersion; // index to test if routine was broken by other invocation
            if (m_Updater == null)
            {
                m_Updater = new BatchUpdateJob(this);
            }

            int xStart = Mathf.FloorToInt(Mathf.Clamp01(uvRect.xMin) * PatchesResolution);
            int yStart = Mathf.FloorToInt(Mathf.Clamp01(uvRect.yMin) * PatchesResolution);
            int xEndEx = Mathf.CeilToInt(Mathf.Clamp01(uvRect.xMax) * PatchesResolution);
            int yEndEx = Mathf.CeilToInt(Mathf.Clamp01(uvRect.yMax) * PatchesResolution);

            int totalPatches = (yEndEx - yStart) * (xEndEx - xStart);
            for (int i = xStart; i < xEndEx; ++i)
            {
                for (int j = yStart; j < yEndEx; ++j)
                {
                    int patchIndex = i * PatchesResolution + j;
                    m_Updater.Start(patchIndex, typeMask);

                    while (m_CurrentUpdateRoutineVersion == updateIndex)
                    {
                        if (m_Updater.JobComplete)
                            break;

                        float msBudget = RuntimeFrameBudget;
                        m_Updater.Update(msBudget);

                        // Counts only the patches before the current one, so progress stays below
                        // 1. For example, in a 4×4 range at offsets (1, 2) the value is (1 * 4 +
                        // 2) / 16 = 0.375.
                        yield return (float)((i - xStart) * (yEndEx - yStart) + (j - yStart)) / totalPatches;
                    }
                    if (m_CurrentUpdateRoutineVersion != updateIndex)
                    {
                        // The counter now belongs to the newer call, so it is left as it is.
                        yield break;
                    }
                }
            }
            m_CurrentUpdateRoutineVersion = 0;
        }
        /// <summary>
        /// Returns the patch's square in terrain UV space. At resolution 64, patch (3, 5) starts at
        /// (0.046875, 0.078125) with side 0.015625.
        /// </summary>
        public Rect GetPatchRect(int x, int y)
        {
            Vector2 start = new Vector2((float)x / PatchesResolution, (float)y / PatchesResolution);
            return new Rect(start.x, start.y, 1f / PatchesResolution, 1f / PatchesResolution);
        }
        /// <summary>
        /// Returns the patch object for this type and patch, emptied of its children. The type's
        /// holder is created on first use at this object's local origin, and so is the patch
        /// object. A patch object is a hidden, non-editable clone of PatchPrefab, or an empty
        /// GameObject when there is none.
        /// </summary>
        public GameObject ResetPatchObject(int patchIndex, int typeIndex)
        {
            FoliageType type = Types[typeIndex];
            GameObject go = GetPatchObject(patchIndex, type);
            if (!go) // lazy-create
            {
                if (!type.PatchesHolder)
                {
                    type.PatchesHolder = new GameObject("FoliageType " + typeIndex).AddComponent<LAMBatchedFoliage_PatchesHolder>();
                    type.PatchesHolder.transform.SetParent(transform, false);
                    type.PatchesHolder.transform.localPosition = Vector3.zero;
                    type.PatchesHolder.transform.localRotation = Quaternion.identity;
                    type.PatchesHolder.PatchObjects = new GameObject[PatchesResolution * PatchesResolution];
                }
                go = type.PatchPrefab ? Instantiate(type.PatchPrefab.gameObject, Vector3.zero, Quaternion.identity) : new GameObject();
                go.hideFlags |= HideFlags.HideInHierarchy | HideFlags.NotEditable;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                // Appends the index, so a prefab clone at patch 130 is named like "Name(Clone)
                // patch 130".
                go.name += " patch " + patchIndex;
                go.transform.SetParent(type.PatchesHolder.transform, false);
                var meshFilter = go.GetComponent<MeshFilter>();
                if (meshFilter)
                {
                    // The clone still points at the prefab's mesh. Clearing it keeps the
                    // ClearPatch call below, which destroys sharedMesh for types with a Mesh, from
                    // destroying the mesh shared with the prefab.
                    meshFilter.sharedMesh = null;
                }
                if (type.ForceDisableShadows)
                {
                    var meshRenderer = go.GetComponent<MeshRenderer>();
                    if (meshRenderer)
                    {
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                }
                type.PatchesHolder.AddObject(patchIndex, go);
                if (type.UpdateAtRuntime)
                {
                    // Patches of runtime types are not saved. Awake marks these types invalid
                    // anyway, so play mode rebuilds them.
                    go.hideFlags |= HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                }
            }
            // Runs for new and existing patches alike, so a reused patch loses its old children
            // and generated mesh before it is filled again.
            ClearPatch(patchIndex, type, false);
            return go;
        }
        /// <summary>
        /// Does nothing while an edit-time update holds the updater. It first spends the budget on
        /// an unfinished job. It then builds invalid patches, starting at the camera's patch and
        /// moving out through square rings, and returns once the budget is used up. Only when every
        /// ring within range is valid does it remove far patches.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            if (m_CurrentUpdateRoutineVersion > 0)
            {
                return;
            }
            if (m_Updater == null)
            {
                m_Updater = new BatchUpdateJob(this);
            }
            float msLeft = RuntimeFrameBudget;
            if (!m_Updater.JobComplete)
            {
                // The updater's return value is taken as milliseconds spent and subtracted from
                // the frame budget.
                msLeft -= m_Updater.Update(msLeft);
                if (msLeft <= 0)
                    return;
            }
            TerrainData detailInfo = m_Terrain.terrainData;
            Camera cam = Camera.main;
            if (!cam)
            {
                return;
            }
            Vector3 camPos = transform.InverseTransformPoint(cam.transform.position);
            // The camera's position as a fraction of terrain size. A camera outside the terrain
            // gives patch coordinates off the grid, which TryBuildPatchRuntime ignores.
            Vector2 pt = new Vector2(camPos.x / detailInfo.size.x, camPos.z / detailInfo.size.z);
            int patchX = Mathf.FloorToInt(pt.x * PatchesResolution);
            int patchY = Mathf.FloorToInt(pt.y * PatchesResolution);
            if (TryBuildPatchRuntime(patchX, patchY, ref msLeft))
            {
                return;
            }
            // Converts the distance into rings of patches, using the smaller patch side. On a
            // 1000-unit terrain at resolution 64, patches are 15.625 wide, so 150 gives ceil(9.6)
            // = 10 and rings 1..9 are scanned.
            int maxRadius = Mathf.CeilToInt(Mathf.Max(RuntimeRebuildDistance / (detailInfo.size.x / PatchesResolution), RuntimeRebuildDistance / (detailInfo.size.z / PatchesResolution)));
            for (int r = 1; r < maxRadius; ++r)
            {
                // Rows patchY ± r are scanned over x, and columns patchX ± r over y, each clamped
                // to the grid. Corner patches lie on both a row and a column, so they can be tried
                // twice.
                int startX = Math.Max(0, patchX - r), endX = Math.Min(patchX + r, PatchesResolution - 1);
                int startY = Math.Max(0, patchY - r), endY = Math.Min(patchY + r, PatchesResolution - 1);
                for (int i = startX; i <= endX; ++i)
                {
                    if (TryBuildPatchRuntime(i, patchY - r, ref msLeft)) // top
                        return;
                    if (TryBuildPatchRuntime(i, patchY + r, ref msLeft)) // bottom
                        return;
                }
                for (int i = startY; i <= endY; ++i)
                {
                    if (TryBuildPatchRuntime(patchX - r, i, ref msLeft)) // left
                        return;
                    if (TryBuildPatchRuntime(patchX + r, i, ref msLeft)) // right
                        return;
                }
            }
            int destroyMaxRadius = Mathf.CeilToInt(Mathf.Max(RuntimeDestroyDistance / (detailInfo.size.x / PatchesResolution), RuntimeDestroyDistance / (detailInfo.size.z / PatchesResolution)));
            // Starts from the ring that reaches the farthest grid edge. At resolution 64 with the
            // camera in patch 10, that is max(10, 54) = 54, and the scan moves inward down to the
            // destroy radius.
            int destructionStartRadius = Math.Max(Math.Max(patchX, PatchesResolution - patchX), Math.Max(patchY, PatchesResolution - patchY));
            // Returns after the first patch in which anything was destroyed, so at most one patch
            // is removed per frame.
            for (int r = destructionStartRadius; r >= destroyMaxRadius; --r)
            {
                int startX = Math.Max(0, patchX - r), endX = Math.Min(patchX + r, PatchesResolution - 1);
                int startY = Math.Max(0, patchY - r), endY = Math.Min(patchY + r, PatchesResolution - 1);
                for (int i = startX; i <= endX; ++i)
                {
                    if (TryDestroyPatchRuntime(i, patchY - r)) // top
                        return;
                    if (TryDestroyPatchRuntime(i, patchY + r)) // bottom
                        return;
                }
                for (int i = startY; i <= endY; ++i)
                {
                    if (TryDestroyPatchRuntime(patchX - r, i)) // left
                        return;
                    if (TryDestroyPatchRuntime(patchX + r, i)) // right
                        return;
                }
            }
        }
        /// <summary>
        /// Off-grid patches and patches with no invalid bits return false without spending time.
        /// Otherwise the job is started with the patch's whole invalid mask, including non-runtime
        /// types marked invalid. It returns true once the budget is used up, which stops the
        /// caller's scan for this frame.
        /// </summary>
        private bool TryBuildPatchRuntime(int x, int y, ref float msLeft)
        {
            if (x < 0 || x >= PatchesResolution || y < 0 || y >= PatchesResolution)
            {
                return false;
            }
            long invalidMask = m_PatchesValidity[x, y];
            if (invalidMask == 0)
            {
                return false;
            }
            int patchIndex = x * PatchesResolution + y;
            m_Updater.Start(patchIndex, invalidMask);
            msLeft -= m_Updater.Update(msLeft);
            return msLeft <= 0;
        }
        /// <summary>
        /// For each runtime type marked valid that has an object in the patch, destroys that object
        /// and marks the type invalid, so it is rebuilt when the camera comes back within range.
        /// Types already invalid are skipped.
        /// </summary>
        private bool TryDestroyPatchRuntime(int x, int y)
        {
            if (x < 0 || x >= PatchesResolution || y < 0 || y >= PatchesResolution)
            {
                return false;
            }
            int patchIndex = x * PatchesResolution + y;
            long invalidMask = m_PatchesValidity[x, y];
            bool destroyedAnything = false;
            for (int typeIndex = 0; typeIndex < Types.Length; ++typeIndex)
            {
                FoliageType type = Types[typeIndex];
                if (!type.UpdateAtRuntime)
                {
                    continue;
                }
                bool valid = (invalidMask & (1L << typeIndex)) == 0;
                if (!valid)
                {
                    continue; // skip invalid patches without even retrieving reference to their PatchObject
                }
                GameObject go = GetPatchObject(patchIndex, type);
                // Tests the C# reference only. A null slot means this type has no object in the
                // patch.
                if (object.ReferenceEquals(go, null))
                {
                    continue; // type not present in this patch
                }
                ClearPatch(patchIndex, type, true);
                MarkValidity(patchIndex, typeIndex, false);
                destroyedAnything = true;
            }
            return destroyedAnything;
        }
        /// <summary>
        /// Maps a UV position to terrain-local coordinates, with the height sampled at that UV. On
        /// a 1000×1000 terrain, UV (0.5, 0.25) gives x 500 and z 250.
        /// </summary>
        public Vector3 UvToTerrain(Vector2 relativePos)
        {
            var posInTerrain = Vector3.Scale(new Vector3(relativePos.x, 0, relativePos.y), m_Terrain.terrainData.size);
            posInTerrain.y = m_Terrain.terrainData.GetInterpolatedHeight(relativePos.x, relativePos.y);
            return posInTerrain;
        }

        /// <summary>
        /// Sets or clears bit typeIndex of cell (x, y), stored at y * detailWidth + x; at width
        /// 512, cell (3, 2) is index 1027. The RecreateDataArrays call can zero all data if the
        /// detail resolution changed.
        /// </summary>
        public void SetTypeData(int x, int y, int typeIndex, bool value)
        {
            RecreateDataArrays();
            TerrainData detailInfo = m_Terrain.terrainData;
            long existing = DataHolder.Data[y * detailInfo.detailWidth + x];
            if (value)
            {
                DataHolder.Data[y * detailInfo.detailWidth + x] = existing | (1L << typeIndex);
            }
            else
            {
                DataHolder.Data[y * detailInfo.detailWidth + x] = existing & (~(1L << typeIndex));
            }
        }
        /// <summary>
        /// The data is indexed [y, x]. A positive value sets the bit and zero clears it. For
        /// example, data[1, 3] with start (10, 20) writes cell (13, 21).
        /// </summary>
        public void SetTypeDataRect(int xStart, int yStart, int detailIndex, int[,] data)
        {
            for (int i = 0; i < data.GetLength(1); ++i)
            {
                for (int j = 0; j < data.GetLength(0); ++j)
                {
                    if (data[j, i] < 0) // negative values leave the data unchanged
                        continue;
                    SetTypeData(i + xStart, j + yStart, detailIndex, data[j, i] > 0);
                }
            }
        }
        /// <summary>
        /// Appends the index so names stay distinct, for example "Grass(#2)". When Name is empty it
        /// falls back to the patch prefab's name, then the instance prefab's, then "Type".
        /// </summary>
        public string GetTypeName(int index)
        {
            if (index < 0 || index >= Types.Length)
            {
                return "invalid";
            }
            string name = Types[index].Name;
            if (string.IsNullOrEmpty(name))
            {
                var go = Types[index].PatchPrefab ? (UnityEngine.Object)Types[index].PatchPrefab.gameObject : Types[index].InstancePrefab;
                name = go == null ? "Type" : go.name;
            }
            return name + "(#" + index + ")";
        }
        /// <summary>
        /// Drops every entry that is the same object as Types[index]. In each cell, bits below
        /// index are kept and higher bits move down one place to follow the shorter array. For
        /// index 1, 0b1101 becomes 0b111: bit 0 is kept and old bits 2 and 3 become bits 1 and 2.
        /// </summary>
        public void Remove(int index)
        {
            Types = Types
                .Where(t => t != Types[index])
                .ToArray();
            RecreateDataArrays();
            TerrainData detailInfo = m_Terrain.terrainData;
            for (int x = 0; x < detailInfo.detailWidth; ++x)
            {
                for (int y = 0; y < detailInfo.detailHeight; ++y)
                {
                    long data = DataHolder.Data[y * detailInfo.detailWidth + x];
                    long detailsHigher = data >> 1;
                    long mask = (1L << index) - 1;
                    data &= mask;
                    data |= ((~mask) & detailsHigher);
                    DataHolder.Data[y * detailInfo.detailWidth + x] = data;
                }
            }
        }
        /// <summary>
        /// Splits the patch index back into x = index / resolution and y = index % resolution; at
        /// resolution 64, 130 gives (2, 2). Valid clears the bit and invalid sets it. Does nothing
        /// before the validity array exists.
        /// </summary>
        public void MarkValidity(int patchIndex, int typeIndex, bool valid)
        {
            if (m_PatchesValidity != null)
            {
                int xx = patchIndex / PatchesResolution, yy = patchIndex % PatchesResolution;
                if (valid)
                {
                    m_PatchesValidity[xx, yy] &= ~(1L << typeIndex);

                }
                else
                {
                    m_PatchesValidity[xx, yy] |= (1L << typeIndex);
                }
            }
        }
        /// <summary>
        /// Does nothing if no updater has been created yet.
        /// </summary>
        public void CancelPendingRebuild()
        {
            if (m_Updater != null)
            {
                m_Updater.CancelJob();
            }
        }
        /// <summary>
        /// Destroys this type's object in every patch and marks each one invalid. During play,
        /// Update then rebuilds it around the camera.
        /// </summary>
        public void ClearType(int typeIndex)
        {
            var type = Types[typeIndex];
            for (int i = 0; i < PatchesResolution; ++i)
            {
                for (int j = 0; j < PatchesResolution; ++j)
                {
                    int patchIndex = i * PatchesResolution + j;
                    ClearPatch(patchIndex, type, true);
                    MarkValidity(patchIndex, typeIndex, false);
                }
            }
        }
    }
}
