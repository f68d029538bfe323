/*
 * Picks the foliage preset in Levels that is closest to Unity's current quality level at start,
 * and applies a preset across the scene. Applying sets Unity's quality level, updates every
 * LAMBatchedFoliage found in the scene, writes camera cull distances for the grass layers,
 * rescales grass fade materials and toggles a global tessellation keyword. Each step compares the
 * new preset with Levels[CurrentLevel] to skip unchanged work, so CurrentLevel must still point at
 * the previous preset while applying; the force flag bypasses those comparisons. Update fills a
 * frame-time ring buffer that the optional IMGUI panel turns into stats beside its level buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace NorvoLor.LAM
{
    // Contains settings for scene, mainly related to foliage.
    public class LAMQualitySettings : MonoBehaviour
    {
        /// <summary>
        /// Shared materials of grass prefabs that use the "LAM/Foliage/GrassWind" shader. The list
        /// is cleared and refilled by ApplyGrassSettings on every apply, then read by the
        /// fade-distance step. Each material is held once, and editing it affects every renderer
        /// that shares it.
        /// </summary>
        private List<Material> m_GrassFadingMaterials = new List<Material>();

        /// <summary>
        /// One preset. It ties a Unity quality level to the grass and terrain settings applied
        /// together with it.
        /// </summary>
        [Serializable]
        public class QualityLevelData
        {
            /// <summary>
            /// Unity quality level that is set when this preset applies, and that GetMatchingLevel
            /// compares against.
            /// </summary>
            [QualityLevel]
            public int QualityLevel;

            /// <summary>
            /// When true, no any light can cast shadows onto grass.
            /// </summary>
            public bool DisableGrassShadows = false;

            /// <summary>
            /// How far can grass be seen.
            /// </summary>
            public float GrassDrawDistance;

            /// <summary>
            /// Grass density multiplier - grass patches will be generated only for a number of grass instances defined by this value (and other methods, like FoliageMask).
            /// This can help reduce grass density if the game doesn't perform well.
            /// </summary>
            [Range(0, 1)]
            public float GrassDensityMultiplier;

            /// <summary>
            /// When true, tesselation of terrain is disabled.
            /// </summary>
            public bool DisableTerrainTesselation;
        }

        /// <summary>
        /// Start indexes this array with the result of GetMatchingLevel, which is -1 when the array
        /// is empty.
        /// </summary>
        public QualityLevelData[] Levels;
        /// <summary>
        /// Layers whose camera cull distance becomes GrassDrawDistance; foliage types whose prefab
        /// is on another layer are left alone.
        /// </summary>
        public LayerMask GrassLayers;

        /// <summary>
        /// Ring buffer of the last 20 unscaled frame durations, in seconds.
        /// </summary>
        private float[] m_Times = new float[20];
        public bool ShowGui;
        /// <summary>
        /// Toggled by Tab in OnGUI; only has an effect while ShowGui is true.
        /// </summary>
        private bool m_GuiVisible = true;

        /// <summary>
        /// Index into Levels of the last applied preset. Every apply diffs against it as the
        /// "previous" state.
        /// </summary>
        public int CurrentLevel { get; private set; }

        void Start()
        {
            // Forced apply, because here the new preset is Levels[CurrentLevel] itself, so every
            // change check would compare equal and nothing would be applied.
            CurrentLevel = GetMatchingLevel(QualitySettings.GetQualityLevel());
            SetLevel(Levels[CurrentLevel], true);
        }


        /// <summary>
        /// Returns the index whose QualityLevel is nearest to the argument, with ties going to the
        /// entry above it. For example, with QualityLevels [0, 2, 5] and input 3, entry 0 is taken
        /// (difference -3), then entry 1 (-1), and 5 is rejected because 2 &gt; 1, so the result is
        /// 1. An exact match (difference 0) beats everything. The result is -1 for an empty array.
        /// </summary>
        public int GetMatchingLevel(int unityQualityLevel)
        {
            int matchingLevel = -1;
            int matchingDifference = int.MaxValue;
            for (int i = 0; i < Levels.Length; i++)
            {
                int difference = Levels[i].QualityLevel - unityQualityLevel;
                // Prefer higher-quality levels
                if (difference >= 0 && difference <= Math.Abs(matchingDifference))
                {
                    matchingLevel = i;
                    matchingDifference = difference;
                }
                // But if only lower-quality levels are available, use the closest one
                if (difference < 0 && -difference < Math.Abs(matchingDifference))
                {
                    matchingLevel = i;
                    matchingDifference = difference;
                }
            }
            return matchingLevel;
        }

        /// <summary>
        /// Indices outside Levels are ignored silently.
        /// </summary>
        public void SetLevel(int index)
        {
            if (index >= 0 && index < Levels.Length)
            {
                SetLevel(Levels[index]);
                // Assigned only after applying, because the private overload uses
                // Levels[CurrentLevel] as the previous preset.
                CurrentLevel = index;
            }
        }


        private void SetLevel(QualityLevelData levelData, bool force = false)
        {
            QualitySettings.SetQualityLevel(levelData.QualityLevel);

            // Scene-based
            m_GrassFadingMaterials.Clear();
            // FindObjectsOfType returns only active objects, so inactive foliage keeps its old
            // settings.
            var grassInstances = FindObjectsOfType<LAMBatchedFoliage>();
            foreach (var foliage in grassInstances)
            {
                ApplyGrassSettings(foliage, levelData, force);
            }

            // Camera.main must exist here, meaning a camera tagged MainCamera.
            if (levelData.GrassDrawDistance != Levels[CurrentLevel].GrassDrawDistance || force)
            {
                var camera = Camera.main;

                // Set layer cull distances
                var camScript = camera.GetComponent<SetLayerCullDistances>();
                float[] distances = camScript != null ? camScript.LayerDistances : camera.layerCullDistances; 
                // Adds the component when it is missing, seeded with the camera's current cull
                // distances.
                if (camScript == null)
                {
                    camScript = camera.gameObject.AddComponent<SetLayerCullDistances>();
                    camScript.ApplyToEditorCamera = true;
                    camScript.LayerDistances = distances;
                }

                // Unity has 32 layers. Any other array is replaced by one that culls every layer
                // at the far clip plane.
                if (distances == null || distances.Length != 32)
                {
                    distances = Enumerable.Repeat(camera.farClipPlane, 32).ToArray();
                }

                // Writes only the bits set in GrassLayers. For example, a mask with bit 8 set
                // changes only distances[8].
                for (int i = 0; i < distances.Length; i++)
                {
                    if ((GrassLayers.value & (1 << i)) != 0)
                    {
                        distances[i] = levelData.GrassDrawDistance;
                    }
                }
                camera.layerCullDistances = distances;

                // Update fading distance
                foreach (var materials in m_GrassFadingMaterials)
                {
                    // Keeps the ratio of fade start to fade end. For example, start 40 and end 50
                    // with a new distance of 100 become start 80 and end 100.
                    float fadeStart = materials.GetFloat("_FadeStart");
                    float fadeEnd = materials.GetFloat("_FadeEnd");
                    materials.SetFloat("_FadeStart", levelData.GrassDrawDistance * (fadeStart / fadeEnd));
                    materials.SetFloat("_FadeEnd", levelData.GrassDrawDistance);
                }
            }

            // The keyword is global, so it affects every shader that checks it, not just the
            // terrain.
            if (levelData.DisableTerrainTesselation != Levels[CurrentLevel].DisableTerrainTesselation || force)
            {
                if(levelData.DisableTerrainTesselation)
                    Shader.EnableKeyword("LAM_DISABLE_TESSELATION");
                else
                    Shader.DisableKeyword("LAM_DISABLE_TESSELATION"); 
            }


        }

        /// <summary>
        /// Pushes one preset's density, shadow and draw-distance values into each grass type of one
        /// foliage object. Changes are measured against Levels[CurrentLevel], and force treats
        /// every value as changed.
        /// </summary>
        private void ApplyGrassSettings(LAMBatchedFoliage foliage, QualityLevelData levelData, bool force)
        {
            bool grassDensityMultiplierChanged = levelData.GrassDensityMultiplier != Levels[CurrentLevel].GrassDensityMultiplier || force;
            // When nothing relevant differs, returns before collecting fade materials. The fade
            // step in SetLevel only runs when draw distance differs or force is set, and both of
            // those cases pass this check.
            if (!grassDensityMultiplierChanged && levelData.DisableGrassShadows == Levels[CurrentLevel].DisableGrassShadows && levelData.GrassDrawDistance == Levels[CurrentLevel].GrassDrawDistance)
            {
                return;
            }

            foliage.CancelPendingRebuild();

            for (int i = 0; i < foliage.Types.Length; i++)
            {
                var type = foliage.Types[i];

                // Skips types without a prefab or whose prefab layer is not in GrassLayers. The
                // LayerMask converts implicitly to int for the bit test.
                if (type.PatchPrefab == null || (((1 << type.PatchPrefab.gameObject.layer) & GrassLayers) == 0))
                {
                    continue;
                }

                var meshRenderer = type.PatchPrefab.GetComponent<MeshRenderer>();
                var sharedMaterial = meshRenderer.sharedMaterial;

                // Only this shader's materials have their fade range rescaled.
                if (sharedMaterial.shader.name == "LAM/Foliage/GrassWind" && !m_GrassFadingMaterials.Contains(sharedMaterial))
                {
                    m_GrassFadingMaterials.Add(sharedMaterial);
                }

                // Get shadows from meshrenderer on the prefab, as it may be customized there for each grass type
                ShadowCastingMode shadowCasting = meshRenderer.shadowCastingMode;
                // Target mode: Off when the new preset disables shadows, otherwise the prefab's
                // own mode.
                var targetShadowCasting = (levelData.DisableGrassShadows) ? ShadowCastingMode.Off : shadowCasting;

                // Main settings can completely override per-prefab settings
                if (Levels[CurrentLevel].DisableGrassShadows)
                {
                    shadowCasting = ShadowCastingMode.Off;
                }

                type.ForceDisableShadows = levelData.DisableGrassShadows;
                type.DensityAdjustment = levelData.GrassDensityMultiplier;

                if (grassDensityMultiplierChanged || force)
                {
                    if (type.UpdateAtRuntime)
                    {
                        // Only types flagged UpdateAtRuntime are cleared after a density change.
                        foliage.ClearType(i);
                    }
                }

                if (targetShadowCasting != shadowCasting || force)
                {
                    if (type.PatchesHolder)
                    {
                        foreach (var patch in type.PatchesHolder.PatchObjects)
                        {
                            // Unity's bool conversion skips destroyed or missing patch objects.
                            if (patch)
                            {
                                patch.GetComponent<MeshRenderer>().shadowCastingMode = targetShadowCasting;
                            }
                        }
                    }
                }

                if (levelData.GrassDrawDistance != Levels[CurrentLevel].GrassDrawDistance || force)
                {
                    if (type.RuntimeCulling)
                    {
                        // Keeps the shadow-to-visible cull ratio. For example, ShadowCullDistance
                        // 30 and CullDistance 60 give 0.5, so a new draw distance of 100 yields 50
                        // for shadows and 100 for visibility.
                        float shadowMultiplier = type.ShadowCullDistance / type.CullDistance;
                        type.OverrideCullDistance = levelData.GrassDrawDistance;
                        if (type.PatchesHolder)
                        {
                            type.PatchesHolder.UpdateCullDistances(levelData.GrassDrawDistance * shadowMultiplier, levelData.GrassDrawDistance);
                        }
                    }
                }
            }
        }

        void Update()
        {
            // frameCount modulo 20 overwrites the oldest slot.
            m_Times[Time.frameCount % m_Times.Length] = Time.unscaledDeltaTime;
        }

        private void OnGUI()
        {
            if (!ShowGui)
                return;

            // Checked before the visibility test so that Tab can also reopen a hidden panel. The
            // event is consumed by returning.
            if (Event.current.rawType == EventType.KeyDown && Event.current.keyCode == KeyCode.Tab)
            {
                m_GuiVisible = !m_GuiVisible;
                return;
            }

            if (!m_GuiVisible)
                return;

            GUILayout.BeginArea(new Rect(0, 0, 200, 330), GUI.skin.box);
            GUILayout.BeginVertical();
            GUILayout.Label("Press Tab to switch this window on/off");

            GUILayout.Label("Select quality level");
            for (int i = 0; i < Levels.Length; i++)
            {
                // The active preset is marked with arrows. string.Empty + i only converts the
                // index to a label.
                if (GUILayout.Button((i == CurrentLevel) ? ">> " + i + " <<" : string.Empty + i,  GUILayout.Height(32)))
                {
                    SetLevel(i);
                }
                GUILayout.Space(6);
            }

            // Converts to milliseconds while scanning the buffer for min, max and mean.
            float min = float.MaxValue;
            float max = 0;
            float avg = 0;
            foreach (var time in m_Times)
            {
                min = Mathf.Min(time*1000, min);
                max = Mathf.Max(time*1000, max);
                avg += time*1000;
            }
            avg /= m_Times.Length;
            GUILayout.Label("Frame times:");
            GUILayout.BeginHorizontal();
            GUILayout.Label(string.Format("Min:\n{0:0.0}ms", min));
            GUILayout.Label(string.Format("Avg:\n{0:0.0}ms", avg));
            GUILayout.Label(string.Format("Max:\n{0:0.0}ms", max));
            GUILayout.EndHorizontal();
            GUILayout.Label("FPS:");
            GUILayout.BeginHorizontal();
            // The longest frame gives the lowest frame rate. For example, a max of 20 ms shows a
            // min of 50 FPS.
            GUILayout.Label(string.Format("Min:\n{0:0.0}", 1000/max));
            GUILayout.Label(string.Format("Avg:\n{0:0.0}", 1000/avg));
            GUILayout.Label(string.Format("Max:\n{0:0.0}", 1000/min));
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

    }

    /// <summary>
    /// Marker attribute placed on QualityLevelData.QualityLevel; it carries no data of its own.
    /// </summary>
    public class QualityLevelAttribute : PropertyAttribute {}

}
