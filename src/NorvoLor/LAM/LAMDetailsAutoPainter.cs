/*
 * Computes per-cell object counts for detail, tree and batched-foliage layers from the terrain's
 * splat weights, slope and height, optional mask textures and seeded lattice noise, then writes
 * them back through LAMMultiPaintLayer.ApplyLayers. Start caches the sibling Terrain,
 * LAMTerrainTool and LAMBatchedFoliage and fixes the seed. UpdateMaps must run before Paint,
 * because Paint reads the alphamap snapshot and the DataHolder array that UpdateMaps prepares.
 * Paint is a coroutine over a normalized rect. For each detail cell it either zeroes every
 * repainted layer where DataHolder marks manual painting, or samples the terrain and evaluates
 * each non-skipped definition in order, carrying a running opacity sum from one layer to the next.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using TrapezoidCurve = weldetro.SceneEditorTerrainTool.TrapezoidCurve;

/*
alphaIndex - index of alpha layer
*/
namespace NorvoLor.LAM
{
    [ExecuteInEditMode]
    public class LAMDetailsAutoPainter : MonoBehaviour
    {
        /// <summary>
        /// Seeds the variation noise, the density noise and tree placement. A value of 0 is treated
        /// as unset, and Start replaces it with a random one.
        /// </summary>
        public int RandomSeed = 0;

        /// <summary>
        /// Order matters here: DodgeUpperLayers subtracts the opacity already used by earlier
        /// entries. Entries with SkipRepaint are left out of painting, although their indices still
        /// offset the noise seeds.
        /// </summary>
        [HideInInspector]
        public LayerDefinition[] Layers;


        [Serializable]
        public class LayerDefinition
        {
            public string Name;
            public LAMMultiPaintLayer PaintLayer;

            /// <summary>
            /// Multiplied pairwise with the sampled splat weights and summed, then clamped to 0..1.
            /// When a terrain tool is present, entry i corresponds to alpha layer i+1. Entries
            /// beyond the number of sampled weights are ignored.
            /// </summary>
            public float[] TextureLayerWeights;

            /// <summary>
            /// With a value of 0 the noise step is skipped entirely. Otherwise opacity is
            /// multiplied by 1 plus the noise value times this.
            /// </summary>
            [Range(0f, 1f)] public float RandomVariation;

            /// <summary>
            /// Opacity below this yields zero objects, but it still counts toward the running sum
            /// that later dodging layers subtract.
            /// </summary>
            public float MinWeight;
            public Texture2D MaskTexture;
            public TextureChannelType MaskChannel;


            public bool DodgeUpperLayers;

            /// <summary>
            /// Skipped definitions get no entry in m_PaintLayers, so Paint neither computes nor
            /// writes data for their targets.
            /// </summary>
            public bool SkipRepaint;

            /// <summary>
            /// Evaluated at the slope angle in degrees (0 for flat ground) and multiplied into
            /// opacity.
            /// </summary>
            [CurveGraph(Start = 0, End = 90)]
            public TrapezoidCurve SlopeCutoff = new TrapezoidCurve { From = -1, To = 91, Smoothing = 0f };
            /// <summary>
            /// Objects per detail cell at full opacity, before GlobalDensityAdjust. A fractional
            /// result is rounded up or down by noise.
            /// </summary>
            public float Density = 10;
            /// <summary>
            /// Multiplies the cell's normalized position, together with SplatMaskScaleMultiplier,
            /// to get mask UVs. For example, position 0.5 with scale 10 and multiplier 1 samples
            /// the mask at 5.
            /// </summary>
            public float MaskTextureScale = 10;
        }

        public enum TextureChannelType
        {
            Red,
            Green,
            Blue,
            Alpha,
            /// <summary>
            /// Computed as 1 minus the sum of r, g and b, so pure black gives 1.
            /// </summary>
            Black,
        }

        /// <summary>
        /// Rebuilt on every Paint call, with one entry per non-skipped definition in the same
        /// order. Each entry's Data covers only the painted rect.
        /// </summary>
        private LAMMultiPaintLayer[] m_PaintLayers;

        public LAMDetailsAutoPainter_LayerDataHolder DataHolder;
        Terrain m_Terrain;
        LAMTerrainTool m_TerrainTool;

        /// <summary>
        /// Indexed [y, x, layer]. This is a snapshot taken in UpdateMaps, so splat edits made after
        /// that call are not seen until it runs again.
        /// </summary>
        private float[,,] m_AlphaMaps;
        private LAMBatchedFoliage m_Batched;

