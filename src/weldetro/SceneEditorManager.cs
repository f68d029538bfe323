#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
using System.IO;
#endif

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace weldetro
{
    public class SceneEditorManager : MonoBehaviour
    {
        public enum SelectorMode
        {
            None,
            Select,
            Place,
            Count
        }

        private class GenerateData
        {
            public SceneEditorObject.SceneEditorObjectType type = SceneEditorObject.SceneEditorObjectType.None;
            public bool isRecursive = false;
            public string srcPath = string.Empty;
            public string dstPath = string.Empty;
            public string extension = string.Empty;
            public bool isEnabled = true;
        }

        public class BundleData
        {
            public SceneEditorObject.SceneEditorObjectType type = SceneEditorObject.SceneEditorObjectType.None;
            public bool isRecursive = false;
            public string bundleName = string.Empty;
            public string bundlePath = string.Empty;
            public string variantName = string.Empty;
            public List<string> fileExtensions = new List<string>();
            public bool isEnabled = true;
        }

        public class SceneObjectData
        {
            public List<SceneEditorObject> objects = new List<SceneEditorObject>();
            public SceneEditorObject GetObjectByType(SceneEditorObject.SceneEditorObjectType type)
            {
                foreach (SceneEditorObject obj in objects)
                {
                    if (obj.type == type)
                    {
                        return obj;
                    }
                }
                return null;
            }

            public List<SceneEditorObject> GetObjectsByType(SceneEditorObject.SceneEditorObjectType type)
            {
                List<SceneEditorObject> result = new List<SceneEditorObject>();
                foreach (SceneEditorObject obj in objects)
                {
                    if (obj.type == type)
                    {
                        result.Add(obj);
                    }
                }
                return result;
            }

            public void DestroyObjectByType(SceneEditorObject.SceneEditorObjectType type)
            {
                try
                {
                    List<SceneEditorObject> toDestroy = new List<SceneEditorObject>();
                    foreach (SceneEditorObject obj in objects)
                    {
                        if (obj.type == type)
                        {
                            toDestroy.Add(obj);
                        }
                    }
                    foreach (SceneEditorObject obj in toDestroy)
                    {
                        objects.Remove(obj);
                    }
                }
                catch(Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        [SerializeField]
        private SceneEditorObjectData m_CurrentObjectData = null;
        [SerializeField]
        private SceneObjectData m_SceneObjectData = new SceneObjectData();
        [SerializeField]
        private SceneEditorCamera m_Camera = null;
        [SerializeField]
        private GameObject m_DefaultCursorPrefab = null;
        [SerializeField]
        private GameObject m_CursorGameObject = null;
        [SerializeField]
        private GameObject m_SceneRoot = null;
        [SerializeField]
        private GameObject m_TerrainPrefab = null;
        [SerializeField]
        private GameObject m_DefaultPlanePrefab = null;
        [SerializeField]
        private GameObject m_DirectionalLightPrefab = null;
        [SerializeField]
        private GameObject m_WaterPlanePrefab = null;
        [SerializeField]
        private List<GenerateData> m_GenerateData = new List<GenerateData>();
        [SerializeField]
        private List<BundleData> m_BundleData = new List<BundleData>();
        [SerializeField]
        private Dictionary<SceneEditorObject.SceneEditorObjectType, List<string>> m_ObjectData = new Dictionary<SceneEditorObject.SceneEditorObjectType, List<string>>();
        [SerializeField]
        private Plane m_CollisionPlane = new Plane();
        [SerializeField]
        private Ray m_CollisionRay = new Ray();
        [SerializeField]
        private LayerMask m_LayerMask = ~0;
        [SerializeField]
        private float m_NextCollisionTime = 0;
        [SerializeField]
        private float m_CursorScale = 1.0f;
        [SerializeField]
        private float m_CameraGroundOffset = 20.0f;
        [SerializeField]
        private float m_CameraSpeed = 1.0f;
        [SerializeField]
        private bool m_IsEditor = false;
        [SerializeField]
        private bool m_IsPlaying = false;
        [SerializeField]
        private bool m_RepositionCamera = false;
        [SerializeField]
        private bool m_RepositionObjects = false;
        [SerializeField]
        private string m_SceneFilePath = string.Empty;

        [SerializeField]
        private SceneEditorObject.SceneEditorObjectType m_SelectedType = SceneEditorObject.SceneEditorObjectType.Count;
        [SerializeField]
        private SelectorMode m_SelectorMode = SelectorMode.Place;

        [SerializeField]
        private SceneEditorData.SceneEditorScene m_SceneData = new SceneEditorData.SceneEditorScene();

        private static SceneEditorManager _instance = null;

        public static SceneEditorManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<SceneEditorManager>();
                }
                return _instance;
            }
        }

        public bool isEditor
        {
            get { return m_IsEditor; }
            set { m_IsEditor = value; }
        }

        public bool isPlaying
        {
            get { return m_IsPlaying; }
            set { m_IsPlaying = value; }
        }

        public Dictionary<SceneEditorObject.SceneEditorObjectType, List<string>> objectData
        {
            get { return m_ObjectData; }
            set { m_ObjectData = value; }
        }

        public SceneEditorObject.SceneEditorObjectType selectedType
        {
            get { return m_SelectedType; }
            set { m_SelectedType = value; }
        }   

        public SelectorMode selectorMode
        {
            get { return m_SelectorMode;  }
            set { m_SelectorMode = value;  }
        }

        public Plane collisionPlane
        {
            get { return m_CollisionPlane; }
            set { m_CollisionPlane = value; }
        }

        public Ray collisionRay
        {
            get { return m_CollisionRay; }
            set { m_CollisionRay = value; }
        }

        public float cameraGroundOffset
        {
            get { return m_CameraGroundOffset;  }
            set { m_CameraGroundOffset = value; }
        }

        public float cursorScale
        {
            get { return m_CursorScale;  }
            set { m_CursorScale = value; }
        }

        public float cameraSpeed
        {
            get { return m_CameraSpeed; }
            set { m_CameraSpeed = value; }
        }

        public string sceneFilePath
        {
            get { return m_SceneFilePath; }
            set { m_SceneFilePath = value; }
        }

        [Sirenix.OdinInspector.Button]
        public void LoadScene()
        {
            try
            {
                string sceneData = System.IO.File.ReadAllText(m_SceneFilePath);
                SceneEditorData.SceneEditorScene scene = JsonUtility.FromJson<SceneEditorData.SceneEditorScene>(sceneData);

                DestroyScene();
                CreateSceneRoot();
                // The editor's own objects (cursor, light, physics plane, camera) are made anew, as for the
                // editor's scene, and only the loaded scene's objects are recorded besides them.
                m_SceneObjectData.objects.Clear();
                SetupCursor();
                CreateDefaultLighting();
                CreatePhysicsPlane();
                CreateCameraSceneObject();

                // The terrain and the objects placed, each back at its place. The editor's own objects are
                // saved without a resource and are not rebuilt from the file.
                foreach (SceneEditorData.SceneEditorObjectData data in scene.terrain.Concat(scene.misc))
                {
                    string resourceName = data.resourceName;
                    if (string.IsNullOrEmpty(resourceName))
                    {
                        continue;
                    }
                    SceneEditorObjectData seos = GetData(resourceName);
                    GameObject obj = CreateObject(seos);
                    obj.transform.position = data.worldTransform.position;
                    obj.transform.rotation = data.worldTransform.rotation;
                    // A loaded terrain is the terrain manager's, as a generated one is (GenerateTerrain), which
                    // DestroyTerrain removes.
                    if (seos.type == SceneEditorObject.SceneEditorObjectType.Terrain)
                    {
                        SceneEditorTerrainManager.instance.terrain = obj.GetComponent<Terrain>();
                    }

                    SceneEditorObject seo = new SceneEditorObject();
                    seo.sceneObject = obj;
                    seo.type = seos.type;
                    seo.seed = (int)Time.time;
                    seo.resourceName = resourceName;

                    m_SceneObjectData.objects.Add(seo);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private SceneEditorData.TransformData GetLocalTransform(Transform t)
        {
            SceneEditorData.TransformData td = new SceneEditorData.TransformData();
            td.position = t.localPosition;
            td.rotation = t.localRotation;
            td.scale = t.localScale;
            return td;
        }

        private SceneEditorData.TransformData GetWorldTransform(Transform t)
        {
            SceneEditorData.TransformData td = new SceneEditorData.TransformData();
            td.position = t.position;
            td.rotation = t.rotation;
            td.scale = t.lossyScale;
            return td;
        }

        public SceneEditorData.SceneEditorObjectData GetObjectData(SceneEditorObject obj)
        {
            SceneEditorData.SceneEditorObjectData seo = new SceneEditorData.SceneEditorObjectData();
            seo.resourceName = obj.resourceName;
            seo.localTransform = GetLocalTransform(obj.sceneObject.transform);
            seo.worldTransform = GetWorldTransform(obj.sceneObject.transform);
            return seo;
        }

        public SceneEditorData.SceneEditorScene CreateSceneData()
        {
            try
            {
                SceneEditorData.SceneEditorScene scene = new SceneEditorData.SceneEditorScene();
                if (RenderSettings.skybox)
                {
                    scene.skyboxMaterialName = RenderSettings.skybox.name;
                }
                for (int i = 0; i < (int)SceneEditorObject.SceneEditorObjectType.Count; ++i)
                {
                    SceneEditorObject.SceneEditorObjectType type = (SceneEditorObject.SceneEditorObjectType)i;

                    List<SceneEditorObject> objs = m_SceneObjectData.GetObjectsByType(type);
                    foreach (SceneEditorObject obj in objs)
                    {
                        switch (type)
                        {
                            case SceneEditorObject.SceneEditorObjectType.Terrain:
                                SceneEditorData.SceneEditorObjectData seo = GetObjectData(obj);
                                scene.terrain.Add(seo);
                                break;
                            default:
                                SceneEditorData.SceneEditorObjectData seo2 = GetObjectData(obj);
                                scene.misc.Add(seo2);
                                break;
                        }
                    }
                }
                return scene;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }

        [Sirenix.OdinInspector.Button]
        public void SaveScene()
        {
            try
            {
                SceneEditorData.SceneEditorScene scene = CreateSceneData();
                // A scene that was not loaded from a file asks for the file to save to; the file dialog's
                // submit saves it there (SceneEditorManagerGUI.ClickFileDialogSubmit).
                if (string.IsNullOrEmpty(m_SceneFilePath))
                {
                    ApplicationManager am = ApplicationManager.instance;
                    UIStateManager.instance.ShowFileSaveDialog(am.pathData.mydocumentsPath + "/Exports/", "*.accurcscene");
                }
                else if(scene != null)
                {
                    string sceneData = JsonUtility.ToJson(scene, true);
                    System.IO.File.WriteAllText(m_SceneFilePath, sceneData);

                    UIManager uiManager = UIManager.instance;
                    uiManager.ShowInformation("Scene saved.", 3.0f);
                }
                else
                {
                    UIManager uiManager = UIManager.instance;
                    uiManager.ShowInformation("Error saving scene.", 3.0f);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void OnSceneLoad(Scene s, LoadSceneMode l)
        {
            if(s.name == "SceneEditor")
            {
                isEditor = true;
            }
            else
            {
                isEditor = false;
            }

            if(isEditor)
            {
                CreateSceneRoot();
                // A visit begins a new scene, as LoadScene does: the manager outlives the last visit's objects and file.
                m_SceneObjectData.objects.Clear();
                m_SceneFilePath = string.Empty;
                SetupCursor();
                CreateDefaultLighting();
                CreatePhysicsPlane();
                CreateCameraSceneObject();
            }
        }

        // Use this for initialization
        private void Awake()
        {
            try
            {
                _instance = this;
                ApplicationManager.sceneLoaded += OnSceneLoad;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // The static event outlives this object, as the other managers' subscriptions do (SceneryManager.OnDestroy).
        private void OnDestroy()
        {
            ApplicationManager.sceneLoaded -= OnSceneLoad;
        }

        void Start()
        {
            try
            {
                UIManager uiManager = UIManager.instance;
                if (uiManager != null && uiManager.sceneEditorManagerGUI != null && uiManager.sceneEditorManagerGUI.dialog.visible)
                {
                    uiManager.sceneEditorManagerGUI.dialog.Hide();
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void FixedUpdate()
        {
            if(m_NextCollisionTime < Time.time)
            {
                UpdateCollisionPlane();
                m_NextCollisionTime = Time.time + 0.1f;
            }

            if(m_RepositionCamera)
            {
                SceneEditorObject obj = m_SceneObjectData.GetObjectByType(SceneEditorObject.SceneEditorObjectType.Camera);
                if(obj != null)
                {
                    obj.UpdateCollisionRay();
                    obj.UpdateCollisionPlane();
                    obj.UpdateObjectHeight();
                }
                m_RepositionCamera = false;
            }

            UpdateCursor();
        }

        // Update is called once per frame
        void Update()
        {
            if (selectorMode == SelectorMode.Place)
            {
                

            }
        }

        private void OnGUI()
        {
            if (selectorMode == SelectorMode.Place)
            {
                Event e = Event.current;
                if(e.button == 0 && e.type == EventType.MouseDown)
                {
                    SceneEditorObject cursor = m_SceneObjectData.GetObjectByType(SceneEditorObject.SceneEditorObjectType.Cursor);
                    if(cursor != null)
                    {
                        GameObject obj = CreateObject(m_CurrentObjectData);
                        obj.transform.SetParent(m_SceneRoot.transform, false);
                        obj.transform.position = cursor.sceneObject.transform.position;
                        obj.transform.rotation = cursor.sceneObject.transform.rotation;

                        // The object placed is one of the scene's, which a save writes.
                        SceneEditorObject seo = new SceneEditorObject();
                        seo.sceneObject = obj;
                        seo.type = m_CurrentObjectData.type;
                        seo.seed = (int)Time.time;
                        seo.resourceName = m_CurrentObjectData.name;
                        m_SceneObjectData.objects.Add(seo);
                    }
                }
            }
        }

        private SelectorMode GetSelectorModeByTyoe(SceneEditorObject.SceneEditorObjectType type)
        {
            SelectorMode result = SelectorMode.None;
            switch(type)
            {
                case SceneEditorObject.SceneEditorObjectType.Skybox:
                    {
                        result = SelectorMode.Select;
                    }
                    break;
                default:
                    {
                        result = SelectorMode.Place;
                    }
                    break;
            }
            return result;
        }

        [Sirenix.OdinInspector.Button]
        public void CreateSceneRoot()
        {
            if (!m_SceneRoot)
            {
                m_SceneRoot = new GameObject("SceneRoot");
            }
        }

        [Sirenix.OdinInspector.Button]
        public void DestroySceneRoot()
        {
            if(m_SceneRoot)
            {
                Util.Destroy(m_SceneRoot);
            }
        }

        [Sirenix.OdinInspector.Button]
        public void DestroyScene()
        {
            if(m_SceneRoot)
            {
                Util.DestroyAllChildren(m_SceneRoot);
                Util.Destroy(m_SceneRoot);
                // The root goes at the end of the frame: a scene built after this (LoadScene) has a new one.
                m_SceneRoot = null;
            }
        }

        [Sirenix.OdinInspector.Button]
        public void CreatePhysicsPlane()
        {
            if(m_SceneRoot)
            {
                GameObject go = Instantiate(m_DefaultPlanePrefab);
                go.transform.SetParent(m_SceneRoot.transform, true);

                SceneEditorObject seo = new SceneEditorObject();
                seo.sceneObject = go;
                seo.type = SceneEditorObject.SceneEditorObjectType.PhysicsPlane;
                seo.seed = (int)Time.time;

                m_SceneObjectData.objects.Add(seo);
            }
            else
            {
                Debug.LogError("No scene root");
            }
        }

        [Sirenix.OdinInspector.Button]
        public void CreateCameraSceneObject()
        {
            try
            {
                m_SceneObjectData.DestroyObjectByType(SceneEditorObject.SceneEditorObjectType.Camera);

                CameraManager cameraMan = CameraManager.instance;
                SceneEditorObject seo = new SceneEditorObject();
                seo.sceneObject = cameraMan.gameObject;
                seo.type = SceneEditorObject.SceneEditorObjectType.Camera;
                seo.seed = (int)Time.time;
                seo.groundOffset = 20.0f;
                m_SceneObjectData.objects.Add(seo);
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        public void CreateDefaultLighting()
        {
            try
            {
                foreach (SceneEditorObject old in m_SceneObjectData.GetObjectsByType(SceneEditorObject.SceneEditorObjectType.DirectionalLight))
                    Destroy(old.sceneObject);
                m_SceneObjectData.DestroyObjectByType(SceneEditorObject.SceneEditorObjectType.DirectionalLight);

                GameObject go = Instantiate(m_DirectionalLightPrefab);
                go.transform.SetParent(m_SceneRoot.transform);

                SceneEditorObject seo = new SceneEditorObject();
                seo.sceneObject = go;
                seo.type = SceneEditorObject.SceneEditorObjectType.DirectionalLight;
                seo.seed = (int)Time.time;
                m_SceneObjectData.objects.Add(seo);
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        public void GenerateTerrain()
        {
            try
            {
                CreateSceneRoot();

                if (m_TerrainPrefab)
                {
                    GameObject go = Instantiate(m_TerrainPrefab);
                    go.transform.SetParent(m_SceneRoot.transform);
                    Terrain terrain = go.GetComponent<Terrain>();

                    SceneEditorObject seo = new SceneEditorObject();
                    seo.sceneObject = go;
                    seo.type = SceneEditorObject.SceneEditorObjectType.Terrain;
                    seo.seed = (int)Time.time;
                    seo.resourceName = m_TerrainPrefab.name;
                    m_SceneObjectData.objects.Add(seo);

                    SceneEditorTerrainManager terrainManager = SceneEditorTerrainManager.instance;
                    terrainManager.terrain = terrain;
                    terrainManager.Generate();

                    Vector3 size = terrain.terrainData.size;
                    Vector3 offset = size / 2;
                    offset.y = 0.0f;
                    terrain.transform.position = terrain.transform.position - offset;

                    MakeCameraPositionDirty();
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        public void DestroyTerrain()
        {
            SceneEditorTerrainManager terrainManager = SceneEditorTerrainManager.instance;
            Terrain terrain = terrainManager.terrain;

            m_SceneObjectData.DestroyObjectByType(SceneEditorObject.SceneEditorObjectType.Terrain);
            Destroy(terrain.gameObject);
        }

        [Sirenix.OdinInspector.Button]
        public void GenerateTerrainHeights()
        {
            try
            {
                SceneEditorObject terrainObj = m_SceneObjectData.GetObjectByType(SceneEditorObject.SceneEditorObjectType.Terrain);
                if (terrainObj != null)
                {
                    GameObject go = terrainObj.sceneObject;
                    Terrain terrain = go.GetComponent<Terrain>();
                    if (terrain)
                    {
                        GenerateHeights(terrain, 512.0f);
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        public void ClearAll()
        {
            if(m_SceneRoot)
            {
                Util.DestroyAllChildren(m_SceneRoot);
            }
        }

        public void GenerateHeights(Terrain terrain, float tileSize)
        {
            float[,] heights = new float[terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight];
            for (int x = 0; x < terrain.terrainData.heightmapWidth; ++x)
            {
                for (int y = 0; y < terrain.terrainData.heightmapHeight; ++y)
                {
                    heights[x, y] = Mathf.PerlinNoise((float)x / terrain.terrainData.heightmapWidth * tileSize, (float)y / terrain.terrainData.heightmapHeight * tileSize) / 10.0f;
                }
            }

            terrain.terrainData.SetHeights(0, 0, heights);
        }

        private void SetSkyboxMaterial(Material mat)
        {
            RenderSettings.skybox = mat;
            DynamicGI.UpdateEnvironment();
        }

        public string GetNameFromType(SceneEditorObject.SceneEditorObjectType type)
        {
            string result = string.Empty;
            switch(type)
            {
                case SceneEditorObject.SceneEditorObjectType.None: result = "None"; break;
                case SceneEditorObject.SceneEditorObjectType.Skybox: result = "Skybox"; break;
                case SceneEditorObject.SceneEditorObjectType.Terrain: result = "Terrain"; break;
                case SceneEditorObject.SceneEditorObjectType.Track: result = "Track"; break;
                case SceneEditorObject.SceneEditorObjectType.TerrainMaterial: break;
                case SceneEditorObject.SceneEditorObjectType.TerrainMap: break;

            }
            return result;
        }

        public string GetBundleNameByType(SceneEditorObject.SceneEditorObjectType type)
        {
            string result = "scene_data_";
            string name = GetNameFromType(type);
            return result + name.ToLower();
        }

        private void Generate(GenerateData data)
        {
        }

        [Sirenix.OdinInspector.Button]
        public void GenerateAndBuild()
        {
            try
            {
                foreach (GenerateData data in m_GenerateData)
                {
                    Generate(data);
                }
                SetupThumbnails();
                SetupBundles();
                
                BuildBundles();
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
#if UNITY_EDITOR
                EditorSceneManager.NewScene(NewSceneSetup.DefaultGameObjects, NewSceneMode.Single);
#endif
            }
        }

        [Sirenix.OdinInspector.Button]
        private void GenerateAllData()
        {
            try
            {
                foreach (GenerateData data in m_GenerateData)
                {
                    Generate(data);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        private void SetupObjectData()
        {
            try
            {
                objectData.Clear();

                foreach (GenerateData data in m_GenerateData)
                {
                    List<string> objectNames = new List<string>();

                    string path = data.dstPath;
                    string[] files = System.IO.Directory.GetFiles(path, "*.asset", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (string file in files)
                    {
                        string assetName = System.IO.Path.GetFileNameWithoutExtension(file);
                        objectNames.Add(assetName);
                    }
                    objectData.Add(data.type, objectNames);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        private void GenerateObjectData()
        {
        }

        [Sirenix.OdinInspector.Button]
        private void SetupAll()
        {
        }

        private void SetupBundles(string path, string bundleName, string variantName, string fileExtension, bool isRecursive)
        {
        }

        [Sirenix.OdinInspector.Button]
        private void SetupBundles()
        {
            foreach (BundleData data in m_BundleData)
            {
                if (data.type != SceneEditorObject.SceneEditorObjectType.None)
                {
                    data.bundleName = GetBundleNameByType(data.type);
                }
            }

            foreach (BundleData data in m_BundleData)
            {
                foreach (string fileExt in data.fileExtensions)
                {
                    SetupBundles(data.bundlePath, data.bundleName, data.variantName, fileExt, data.isRecursive);
                }
            }
        }

        [Sirenix.OdinInspector.Button]
        public void BuildBundles()
        {
            try
            {
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        private void VerifyData()
        {

        }

        [Sirenix.OdinInspector.Button]
        private void SetupThumbnails()
        {
        }

        public SceneEditorObjectData GetData(string fileName)
        {
            LoadingManager loader = LoadingManager.instance;
            string basePath = loader.GetBundlePath();
            AssetBundle bundle = loader.LoadAssetBundle(basePath + "editor_data");
            if(bundle)
            {
                SceneEditorObjectData data = bundle.LoadAsset<SceneEditorObjectData>(fileName);
                if(data)
                {
                    return data;
                }
            }
            return null;
        }

        public void SetCurrentObjectData(SceneEditorObjectData data)
        {
            m_CurrentObjectData = data;
        }

        public GameObject CreateObject(SceneEditorObjectData data)
        {
            GameObject result = null;
            CreateSceneRoot();

            LoadingManager loadMan = LoadingManager.instance;
            string basePath = loadMan.GetBundlePath();
            SceneEditorObject.SceneEditorObjectType datatype = data.type;
            switch (datatype)
            {
                case SceneEditorObject.SceneEditorObjectType.Skybox:
                    {
                        string bundleName = GetBundleNameByType(datatype);
                        string bundlePath = basePath + bundleName;
                        AssetBundle outBundle = loadMan.LoadAssetBundle(bundlePath);
                        if (outBundle)
                        {
                            Material mat = outBundle.LoadAsset<Material>(data.resource);
                            if (mat)
                            {
                                SetSkyboxMaterial(mat);
                            }
                        }
                    }
                    break;
               default:
                    {
                        string bundleName = GetBundleNameByType(datatype);
                        string bundlePath = basePath + bundleName;
                        AssetBundle outBundle = loadMan.LoadAssetBundle(bundlePath);
                        if (outBundle)
                        {
                            GameObject gameObj = outBundle.LoadAsset<GameObject>(data.resource);
                            if(gameObj)
                            {
                                result = Instantiate(gameObj);
                                result.transform.SetParent(m_SceneRoot.transform);
                            }
                    }
                    }
                    break;
            }
            return result;
        }

        [Sirenix.OdinInspector.Button]
        private void UnloadBundles()
        {
            try
            {
                LoadingManager loader = LoadingManager.instance;
                string basePath = loader.GetBundlePath();
                List<string> bundlePaths = new List<string>();
                bundlePaths.Add(basePath + "editor_skybox_data");
                bundlePaths.Add(basePath + "editor_data");
                bundlePaths.Add(basePath + "editor_thumbs");

                foreach(string bundlePath in bundlePaths)
                {
                    loader.UnloadAssetBundle(bundlePath);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        private void Reset()
        {
            try
            {
                SetSkyboxMaterial(null);

                UIManager uiManager = UIManager.instance;
                if (uiManager)
                {
                    uiManager.sceneEditorManagerGUI.dialog.Hide();
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        private void ShowGUI()
        {
            try
            {
                UIManager uiManager = UIManager.instance;
                if (uiManager)
                {
                    uiManager.sceneEditorManagerGUI.dialog.Show();
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void SetObjectProperty(string name, string value)
        {
        }

        public string GetObjectProperty(string name)
        {
            return string.Empty;
        }

        [Sirenix.OdinInspector.Button]
        private void UpdateCollisionPlane()
        {
            try
            {
                float height = 1.0f;
                Ray ray = new Ray(transform.position + Vector3.up * height, -Vector3.up);
                if (Physics.Raycast(ray, out RaycastHit hitInfo, 1000.0f, m_LayerMask))
                {
                    m_CollisionPlane.SetNormalAndPosition(hitInfo.normal, hitInfo.point);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Sirenix.OdinInspector.Button]
        public void RepositionCamera()
        {
        }

        [Sirenix.OdinInspector.Button]
        public void RepositionObjects()
        {
        }

        public IEnumerator MakeCameraDirtyCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            m_RepositionCamera = true;
        }

        [Sirenix.OdinInspector.Button]
        public void MakeCameraPositionDirty()
        {
            StartCoroutine(MakeCameraDirtyCoroutine(3.0f));
        }

        [Sirenix.OdinInspector.Button]
        public void SetupCursor()
        {
            try
            {
                foreach (SceneEditorObject old in m_SceneObjectData.GetObjectsByType(SceneEditorObject.SceneEditorObjectType.Cursor))
                    Destroy(old.sceneObject);
                m_SceneObjectData.DestroyObjectByType(SceneEditorObject.SceneEditorObjectType.Cursor);

                GameObject go = Instantiate(m_DefaultCursorPrefab);
                go.transform.SetParent(m_SceneRoot.transform);

                SceneEditorObject seo = new SceneEditorObject();
                seo.sceneObject = go;
                seo.type = SceneEditorObject.SceneEditorObjectType.Cursor;
                seo.seed = (int)Time.time;
                seo.groundOffset = 0.0f;
                m_SceneObjectData.objects.Add(seo);
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void UpdateCursor()
        {
            try
            {
                CameraManager cameraMan = CameraManager.instance;
                if(cameraMan)
                {
                    Camera cam = cameraMan.currentCamera;
                    SceneEditorObject cursor = m_SceneObjectData.GetObjectByType(SceneEditorObject.SceneEditorObjectType.Cursor);
                    if (cursor != null)
                    {
                        Ray screenRay = cam.ScreenPointToRay(Input.mousePosition);
                        cursor.collisionRay = screenRay;
                        cursor.UpdateCollisionPlane();
                        cursor.UpdateObjectPosition();
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public SelectorMode GetSelectorModeByType(SceneEditorObject.SceneEditorObjectType type)
        {
            SelectorMode result = SelectorMode.None;
            switch(type)
            {
                case SceneEditorObject.SceneEditorObjectType.Track: // place
                    {
                        result = SelectorMode.Place;
                    }
                    break;
                default:
                    {
                        result = SelectorMode.Select;
                    }
                    break;
            }
            return result;
        }

        public void SetLightColour(Color col)
        {
            try
            {
                SceneEditorObject light = m_SceneObjectData.GetObjectByType(SceneEditorObject.SceneEditorObjectType.DirectionalLight);
                light.sceneObject.GetComponent<Light>().color = col;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
