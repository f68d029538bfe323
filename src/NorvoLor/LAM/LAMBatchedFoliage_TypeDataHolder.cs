/*
 * Asset holding the per-cell type masks that LAMBatchedFoliage reads and writes.
 */
using UnityEngine;

namespace NorvoLor.LAM
{
    public class LAMBatchedFoliage_TypeDataHolder : ScriptableObject
    {
        [HideInInspector]
        public long[] Data;
    }
}
