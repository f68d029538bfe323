/*
 * An asset holding an ordered list of terrain texture layers. Each layer has textures, tiling and
 * blending settings, and the slope and height bands used to weight it; the asset also has the same
 * catalogue fields as other placeable entries. Its Update button points the shared
 * SceneEditorTerrainManager at this asset and reruns the manager's full terrain refresh, so layer
 * edits take effect only after that press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class SceneEditorTerrainMaterial : SerializedScriptableObject
    {
        /// <summary>
        /// A band with soft edges: SceneEditorTerrainManager.Weight rises over Smoothing above From
        /// and falls over Smoothing below To.
        /// </summary>
        [Serializable]
        public class TrapezoidCurve
        {
            public float From;
            public float To;
            public float Smoothing;
        }


        [Serializable]
        public class Layer
        {
            public UnityEngine.Texture basemap;
            public UnityEngine.Texture nomralmap;
            public UnityEngine.Texture heightmap;
            public float Scale = 15;
            public float ScaleFar = 2;
            public float ScaleMixStart = 30;
            public float ScaleMixEnd = 300;
            public bool UseAuto = true;
            /// <summary>
            /// Angle is compared with steepness in degrees; the range -30 to 120 covers every slope
            /// from 0 to 90, so a default layer applies at any slope.
            /// </summary>
            public TrapezoidCurve Angle = new TrapezoidCurve() { From = -30, To = 120 };
            /// <summary>
            /// Height is compared with the sampled surface y; a default layer applies only strictly
            /// between -1 and 600.
            /// </summary>
            public TrapezoidCurve Height = new TrapezoidCurve() { From = -1, To = 600, };
            [Range(0.001f, 1)]
            public float TextureBleed = 0.1f;
            [Range(0, 1)]
            public float DisplacementScale = 0.1f;
            [Range(0, 1)]
            public float Roughness = 1;
            public Color Specular;

            public bool UseTriplanarProjection;

            public float OverlayStrength;
            public float OverlayScale = 1;
            /// <summary>
            /// A disabled layer weighs 0 in the splatmap but still gets a splat prototype and a
            /// tool entry.
            /// </summary>
            public bool isEnabled = true;
        }

        [SerializeField] SceneEditorObject.SceneEditorObjectType m_Type = SceneEditorObject.SceneEditorObjectType.None;
        [SerializeField] private List<Layer> m_Layers = new List<Layer>();
        [SerializeField] private string m_Label = string.Empty;
        [SerializeField] private string m_ThumbnailName = string.Empty;
        [SerializeField] private string m_Resource = string.Empty;
        [SerializeField] private string m_ResourcePath = string.Empty;
        [SerializeField] private bool m_Enable = true;

        public string label
        {
            get { return m_Label; }
            set { m_Label = value; }
        }

        public string thumbnailName
        {
            get { return m_ThumbnailName; }
            set { m_ThumbnailName = value; }
        }

        public string resource
        {
            get { return m_Resource; }
            set { m_Resource = value; }
        }

        public string resourcePath
        {
            get { return m_ResourcePath; }
            set { m_ResourcePath = value; }
        }

        public bool enable
        {
            get { return m_Enable; }
            set { m_Enable = value; }
        }


        public List<Layer> layers
        {
            get { return m_Layers; }
            set { m_Layers = value; }
        }

        public SceneEditorObject.SceneEditorObjectType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        [Button]
        void Update()
        {
            // Needs a SceneEditorTerrainManager in the open scene; instance finds one if none is
            // cached yet.
            SceneEditorTerrainManager manager = SceneEditorTerrainManager.instance;
            // This assignment must come first, because UpdateTerrainFromData, CreateSplatmap and
            // AssignTextures all read the manager's m_TerrainData.
            manager.terrainData = this;
            manager.UpdateTerrainFromData();
        }
    }
}
