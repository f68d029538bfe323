/*
 * An asset, created from the Create menu, that holds one foliage type's settings: a patch mesh
 * source, an instance prefab, spacing, rotation, offset and scale ranges, a per-patch cap and
 * culling distances. Its Mesh property reads the patch prefab's shared mesh and returns null when
 * no prefab is assigned.
 */
using UnityEngine;

namespace NorvoLor.LAM
{
    [CreateAssetMenu(fileName = "new foliage", menuName = "LAM Foliage Type")]
    public class LAMFoliageDefinition : ScriptableObject
    {
        public MeshFilter PatchPrefab;
        public GameObject InstancePrefab;

        [Range(0f, 5.0f)]
        public float MinDistance;
        public bool RandomRotation;
        [Range(0f, 1f)]
        public float RotateToNormal = 1f;

        public Vector3 AdditionalRotation;
        public Vector3 AdditionalOffset;

        [MinMax(MinLimit = 0.5f, MaxLimit = 2.5f)]
        public MinMax ScaleVariation = new MinMax { Min = 1, Max = 1 };

        public int MaxPerPatch = 32;

        [HideInInspector]
        public bool UpdateAtRuntime;

        [HideInInspector]
        public bool RuntimeCulling = true;

        /// <summary>
        /// Data serialized under the name HalfCullDistance still loads into this field.
        /// </summary>
        [HideInInspector]
        [UnityEngine.Serialization.FormerlySerializedAs("HalfCullDistance")]
        public float ShadowCullDistance = 45f;

        [HideInInspector]
        public float CullDistance = 150f;

        public Mesh Mesh { get { return PatchPrefab ? PatchPrefab.sharedMesh : null; } }
    }
}
