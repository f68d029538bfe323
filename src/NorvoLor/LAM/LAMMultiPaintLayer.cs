/*
 * Describes one paint target: a built-in terrain detail, a terrain tree prototype or a
 * batched-foliage type, chosen by Type and DetailIndex, plus tree variation settings. Data holds
 * per-cell counts for a rectangle. InitData fills it with -1, a painter overwrites the cells, and
 * ApplyLayers writes each layer back to its target at a detail-cell offset. Details merge -1 cells
 * with the terrain's current counts. Trees go through a shared TreePainter, and batched foliage is
 * stored with SetTypeDataRect while a bit mask records which types changed. The static and
 * instance name helpers produce display names for the same three target kinds.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace NorvoLor.LAM
{
    [Serializable]
    public class LAMMultiPaintLayer
    {
        public enum LayerType
        {
            BuiltInDetail,
            BuiltInTree,
            BatchedFoliage,
        }

        public LayerType Type;

        /// <summary>
        /// An index into whichever list Type selects. For batched foliage it is also a bit position
        /// in a 64-bit mask, so only 0..63 map to distinct bits.
        /// </summary>
        public int DetailIndex;

        [MinMax(MinLimit = 0.5f, MaxLimit = 2.5f)]
        public MinMax TreeScaleVariation = new MinMax { Min = 1, Max = 1 };

        [MinMax(MinLimit = 0.5f, MaxLimit = 2.5f)]
        public MinMax TreeHeightVariation = new MinMax { Min = 1, Max = 1 };

        public Gradient TreeColorVariation;

        /// <summary>
        /// Indexed [row y, column x]. A value of -1 means keep the current count. Because this
        /// field is not serialized, InitData must run before any painting.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public int[,] Data;

        /// <summary>
        /// Layers whose index is outside their target list are skipped without notice. The seed is
        /// varied by each layer's array position, so two tree layers never share placement
        /// randomness. batchedMask only reports which batched types received new data; nothing is
        /// refreshed here.
        /// </summary>
        public static void ApplyLayers(LAMMultiPaintLayer[] layers, int xStart, int yStart,
            Terrain terrain, int treesSeed, out long batchedMask)
        {
            TerrainData td = terrain.terrainData;
            LAMBatchedFoliage bf = terrain.GetComponent<LAMBatchedFoliage>();

            TreePainter tp = new TreePainter(terrain);

            batchedMask = 0;
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                switch (layer.Type)
                {
                    case LayerType.BuiltInDetail:
                        if (layer.DetailIndex >= td.detailPrototypes.Length)
                            continue;
                        SetDetailLayer(xStart, yStart, td, layer);
                        break;
                    case LayerType.BuiltInTree:
                        if (layer.DetailIndex >= td.treePrototypes.Length)
                            continue;
                        // A single TreePainter is shared across layers, so each tree layer sets
                        // all three variation settings before spawning.
                        tp.ColorVariation = layer.TreeColorVariation;
                        tp.ScaleVariation = layer.TreeScaleVariation;
                        tp.HeightVariation = layer.TreeHeightVariation;
                        tp.SpawnTrees(xStart, yStart, layer.DetailIndex, layer.Data, treesSeed + (i * 7647));
                        break;
                    case LayerType.BatchedFoliage:
                        if (layer.DetailIndex >= bf.Types.Length)
                            continue;
                        bf.SetTypeDataRect(xStart, yStart, layer.DetailIndex, layer.Data);
                        batchedMask |= (1L << layer.DetailIndex);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

        }

        /// <summary>
        /// Reads the terrain's current counts for the same rectangle, with width taken from columns
        /// and height from rows, and replaces each -1 so that unpainted cells keep their value. For
        /// example, a row of [-1, 3] over existing [2, 5] is written as [2, 3]. This also changes
        /// layer.Data itself.
        /// </summary>
        static void SetDetailLayer(int xStart, int yStart, TerrainData td, LAMMultiPaintLayer layer)
        {
            var current = td.GetDetailLayer(xStart, yStart, layer.Data.GetLength(1), layer.Data.GetLength(0),
                layer.DetailIndex);
            for (int i = 0; i < layer.Data.GetLength(0); i++)
            {
                for (int j = 0; j < layer.Data.GetLength(1); j++)
                {
                    if (layer.Data[i, j] < 0)
                    {
                        layer.Data[i, j] = current[i, j];
                    }
                }
            }

            td.SetDetailLayer(xStart, yStart, layer.DetailIndex, layer.Data);
        }

        /// <summary>
        /// x is the width and y the height, so the array is [y, x] to match SetDetailLayer's
        /// row-major layout.
        /// </summary>
        public void InitData(int x, int y)
        {
            Data = new int[y, x];
            for (int i = 0; i < Data.GetLength(0); i++)
            {
                for (int j = 0; j < Data.GetLength(1); j++)
                {
                    Data[i, j] = -1; //-1 means empty
                }
            }
        }

        /// <summary>
        /// The built-in cases read the Terrain on the owner's GameObject. Only the batched case
        /// handles a missing component, returning an empty array.
        /// </summary>
        public static string[] GetLayerNames(LayerType type, Component ownerComponent)
        {
            switch (type)
            {
                case LayerType.BuiltInDetail:
                    return GetDetailLayerNames(ownerComponent.GetComponent<Terrain>());
                case LayerType.BuiltInTree:
                    return GetTreeLayerNames(ownerComponent.GetComponent<Terrain>());
                case LayerType.BatchedFoliage:
                    return GetFoliageLayerNames(ownerComponent.GetComponent<LAMBatchedFoliage>());
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static string[] GetDetailLayerNames(Terrain terrain)
        {
            // The name comes from the mesh prototype, then the texture, then a numbered fallback.
            return terrain.terrainData.detailPrototypes.Select((dp, i) => dp.prototype ? dp.prototype.name : dp.prototypeTexture ? dp.prototypeTexture.name : "detail #" + i).ToArray();
        }

        public static string[] GetTreeLayerNames(Terrain terrain)
        {
            return terrain.terrainData.treePrototypes.Select((dp, i) => dp.prefab ? dp.prefab.name : "tree #" + i).ToArray();
        }

        public static string[] GetFoliageLayerNames(LAMBatchedFoliage bf)
        {
            if (!bf)
            {
                return new string[0];
            }

            return bf.Types.Select((l, i) => bf.GetTypeName(i)).ToArray();
        }

        /// <summary>
        /// Uses the same naming as the list helpers for a single entry, but returns
        /// "&lt;invalid&gt;" when the component is missing or the index is out of range.
        /// </summary>
        public string GetLayerName(Component ownerComponent)
        {
            int idx = this.DetailIndex;
            switch (this.Type)
            {
                case LayerType.BuiltInDetail:
                    Terrain t = ownerComponent.GetComponent<Terrain>();
                    if (!t || idx >= t.terrainData.detailPrototypes.Length)
                        return "<invalid>";
                    {
                        DetailPrototype proto = t.terrainData.detailPrototypes[idx];
                        return proto.prototype ? proto.prototype.name : proto.prototypeTexture ? proto.prototypeTexture.name : "detail #" + idx;
                    }
                case LayerType.BuiltInTree:
                    Terrain t2 = ownerComponent.GetComponent<Terrain>();
                    if (!t2 || idx >= t2.terrainData.treePrototypes.Length)
                        return "<invalid>";
                    {
                        TreePrototype proto = t2.terrainData.treePrototypes[idx];
                        return proto.prefab ? proto.prefab.name : "tree #" + idx;
                    }
                case LayerType.BatchedFoliage:
                    LAMBatchedFoliage bf = ownerComponent.GetComponent<LAMBatchedFoliage>();
                    if (!bf || idx >= bf.Types.Length)
                        return "<invalid>";
                    return bf.GetTypeName(idx);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Matches on target only, so definitions with different tree variation settings still
        /// count as the same layer.
        /// </summary>
        public bool IsSameAs(LAMMultiPaintLayer other)
        {
            return this.Type == other.Type && this.DetailIndex == other.DetailIndex;
        }
    }
}
