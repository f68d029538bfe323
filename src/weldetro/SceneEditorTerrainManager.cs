/*
 * Drives a Unity Terrain from a SceneEditorTerrainMaterial asset and from Perlin noise.
 * UpdateTerrainFromData copies each material layer into the SceneEditorTerrainTool on the
 * terrain's object. It then calls CreateSplatmap, which weights up to four layers per alphamap
 * texel by slope and height, and then AssignTextures, which sets one splat prototype per layer.
 * Generate fills the heightmap from randomly offset noise using config and m_HeightScale. A static
 * instance, set in Awake or looked up on first use, lets the material asset reach the manager.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Sirenix.OdinInspector;
using System.Linq;

namespace weldetro
{
    public class SceneEditorTerrainManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake, or found by the instance getter when nothing is cached yet.
        /// </summary>
        private static SceneEditorTerrainManager _instance;

        [SerializeField] private GameObject m_TerrainPrefab;
        [SerializeField] private Terrain m_Terrain;
        [SerializeField] private SceneEditorTerrainMaterial m_TerrainData;
        [SerializeField] private Texture m_Stamp;
        
        /// <summary>
        /// Multiplies noise of roughly 0 to 1 before SetHeights, which takes heights normalized to
        /// the terrain's height range; at 0.001, a noise value of 0.6 becomes 0.0006 of that range.
        /// </summary>
        [SerializeField] private float m_HeightScale = 0.001f;
        [SerializeField] private Config m_Config = new Config();

        #region Properties

        public Config config
        {
            get { return m_Config; }
            set { m_Config = value; }
        }

        public static SceneEditorTerrainManager instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed manager as null, so a stale
                // reference triggers a new search.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SceneEditorTerrainManager>();
                }
                return _instance;

            }
        }

        public Terrain terrain
        {
            get { return m_Terrain; }
            set { m_Terrain = value; }
        }

        public SceneEditorTerrainMaterial terrainData
        {
            get { return m_TerrainData; }
            set { m_TerrainData = value; }
        }
        #endregion

        void Awake()
        {
            // If several managers exist, the last one to wake becomes the instance.
            _instance = this;
        }

        #region Track

        [Button]
        public void Generate()
        {
            // Uses the serialized config, so inspector edits apply on the next press.
            GenerateHeights(config);
        }

        [Button]
        public void ApplyMaterial()
        {

        }
        #endregion

        #region Terrain

        #region Splatmap 


        /// <summary>
        /// A smoothed box from 0 to 1: rising over sm above min and falling over sm below max. With
        /// min 0, max 10, sm 2 and x 0.5, the two factors are 0.156 and 1, giving 0.156.
        /// </summary>
        public float Weight(float min, float max, float sm, float x)
        {
            
            // The second factor measures the distance below max, so both edges fade inward. If max
            // minus min is less than twice sm, the ramps overlap and the peak stays below 1: with
            // min 0, max 1, sm 2 and x 0.5, the result is 0.156 times 0.156, or 0.024.
            return Mathf.SmoothStep(0, 1, Mathf.InverseLerp(min, min + sm, x)) * Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0, sm, max - x));
        }

        /// <summary>
        /// Returns one layer's weight at a texel as a slope factor times a height factor, or 0 for
        /// a disabled layer.
        /// </summary>
        public float PROCESS_LAYER(SceneEditorTerrainMaterial.Layer layer, float inslope, Vector3 worldPosition)
        {
            if(layer.isEnabled)
            {
                // Smoothing is floored at 0.1 so InverseLerp never gets equal bounds; with an
                // Angle of -30 to 120 and smoothing 0, a steepness of 30 makes Weight return 1.
                float angle = Weight(layer.Angle.From, layer.Angle.To, Mathf.Max(layer.Angle.Smoothing, 0.1f), inslope);
                angle = angle / 360f;

                float lmin = layer.Height.From;
                float lmax = layer.Height.To;
                float ms = Mathf.Max(layer.Height.Smoothing, 0.1f);
                float height = worldPosition.y;

                float h = 0.0f;

                // Heights on or outside the From and To bounds get 0 outright; heights inside
                // still fade over the smoothing band through Weight.
                if(height > lmin && height < lmax)
                {
                    h = Weight(lmin, lmax, ms, height);
                }

                // The product is 0 wherever either factor is 0, so a layer needs both a fitting
                // slope and a fitting height.
                var result = angle * h;
                return result;
            }
            return 0.0f;
        }

        /// <summary>
        /// Rebuilds the whole alphamap from m_TerrainData. It returns early when there is no
        /// material asset or no Terrain. Material layers past the fourth are not weighted.
        /// </summary>
        [Button]
        public void CreateSplatmap()
        {
            // The terrain property is read before any check below, so m_Terrain must already be
            // set.
            var go = this.terrain.gameObject;
            SceneEditorTerrainMaterial data = m_TerrainData;
            if (!data)
                return;
            // Copied to an array once so that each texel can index the layers directly.
            SceneEditorTerrainMaterial.Layer[] layers = data.layers.ToArray();

            Terrain terrain = go.GetComponent<Terrain>();
            if (!terrain)
                return;

            TerrainData terrainData = terrain.terrainData;

            // Sized from the terrain's alphamap, so only alphamapLayers weights per texel end up
            // stored.
            float[,,] result = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

            for (int z = 0; z < terrainData.alphamapHeight; z++)
            {
                for (int x = 0; x < terrainData.alphamapWidth; x++)
                {
                    float nx = (float)z / terrainData.alphamapHeight;
                    float ny = (float)x / terrainData.alphamapWidth;
                    // GetHeight takes heightmap sample indices, so the normalized position is
                    // scaled by the heightmap resolution and rounded.
                    float height = terrainData.GetHeight(Mathf.RoundToInt(nx * terrainData.heightmapHeight), Mathf.RoundToInt(ny * terrainData.heightmapWidth));
                    Vector3 worldPosition = Vector3.zero;
                    // The texel written at [x, z] lies at column z and row x, where the steepness is sampled.
                    worldPosition.x = nx * terrainData.size.x;
                    worldPosition.z = ny * terrainData.size.z;
                    worldPosition.y = height;
                    worldPosition = go.transform.TransformPoint(worldPosition);
                    worldPosition.y = height;

                    worldPosition.y = 100;
                    // SampleHeight reads the terrain surface under the point's x and z and
                    // replaces the y set just above.
                    worldPosition.y = terrain.SampleHeight(worldPosition);
                    worldPosition = go.transform.TransformPoint(worldPosition);
                    

                    Vector3 normal = terrainData.GetInterpolatedNormal(nx, ny);
                    // GetSteepness gives degrees, 0 on flat ground, which is the unit the layer
                    // Angle band is compared in.
                    float steepness = terrainData.GetSteepness(nx, ny);
                    // Weights 0 to 3 are always computed; a terrain with fewer layers is given and normalized over its own.
                    float[] splatWeights = new float[Mathf.Max(4, terrainData.alphamapLayers)];

                    // This block and the three after it differ only in the index; a layer that is
                    // past the end of the list or disabled gets 0.
                    if (layers.Length >= 1)
                    {
                        var layer = layers[0];
                        if (layer.isEnabled)
                        {
                            splatWeights[0] = PROCESS_LAYER(layer, steepness, worldPosition);
                        }
                        else
                        {
                            splatWeights[0] = 0.0f;
                        }
                    }
                    else
                    {
                        splatWeights[0] = 0.0f;
                    }

                    if (layers.Length >= 2)
                    {
                        var layer = layers[1];
                        if (layer.isEnabled)
                        {
                            splatWeights[1] = PROCESS_LAYER(layer, steepness, worldPosition);
                        }
                        else
                        {
                            splatWeights[1] = 0.0f;
                        }
                    }
                    else
                    {
                        splatWeights[1] = 0.0f;
                    }

                    if (layers.Length >= 3)
                    {
                        var layer = layers[2];
                        if (layer.isEnabled)
                        {
                            splatWeights[2] = PROCESS_LAYER(layer, steepness, worldPosition);
                        }
                        else
                        {
                            splatWeights[2] = 0.0f;
                        }
                    }
                    else
                    {
                        splatWeights[2] = 0.0f;
                    }

                    if (layers.Length >= 4)
                    {
                        var layer = layers[3];
                        if (layer.isEnabled)
                        {
                            splatWeights[3] = PROCESS_LAYER(layer, steepness, worldPosition);
                        }
                        else
                        {
                            splatWeights[3] = 0.0f;
                        }
                    }
                    else
                    {
                        splatWeights[3] = 0.0f;
                    }
                    // Normalizing makes the layers at each texel sum to 1. When every weight is 0
                    // (each layer disabled or out of range), the sum is 0 and the weights stay 0.
                    float z2 = splatWeights.Take(terrainData.alphamapLayers).Sum();

                    for (int i = 0; i < terrainData.alphamapLayers; i++)
                    {
                        if (z2 > 0)
                            splatWeights[i] /= z2; //normalize
                        result[x, z, i] = splatWeights[i];
                    }
                }
            }

            // Writes the whole map from texel (0, 0), replacing all earlier painting.
            terrainData.SetAlphamaps(0, 0, result);

        }

        #endregion


        /// <summary>
        /// A fresh random offset on each call gives a different landscape, and the segment counts
        /// set how far the noise coordinate moves per heightmap sample.
        /// </summary>
        public void GenerateHeights(Config config)
        {
            Terrain terrain = m_Terrain;
            float[,] heights = new float[terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight];

            Vector2 noiseOffset = new Vector2(UnityEngine.Random.Range(0.0f, 100.0f), UnityEngine.Random.Range(0.0f, 100.0f));
            // With the default terrainSize of 20 and cellSize of 1 there are 20 segments per axis,
            // so sample index 40 with noiseScale 5 gives a noise coordinate of 10 plus the offset.
            int xSegments = Mathf.FloorToInt(config.terrainSize.x / config.cellSize);
            int zSegments = Mathf.FloorToInt(config.terrainSize.z / config.cellSize);

            for (int x = 0; x < terrain.terrainData.heightmapWidth; x++)
            {
                for (int y = 0; y < terrain.terrainData.heightmapHeight; y++)
                {
                    // Noise is sampled by heightmap index rather than by world position, so a
                    // higher heightmap resolution spreads more noise cycles across the terrain.
                    heights[x, y] = GetHeight(x, y, xSegments, zSegments, noiseOffset, config.noiseScale) * m_HeightScale;
                }
            }

            terrain.terrainData.SetHeights(0, 0, heights);
        }

        /// <summary>
        /// The noise spans tileSize units across the whole heightmap at any resolution, and
        /// dividing by 10 keeps heights in roughly the lowest tenth of the terrain's height range.
        /// </summary>
        public void GenerateHeights(Terrain terrain, float tileSize)
        {
            float[,] heights = new float[terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight];

            for (int x = 0; x < terrain.terrainData.heightmapWidth; x++)
            {
                for (int y = 0; y < terrain.terrainData.heightmapHeight; y++)
                {
                    heights[x, y] = Mathf.PerlinNoise((float)x / (float)terrain.terrainData.heightmapWidth * tileSize, (float)y / (float)terrain.terrainData.heightmapHeight * tileSize) / 10f;
                }
            }

            terrain.terrainData.SetHeights(0, 0, heights);
        }

        private static float GetHeight(int x, int z, int xSegments, int zSegments, Vector2 noiseOffset, float noiseScale)
        {
            float nx = noiseScale * x / xSegments + noiseOffset.x;
            float nz = noiseScale * z / zSegments + noiseOffset.y;
            return Mathf.PerlinNoise(nx, nz);
        }

        #endregion

        #region Terrain

        /// <summary>
        /// Rebuilds the tool layers, then the alphamap, then the splat textures, in that order. Any
        /// exception, including an unset terrain or material asset, is logged and skips the
        /// remaining steps.
        /// </summary>
        [Button]
        public void UpdateTerrainFromData()
        {
            try
            {
                var go = terrain.gameObject;
                SceneEditorTerrainTool tool = go.GetComponent<SceneEditorTerrainTool>();
                
                // Without a SceneEditorTerrainTool on the terrain object, the splatmap and
                // textures are also left as they were.
                if (!tool)
                    return;

                List<SceneEditorTerrainTool.LayerDefinition> layers = new System.Collections.Generic.List<SceneEditorTerrainTool.LayerDefinition>();
                foreach (SceneEditorTerrainMaterial.Layer layer in m_TerrainData.layers)
                {
                    SceneEditorTerrainTool.LayerDefinition definition = new SceneEditorTerrainTool.LayerDefinition();
                    // The as casts leave a texture null when the asset is not a Texture2D.
                    definition.ColorTexture = layer.basemap as Texture2D;
                    definition.NormalsTexture = layer.nomralmap as Texture2D;
                    definition.SMOTexture = layer.heightmap as Texture2D;
                    definition.Scale = layer.Scale;
                    definition.ScaleFar = layer.ScaleFar;
                    definition.ScaleMixStart = layer.ScaleMixStart;
                    definition.ScaleMixEnd = layer.ScaleMixEnd;
                    definition.UseAuto = layer.UseAuto;
                    definition.Angle.From = layer.Angle.From;
                    definition.Angle.To = layer.Angle.To;
                    definition.Angle.Smoothing = layer.Angle.Smoothing;
                    definition.Height.From = layer.Height.From;
                    definition.Height.To = layer.Height.To;
                    definition.Height.Smoothing = layer.Height.Smoothing;
                    definition.TextureBleed = layer.TextureBleed;
                    definition.DisplacementScale = layer.DisplacementScale;
                    definition.Roughness = layer.Roughness;
                    definition.Specular = layer.Specular;
                    definition.UseTriplanarProjection = layer.UseTriplanarProjection;
                    definition.OverlayStrength = layer.OverlayStrength;
                    definition.OverlayScale = layer.OverlayScale;
                    definition.isEnabled = layer.isEnabled;
                    layers.Add(definition);
                }
                // Replaces the tool's whole layer array, so layers removed from the material also
                // disappear from the tool.
                tool.Layers = layers.ToArray();



                // CreateSplatmap reads m_TerrainData again rather than the definitions copied
                // above.
                CreateSplatmap();

                AssignTextures();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Button]
        public void GenarateTerrainStyleData()
        {

        }

        [Button]
        public void GenarateTerrainMaterialData()
        {

        }

        /// <summary>
        /// Fixed procedural weighting that ignores the material asset: four weights, of which a
        /// terrain with fewer layers is given and normalized over its own.
        /// </summary>
        [Button]
        public void AssignSplatMap()
        {
            Terrain terrain = m_Terrain;
            TerrainData terrainData = terrain.terrainData;

            float[,,] splatMap = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

            for (int x = 0; x < terrainData.alphamapHeight; x++)
            {
                for (int y = 0; y < terrainData.alphamapWidth; y++)
                {
                    float nx = (float)x / terrainData.alphamapHeight;
                    float ny = (float)y / terrainData.alphamapWidth;
                    float height = terrainData.GetHeight(Mathf.RoundToInt(nx * terrainData.heightmapHeight), Mathf.RoundToInt(ny * terrainData.heightmapWidth));
                    Vector3 normal = terrainData.GetInterpolatedNormal(nx, ny);
                    float steepness = terrainData.GetSteepness(nx, ny);
                    float[] splatWeights = new float[Mathf.Max(4, terrainData.alphamapLayers)];

                    splatWeights[0] = 0.5f;

                    splatWeights[1] = Mathf.Clamp01(terrainData.heightmapHeight - height);

                    splatWeights[2] = 1.0f - Mathf.Clamp01(steepness * steepness / (terrainData.heightmapHeight / 5.0f));

                    splatWeights[3] = height * Mathf.Clamp01(normal.z);

                    // Summing only the first alphamapLayers weights keeps the normalization
                    // matched to the weights that are written.
                    float z = splatWeights.Take(terrainData.alphamapLayers).Sum();

                    for (int i = 0; i < terrainData.alphamapLayers; i++)
                    {
                        splatWeights[i] /= z;
                        // Unlike CreateSplatmap, the write index here is [y, x], with y taken from
                        // the width loop.
                        splatMap[y, x, i] = splatWeights[i];
                    }
                }
            }

            terrainData.SetAlphamaps(0, 0, splatMap);
        }

        [Button]
        public void AssignTextures()
        {
            Terrain terrain = m_Terrain;
            TerrainData terrainData = terrain.terrainData;

            // There is one prototype per material layer, so after this the terrain's alphamap
            // layer count follows the material's layer count.
            SplatPrototype[] splats = new SplatPrototype[m_TerrainData.layers.Count];

            int i = 0;
            foreach (SceneEditorTerrainMaterial.Layer layer in m_TerrainData.layers)
            {
                splats[i] = new SplatPrototype();
                splats[i].texture = layer.basemap as Texture2D;

                // Using the same Scale on both axes gives square tiles; the default Scale of 15
                // repeats the texture every 15 units.
                splats[i].tileSize = new Vector2(layer.Scale, layer.Scale);
                i++;
            }

            terrainData.splatPrototypes = splats;
        }
        #endregion

        /// <summary>
        /// GenerateHeights reads terrainSize x and z, cellSize and noiseScale; terrainSize.y and
        /// gradient are not read there.
        /// </summary>
        [Serializable]
        public class Config
        {
            public Vector3 terrainSize = new Vector3(20f, 1f, 20f);
            public float cellSize = 1;
            public float noiseScale = 5;
            public Gradient gradient;
        }
    }
}