        public float SplatMaskScaleMultiplier = 1;
        public float GlobalDensityAdjust = 1;
        private LatticeNoise m_Noise;

        void Start()
        {
            m_Terrain = GetComponent<Terrain>();
            m_TerrainTool = GetComponent<LAMTerrainTool>();
            m_Batched = GetComponent<LAMBatchedFoliage>();

            // Random.Range with int arguments excludes int.MaxValue, and it can return 0, which
            // would then be drawn again on the next Start.
            if (this.RandomSeed == 0)
            {
                this.RandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
            }
        }

        /// <summary>
        /// Calls Start again so the cached components are valid even in edit mode. It then
        /// snapshots all alphamaps and makes sure DataHolder matches the detail resolution.
        /// </summary>
        public void UpdateMaps()
        {
            this.Start();
            m_AlphaMaps = m_Terrain.terrainData.GetAlphamaps(0, 0, m_Terrain.terrainData.alphamapWidth, m_Terrain.terrainData.alphamapHeight);
            this.RecreateDataHolder();
        }

        private void RecreateDataHolder()
        {
            if (!m_Terrain || !m_Terrain.terrainData)
            {
                Debug.LogError("LAMDetailsAutoPainter must be attached to valid terrain object", this);
                return;
            }
            if (!DataHolder)
            {
                DataHolder = ScriptableObject.CreateInstance<LAMDetailsAutoPainter_LayerDataHolder>();
                DataHolder.name = "AutoPainter data";
            }
            // The array holds one byte per detail cell. A resolution change allocates a fresh
            // all-zero array, which drops every manual mark.
            if (DataHolder.Data == null || DataHolder.Data.Length != m_Terrain.terrainData.detailWidth * m_Terrain.terrainData.detailHeight)
            {
                DataHolder.Data = new byte[m_Terrain.terrainData.detailWidth * m_Terrain.terrainData.detailHeight];
            }
        }

        /// <summary>
        /// Copies manual-paint marks only when both arrays have the same length. Otherwise it only
        /// logs a warning and leaves the current data as it is.
        /// </summary>
        public void CopyData(LAMDetailsAutoPainter_LayerDataHolder otherData)
        {
            if (this.DataHolder == null)
            {
                this.RecreateDataHolder();
            }

            if (otherData.Data.Length == DataHolder.Data.Length)
            {
                Array.Copy(otherData.Data, DataHolder.Data, DataHolder.Data.Length);
            }
            else
            {
                Debug.LogWarning("Cannot copy data: incompatible resolutions", this);
            }
        }

