/*
 * Keeps a Unity Terrain's custom material in step with a list of layer definitions, in edit mode
 * and at runtime. The chosen ShaderType indexes MetaData for the shader name and layer limit.
 * EnsureInstance creates a material for that shader and installs it as the terrain's template.
 * EnsureLayerCount rebuilds the terrain's splat prototypes with slot 0 reserved for the auto icon,
 * and ApplyMaterialProperties then pushes textures, per-layer "_L<n>" values and tessellation
 * settings into the material. OnValidate only refreshes the instance and the prototypes. Start
 * does the full apply, and SetGrassShaderPropertiesGlobal separately publishes the paint texture
 * and terrain bounds as global shader values.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using TrapezoidCurve = weldetro.SceneEditorTerrainTool.TrapezoidCurve;

namespace NorvoLor.LAM
{
    [ExecuteInEditMode]
    public class LAMTerrainTool : MonoBehaviour
    {
        /// <summary>
        /// Values are cast to int to index MetaData, so their order must match the MetaData
        /// entries.
        /// </summary>
        public enum ShaderType
        {
            AdditiveWith3AutoLayers,
            DisplacementWith3Layers,
            DisplacementWith6Layers
        }

        public class ShaderTypeMetaData
        {
            public string ShaderName;
            public string Description;
            /// <summary>
            /// Caps how many Layers entries get splat prototypes after slot 0.
            /// </summary>
            public int MaxLayers;
            /// <summary>
            /// When true, EnsureLayerCount keeps existing prototypes beyond the defined layers.
            /// </summary>
            public bool HasAdditiveLayers;
            public bool HasTesselation;
        }

        /// <summary>
        /// Indexed by (int)Shader through CurrentShader and EnsureLayerCount.
        /// </summary>
        public static readonly ShaderTypeMetaData[] MetaData = new[]
        {
            new ShaderTypeMetaData ()
            {
                ShaderName = "LAM/Terrain/L3_Additive",
                Description = "Supports 3 LAM layers with auto-paint. Does not support tesselation, but works on DX9-level hardware."+
                " Supports additive layers (no auto-paint and no heightmask-based mixing).",
                MaxLayers = 3,
                HasAdditiveLayers = true,
                HasTesselation = false
            },
            new ShaderTypeMetaData ()
            {
                ShaderName = "LAM/Terrain/L3_Displacement",
                Description = "Supports 3 LAM layers with auto-paint, heightmask-based mixing and hardware tesselation. Requires DX11-level hardware.",
                MaxLayers = 3,
                HasAdditiveLayers = false,
                HasTesselation = true
            },
            new ShaderTypeMetaData ()
            {
                ShaderName = "LAM/Terrain/L6_Displacement",
                Description = "Supports 6 LAM layers with auto-paint, heightmask-based mixing and hardware tesselation. Requires DX11-level hardware.",
                MaxLayers = 6,
                HasAdditiveLayers = false,
                HasTesselation = true
            }
        };

        /// <summary>
        /// One terrain layer. Layers[i] feeds material index i+1 and splat prototype i+1.
        /// </summary>
        [Serializable]
        public class LayerDefinition
        {
            public string Name;
            public Texture2D ColorTexture;
            public Texture2D NormalsTexture;
            public Texture2D SMOTexture;
            public Color Specular;
            /// <summary>
            /// When true, Scale and ScaleFar are divided by the terrain height and the shader gets
            /// TriPlanar = 1.
            /// </summary>
            public bool UseTriplanarProjection;

            /// <summary>
            /// Data saved under the name NoiseAmount still loads here; the value is sent to the
            /// material as _L&lt;n&gt;NoiseAmount.
            /// </summary>
            [FormerlySerializedAs("NoiseAmount")]
            public float OverlayStrength;

            /// <summary>
            /// Sent as Scale / (terrain height if triplanar, else 1) * GlobalScale. For example, 15
            /// on a triplanar layer of a 600-high terrain with GlobalScale 1 gives 0.025.
            /// </summary>
            public float Scale = 15;
            public float ScaleFar = 2;
            public float ScaleMixStart = 30;
            public float ScaleMixEnd = 300;

            /// <summary>
            /// When false, the angle and height bounds are reset to -1 rather than taken from the
            /// curves.
            /// </summary>
            public bool UseAuto = true;
            public TrapezoidCurve Angle = new TrapezoidCurve() { From = -30, To = 120 };
            public TrapezoidCurve Height = new TrapezoidCurve() {From = -1, To = 600};

            /// <summary>
            /// Sent as MixAmount, never below 0.001.
            /// </summary>
            [Range(0.001f, 1)]
            public float TextureBleed = 0.1f;

            /// <summary>
            /// Used only by the displacement shaders; the additive shader always gets 1.
            /// </summary>
            [Range(0f, 1f)] 
            public float DisplacementScale = 0.1f;

            [Range(0f, 1f)]
            public float Roughness = 1f;

            /// <summary>
            /// Sent as OverlayScale * OverlayScaleMultiplier / 100. For example, 1 with a
            /// multiplier of 1 gives 0.01.
            /// </summary>
            [FormerlySerializedAs("NoiseScale")]
            public float OverlayScale = 1;
        }

        /// <summary>
        /// Each field maps to one material float: _TessDistanceMin, _TessDistanceMax, _TessAmount,
        /// _DispPower and _DispScale. They are written for every shader type.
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

        /// <summary>
        /// Texture for the reserved splat slot 0; EnsureLayerCount sets it to white when it is
        /// unset.
        /// </summary>
        public Texture2D IconAuto;

        /// <summary>
        /// This field hides the UnityEngine.Shader class inside this type, so static shader calls
        /// here use the full name.
        /// </summary>
        public ShaderType Shader;

        [FormerlySerializedAs("Noise")]
        public Texture2D ColorOverlay;

        /// <summary>
        /// Used as the material's _AddLayers texture and as the global grass coloring layer.
        /// </summary>
        public Texture2D ColorPaintTexture;

        public LayerDefinition[] Layers = new LayerDefinition[0];

        [FormerlySerializedAs("NoiseScaleMultiplier")]
        public float OverlayScaleMultiplier = 1;

        public TessData Displacement = new TessData();
        /// <summary>
        /// Multiplies every layer's Scale and ScaleFar; it is separate from
        /// Displacement.GlobalScale.
        /// </summary>
        public float GlobalScale = 1;

        public bool AutoDebugMode = false;

        /// <summary>
        /// Lazily created 1x1 gray texture, shared by all instances.
        /// </summary>
        private static Texture2D s_GrayTexture;

        /// <summary>
        /// Created and destroyed only by EnsureInstance, and installed as the terrain's material
        /// template.
        /// </summary>
        private Material m_MaterialInstance;
        private Terrain m_Terrain;

        private string CurrentShader
        {
            get { return MetaData[(int) Shader].ShaderName; }
        }

        void Start()
        {
            m_Terrain = GetComponent<Terrain>();
            EnsureInstance();
            ApplyMaterialProperties();
            m_Terrain.Flush();
        }

        /// <summary>
        /// Fetches the terrain here too, so the calls below have a reference before any Start. It
        /// does not push material properties.
        /// </summary>
        private void OnValidate()
        {
            if (!m_Terrain) // No start in editor
                m_Terrain = GetComponent<Terrain>();

            if (!m_Terrain || !m_Terrain.terrainData)
            {
                Debug.LogError("LAMTerrainTool must be attached to valid terrain object", this);
                return;
            }
            EnsureInstance();
            EnsureLayerCount();
        }

        /// <summary>
        /// Rebuilds the material when it is missing or its shader no longer matches Shader. The old
        /// one is destroyed immediately, which also works in edit mode. If the shader is not found,
        /// the terrain template is left unchanged and ApplyMaterialProperties stops at its material
        /// check.
        /// </summary>
        private void EnsureInstance()
        {
            if (!m_MaterialInstance || m_MaterialInstance.shader.name != CurrentShader)
            {
                if (m_MaterialInstance)
                    DestroyImmediate(m_MaterialInstance);

                var selectedShader = UnityEngine.Shader.Find(CurrentShader);
                if (!selectedShader)
                {
                    Debug.LogError("Shader " + CurrentShader + " not found");
                    return;
                }

                m_MaterialInstance = new Material(selectedShader);
                m_Terrain.materialType = Terrain.MaterialType.Custom;
                m_Terrain.materialTemplate = m_MaterialInstance;
            }
        }

        /// <summary>
        /// Rewrites splat prototypes as the icon followed by up to MaxLayers defined layers. For
        /// example, 4 Layers on a 3-layer shader give 4 prototypes, so the fourth layer is dropped.
        /// </summary>
        public void EnsureLayerCount()
        {
            if (!IconAuto)
                IconAuto = Texture2D.whiteTexture;

            if (Layers == null)
                Layers = new LayerDefinition[0];

            var metaData = MetaData[(int) Shader];
            int count = Math.Min(Layers.Length, metaData.MaxLayers)+1;
            // On a terrain with no prototypes, the first call writes only the icon and returns;
            // later calls add the layers.
            if (m_Terrain.terrainData.splatPrototypes.Length == 0)
            {
                m_Terrain.terrainData.splatPrototypes = new SplatPrototype[]
                {
                    new SplatPrototype() { texture = IconAuto }
                };
                return;
            }
            int count2 = count;
            // Additive shader example: with 2 Layers and 6 existing prototypes, slots 1 and 2 come
            // from Layers and slots 3 to 5 are kept.
            if (metaData.HasAdditiveLayers)
            {
                // Additional layers are there, so do not break existing configuration.
                count2 = Math.Max(count, m_Terrain.terrainData.splatPrototypes.Length);
            }

            SplatPrototype[] layers = new SplatPrototype[count2];
            layers[0] = new SplatPrototype() { texture = IconAuto };
            for (int i = 1; i < count2; i++)
            {
                // Layers without a color texture get the shared gray texture.
                layers[i] = i <= Layers.Length
                    ? new SplatPrototype()
                    {
                        texture = Layers[i - 1].ColorTexture ? Layers[i - 1].ColorTexture : GetGrayTexture(),
                        normalMap = Layers[i - 1].NormalsTexture
                    }
                    : m_Terrain.terrainData.splatPrototypes[i];
                // SMO not setable from Terrain API
                
            }
            m_Terrain.terrainData.splatPrototypes = layers;
        }

        /// <summary>
        /// With no terrain cached, it only caches the terrain and returns, so nothing is applied
        /// until the next call.
        /// </summary>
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
                return;

            // Number of prototypes excluding the icon slot.
            int layersCount = m_Terrain.terrainData.splatPrototypes.Length - 1;

            m_MaterialInstance.SetTexture("_Control", m_Terrain.terrainData.alphamapTextures[0]);

            // Each alphamap texture holds four splat weights. More than 3 layers plus the icon
            // exceeds four, so the second control map is needed.
            if (layersCount > 3)
            {
                m_MaterialInstance.SetTexture("_Control2", m_Terrain.terrainData.alphamapTextures[1]);
            }

            // Covers material indices 1 through layersCount+1, and clears indices with no
            // definition. When Layers holds more entries than MaxLayers, the last pass asks for an
            // index equal to the prototype count, and ApplyLayerDefinition only logs a warning for
            // it.
            for (int i = 0; i <= layersCount; i++)
            {
                if (i < Layers.Length)
                {
                    ApplyLayerDefinition(Layers[i], i+1);
                }
                else
                {
                    ClearLayerDefinition(i+1);
                }
            }

            m_MaterialInstance.SetTexture("_AddLayers", ColorPaintTexture);
            m_MaterialInstance.SetFloat("_AutoDebug", AutoDebugMode ? 1 : 0);

            m_MaterialInstance.SetTexture("_Noise", ColorOverlay);

                m_MaterialInstance.SetFloat("_TessDistanceMin", Displacement.RangeMin);
                m_MaterialInstance.SetFloat("_TessDistanceMax", Displacement.RangeMax);
                m_MaterialInstance.SetFloat("_TessAmount", Displacement.Tesselation);
                m_MaterialInstance.SetFloat("_DispPower", Displacement.FalloffPower);
                m_MaterialInstance.SetFloat("_DispScale", Displacement.GlobalScale);
            m_Terrain.Flush();
        }

        private void ApplyLayerDefinition(LayerDefinition layer, int index)
        {
            // Indices at or past the prototype count have no splat slot.
            if (index >= m_Terrain.terrainData.splatPrototypes.Length)
            {
                Debug.LogWarning(string.Format("Cannot apply layer {0}: only {1} layers in terrain", index, m_Terrain.terrainData.splatPrototypes.Length));
                return;
            }

            m_MaterialInstance.SetTexture("_Splat" + index, layer.ColorTexture);
            m_MaterialInstance.SetTexture("_Normal" + index, layer.NormalsTexture);
            m_MaterialInstance.SetTexture("_SMO" + index, layer.SMOTexture);
            var prop = "_L" + index;
            m_MaterialInstance.SetFloat(prop + "Scale", layer.Scale / (layer.UseTriplanarProjection ? m_Terrain.terrainData.size.y : 1) * GlobalScale);
            m_MaterialInstance.SetFloat(prop + "ScaleFar", layer.ScaleFar / (layer.UseTriplanarProjection ? m_Terrain.terrainData.size.y : 1) * GlobalScale);
            m_MaterialInstance.SetFloat(prop + "ScaleMixStart", layer.ScaleMixStart);
            m_MaterialInstance.SetFloat(prop + "ScaleMixEnd", layer.ScaleMixEnd);

            if (layer.UseAuto)
            {
                m_MaterialInstance.SetFloat(prop + "AngleMin", layer.Angle.From);
                m_MaterialInstance.SetFloat(prop + "AngleMax", layer.Angle.To);
                // Smoothing is floored at 0.1 for both curves.
                m_MaterialInstance.SetFloat(prop + "AngleSmooth", Mathf.Max(layer.Angle.Smoothing, 0.1f));
                m_MaterialInstance.SetFloat(prop + "HeightMin", layer.Height.From);
                m_MaterialInstance.SetFloat(prop + "HeightMax", layer.Height.To);
                m_MaterialInstance.SetFloat(prop + "HeightSmooth", Mathf.Max(layer.Height.Smoothing, 0.1f));
            }
            else
            {
                // Manual layer: auto-paint bounds go to -1, but its textures stay bound.
                ClearLayerDefinition(index, false);
            }

            m_MaterialInstance.SetFloat(prop + "MixAmount", Mathf.Max(layer.TextureBleed, 0.001f));
            m_MaterialInstance.SetFloat(prop + "HeightmaskScale", Shader != ShaderType.AdditiveWith3AutoLayers ? layer.DisplacementScale: 1  /* no effect, as no tesselation */);
            m_MaterialInstance.SetFloat(prop + "Roughness", layer.Roughness);
            m_MaterialInstance.SetColor(prop + "Specular", layer.Specular);
            m_MaterialInstance.SetFloat(prop + "TriPlanar", layer.UseTriplanarProjection ? 1 : 0);

            m_MaterialInstance.SetFloat(prop + "NoiseScale", layer.OverlayScale*OverlayScaleMultiplier/100);
            m_MaterialInstance.SetFloat(prop + "NoiseAmount", layer.OverlayStrength);

        }

        /// <summary>
        /// Writes -1 bounds, 0.1 smoothing and, by default, the minimal mix amount and null
        /// textures for one material index.
        /// </summary>
        void ClearLayerDefinition(int index, bool alsoTextures = true)
        {
            string prop = "_L" + index;
            m_MaterialInstance.SetFloat(prop + "AngleMin", -1);
            m_MaterialInstance.SetFloat(prop + "AngleMax", -1);
            m_MaterialInstance.SetFloat(prop + "AngleSmooth", 0.1f);
            m_MaterialInstance.SetFloat(prop + "HeightMin", -1);
            m_MaterialInstance.SetFloat(prop + "HeightMax", -1);
            m_MaterialInstance.SetFloat(prop + "HeightSmooth", 0.1f);

            if (alsoTextures)
            {
                m_MaterialInstance.SetFloat(prop + "MixAmount", 0.001f);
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
            if (index >= Layers.Length)
            {
                return null;
            }
            return Layers[index];
        }

        public static Texture2D GetGrayTexture()
        {
            if (s_GrayTexture)
                return s_GrayTexture;

            s_GrayTexture = new Texture2D(1, 1);
            s_GrayTexture.SetPixel(0, 0, Color.gray);
            s_GrayTexture.Apply();
            return s_GrayTexture;
        }

        /// <summary>
        /// Call this (also during runtime) to set the texture used for coloring grass, and the terrain position and size, globally.
        /// </summary>
        public void SetGrassShaderPropertiesGlobal()
        {
            // Needs m_Terrain, which is set by Start or OnValidate. Without a paint texture, the
            // gray texture is used.
            UnityEngine.Shader.SetGlobalTexture("_LAM_ColoringLayer", ColorPaintTexture ? ColorPaintTexture : GetGrayTexture());
            UnityEngine.Shader.SetGlobalVector("_LAM_TerrainWorldPosition", transform.position);
            UnityEngine.Shader.SetGlobalVector("_LAM_TerrainSize", m_Terrain.terrainData.size);
        }
    }
}
