using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using weldetro.json;
using PRIBETRO;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace weldetro
{
    [ExecuteInEditMode]
    public class Scenery : MonoBehaviour
    {
        // Public Enums 

        public enum ESceneSpec
        {
            ESCENE_SPEC_LOW = 0,
            ESCENE_SPEC_MEDIUM = 1,
            ESCENE_SPEC_HIGH = 2
        }

        public enum ESceneType
        {
            ESCENE_TYPE_PHOTO = 0,
            ESCENE_TYPE_3D = 1
        }


        // Public Members
        public float m_BloomIntensity = 0.5f;
        public float m_SaturationBoost = 0.0f;
        public bool m_ShowSkybox = true;
        public Color m_ClearColour = Color.grey;
        public bool m_Is3d = false;
        public bool m_IsNight = false;
        public RenderingPath m_RenderingPath = RenderingPath.Forward;
        public bool m_EnableVolumeticLighting = false;
        public bool m_EnableSSAO = false;
        public bool m_EnableSSR = false;
        public bool m_EnableWorkbenchRoom = false;
        public bool m_AutoSetupReflectionProbes = true;
        public bool m_UseTOD = false;
        public bool m_UseTODScattering = false;
        public bool m_UseTODRays = false;
        private bool m_IsRaceTrack = false;

        // Public Class
        public SceneSetup m_Data;

        [SerializeField]
        private GameObject m_GeomertryObject;

        [SerializeField]
        private Animation m_Animation;
        
        [SerializeField]
        private Animator m_Animator;
 
        [SerializeField]
        private WeldetroTypes.ERenderQuality renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM;

        public TerrainLOD[] m_TerrainLOD;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float m_AnimatorSpeed = 1.0f;

        // Properites

        public bool isNight
        {
            get { return m_IsNight; }
            set { m_IsNight = value;  }
        }

        public bool enableSSR
        {
            get { return m_EnableSSR; }
            set { m_EnableSSR = value; }
        }

        public RenderingPath renderingPath
        {
            get { return m_RenderingPath; }
            set { m_RenderingPath = value; }
        }

        public bool enableSSAO
        {
            get { return m_EnableSSAO; }
            set { m_EnableSSAO = value; }
        }

        public bool enableVolumeticLighting
        {
            get { return m_EnableVolumeticLighting; }
            set { m_EnableVolumeticLighting = value; }
        }

        public Color clearColour
        {
            get { return m_ClearColour; }
            set { m_ClearColour = value; }
        }

        public bool showSkybox
        {
            get { return m_ShowSkybox; }
            set { m_ShowSkybox = value;  }
        }

        public bool is3d
        {
            get { return m_Is3d; }
            set { if (m_Is3d = value)
                {
                    m_Is3d = value;
                    Setup();
                } 
            }
        }

        public bool enableWorkbenchRoom
        {
            get { return m_EnableWorkbenchRoom; }
            set { m_EnableWorkbenchRoom = value; }
        }

        public bool autoSetupReflectionProbes
        {
            get { return m_AutoSetupReflectionProbes; }
            set { m_AutoSetupReflectionProbes = value; }
        }

        public bool isRaceTrack
        {
            get { return m_IsRaceTrack; }
            set { m_IsRaceTrack = value; }
        }

        public SceneSetup data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public Animation animation
        {
            get { return m_Animation; }
            set { m_Animation = value; }
        }

        public Animator animator
        {
            get { return m_Animator; }
            set { m_Animator = value; }
        }

        public float animatorSpeed
        {
            get { return m_AnimatorSpeed; }
            set { m_AnimatorSpeed = value; }
        }

        // Methods

        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
            if (m_Animation != null)
            {
                m_Animation.Play();
            }

            if (m_Animator != null)
            {
                m_Animator.speed = m_AnimatorSpeed;
            }

            if (m_Data != null)
            {
                m_Is3d = m_Data.sceneType == ESceneType.ESCENE_TYPE_3D;
            }

            CameraManager.cameraActivate += OnCameraActivate;
            ApplicationManager.sceneLoaded += SceneWasLoaded;

            SetupSkyboxMaterials();
            SetupQuality();
            SetupShadowDistance();
 
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
                appl.bloomIntensity = m_BloomIntensity;
                appl.saturationBoost = m_SaturationBoost;
            }
        }

        void OnDestroy()
        {
            CameraManager.cameraActivate -= OnCameraActivate;
            ApplicationManager.sceneLoaded -= SceneWasLoaded;
        }

        // Private Methods
        private void OnCameraActivate()
        {
            SetupTrees();
        }

        private void SetupTrees()
        {
        }

        private void SetupReplacementShader(Material m)
        {
            LODManager lodManager = LODManager.instance;
            if (m != null && m.shader != null)
            {
                if (m.shader.name == "Standard")
                {
                    Shader newShader = lodManager.GetShaderByName("Melvinix/Standard");
                    if (newShader != null)
                    { 
                        m.shader = newShader;
                        FBMaterialUtil.SetupShaderFeatures(m);
                    }
                }
                else
                {
                    Shader newShader = lodManager.GetShaderByName(m.shader.name);
                    if (newShader != null)
                    {
                        m.shader = newShader;
                        FBMaterialUtil.SetupShaderFeatures(m);
                    }
                }
            }
        }

        private void SetupShaderReplacement(GameObject go)
        {
            try
            {
                if (go != null)
                {
                    Renderer render = go.GetComponent<Renderer>();
                    if (render != null)
                    {
                        foreach (Material m in render.sharedMaterials)
                        {
                            SetupReplacementShader(m);
                        }
                    }
                }

                List<GameObject> children = Util.GetChildren(go);
                foreach (GameObject child in children)
                {
                    SetupShaderReplacement(child);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SetupSkyboxGroundMaterial(GameObject go)
        {
            try
            {
                if (go != null)
                {
                    Renderer render = go.GetComponent<Renderer>();
                    if (render != null)
                    {
                        LODManager LOD = LODManager.instance;
                        if (LOD != null)
                        {
                            foreach (Material m in render.sharedMaterials)
                            {
                                if (m != null && m.shader != null)
                                {
                                    Shader s = LOD.GetShaderByName(m.shader.name);
                                    if (s != null)
                                    {
                                        m.shader = s;  
                                    } 
                                    else if (m.shader.name.Contains("Skybox"))
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SetupSkyboxMaterials()
        {
            try
            {
                if (!is3d)
                {
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                ApplicationManager appl = ApplicationManager.instance;
                if (appl != null)
                {
                    appl.bloomIntensity = m_BloomIntensity;
                    appl.saturationBoost = m_SaturationBoost;
                }

                if (m_AutoSetupReflectionProbes)
                {
                    // Setup the reflection probes to be really large so they stretch into the far distance
                    ReflectionProbe[] probes = FindObjectsOfType<ReflectionProbe>();
                    foreach (ReflectionProbe r in probes)
                    {
                        r.size = Vector3.one * 1000.0f;
                    }
                }

                SetupShadowDistance();
                SetupTrees();
                SetupSkyboxMaterials();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Button]
        void SetupGlobalShaderLOD()
        {
            try
            {
                int shaderLOD = 0;

                switch (renderQuality)
                {
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                        Shader.globalMaximumLOD = 50 + shaderLOD;
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                        Shader.globalMaximumLOD = 100 + shaderLOD;
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                        Shader.globalMaximumLOD = 100 + shaderLOD;
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                        Shader.globalMaximumLOD = 200 + shaderLOD;
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                        Shader.globalMaximumLOD = 300 + shaderLOD;
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Button]
        void SetupShadowDistance()
        {
            // Setup shadow distance on all materials which use a skybox shader and use the shadow distance from the Quality Settings
            MeshRenderer[] meshes = FindObjectsOfType<MeshRenderer>();
            foreach (MeshRenderer m in meshes)
            {
                if (m != null)
                {
                    foreach (Material r in m.sharedMaterials)
                    {
                        if (r != null && r.shader != null)
                        {
                            if (r.shader.name.Contains("SkyboxGeometry"))
                            {
                                float shadowValue = QualitySettings.shadowDistance;

                                // Clamp to the two values being used
                                shadowValue = Mathf.Clamp(shadowValue, 0.0f, 1000.0f);
                                r.SetFloat("_ShadowDistance", shadowValue);
                            }
                        }
                    }
                }
            }
        }

        void OnEnable()
        {
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
                appl.bloomIntensity = m_BloomIntensity;
                appl.saturationBoost = m_SaturationBoost;
            }

            Setup();
            SetupBloom();
            SetupProbes();
            SetupShadowDistance();
        }

        // Private Methods
        private void SetupBloom()
        {
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
                appl.bloomIntensity = m_BloomIntensity;
                appl.saturationBoost = m_SaturationBoost;
            }
        }

        private void SetupProbes()
        {
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null && appl.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
            {
                CameraManager cam = CameraManager.instance;
                if (cam != null)
                {
                    ReflectionProbe[] probes = cam.reflectionProbes;
                    if (probes != null)
                    {
                        foreach (ReflectionProbe p in probes)
                        {
                            p.enabled = appl.workbenchRefelectionEnable;
                           
                        }
                    }

                    enableSSR = appl.workbenchRefelectionEnable;
                    if (cam.enableSSR != enableSSR)
                    {
                        cam.enableSSR = enableSSR;
                    }
                }
            }   
        }

        private void Setup()
        {
            // Set default
            if (is3d)
            {
                m_BloomIntensity = 0.5f;
            }
            else
            {
                m_BloomIntensity = 0.1f;
            }
        }

        public void SetupQuality()
        {
            try
            {
                LoadingManager lm = LoadingManager.instance;
                if (lm != null)
                {
                    AssetBundle bundle = lm.shadersBundle;
                    string shaderName = "AccuRC/SkyboxGeometryStandard";
                    Shader shader = bundle.LoadAsset<Shader>(shaderName);

                    ApplicationManager appl = ApplicationManager.instance;
                    if (appl != null)
                    {
                        DatabaseManager db = DatabaseManager.instance;

                        switch (appl.renderQuality)
                        {
                            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                                {
                                    bool useShadows = db.GetSettingAsBool("enable_shadows", true);
                                    if (PlayerPrefs.HasKey("enable_shadows"))
                                    {
                                        useShadows = (PlayerPrefs.GetInt("enable_shadows", 1) == 1 ? true : false);
                                    }

                                    if (useShadows)
                                    { 
                                        if (shader != null)
                                        {
                                            shader.maximumLOD = Shader.globalMaximumLOD;
                                        }
                                    }
                                    else
                                    {
                                        if (shader != null)
                                        {
                                            shader.maximumLOD = 1;
                                        }
                                    }
                                }
    
                                break;
                            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
 
                                if (shader != null)
                                {
                                    shader.maximumLOD = Shader.globalMaximumLOD;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