        public IEnumerator Paint(Rect rect)
        {
            TerrainData td = m_Terrain.terrainData;
            // The rect is in 0..1 terrain space. Floor and ceil widen it to whole cells, which are
            // then clamped to the grid. For example, detailWidth 512 and x 0.1..0.2 give cells
            // 51..103, so w is 52.
            int xStart = Math.Max(0, Mathf.FloorToInt(rect.xMin * td.detailWidth));
            int xEnd = Math.Min(td.detailWidth, Mathf.CeilToInt(rect.xMax * td.detailWidth));
            int yStart = Math.Max(0, Mathf.FloorToInt(rect.yMin * td.detailHeight));
            int yEnd = Math.Min(td.detailHeight, Mathf.CeilToInt(rect.yMax * td.detailHeight));

            int w = xEnd - xStart;
            int h = yEnd - yStart;


            //newly added layers need LAMMultiPaintLayer data
            m_PaintLayers = this
                .Layers.Where((LayerDefinition l) => !l.SkipRepaint)
                .Select((LayerDefinition l) => l.PaintLayer)
                .ToArray();
            for (int i = 0; i < m_PaintLayers.Length; i++)
            {
                m_PaintLayers[i].InitData(w, h);
            }

            var sample = new TerrainSample();
            // One weight per alpha layer. When a terrain tool exists, alpha layer 0 is treated as
            // base soil and excluded, so the count drops by one.
            sample.LayerWeights = new float[m_Terrain.terrainData.alphamapLayers - ((m_TerrainTool ? 1 : 0))];

            for (int tx = 0; tx < w; tx++)
            {
                for (int ty = 0; ty < h; ty++)
                {
                    //if manually painted, skip for now
                    byte oldValue = DataHolder.Data[(tx + xStart) * td.detailHeight + ty + yStart];
                    if (oldValue > 0)
                    {                      
                        // Writing 0 rather than leaving -1 clears existing objects of every
                        // repainted layer in manually marked cells.
                        for (int i = 0; i < m_PaintLayers.Length; i++)
                        {
                            m_PaintLayers[i].Data[ty, tx] = 0;
                        }
                    }
                    else
                    {
                        SampleTerrainData((tx + xStart) / (float)td.detailWidth, (ty + yStart) / (float)td.detailHeight, sample);

                        float sum = 0f;
                        int curLayer = 0;
                        for (int i = 0; i < Layers.Length; i++)
                        {
                            if (Layers[i].SkipRepaint)
                            {
                                continue;
                            }


                            // i indexes all definitions and feeds the seeds. curLayer counts only
                            // non-skipped ones, so it lines up with m_PaintLayers.
                            m_PaintLayers[curLayer].Data[ty, tx] = PaintSample(i, tx, ty, sample, ref sum);

                            //compare & merge duplicate layers from different definitions
                            for (int j = 0; j < curLayer; ++j)
                            {
                                // A later definition with the same target adds in the counts of
                                // earlier ones. ApplyLayers handles layers in order, so for
                                // built-in details the later SetDetailLayer call replaces the
                                // earlier one over the same rect.
                                if (m_PaintLayers[curLayer].IsSameAs(m_PaintLayers[j]))
                                {
                                    m_PaintLayers[curLayer].Data[ty, tx] += m_PaintLayers[j].Data[ty, tx];
                                }
                            }

                            curLayer++;
                        }
                    }
                    // Progress from 0 toward 1, yielded once per cell. An empty rect skips the
                    // loops and yields nothing here.
                    yield return (tx * h + ty) / (float)(w * h);
                }
            }

            long batchedMask = 0L;
            // The seed offset keeps tree placement randomness apart from the two noise seeds used
            // in PaintSample.
            LAMMultiPaintLayer.ApplyLayers(m_PaintLayers, xStart, yStart, m_Terrain, this.RandomSeed + 326457, out batchedMask);

            m_Terrain.Flush();

            yield break;
        }

