/*
 * Keeps a Unity terrain's custom material in step with a list of layer definitions, using the
 * shader picked from a static metadata table. Start, OnValidate and the inspector button each make
 * sure a material instance exists for that shader, then resize the terrain's splat prototype array
 * to the capped layer count plus one. ApplyMaterialProperties then writes each layer's textures
 * and numbers into material properties numbered by slot, clears slots without a layer, and flushes
 * the terrain. The cached terrain and material fields are shared by these methods, so the terrain
 * has to be found before the others run. A lazily made 1x1 gray texture fills missing colour
 * textures, and one method also publishes global values for grass shaders.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;


namespace weldetro
{
    [ExecuteInEditMode]
    public class SceneEditorTerrainTool : MonoBehaviour
    {
        public Texture2D IconAuto;
        /// <summary>
        /// Cast to int to index MetaData, so the enum order has to match the table's order.
        /// </summary>
        public ShaderType Shader;
        /// <summary>
        /// Element i drives material slot i+1 (_Splat1, _L1... for i = 0), because slot numbers are
        /// offset by one when applied.
        /// </summary>
        public LayerDefinition[] Layers = new LayerDefinition[0];
        [FormerlySerializedAs("Noise")]
        public Texture2D ColorOverlay;

        /// <summary>
        /// Bound to the material's _AddLayers and published globally as _LAM_ColoringLayer, with
        /// gray used globally when unset.
        /// </summary>
        public Texture2D ColorPaintTexture;
        [FormerlySerializedAs("NoiseScaleMultiplier")]
        public float OverlayScaleMultiplier = 1.0f;

        public TessData Displacement = new TessData();

        /// <summary>
        /// Multiplies every layer's near and far tiling scale; separate from
        /// Displacement.GlobalScale.
        /// </summary>
        public float GlobalScale = 1f;

        public bool AutoDebugMode;
        /// <summary>
        /// Owned by this component: replaced and destroyed with DestroyImmediate whenever the
        /// selected shader changes.
        /// </summary>
        private Material m_MaterialInstance;
        private Terrain m_Terrain;

        /// <summary>
        /// Static, so one gray texture is shared by every instance of the tool.
        /// </summary>
        private static Texture2D s_GrayTexture;


        /// <summary>
        /// The material uses the shader named in MetaData for the selected Shader type.
        /// </summary>
        private string CurrentShader
        {
            get { return MetaData[(int)Shader].ShaderName; }
        }
        /// <summary>
        /// Caches the terrain, builds the material, writes all properties and flushes so the
        /// terrain draws with the new material at once.
        /// </summary>
        private void Start()
        {

            m_Terrain = GetComponent<Terrain>();
            EnsureInstance();
            ApplyMaterialProperties();
            m_Terrain.Flush();
        }

        /// <summary>
        /// Runs in the editor when serialized values change. It re-fetches a lost terrain and stops
        /// with an error if there is no terrain data; it only prepares the material and prototypes,
        /// leaving property values to ApplyMaterialProperties.
        /// </summary>
        private void OnValidate()
        {
            if (!m_Terrain)
            {
                m_Terrain = GetComponent<Terrain>();
            }

            if (!m_Terrain || !m_Terrain.terrainData)
            {
                Debug.LogError("LAMTerrainTool must be attached to valid terrain object", this);
                return;
            }

            EnsureInstance();
            EnsureLayerCount();
        }

        /// <summary>
        /// Rebuilds the material when none is alive or its shader name differs from CurrentShader,
        /// e.g. after switching Shader in the inspector. The old instance is destroyed first so it
        /// does not linger; if Shader.Find fails the error is logged and no live material remains,
        /// which ApplyMaterialProperties checks before writing.
        /// </summary>
        private void EnsureInstance()
        {
            if (!m_MaterialInstance || m_MaterialInstance.shader.name != CurrentShader)
            {
                if (m_MaterialInstance)
                {
                    DestroyImmediate(m_MaterialInstance);
                }

                var shader = UnityEngine.Shader.Find(CurrentShader);

                if (!shader)
                {
                    Debug.LogError("Shader " + CurrentShader + " not found");
                    return;
                }
                m_MaterialInstance = new Material(shader);
                // The Custom material type makes the terrain render with materialTemplate instead
                // of a built-in material.
                m_Terrain.materialType = Terrain.MaterialType.Custom;
                m_Terrain.materialTemplate = m_MaterialInstance;
            }
        }

        /// <summary>
        /// Sizes the prototype array at the layer count capped by MaxLayers, plus one. With
        /// DisplacementWith3Layers and 5 layers: min(5,3)+1 = 4 slots, filled from Layers[0..3].
        /// With the additive shader, 2 layers and 5 existing prototypes: newLayerCount is 3 but the
        /// array keeps 5, slots 0 and 1 from Layers and 2 to 4 copied from the terrain.
        /// </summary>
        public void EnsureLayerCount()
        {
            // A null array becomes empty so Length reads do not throw; the prototype array then
            // still gets one slot.
            if (Layers == null)
            {
                Layers = new LayerDefinition[0];
            }

            int newLayerCount = Math.Min(Layers.Length, MetaData[(int)Shader].MaxLayers) + 1;
            int arraySize = newLayerCount;
            if (MetaData[(int)Shader].HasAdditiveLayers)
            {
                arraySize = Math.Max(newLayerCount, m_Terrain.terrainData.splatPrototypes.Length);
            }
            var splatPrototypes = new SplatPrototype[arraySize];
            var existingPrototypes = m_Terrain.terrainData.splatPrototypes;

            for (int i = 0; i < arraySize; i++)
            {
                // Indices below Layers.Length read Layers[i]; slots past that copy the terrain's
                // existing prototype, or use a gray one if there is none. A layer without a colour
                // texture falls back to the shared 1x1 gray texture.
                splatPrototypes[i] = i < Layers.Length ? new SplatPrototype { texture = Layers[i].ColorTexture ? Layers[i].ColorTexture : GetGrayTexture(), normalMap = Layers[i].NormalsTexture} : (i < existingPrototypes.Length ? existingPrototypes[i] : new SplatPrototype { texture = GetGrayTexture() });
            }

            m_Terrain.terrainData.splatPrototypes = splatPrototypes;
            // Keeps the array just written to the terrain.
            oldsp = splatPrototypes;
        }

        [HideInInspector]
        public SplatPrototype[] oldsp = new SplatPrototype[1];

        /// <summary>
        /// Compares lengths first, then each element's seven fields in turn, returning false on the
        /// first difference; textures are compared by reference. Two empty arrays are equal, and a
        /// null argument throws.
        /// </summary>
        public bool SplatPrototypesEquals(SplatPrototype[] arrOne, SplatPrototype[] arrTwo)
        {
            if (arrOne.Length == arrTwo.Length)
            {
                for (int i = 0; i < arrOne.Length; i++)
                {
                    if (arrOne[i].metallic != arrTwo[i].metallic)
                    {
                        return false;
                    }

                    if (arrOne[i].normalMap != arrTwo[i].normalMap)
                    {
                        return false;
                    }

                    if (arrOne[i].smoothness != arrTwo[i].smoothness)
                    {
                        return false;
                    }

                    if (arrOne[i].specular != arrTwo[i].specular)
                    {
                        return false;
                    }
                    if (arrOne[i].texture != arrTwo[i].texture)
                    {
                        return false;
                    }
                    if (arrOne[i].tileOffset != arrTwo[i].tileOffset)
                    {
                        return false;
                    }
                    if (arrOne[i].tileSize != arrTwo[i].tileSize)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Button exposes this as an inspector button through Odin. If no terrain is cached it only
        /// fetches one and returns, so the properties are written on a later call.
        /// </summary>
        [Button]
        public void ApplyMaterialProperties()
        {
            if (!m_Terrain)
            {
                m_Terrain = GetComponent<Terrain>();
                return;
            }
            EnsureInstance();
            EnsureLayerCount();
            if (!m_MaterialInstance)
            {
                return;
            }

            // One less than the prototype count; the loop below runs i from 0 to this value
            // inclusive, so with 4 prototypes it visits slots 1 to 4.
            var layerCount = m_Terrain.terrainData.splatPrototypes.Length - 1;

            // Each alphamap texture carries the weights of four splats in its RGBA channels, so
            // the second is bound only when there are more than four prototypes.
            m_MaterialInstance.SetTexture("_Control", m_Terrain.terrainData.alphamapTextures[0]);
            if (layerCount > 3)
            {
                m_MaterialInstance.SetTexture("_Control2", m_Terrain.terrainData.alphamapTextures[1]);
            }

            for (var i = 0; i <= layerCount; i++)
            {
                // Slots with no matching layer are reset, including their textures.
                if (i < Layers.Length)
                {
                    ApplyLayerDefinition(Layers[i], i + 1);
                }
                else
                {
                    ClearLayerDefinition(i + 1);
                }
            }

            m_MaterialInstance.SetTexture("_AddLayers", ColorPaintTexture);

            m_MaterialInstance.SetFloat("_AutoDebug", AutoDebugMode ? 1.0f : 0.0f);

            m_MaterialInstance.SetTexture("_Noise", ColorOverlay);

            // Tessellation and displacement settings are copied unchanged from Displacement.
            m_MaterialInstance.SetFloat("_TessDistanceMin", Displacement.RangeMin);
            m_MaterialInstance.SetFloat("_TessDistanceMax", Displacement.RangeMax);
            m_MaterialInstance.SetFloat("_TessAmount", Displacement.Tesselation);
            m_MaterialInstance.SetFloat("_DispPower", Displacement.FalloffPower);
            m_MaterialInstance.SetFloat("_DispScale", Displacement.GlobalScale);

            m_Terrain.Flush();
        }

        /// <summary>
        /// index is the 1-based material slot. Slots at or past the terrain's prototype count are
        /// refused with a warning and nothing is written.
        /// </summary>
        private void ApplyLayerDefinition(LayerDefinition layer, int index)
        {
            if (index >= m_Terrain.terrainData.splatPrototypes.Length)
            {
                Debug.LogWarning(string.Format("Cannot apply layer {0}: only {1} layers in terrain", index, m_Terrain.terrainData.splatPrototypes.Length));
                return;
            }
            m_MaterialInstance.SetTexture("_Splat" + index, layer.ColorTexture);
            m_MaterialInstance.SetTexture("_Normal" + index, layer.NormalsTexture);
            m_MaterialInstance.SetTexture("_SMO" + index, layer.SMOTexture);

            var prefix = "_L" + index;

            // With triplanar projection the scale is divided by terrain height before GlobalScale:
            // Scale 15 on a terrain 600 high gives 0.025, while planar gives 15.
            m_MaterialInstance.SetFloat(prefix + "Scale", layer.Scale / (layer.UseTriplanarProjection ? m_Terrain.terrainData.size.y : 1f) * GlobalScale);
            m_MaterialInstance.SetFloat(prefix + "ScaleFar", layer.ScaleFar / (layer.UseTriplanarProjection ? m_Terrain.terrainData.size.y : 1f) * GlobalScale);
            m_MaterialInstance.SetFloat(prefix + "ScaleMixStart", layer.ScaleMixStart);
            m_MaterialInstance.SetFloat(prefix + "ScaleMixEnd", layer.ScaleMixEnd);

            // A layer with auto-paint off has its angle and height ranges reset to -1 but keeps
            // its textures.
            if (layer.UseAuto)
            {
                m_MaterialInstance.SetFloat(prefix + "AngleMin", layer.Angle.From);
                m_MaterialInstance.SetFloat(prefix + "AngleMax", layer.Angle.To);
                // Smoothing is raised to at least 0.1; the serialized default is 0.
                m_MaterialInstance.SetFloat(prefix + "AngleSmooth", Mathf.Max(layer.Angle.Smoothing, 0.1f));

                m_MaterialInstance.SetFloat(prefix + "HeightMin", layer.Height.From);
                m_MaterialInstance.SetFloat(prefix + "HeightMax", layer.Height.To);
                m_MaterialInstance.SetFloat(prefix + "HeightSmooth", Mathf.Max(layer.Height.Smoothing, 0.1f));
            }
            else
            {
                ClearLayerDefinition(index, false);
            }

            // Kept at or above 0.001, the lower end of TextureBleed's range.
            m_MaterialInstance.SetFloat(prefix + "MixAmount", Mathf.Max(layer.TextureBleed, 0.001f));
            // The additive shader always gets 1; the other shaders get the layer's
            // DisplacementScale.
            m_MaterialInstance.SetFloat(prefix + "HeightmaskScale", Shader != ShaderType.AdditiveWith3AutoLayers ? layer.DisplacementScale : 1f);
            m_MaterialInstance.SetFloat(prefix + "Roughness", layer.Roughness);
            m_MaterialInstance.SetColor(prefix + "Specular", layer.Specular);
            m_MaterialInstance.SetFloat(prefix + "TriPlanar", layer.UseTriplanarProjection ? 1.0f : 0.0f);

            // OverlayScale 1 with multiplier 1 gives 0.01.
            m_MaterialInstance.SetFloat(prefix + "NoiseScale", layer.OverlayScale * OverlayScaleMultiplier / 100f);
            m_MaterialInstance.SetFloat(prefix + "NoiseAmount", layer.OverlayStrength);

        }

        /// <summary>
        /// Writes -1 into both ends of the angle and height ranges and 0.1 smoothing. With
        /// alsoTextures false the textures and mix amount are left as they were, which
        /// ApplyLayerDefinition relies on for layers without auto-paint.
        /// </summary>
        private void ClearLayerDefinition(int index, bool alsoTextures = true)
        {
            var prefix = "_L" + index;
            m_MaterialInstance.SetFloat(prefix + "AngleMin", -1f);
            m_MaterialInstance.SetFloat(prefix + "AngleMax", -1f);
            m_MaterialInstance.SetFloat(prefix + "AngleSmooth", 0.1f);

            m_MaterialInstance.SetFloat(prefix + "HeightMin", -1f);
            m_MaterialInstance.SetFloat(prefix + "HeightMax", -1f);
            m_MaterialInstance.SetFloat(prefix + "HeightSmooth", 0.1f);
            if (alsoTextures)
            {
                m_MaterialInstance.SetFloat(prefix + "MixAmount", 0.001f);
                m_MaterialInstance.SetTexture("_Splat" + index, null);
                m_MaterialInstance.SetTexture("_Normal" + index, null);
                m_MaterialInstance.SetTexture("_SMO" + index, null);
            }
        }
        /// <summary>
        /// Returns null past the end; a negative index throws.
        /// </summary>
        public LayerDefinition GetLayer(int index)
        {
            return index < Layers.Length ? Layers[index] : null;
        }

        /// <summary>
        /// One entry per ShaderType. MaxLayers caps how many Layers entries EnsureLayerCount uses,
        /// and HasAdditiveLayers lets the terrain keep extra prototypes beyond that.
        /// </summary>
        public class ShaderTypeMetaData
        {
            public string ShaderName;
            public string Description;
            public int MaxLayers;
            public bool HasAdditiveLayers;
            public bool HasTesselation;
        }

        /// <summary>
        /// Entries are ordered to match ShaderType, because Shader is cast to an index into this
        /// array.
        /// </summary>
        public static readonly ShaderTypeMetaData[] MetaData = new[]
        {
            new ShaderTypeMetaData
            {
                ShaderName = "LAM/Terrain/L3_Additive",
                Description = "Supports 3 LAM layers with auto-paint. Does not support tesselation, but works on DX9-level hardware. Supports additive layers (no auto-paint and no heightmask-based mixing).",
                MaxLayers = 3,
                HasAdditiveLayers = true,
                HasTesselation = false
            },
            new ShaderTypeMetaData
            {
                ShaderName = "LAM/Terrain/L3_Displacement",
                Description = "Supports 3 LAM layers with auto-paint, heightmask-based mixing and hardware tesselation. Requires DX11-level hardware.",
                MaxLayers = 3,
                HasAdditiveLayers = false,
                HasTesselation = true
            },
            new ShaderTypeMetaData
            {
                ShaderName = "LAM/Terrain/L6_Displacement",
                Description = "Supports 6 LAM layers with auto-paint, heightmask-based mixing and hardware tesselation. Requires DX11-level hardware.",
                MaxLayers = 6,
                HasAdditiveLayers = false,
                HasTesselation = true
            },
        };

        /// <summary>
        /// Creates the texture on first use and returns the cached one after; a destroyed texture
        /// tests false and is made again.
        /// </summary>
        public static Texture2D GetGrayTexture()
        {
            if (s_GrayTexture)
            {
                return s_GrayTexture;
            }

            s_GrayTexture = new Texture2D(1, 1);
            s_GrayTexture.SetPixel(0, 0, Color.gray);
            s_GrayTexture.Apply();

            return s_GrayTexture;
        }

        // Call this once per frame globally from any of terrain tools to set shared shader properties that are needed for grass shaders
        public void SetGrassShaderPropertiesGlobal()
        {
            // Reads m_Terrain, so Start or OnValidate must have cached the terrain first; an unset
            // paint texture falls back to gray.
            UnityEngine.Shader.SetGlobalTexture("_LAM_ColoringLayer", ColorPaintTexture ? ColorPaintTexture : GetGrayTexture());
            UnityEngine.Shader.SetGlobalVector("_LAM_TerrainWorldPosition", transform.position);
            UnityEngine.Shader.SetGlobalVector("_LAM_TerrainSize", m_Terrain.terrainData.size);
        }

        /// <summary>
        /// Values are used as indices into MetaData.
        /// </summary>
        public enum ShaderType
        {
            AdditiveWith3AutoLayers,
            DisplacementWith3Layers,
            DisplacementWith6Layers
        }
        [Serializable]
        public class TrapezoidCurve
        {
            public float From;
            public float To;
            public float Smoothing;

            /// <summary>
            /// Trapezoid weight: 0 at From, rising to 1 at From+Smoothing, staying 1 until
            /// To-Smoothing, falling to 0 at To. With From 0, To 10, Smoothing 2: x=1 gives 0.5,
            /// x=5 gives 1, x=9 gives 0.5.
            /// </summary>
            public float GetValue(float x)
            {
                return Mathf.Clamp01((x - From) / Smoothing) * Mathf.Clamp01((To - x) / Smoothing);
            }
        }

        [Serializable]
        public class LayerDefinition
        {
            public string Name;
            public Texture2D ColorTexture;

            public Texture2D NormalsTexture;

            public Texture2D SMOTexture;

            public Color Specular;

            public float Scale = 15;
            public float ScaleFar = 2;
            public float ScaleMixStart = 30;
            public float ScaleMixEnd = 300;


            public bool UseAuto = true;

            /// <summary>
            /// Smoothing is left at 0 here; ApplyLayerDefinition sends at least 0.1.
            /// </summary>
            public TrapezoidCurve Angle = new TrapezoidCurve { From = -30, To = 120 };
            public TrapezoidCurve Height = new TrapezoidCurve { From = -1, To = 600 };

            [Range(0.001f, 1f)]
            public float TextureBleed = 0.1f;
            [Range(0f, 1f)]
            public float DisplacementScale = 0.1f;
            [Range(0f, 1f)]
            public float Roughness = 1f;

            public bool UseTriplanarProjection;

            [FormerlySerializedAs("NoiseAmount")]
            public float OverlayStrength;
            [FormerlySerializedAs("NoiseScale")]
            public float OverlayScale = 1f;

            public bool isEnabled = true;
        }


        /// <summary>
        /// Written to the material as _TessDistanceMin, _TessDistanceMax, _TessAmount, _DispPower
        /// and _DispScale, in field order.
        /// </summary>
        [Serializable]
        public class TessData
        {
            public float RangeMin = 10;
            public float RangeMax = 100;
            public float Tesselation = 4;
            [Range(0.1f, 8f)]
            public float FalloffPower = 1;
            public float GlobalScale = 1;
        }
    }
}
