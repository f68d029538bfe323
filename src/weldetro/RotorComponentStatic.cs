/*
 * At play time, Setup swaps the renderer's materials for per-object copies with unique names.
 * Copies that use Unity's Standard shader are switched to a rotor shader loaded from
 * LoadingManager's shader bundle. Each frame, unless useSharedMaterial is set, Update writes the
 * owning RotorComponent's m_StaticAlpha into the copies' "_Alpha" float and hides the renderer
 * when that alpha is about zero. OnDestroy destroys the copies. owner must be assigned before the
 * first Update, which reads owner.owner outside any try/catch.
 */
using UnityEngine;
using System;

namespace weldetro
{
    public class RotorComponentStatic : MonoBehaviour
    {
        /// <summary>
        /// Float property that receives m_Owner.m_StaticAlpha in SetStaticMaterialProperties.
        /// </summary>
        private static string staticMaterialAlphaName = "_Alpha";
        private static string rotorAtSpeedShaderName = "AccuRC/rotorAtSpeedStandard";
        private static string dynamicRotorOpacityName = "_rotorOpacity";
        private static string dynamicSpecularStrengthName = "_specularStrength";
        private static string rotorMediumFadeName = "_rotorMediumFade";
        private static string rotorFadeName = "_rotorFade";

        public Renderer m_CachedRenderer;
        public Material m_OriginalMaterial;
        [Sirenix.OdinInspector.InlineEditor(Sirenix.OdinInspector.InlineEditorModes.SmallPreview, Sirenix.OdinInspector.InlineEditorObjectFieldModes.Boxed)]
        public Material[] m_OriginalMaterials;
        public Material m_InstancedMaterial;
        [Sirenix.OdinInspector.InlineEditor(Sirenix.OdinInspector.InlineEditorModes.SmallPreview, Sirenix.OdinInspector.InlineEditorObjectFieldModes.Boxed)]
        public Material[] m_InstancedMaterials;
        public RotorComponent m_Owner;
        /// <summary>
        /// When true, Update skips writing any material properties.
        /// </summary>
        [SerializeField] bool m_UseSharedMaterial = false;
        /// <summary>
        /// Passed by Update as the argument to SetStaticMaterialProperties.
        /// </summary>
        [SerializeField] bool m_Cascade = true;

        public RotorComponent owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        public bool cascade
        {
            get { return m_Cascade; }
            set { m_Cascade = value; }
        }

        public Renderer cachedRenderer
        {
            get { return m_CachedRenderer; }
            set { m_CachedRenderer = value; }
        }

        public Material originalMaterial
        {
            get { return m_OriginalMaterial; }
            set { m_OriginalMaterial = value; }
        }

        public Material instancedMaterial
        {
            get { return m_InstancedMaterial; }
            set { m_InstancedMaterial = value; }
        }

        public bool useSharedMaterial
        {
            get { return m_UseSharedMaterial; }
            set
            {
                m_UseSharedMaterial = value;
            }
        }

        public void Setup()
        {
            // Skipped outside play mode, where reading r.materials or r.material would create
            // material copies in the edited scene.
            if (!Application.isPlaying)
                return;
            try
            {
                Renderer r = gameObject.GetComponent<Renderer>();
                if (r)
                {
                    m_CachedRenderer = r;
                    // A renderer with 3 shared materials fills both arrays with 3 entries and
                    // leaves m_InstancedMaterial null; a single material takes the else branch,
                    // and a renderer with none only gets cached.
                    if (r.sharedMaterials.Length > 1)
                    {
                        m_OriginalMaterials = new Material[r.sharedMaterials.Length];
                        // r.materials returns per-renderer copies, so later SetFloat calls do not
                        // touch the shared assets.
                        m_InstancedMaterials = r.materials;
                        for (int i = 0; i < m_InstancedMaterials.Length; i++)
                        {
                            // Originals are kept index-aligned with their copies.
                            m_OriginalMaterials[i] = r.sharedMaterials[i];
                            Material a = m_InstancedMaterials[i];
                            if (a)
                            {
                                Shader s = a.shader;
                                if (s && s.name == "Standard")
                                {
                                    a.shader = GetStaticShader();
                                }
                                // An object "Blade" with material "Rotor" gets a copy named
                                // "BladeRotor" followed by a new GUID, so every copy has a
                                // distinct name.
                                string s2 = name + a.name + System.Guid.NewGuid().ToString();
                                a.name = s2;
                                m_InstancedMaterials[i] = a;
                            }
                        }
                    }
                    else if (r.sharedMaterial)
                    {
                        m_InstancedMaterial = r.material;
                        string s = name + r.sharedMaterial.name + System.Guid.NewGuid().ToString();
                        m_InstancedMaterial.name = s;
                        Shader sh = m_InstancedMaterial.shader;
                        if (sh && sh.name == "Standard")
                        {
                            //required here because for some reason the shader cannot be found at awake, but it is at start.
                            m_InstancedMaterial.shader =  GetStaticShader();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void Start()
        {
        }

        /// <summary>
        /// Copies made through r.material and r.materials belong to this component and are not
        /// freed with the GameObject, so they are destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            if (m_InstancedMaterial)
            {
                Destroy(m_InstancedMaterial);
            }
            if (m_InstancedMaterials != null)
            {
                foreach (Material m in m_InstancedMaterials)
                {
                    Destroy(m);
                }
            }
        }

        private void Update()
        {
            RotorComponent rc = owner;
            Model o = rc.owner;
            if (useSharedMaterial == true)
            {
                if (o.combinedMeshVisible)
                {
                }
            }
            else
            {
                SetStaticMaterialProperties(cascade);
            }
        }

        private Shader GetStaticShader()
        {
            LoadingManager lm = LoadingManager.instance;
            // Loads "RotorBladeStatic.shader" by asset name, so the bundle must already be loaded
            // in LoadingManager.instance.
            return lm.shadersBundle.LoadAsset<Shader>("RotorBladeStatic.shader");
        }

        public void SetStaticMaterialProperties(bool cascade)
        {
            try
            {
                // The renderer is fetched again if Setup never ran or an earlier exception cleared
                // the cache.
                if (m_CachedRenderer == null)
                {
                    Renderer r = gameObject.GetComponent<Renderer>();
                    if (r)
                    {
                        m_CachedRenderer = r;
                    }
                }
                if (m_CachedRenderer)
                {
                    // An alpha of 0 disables the renderer so invisible blades are not drawn; any
                    // other value, such as 0.3, re-enables it.
                    m_CachedRenderer.enabled = !Mathf.Approximately(m_Owner.m_StaticAlpha, 0f);
                }
                // A single instanced material takes precedence; the per-slot array is written only
                // when no single copy exists and FindElement gives false for this object in
                // m_Owner.m_DynamicObjects.
                if (m_InstancedMaterial)
                {
                    m_InstancedMaterial.SetFloat(staticMaterialAlphaName, m_Owner.m_StaticAlpha);
                }
                else if (m_InstancedMaterials != null && !PRIBETRO.FBCollectionUtil.FindElement(m_Owner.m_DynamicObjects, this.gameObject))
                {
                    for (int i = 0; i < m_InstancedMaterials.Length; i++)
                    {
                        Material a = m_InstancedMaterials[i];
                        // Empty material slots are skipped.
                        if (a)
                        {
                            a.SetFloat(staticMaterialAlphaName, m_Owner.m_StaticAlpha);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure clears the cached renderer so the next call fetches it again, and
                // only the stack trace is logged.
                m_CachedRenderer = null;
                Debug.Log(e.StackTrace);
            }
        }
    }
}