        /// <summary>
        /// Checks that DetailIndex is below the length of the prototype or type list that the
        /// layer's Type selects.
        /// </summary>
        private bool LayerIsValid(LayerDefinition layer)
        {
            switch (layer.PaintLayer.Type)
            {
                case LAMMultiPaintLayer.LayerType.BuiltInDetail:
                    return layer.PaintLayer.DetailIndex < m_Terrain.terrainData.detailPrototypes.Length;
                case LAMMultiPaintLayer.LayerType.BuiltInTree:
                    return layer.PaintLayer.DetailIndex < m_Terrain.terrainData.treePrototypes.Length;
                case LAMMultiPaintLayer.LayerType.BatchedFoliage:
                    return layer.PaintLayer.DetailIndex < m_Batched.Types.Length;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets an object count for one layer at rect-local cell (ii, jj). The steps are: weighted
        /// splat sum clamped to 0..1, times the slope curve, times the mask channel, then noise
        /// variation, then dodging against earlier layers, then the MinWeight cutoff. Finally
        /// density is rounded by probability. Invalid layers return 0 before touching the running
        /// sum.
        /// </summary>
        private int PaintSample(int layerIndex, int ii, int jj, TerrainSample sample, ref float sum)
        {
            LayerDefinition layer = this.Layers[layerIndex];

            if (!this.LayerIsValid(layer))
            {
                return 0;
            }

            float opacity = 0f;

            int n = Math.Min(layer.TextureLayerWeights.Length, sample.LayerWeights.Length);
            for (int i = 0; i < n; i++)
            {
                opacity += layer.TextureLayerWeights[i] * sample.LayerWeights[i];
            }

            opacity = Mathf.Clamp01(opacity);

            opacity *= layer.SlopeCutoff.GetValue(sample.SlopeAngle);

            if (layer.MaskTexture)
            {
                Vector2 maskPos = sample.UV * layer.MaskTextureScale * this.SplatMaskScaleMultiplier;
                Color color = layer.MaskTexture.GetPixelBilinear(maskPos.x, maskPos.y);
                float channel = GetChannel(color, layer.MaskChannel);

                opacity *= channel;
            }

            // Example: opacity 0.6, variation 0.5 and a noise value of -0.4 give 0.6 × (1 - 0.2) =
            // 0.48.
            if (layer.RandomVariation > 0)
            {
                float mid = opacity;
                float rangeF = 1f;
                // The noise is keyed on coordinates relative to the painted rect, and the
                // per-layer seed offset keeps layers from sharing a pattern.
                LatticeNoise noise = new LatticeNoise(this.RandomSeed + (layerIndex * 98));
                opacity = mid * (rangeF + noise.GetValue(ii, jj) * layer.RandomVariation);
            }

            if (layer.DodgeUpperLayers)
            {
                // Example: if earlier layers summed to 0.7, an opacity of 0.5 becomes 0, and 0.9
                // becomes 0.2.
                opacity = Mathf.Max(opacity - sum, 0f);
            }

            // The sum grows for every valid layer, dodging or not, and includes opacities later
            // rejected by MinWeight.
            sum += opacity;

            if (opacity < layer.MinWeight)
            {
                return 0;
            }

            // 0 - no object, 1 .. - number of objects
            LatticeNoise noise2 = new LatticeNoise(this.RandomSeed + (layerIndex * 324));
			float adjDensity = opacity * layer.Density * this.GlobalDensityAdjust;
            float rnd = noise2.GetValue01(ii, jj);
            return this.ProbRound(adjDensity, rnd);
        }

        private float GetChannel(Color color, TextureChannelType maskChannel)
        {
            switch (maskChannel)
            {
                case TextureChannelType.Red:
                    return color.r;
                case TextureChannelType.Green:
                    return color.g;
                case TextureChannelType.Blue:
                    return color.b;
                case TextureChannelType.Alpha:
                    return color.a;
                case TextureChannelType.Black:
                    // Bright colors can make this negative.
                    return 1f - (color.r + color.g + color.b);
                default:
                    throw new ArgumentOutOfRangeException("maskChannel");
            }
        }

        /// <summary>
        /// Reused for every cell of one Paint call. LayerWeights is allocated once there and
        /// overwritten on each sample.
        /// </summary>
        private class TerrainSample
        {
            public Vector2 UV;
            public float[] LayerWeights;
            public Vector3 Normal;
            public float Height;
            public float SlopeAngle;
        }

        /// <summary>
        /// x and y are normalized terrain coordinates. The slope is the angle between the normal
        /// and up: a flat normal gives 0°, and one tilted halfway to horizontal gives 45°.
        /// </summary>
        private void SampleTerrainData(float x, float y, TerrainSample result)
        {
            TerrainData td = m_Terrain.terrainData;


            result.UV = new Vector2(x, y);
            result.Height = td.GetInterpolatedHeight(x, y);
            result.Normal = td.GetInterpolatedNormal(x, y);

            float d = Vector3.Dot(result.Normal, Vector3.up);
            result.SlopeAngle = Mathf.Acos(d) * Mathf.Rad2Deg;

            if (result.LayerWeights == null)
                return;

            // Converts normalized coordinates to alphamap texel space for bilinear sampling.
            Vector2 controlPos = new Vector2(x * td.alphamapWidth, y * td.alphamapHeight);

            float soilOpacity = this.SampleBilinear(0, controlPos);    //default ground splat should have alpha == 1f
            float minSoilOpacity = 0f;


            float opacitySum = soilOpacity;

            for (int i = 0; i < result.LayerWeights.Length; i++)
            {
                //alpha maps are shifted
                float layerOpacity = this.SampleBilinear(i + ((m_TerrainTool ? 1 : 0)), controlPos);
                float adjustedOpacity = layerOpacity;

                LAMTerrainTool.LayerDefinition layer = m_TerrainTool ? m_TerrainTool.GetLayer(i) : null;
                if (layer != null)
                {
                    opacitySum += layerOpacity;
                    // UseAuto adds coverage where base soil shows. For example, angle and height
                    // curves giving 0.5 overall, soil 0.6 and a painted 0.2 yield 0.5 × 0.6 + 0.2
                    // = 0.5.
                    float autoness = layer.UseAuto ? (layer.Angle.GetValue(result.SlopeAngle) * layer.Height.GetValue(result.Height)) : 0f;
                    adjustedOpacity = autoness * soilOpacity + layerOpacity;

                    // Despite its name, this tracks the highest adjusted layer weight, which the
                    // next step uses as the top weight.
                    minSoilOpacity = adjustedOpacity > minSoilOpacity ? adjustedOpacity : minSoilOpacity;
                }

                result.LayerWeights[i] = adjustedOpacity;
            }

            if (m_TerrainTool)
            {
                float opacitySum2 = 0f;

                for (int i = 0; i < m_TerrainTool.Layers.Length; ++i)
                {
                    LAMTerrainTool.LayerDefinition layer = m_TerrainTool.GetLayer(i);
                    if (layer.TextureBleed > 0f && minSoilOpacity > 0f)
                    {
                        // With bleed, weights within TextureBleed below the top weight fade
                        // linearly to zero instead of being cut off. Where no layer has weight
                        // (top weight 0) they stay 0.
                        float f = Mathf.Clamp01(minSoilOpacity - layer.TextureBleed);
                        // Example: top weight 0.8 and bleed 0.3 give f = 0.5. A weight of 0.65
                        // becomes 0.5, the top weight itself becomes 1, and anything at or below
                        // 0.5 becomes 0.
                        result.LayerWeights[i] = Mathf.Clamp01((result.LayerWeights[i] - f) / (minSoilOpacity - f));
                    }
                    else if (result.LayerWeights[i] < minSoilOpacity)
                    {
                        result.LayerWeights[i] = 0f;
                    }

                    opacitySum2 += result.LayerWeights[i];
                }

                //renormalize
                if (opacitySum2 > 0f)
                {
                    for (int i = 0; i < m_TerrainTool.Layers.Length; i++)
                    {
                        // Scales the kept weights so that their total equals soil plus raw layer
                        // opacity. For example, an opacitySum of 1 with kept weights 0.5 and 1
                        // multiplies each by 1/1.5. When nothing is kept, the weights stay 0.
                        result.LayerWeights[i] *= opacitySum / opacitySum2;
                    }
                }


            }
        }

        //index of alpha layer
        private float SampleBilinear(int alphaIndex, Vector2 pos)
        {
            // Splits the position into a texel index and a fractional remainder. The remainder
            // sets how much of the next texel in each direction is blended in.
            int xp = Mathf.FloorToInt(pos.x);
            int yp = Mathf.FloorToInt(pos.y);
            float xr = pos.x - xp;
            float yr = pos.y - yp;

            //prevent array index out of bounds
            int xp2 = xp >= m_AlphaMaps.GetLength(0) - 1 ? xp : xp + 1;
            int yp2 = yp >= m_AlphaMaps.GetLength(1) - 1 ? yp : yp + 1;


            float a = m_AlphaMaps[yp, xp, alphaIndex];
            float b = m_AlphaMaps[yp2, xp, alphaIndex];
            float c = m_AlphaMaps[yp, xp2, alphaIndex];
            float d = m_AlphaMaps[yp2, xp2, alphaIndex];


            // Interpolates along x and then along y. For example, xr 0.25 makes temp1 = 0.75a +
            // 0.25c.
            float temp1 = a * (1 - xr) + c * xr;
            float temp2 = b * (1 - xr) + d * xr;

            return temp1 * (1 - yr) + temp2 * yr;
        }

        int ProbRound(float v, float rnd)
        {
            int vi = Mathf.FloorToInt(v);
            return rnd < v - vi ? vi + 1 : vi;
        }

        /// <summary>
        /// Removes everything of this layer's target across the whole terrain, whether or not
        /// SkipRepaint is set, and leaves the manual marks in DataHolder untouched. Built-in
        /// details are zeroed. Trees of that prototype index are filtered out. Batched foliage is
        /// zeroed and then rebuilt for the full 0..1 rect using that type's mask bit.
        /// </summary>
        public void ClearLayer(int index)
        {
            LayerDefinition layer = this.Layers[index];
            switch (layer.PaintLayer.Type)
            {
                case LAMMultiPaintLayer.LayerType.BuiltInDetail:
                    this.m_Terrain.terrainData.SetDetailLayer(0, 0, layer.PaintLayer.DetailIndex, new int[this.m_Terrain.terrainData.detailHeight, this.m_Terrain.terrainData.detailWidth]);
                    this.m_Terrain.Flush();
                    break;
                case LAMMultiPaintLayer.LayerType.BuiltInTree:
                    this.m_Terrain.terrainData.treeInstances = this.m_Terrain.terrainData.treeInstances.Where(ti => ti.prototypeIndex != layer.PaintLayer.DetailIndex).ToArray();
                    this.m_Terrain.Flush();
                    break;
                case LAMMultiPaintLayer.LayerType.BatchedFoliage:
                    this.m_Batched.SetTypeDataRect(0, 0, layer.PaintLayer.DetailIndex, new int[this.m_Terrain.terrainData.detailHeight, this.m_Terrain.terrainData.detailWidth]);
                    this.m_Batched.UpdateTypesSync(1L << layer.PaintLayer.DetailIndex, new Rect(0, 0, 1, 1));
                    break;
            }
        }
    }
}
