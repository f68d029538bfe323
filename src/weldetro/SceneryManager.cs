/*
 * Keeps one scenery loader alive across scene changes. It picks a quality-specific variant of a
 * requested scenery (for example `_Low` or `_High`), may load an asset bundle from the streaming
 * assets folder first, and sends the load through Unity's `SceneManager`, or through
 * `MultiplayerConnector` when inside a room. It then reacts to `ApplicationManager.sceneLoaded` by
 * recording the scene name, toggling the exploder, saving the game-state scene in flight state and
 * adjusting render queues. It also hands collision mesh and terrain file paths with world
 * transforms to the plugin manager, exports terrain tree data to a collision folder, and rebuilds
 * cone layouts from a database setting. The loaded bundle is held in a field between loads and is
 * unloaded at the start of the next load, so only one bundle is kept at a time.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using weldetro.json;
using Debug = UnityEngine.Debug;



namespace weldetro
{
	/// <summary>
	/// `Awake` sets the static instance only for the first `SceneryManager`; a later copy does not
	/// replace it and still subscribes to the load events in `Start`.
	/// </summary>
	public class SceneryManager : MonoBehaviour
	{
        /// <summary>
        /// Parent for cone group instances; `HandleSceneryReset` moves it to the placement offset
        /// and instantiates the chosen layout under it.
        /// </summary>
        [SerializeField]
        private GameObject m_Cones;
        /// <summary>
        /// Prefab used when the cone layout value is m, M or %M%.
        /// </summary>
        [SerializeField]
        private ConeGroup m_ConeGroupM;
        /// <summary>
        /// Prefab used when the cone layout value is t, T or %T%.
        /// </summary>
        [SerializeField]
        private ConeGroup m_ConeGroupT;
        /// <summary>
        /// Prefab used when the cone layout value is s, S or %S%.
        /// </summary>
        [SerializeField]
        private ConeGroup m_ConeGroupSquare;
        /// <summary>
        /// `LevelWasLoaded` activates this object only for sceneries whose name lacks "Workbench"
        /// and whose current scenery is 3D; otherwise it is deactivated.
        /// </summary>
        [SerializeField]
        private Exploder.ExploderObject m_ExploderObject;
        /// <summary>
        /// Written only by the `sceneName` setter, which copies the old current name here before
        /// replacing it.
        /// </summary>
        [SerializeField]
		private string m_PreviousSceneName = string.Empty;
        [SerializeField]
        private string m_SceneName = string.Empty;
        [SerializeField]
        private string m_GameStateSceneName = string.Empty;
        [SerializeField]
		private bool m_IsAsync = true;
        /// <summary>
        /// Searched in list order by both `GetSceneData` overloads, so the first entry with a
        /// matching id or name wins; `Sort` reorders it by label.
        /// </summary>
        [SerializeField]
        private List<SceneSetup> m_Sceneries;
        [SerializeField]
        private List<SceneSetup> m_DemoSceneries;
		/// <summary>
		/// Bundle from the most recent load; both load paths unload it with `Unload(true)` before
		/// loading the next scenery, which also destroys objects created from it.
		/// </summary>
		[SerializeField]
		private AssetBundle m_LoadedAssetBundle;
        [SerializeField]
		private int m_SceneId;
		/// <summary>
		/// Filled from the database only when a scene finishes loading while the application is in
		/// flight state; otherwise it keeps its last value.
		/// </summary>
		[SerializeField]
		private int m_GameStateSceneId;
        /// <summary>
        /// Game time after which `Update` next runs its check; `Update` pushes it five seconds
        /// ahead after each check.
        /// </summary>
        [ShowInInspector]
        private float m_NextSceneMessageTime;
        private static  SceneryManager _instance;

		public enum Sceneries
		{
			SC_WORKBENCH,SC_3DTEST
		}

		public int gameStateSceneId
		{
			get { return m_GameStateSceneId; }
		}
		public string gameStateSceneName
		{
			get { return m_GameStateSceneName; }
		}
		public int sceneId
		{
			get { return m_SceneId; }
			set { m_SceneId = value;}
		}
        /// <summary>
        /// The setter shifts names, so setting "A" and then "B" leaves previous "A" and current
        /// "B"; setting the same name twice makes both equal.
        /// </summary>
        public string sceneName
        {
            get { return m_SceneName; }
            set
            {
                m_PreviousSceneName = m_SceneName;
                m_SceneName = value;
            }
        }
        public string previousSceneName
        {
            get { return m_PreviousSceneName; }
        }
        public bool isAsync
        {
            get { return m_IsAsync; }
            set { m_IsAsync = value; }
        }
        public List<SceneSetup> sceneries
        {
            get { return m_Sceneries; }
            set { m_Sceneries = value; }
        }
        public AssetBundle loadedAssetBundle
        {
            get { return m_LoadedAssetBundle; }
            set { m_LoadedAssetBundle = value; }
        }
        public static SceneryManager instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// The object is kept across scene loads so the load coroutine and the event handlers
        /// survive the scene they start in.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(this);
            }
        }
		/// <summary>
		/// Handlers are attached here, not in `Awake`, so a load finishing before `Start` runs does
		/// not reach `LevelWasLoaded`; `OnDestroy` detaches them.
		/// </summary>
		void Start()
		{
            ApplicationManager.sceneUnloaded += SceneWasUnloaded;
            ApplicationManager.sceneLoaded += LevelWasLoaded;
        }
        void OnDestroy()
        {
            ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
            ApplicationManager.sceneLoaded -= LevelWasLoaded;
        }
        /// <summary>
        /// Linear search by id; returns null when no entry matches. A null list would throw on
        /// enumeration.
        /// </summary>
        SceneSetup GetSceneData(int id)
        {
            foreach(SceneSetup sceneSetup in m_Sceneries)
            {
                if (sceneSetup.sceneId == id)
                {
                    return sceneSetup;
                }
            }

            return null;
        }
        /// <summary>
        /// Linear search by exact, case-sensitive scene name; returns null when no entry matches.
        /// </summary>
        SceneSetup GetSceneData(string sceneryName)
        {
            foreach (SceneSetup sceneSetup in m_Sceneries)
            {
                if (sceneSetup.sceneName == sceneryName)
                {
                    return sceneSetup;
                }
            }

            return null;
        }
		/// <summary>
		/// Loads a scenery in one call, without yielding. It unloads the previous bundle, sets the
		/// loading flags, pauses network message dispatch, picks the quality variant and bundle
		/// suffix, then chooses among three routes: no setup entry, a setup without a bundle, or a
		/// setup with a bundle. Each route loads the variant if `ApplicationManager.HasScene`
		/// reports it, and the base name if not. Exceptions are logged by message only, so loading
		/// flags set before the failure stay as they were.
		/// </summary>
		public void LoadSceneryByNameSync(string sceneryName)
		{
			try
            {
                Debug.Log("Loading scene: " + sceneryName);
                // The unload runs before anything else so the old bundle's assets are gone before
                // the new scenery and bundle are loaded.
                if (m_LoadedAssetBundle)
                {
                    m_LoadedAssetBundle.Unload(true);
                    m_LoadedAssetBundle = null;
                }

                ApplicationManager appMgr = ApplicationManager.instance;
                // `isSceneReady` is cleared here and not set back by this method; only
                // `isSceneLoading` is reset at the end.
                appMgr.isSceneLoading = true;
                appMgr.loadingStatusMessage = "Start Loading Scenery";
                appMgr.isSceneReady = false;
                Debug.Log("SceneryManager.LoadSceneryByName start: " + sceneryName);
                // Stops Photon from dispatching incoming messages while the level changes; this
                // method does not turn dispatch back on.
                PhotonNetwork.isMessageQueueRunning = false;
                // If the render quality matches none of the cases, `sceneName` stays empty and
                // `suffix` stays "high".
                string sceneName = string.Empty;
                string suffix = "high";
                // The two low qualities and the two high qualities share a scene variant and a
                // suffix. For scenery "Field": LOW gives "Field_Low" with suffix "low", MEDIUM
                // gives "Field" with suffix "medium", and ULTRA_HIGH gives "Field_High" with
                // suffix "high".
                switch (ApplicationManager.instance.renderQuality)
                {
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:

                        sceneName = sceneryName + "_Low";
                        suffix = "low";
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:

                        sceneName = sceneryName + "_Low";
                        suffix = "low";
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                        sceneName = sceneryName;
                        suffix = "medium";
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                        sceneName = sceneryName + "_High";
                        suffix = "high";
                        break;
                    case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                        sceneName = sceneryName + "_High";
                        suffix = "high";
                        break;
                }

                // The lookup uses the base scenery name, not the quality variant, so one setup
                // entry covers every variant.
                SceneSetup sceneSetup = GetSceneData(sceneryName);
                // With no setup entry, the `else` branch below loads the scene directly without
                // any bundle.
                if (sceneSetup)
                {
                    if (string.IsNullOrEmpty(sceneSetup.assetBundle))
                    {
                        // Outside a multiplayer room the scene loads locally; inside a room
                        // `MultiplayerConnector.LoadLevel` is used instead.
                        if (!MultiplayerConnector.inRoom)
                        {
                            if (ApplicationManager.instance.HasScene(sceneName))
                            {
                                SceneManager.LoadScene(sceneName);
                            }
                            else
                            {
                                SceneManager.LoadScene(sceneryName);
                            }
                        }
                        else
                        {
                            if (ApplicationManager.instance.HasScene(sceneName))
                            {
                                MultiplayerConnector.LoadLevel(sceneName);
                            }
                            else
                            {
                                MultiplayerConnector.LoadLevel(sceneryName);
                            }
                        }
                    }
                    else
                    {
                        // The quality-specific bundle is tried first: setup bundle "field" at
                        // medium quality gives "<streamingAssets>/field.medium".
                        if (!m_LoadedAssetBundle)
                        {
                            m_LoadedAssetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, sceneSetup.assetBundle+"."+suffix));

                            if (m_LoadedAssetBundle == null)
                            {
                                Debug.Log("Failed to load AssetBundle!");
                            }
                        }

                        // The plain bundle name is the fallback and is tried only when the
                        // suffixed file gave no bundle.
                        if (!m_LoadedAssetBundle)
                        {
                            m_LoadedAssetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, sceneSetup.assetBundle));

                            if (m_LoadedAssetBundle == null)
                            {
                                Debug.Log("Failed to load AssetBundle!");
                            }
                        }

                        // The scene load is requested even if both bundle attempts failed; only a
                        // log line records the failure.
                        if (!MultiplayerConnector.inRoom)
                        {
                            if (ApplicationManager.instance.HasScene(sceneName))
                            {
                                SceneManager.LoadScene(sceneName);
                            }
                            else
                            {
                                SceneManager.LoadScene(sceneryName);
                            }
                        }
                        else
                        {
                            if (ApplicationManager.instance.HasScene(sceneName))
                            {
                                MultiplayerConnector.LoadLevel(sceneName);
                            }
                            else
                            {
                                MultiplayerConnector.LoadLevel(sceneryName);
                            }
                        }
                    }
                }
                else
                {
                    if (!MultiplayerConnector.inRoom)
                    {
                        if (ApplicationManager.instance.HasScene(sceneName))
                        {
                            SceneManager.LoadScene(sceneName);
                        }
                        else
                        {
                            SceneManager.LoadScene(sceneryName);
                        }
                    }
                    else
                    {
                        if (ApplicationManager.instance.HasScene(sceneName))
                        {
                            MultiplayerConnector.LoadLevel(sceneName);
                        }
                        else
                        {
                            MultiplayerConnector.LoadLevel(sceneryName);
                        }
                    }
                }

                // Cleared as soon as the load request returns; `SceneManager.LoadScene` finishes
                // the load on the next frame.
                appMgr.isSceneLoading = false;
                Debug.Log("SceneryManager.LoadSceneryByName end: " + sceneryName);
            }
			catch(Exception e)
			{
				Debug.Log(e.Message);
			}
		}
		/// <summary>
		/// Coroutine version of the sync loader. It waits one frame, unloads the previous bundle,
		/// waits for `Resources.UnloadUnusedAssets`, forces garbage collection, then selects the
		/// variant and bundle the same way and issues async load requests. Unlike the sync path, it
		/// checks `File.Exists` before loading a bundle, and it skips the normal route when no
		/// bundle could be loaded.
		/// </summary>
		IEnumerator LoadSceneryByNameAsyncCoroutine(string sceneryName)
		{
	        Debug.Log("Loading scene: " + sceneryName);
	        yield return null;

	        if (m_LoadedAssetBundle)
	        {
		        m_LoadedAssetBundle.Unload(true);
		        m_LoadedAssetBundle = null;
	        }

	        // Completion is polled once per second, so this step takes whole seconds unless the
	        // operation is already done at the first check.
	        AsyncOperation ao = Resources.UnloadUnusedAssets();
			
            while (!ao.isDone)
            {
	            yield return new WaitForSeconds(1);
            }

            // Runs after the unused assets are released, so the collection can reclaim what they
            // referenced before the new scenery allocates.
            GC.Collect();

            ApplicationManager appMgr = ApplicationManager.instance;
            appMgr.isSceneLoading = true;
            // The status message here differs from the sync path's "Start Loading Scenery".
            appMgr.loadingStatusMessage = "Loading Scene";
            appMgr.isSceneReady = false;
	        Debug.Log("SceneryManager.LoadSceneryByName start: " + sceneryName);
			PhotonNetwork.isMessageQueueRunning = false;
	        string sceneName = string.Empty;
	        string suffix = "high";
            switch (ApplicationManager.instance.renderQuality)
            {
	            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
		            sceneName = sceneryName + "_Low";
		            suffix = "low";
		            break;

	            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
		            sceneName = sceneryName + "_Low";
		            suffix = "low";
		            break;

	            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
		            sceneName = sceneryName;
		            suffix = "medium";
		            break;

	            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
		            sceneName = sceneryName + "_High";
		            suffix = "high";
		            break;

	            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
		            sceneName = sceneryName + "_High";
		            suffix = "high";
		            break;
            }

	        // Setup lookup by base name, as in the sync loader; a missing entry takes the
	        // direct-load branch at the end.
	        SceneSetup sceneSetup = GetSceneData(sceneryName);
	        if (sceneSetup)
	        {
		        if (string.IsNullOrEmpty(sceneSetup.assetBundle))
		        {
			        if (!MultiplayerConnector.inRoom)
			        {
				        if (ApplicationManager.instance.HasScene(sceneName))
				        {
					        SceneManager.LoadSceneAsync(sceneName);
				        }
				        else
				        {
					        SceneManager.LoadSceneAsync(sceneryName);
				        }
			        }
			        else
			        {
				        if (ApplicationManager.instance.HasScene(sceneName))
				        {
					        MultiplayerConnector.LoadLevelAsync(sceneName);
				        }
				        else
				        {
					        MultiplayerConnector.LoadLevelAsync(sceneryName);
				        }
			        }
		        }
		        else
		        {
			        if (!m_LoadedAssetBundle)
			        {
				        // Suffixed bundle path first, for example "<streamingAssets>/field.low" at
				        // low quality.
				        string bundlePath = Path.Combine(Application.streamingAssetsPath, sceneSetup.assetBundle + "." + suffix);
				        
				        // A missing file is skipped quietly, leaving the field null so the
				        // unsuffixed fallback below runs.
				        if (File.Exists(bundlePath))
				        {
					        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(bundlePath);
					        // Polled once per second like the asset unload, so each bundle load
					        // adds at least a one-second wait unless it is already done.
					        while (!bundleRequest.isDone)
					        {
						        yield return new WaitForSeconds(1);
					        }
					        
					        m_LoadedAssetBundle = bundleRequest.assetBundle;

					        if (m_LoadedAssetBundle == null)
					        {
						        Debug.Log("Failed to load AssetBundle!");
					        }
				        }
			        }

			        // Fallback to the unsuffixed bundle name, reached only when no suffixed bundle
			        // was loaded.
			        if (!m_LoadedAssetBundle)
			        {
				        string bundlePath = Path.Combine(Application.streamingAssetsPath, sceneSetup.assetBundle);
				        
				        if (File.Exists(bundlePath))
				        {
					        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(bundlePath);
					        while (!bundleRequest.isDone)
					        {
						        yield return new WaitForSeconds(1);
					        }
					        
					        m_LoadedAssetBundle = bundleRequest.assetBundle;

					        if (m_LoadedAssetBundle == null)
					        {
						        Debug.Log("Failed to load AssetBundle!");
					        }
				        }
			        }

			        if (!m_LoadedAssetBundle)
                    {
	                    Debug.Log("Bundle not loaded.");
                    }
                    
                    // The quality-variant logic and the room check apply only when a bundle was
                    // loaded.
                    if (m_LoadedAssetBundle != null)
			        {
				        if (!MultiplayerConnector.inRoom)
				        {
					        if (ApplicationManager.instance.HasScene(sceneName))
					        {
						        SceneManager.LoadSceneAsync(sceneName);
					        }
					        else
					        {
						        SceneManager.LoadSceneAsync(sceneryName);
					        }
				        }
				        else
				        {
					        if (ApplicationManager.instance.HasScene(sceneName))
					        {
						        MultiplayerConnector.LoadLevelAsync(sceneName);
					        }
					        else
					        {
						        MultiplayerConnector.LoadLevelAsync(sceneryName);
					        }
				        }
			        }
			        else
			        {
				        // With no bundle, the base scenery name is loaded locally through
				        // `SceneManager` even while in a multiplayer room, and the quality variant
				        // is ignored.
				        SceneManager.LoadSceneAsync(sceneryName);
			        }
		        }
	        }
	        else
	        {
		        if (!MultiplayerConnector.inRoom)
		        {
			        if (ApplicationManager.instance.HasScene(sceneName))
			        {
				        SceneManager.LoadSceneAsync(sceneName);
			        }
			        else
			        {
				        SceneManager.LoadSceneAsync(sceneryName);
			        }
		        }
		        else
		        {
			        if (ApplicationManager.instance.HasScene(sceneName))
			        {
				        MultiplayerConnector.LoadLevelAsync(sceneName);
			        }
			        else
			        {
				        MultiplayerConnector.LoadLevelAsync(sceneryName);
			        }
		        }
	        }
	        // The async loads are still running when this line logs; `LevelWasLoaded` runs later
	        // through the `sceneLoaded` subscription made in `Start`.
	        Debug.Log("SceneryManager.LoadSceneryByName end: " + sceneryName);
        }
		/// <summary>
		/// Public entry for async loading. It moves the `LoadingManager` into its scene-loading
		/// Start state only when no loading or reloading is in progress, but starts the coroutine
		/// either way. The coroutine runs on this persistent object, so it keeps going after the
		/// old scene is replaced.
		/// </summary>
		public void LoadSceneryByNameAsync(string sceneryName)
		{
            Debug.Log("Loading scene: " + sceneryName);
            LoadingManager loadingManager = LoadingManager.instance;
            if (loadingManager && loadingManager.loadingState == LoadingManager.LoadingState.None && 
                loadingManager.reloadingState == LoadingManager.ReloadingState.None)
            {
                loadingManager.sceneLoadingState = LoadingManager.SceneLoadingState.Start;
            }

            StartCoroutine(LoadSceneryByNameAsyncCoroutine(sceneryName));
        }
        /// <summary>
        /// Returns the filter's shared mesh, or falls back to `MeshFilter.mesh`, which in Unity
        /// creates a per-object copy. Returns null for a null object, a missing filter or no mesh.
        /// </summary>
        public static Mesh GetMesh(GameObject go)
        {
            if (go)
            {
                MeshFilter mf = go.GetComponent<MeshFilter>();
                if (mf)
                {
                    Mesh mesh = mf.sharedMesh;
                    if (!mesh)
                    {
                        mesh = mf.mesh;
                    }
                    if (mesh)
                    {
                        return mesh;
                    }
                }
            }
            return null;
        }
        public void createCollisionFromMeshCollider(MeshCollider meshCollider, Transform transform)
        {
        }
        /// <summary>
        /// Streams a mesh into the plugin as a new collision mesh. It creates a slot, adds every
        /// vertex in mesh order so the indices stay valid, then for each submesh sends the
        /// transform and that submesh's indices tagged with the submesh number, and finally builds
        /// it. When the DLL is disabled, the loops still run but nothing is sent.
        /// </summary>
        public void createCollisionFromMesh(Mesh mesh, Transform transform)
        {
            ApplicationManager app = ApplicationManager.instance;
            PluginManager pluginManager = app.pluginManager;

            bool dllEnabled = false;
            if (app)
            {
                dllEnabled = app.m_EnableDLL;
            }
            int index = 0;
            if (dllEnabled)
            {
                // The returned index identifies this collision mesh in every later plugin call of
                // this method.
                index = pluginManager.CreateCollisionMesh(string.Empty);
            }

            foreach (var v in mesh.vertices)
            {
                WeldetroVec sv = WeldetroVec.zero;
                sv.x = v.x;
                sv.y = v.y;
                sv.z = v.z;
                if (dllEnabled)
                {
                    pluginManager.AddCollisionMeshVertex(index, sv);
                }
            }

            // The same world transform is sent once per submesh: world position, `lossyScale` and
            // the rotation quaternion packed into a `WeldetroVec` with w, x, y and z.
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                WeldetroVec vec3p = WeldetroVec.zero;
                WeldetroVec vec3s = WeldetroVec.zero;
                WeldetroVec quatr = WeldetroVec.zero;
                if (transform)
                {
                    vec3p.x = transform.position.x;
                    vec3p.y = transform.position.y;
                    vec3p.z = transform.position.z;

                    vec3s.x = transform.lossyScale.x;
                    vec3s.y = transform.lossyScale.y;
                    vec3s.z = transform.lossyScale.z;

                    quatr.w = transform.rotation.w;
                    quatr.x = transform.rotation.x;
                    quatr.y = transform.rotation.y;
                    quatr.z = transform.rotation.z;
                }
                else
                {
                    vec3p.x = 0;
                    vec3p.y = 0;
                    vec3p.z = 0;

                    vec3s.x = 1;
                    vec3s.y = 1;
                    vec3s.z = 1;

                    quatr.w = 1;
                    quatr.x = 0;
                    quatr.y = 0;
                    quatr.z = 0;
                }

                if (dllEnabled)
                {
                    pluginManager.SetCollisionMeshTransform(index, i, vec3p, vec3s, quatr);
                }

                var indices = mesh.GetIndices(i);
                foreach (var j in indices)
                {
                    if (dllEnabled)
                    {
                        pluginManager.AddCollisionMeshIndex(index, j, i);
                    }
                }
            }
            if (dllEnabled)
            {
                // Built only after all vertices and every submesh's indices have been added.
                pluginManager.BuildCollisionMesh(index);
            }
        }
        /// <summary>
        /// Registers precomputed collision files for an object and, recursively, its children. A
        /// mesh collider with a resolvable mesh loads
        /// "&lt;prefix&gt;&lt;level&gt;/&lt;object&gt;.collisionmesh", and a terrain collider loads
        /// "&lt;prefix&gt;&lt;level&gt;/&lt;object&gt;.collisionterrain", each followed by its
        /// world transform. An object carrying both is handled twice. Each call has its own try
        /// block, so an exception in one subtree is logged while its siblings continue.
        /// </summary>
        public void createCollisionMesh(GameObject go)
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                PluginManager pluginManager = app.pluginManager;
                
                bool dllEnabled = false;
                bool customerBuild = false;
                if (app)
                {
                    dllEnabled = app.m_EnableDLL;
                    customerBuild = app.isCustomerRelease;
                }

                Transform t = go.transform;
                var mc = go.GetComponent<MeshCollider>();
                if (mc)
                {
                    Mesh m = GetMesh(go);
                    if (m)
                    {
                        string path = Application.dataPath;
                        string levelPath = Application.loadedLevelName;
                        string filePath = levelPath;
                        string fileName = go.name + ".collisionmesh";

                        string colMeshPath = "../../../media/collision/";
                        // This second assignment is the prefix in effect. Level "Field" and object
                        // "Hangar" give "../../media/collision/Field/Hangar.collisionmesh"; in a
                        // customer build the prefix is emptied, giving
                        // "Field/Hangar.collisionmesh".
                        colMeshPath = "../../media/collision/";
                        if (customerBuild)
                        {
                            colMeshPath = string.Empty;
                        }
                        string fileDirectory = path + "/" + colMeshPath + filePath;
                        string fileFullPath = fileDirectory + "/" + fileName;
                        string fileRelativePath = colMeshPath + filePath + "/" + fileName;

                        if (dllEnabled)
                        {
                            // Only the relative path is passed, so the plugin resolves it against
                            // its own base location.
                            int index = pluginManager.LoadCollisionMeshFromFile(fileRelativePath);

                            WeldetroVec vec3p = WeldetroVec.zero;
                            WeldetroVec vec3s = WeldetroVec.zero;
                            WeldetroVec quatr = WeldetroVec.zero;
                            if (t)
                            {
                                vec3p.x = t.position.x;
                                vec3p.y = t.position.y;
                                vec3p.z = t.position.z;

                                vec3s.x = t.lossyScale.x;
                                vec3s.y = t.lossyScale.y;
                                vec3s.z = t.lossyScale.z;

                                quatr.w = t.rotation.w;
                                quatr.x = t.rotation.x;
                                quatr.y = t.rotation.y;
                                quatr.z = t.rotation.z;
                            }
                            else
                            {
                                vec3p.x = 0;
                                vec3p.y = 0;
                                vec3p.z = 0;

                                vec3s.x = 1;
                                vec3s.y = 1;
                                vec3s.z = 1;

                                quatr.w = 1;
                                quatr.x = 0;
                                quatr.y = 0;
                                quatr.z = 0;
                            }

                            // The transform is set once for the whole loaded mesh, not per submesh
                            // as in `createCollisionFromMesh`.
                            pluginManager.SetCollisionTransform(index, vec3p, vec3s, quatr);
                            for (int i = 0; i < m.subMeshCount; i++)
                            {

                            }

                            pluginManager.BuildCollisionMesh(index);
                        }
                    }
                }

                {
                    // Checked independently of the mesh collider block above, using the same path
                    // rule with the ".collisionterrain" extension.
                    var tc = go.GetComponent<TerrainCollider>();
                    if (tc)
                    {
                        string path = Application.dataPath;
                        string levelPath = Application.loadedLevelName;
                        string filePath = levelPath;
                        string fileName = go.name + ".collisionterrain";
                        string colMeshPath = "../../../media/collision/";
                        colMeshPath = "../../media/collision/";
                        if (customerBuild)
                        {
                            colMeshPath = string.Empty;
                        }
                        string fileDirectory = path + "/" + colMeshPath + filePath;
                        string fileFullPath = fileDirectory + "/" + fileName;
                        string fileRelativePath = colMeshPath + filePath + "/" + fileName;

                        if (dllEnabled)
                        {
                            int index = pluginManager.LoadCollisionTerrainFromFile(fileRelativePath);

                            WeldetroVec vec3p = WeldetroVec.zero;
                            WeldetroVec vec3s = WeldetroVec.zero;
                            WeldetroVec quatr = WeldetroVec.zero;
                            if (t)
                            {
                                vec3p.x = t.position.x;
                                vec3p.y = t.position.y;
                                vec3p.z = t.position.z;

                                vec3s.x = t.lossyScale.x;
                                vec3s.y = t.lossyScale.y;
                                vec3s.z = t.lossyScale.z;

                                quatr.w = t.rotation.w;
                                quatr.x = t.rotation.x;
                                quatr.y = t.rotation.y;
                                quatr.z = t.rotation.z;
                            }
                            else
                            {
                                vec3p.x = 0;
                                vec3p.y = 0;
                                vec3p.z = 0;

                                vec3s.x = 1;
                                vec3s.y = 1;
                                vec3s.z = 1;

                                quatr.w = 1;
                                quatr.x = 0;
                                quatr.y = 0;
                                quatr.z = 0;
                            }

                            // Terrain uses its own transform and build calls on the index returned
                            // by `LoadCollisionTerrainFromFile`.
                            pluginManager.SetCollisionTerrainTransform(index, vec3p, vec3s, quatr);
                            pluginManager.BuildTerrainCollisionMesh(index);
                        }
                    }
                }
                {
                    // Recurses into each child that `Util.GetChildren` returns, so a whole
                    // hierarchy is covered from its root.
                    var chs = Util.GetChildren(go);
                    foreach (GameObject child in chs)
                    {
                        createCollisionMesh(child);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
		public void SceneWasUnloaded(Scene scene)
		{
		}

		/// <summary>
		/// Handler for `ApplicationManager.sceneLoaded`. It records the scene name, which also
		/// shifts the previous name, sets the status message, and shows the exploder only for
		/// non-workbench 3D sceneries. In flight state it copies the current scene id and name from
		/// the database, then resets render queues. Errors are logged by message and end the
		/// handler early.
		/// </summary>
		public void LevelWasLoaded(Scene scene,LoadSceneMode loadSceneMode)
		{
			try	
			{
                sceneName = scene.name;

                ApplicationManager app = ApplicationManager.instance;
                if (app)
                {
                    app.loadingStatusMessage = "Scenery Loading Complete";
                    // `Contains` is case-sensitive, so "workbench" in lower case would count as a
                    // non-workbench scene.
                    if (!scene.name.Contains("Workbench"))
                    {
                        if (app.currentScenery.is3d)
                        {
                            m_ExploderObject.gameObject.SetActive(true);
                        }
                        else
                        {
                            m_ExploderObject.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        m_ExploderObject.gameObject.SetActive(false);
                    }
                }

                // `app` is dereferenced here outside the null check above, so a missing
                // `ApplicationManager` goes to the catch block.
                if (app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    DatabaseManager databaseManager = DatabaseManager.instance;
                    if (databaseManager)
                    {
                        m_GameStateSceneId = databaseManager.GetCurrentSceneId();
                        m_GameStateSceneName = databaseManager.GetCurrentSceneName();
                    }
                }

                // Runs after every load so the materials of the new scene get their queues
                // adjusted.
                SetRenderQueues();
			}
			catch(Exception e)
			{
				Debug.Log(e.Message);
			}
		}

        /// <summary>
        /// Builds a serializable snapshot of the active terrain's trees. For each prototype it
        /// records the prefab's components, colliders with world bounds and the prefab name; for
        /// each instance it records position, colors, scales, rotation and prototype index. It
        /// returns an empty `terrain_data` when there is no active terrain.
        /// </summary>
        public static terrain_data getTerrainData()
        {
            terrain_data tData = new terrain_data();

            Terrain terr = Terrain.activeTerrain;
            if (terr)
            {
                //trees
                for (int i = 0; i < terr.terrainData.treePrototypes.Length; i++)
                {
                    TreePrototype tp = Terrain.activeTerrain.terrainData.treePrototypes[i];

                    tree_prototype_data tpd = new tree_prototype_data();

                    GameObject prefabGo = tp.prefab;
                    // Every component is recorded, but `type` is set only for an exact `LODGroup`
                    // or `Rigidbody`, because `GetType() ==` does not match subclasses.
                    // `Component.name` is the owning GameObject's name, so all entries of one
                    // prefab share a name.
                    Component[] components = prefabGo.GetComponents<Component>();
                    for (int j = 0; j < components.Length; j++)
                    {
                        Component componentGo = components[j];

                        gameobject_component_data gcd = new gameobject_component_data();
                        gcd.name = componentGo.name;

                        if (componentGo.GetType() == typeof(LODGroup))
                        {
                            gcd.type = "lodgroup";

                            LODGroup lodGroup = (LODGroup)componentGo;

                            var lods = lodGroup.GetLODs();

                            foreach (LOD lod in lods)
                            {
                                for (int k = 0; k < lod.renderers.Length; k++)
                                {
                                    Renderer r = lod.renderers[k];

                                    Component[] rcs = r.GetComponents<Component>();
                                    for (int l = 0; l < rcs.Length; l++)
                                    {
                                        Component rc = rcs[l];
                                    }
                                }

                            }

                        }
                        else if (componentGo.GetType() == typeof(Rigidbody))
                        {
                            gcd.type = "rigidbody";
                        }

                        tpd.prefabData.components.Add(gcd);
                    }

                    // `GetComponents<Collider>` also returns box and mesh colliders, so each of
                    // those appears twice: once as "collider" and again under its specific type
                    // below.
                    Collider[] colliders = prefabGo.GetComponents<Collider>();
                    for (int k = 0; k < colliders.Length; k++)
                    {
                        Collider col = colliders[k];

                        collider_data cd = new collider_data();
                        cd.type = "collider";

                        // `Collider.bounds` is a world-space axis-aligned box; only x, y and z are
                        // given to the `vec4` constructor.
                        cd.minExtents = new vec4(col.bounds.min.x, col.bounds.min.y, col.bounds.min.z);
                        cd.maxExtents = new vec4(col.bounds.max.x, col.bounds.max.y, col.bounds.max.z);

                        tpd.prefabData.colliders.Add(cd);
                    }

                    BoxCollider[] boxColliders = prefabGo.GetComponents<BoxCollider>();
                    for (int k = 0; k < boxColliders.Length; k++)
                    {
                        BoxCollider col = boxColliders[k];

                        collider_data cd = new collider_data();
                        cd.type = "boxCollider";

                        cd.minExtents = new vec4(col.bounds.min.x, col.bounds.min.y, col.bounds.min.z);
                        cd.maxExtents = new vec4(col.bounds.max.x, col.bounds.max.y, col.bounds.max.z);

                        // Unlike `bounds`, `size` is the box collider's local size before any
                        // scaling.
                        cd.size = new vec4(col.size.x, col.size.y, col.size.z);

                        tpd.prefabData.colliders.Add(cd);
                    }

                    MeshCollider[] meshColliders = prefabGo.GetComponents<MeshCollider>();
                    for (int k = 0; k < meshColliders.Length; k++)
                    {
                        MeshCollider col = meshColliders[k];

                        collider_data cd = new collider_data();
                        cd.type = "meshCollider";

                        cd.minExtents = new vec4(col.bounds.min.x, col.bounds.min.y, col.bounds.min.z);
                        cd.maxExtents = new vec4(col.bounds.max.x, col.bounds.max.y, col.bounds.max.z);

                        // Each shared mesh is also written as "<meshName>.collisionmesh" into the
                        // collision folder, so two meshes with the same name write to the same
                        // file.
                        if (col.sharedMesh)
                        {
                            cd.meshName = col.sharedMesh.name;
                            string colPath = createOrRetrieveCollisionFolder() + "/" + col.sharedMesh.name + ".collisionmesh";
                            CollisionUtil.WriteMeshFile(colPath, col.sharedMesh);
                        }

                        tpd.prefabData.colliders.Add(cd);
                    }

                    tpd.prefabData.name = tp.prefab.name;

                    tData.treePrototypeData.Add(tpd);
                }

                //tree instances
                for( int i = 0; i < Terrain.activeTerrain.terrainData.treeInstances.Length; i++ )
                {
                    TreeInstance ti = Terrain.activeTerrain.terrainData.treeInstances[i];
                    tree_instance_data tid = new tree_instance_data();

                    tid.position = new vec4(ti.position.x, ti.position.y, ti.position.z);
                    tid.color = new vec4(ti.color.r, ti.color.g, ti.color.b, ti.color.a);
                    tid.lightmapColor = new vec4(ti.lightmapColor.r, ti.lightmapColor.g, ti.lightmapColor.b, ti.lightmapColor.a);
                    tid.heightScale = ti.heightScale;
                    tid.rotation = ti.rotation;
                    tid.widthScale = ti.widthScale;
                    tid.prototypeIndex = ti.prototypeIndex;
                    tData.treeInstanceData.Add(tid);
                }
            }
            return tData;
        }
        /// <summary>
        /// Exports the snapshot as "&lt;terrain&gt;.terraindatabin" and
        /// "&lt;terrain&gt;.terraindatajson" in the collision folder. The folder is created even
        /// when there is no terrain, but files are written only when one exists.
        /// `CreateSceneCollision` later reads the JSON file back by the same name.
        /// </summary>
        public static void WriteTerrainData()
        {
            terrain_data tData = getTerrainData();
            string path = createOrRetrieveCollisionFolder();
            Terrain terr = Terrain.activeTerrain;
            if (terr)
            {
                string name = terr.name;
                WriteTerrainDataAsBinary(path + "/" + name + ".terraindatabin", tData);
                WriteTerrainDataAsText(path + "/" + name + ".terraindatajson", ref tData);
            }
        }
        /// <summary>
        /// Rebuilds plugin collision for the whole scene: it clears the existing meshes when the
        /// DLL is enabled, runs `createCollisionMesh` on every GameObject found, then asks the
        /// plugin to load the active terrain's exported JSON from the collision folder.
        /// </summary>
        private void CreateSceneCollision()
        {
            Debug.Log("CreateSceneCollision start ");
            ApplicationManager app = ApplicationManager.instance;
            PluginManager pluginManager = app.pluginManager;

            bool dllEnabled = false;
            if (app)
            {
                dllEnabled = app.m_EnableDLL;
            }
            if (dllEnabled)
            {
                pluginManager.ClearCollisionMeshes();
            }


            Debug.Log("CreateSceneCollision createCollisionMesh");
            // `FindObjectsOfType` returns only active objects, so collision for inactive objects
            // is not registered here.
            UnityEngine.Object []arr = FindObjectsOfType(typeof(GameObject));
            GameObject[] goarr = arr as GameObject[];
            foreach (GameObject go in goarr)
            {
                if (go)
                {
                    createCollisionMesh(go);
                }
            }

            Debug.Log("CreateSceneCollision loadTerrainData");

            {
                // The path must match what `WriteTerrainData` produced for the same terrain name,
                // or the plugin receives a file path that does not exist.
                string path = createOrRetrieveCollisionFolder();
                
                Terrain terr = Terrain.activeTerrain;
                if (terr)
                {
                    string name = terr.name;
                    pluginManager.LoadTerrainData(path + "/" + name + ".terraindatajson");
                }
            }
            Debug.Log("CreateSceneCollision end");
        }
        /// <summary>
        /// Public entry that wraps `CreateSceneCollision` so any exception is logged by message
        /// instead of propagating.
        /// </summary>
        public void createCollision()
        {
            try	
			{
				CreateSceneCollision();
			}
			catch(Exception e)
			{
				Debug.Log(e.Message);
			}
        }

        /// <summary>
        /// Returns `Application.dataPath` + "/../media/collision/" plus a scene part taken from
        /// `scenePath` with ".unity" removed. `Directory.CreateDirectory` creates every missing
        /// level and does nothing when the folder exists, so calling this repeatedly is harmless.
        /// </summary>
        public static string createOrRetrieveCollisionFolder()
        {
            string path = Application.dataPath;
            string scenePath = String.Empty;

            string extension = ".unity";
            string justTheFile = scenePath.Replace(extension, "");

            string colMeshPath = "/../media/collision/";
            string path1 = path + colMeshPath + justTheFile;
            Directory.CreateDirectory(path1);

            return path1;
        }
        public static void WriteTerrainDataAsBinary(string filePath, terrain_data terrainData)
        {
            try
            {
                string json = JsonUtility.ToJson(terrainData);

                FileStream f;
                // `FileMode.Create` truncates any existing file of that name.
                f = new FileStream(filePath, FileMode.Create);
                BinaryWriter b = new BinaryWriter(f);
                f.Flush();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Serialises with pretty printing and overwrites the file at `filePath`. `ref` passes the
        /// struct by reference; the method does not modify it.
        /// </summary>
        public static void WriteTerrainDataAsText(string filePath,ref terrain_data terrainData)
        {
            try
            {
                string json = JsonUtility.ToJson(terrainData, true);
                StreamWriter sw = new StreamWriter(filePath);
                sw.Write(json);
                sw.Flush();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
        /// <summary>
        /// Throttled to one check every five seconds. In workbench state, more than five seconds
        /// after a load, and in the scene "Heliween_Workbench", it shows a notice for eight seconds
        /// if the stored setting is 1 (the default when unset), then stores 0 so the notice appears
        /// once.
        /// </summary>
        private void Update()
        {
            if (m_NextSceneMessageTime < Time.time)
            {
                ApplicationManager app = ApplicationManager.instance;
                if (app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH &&
                    Time.timeSinceLevelLoad > 5f && sceneName == "Heliween_Workbench")
                {
                    DatabaseManager databaseManager = DatabaseManager.instance;
                    int showHeliweenWBMessage = databaseManager.GetSettingAsInt("show_heliween_wb_message", 1);
                    if (showHeliweenWBMessage == 1)
                    {
                        string heliWeenMessage = "Happy Heliween! Enjoy the spooky workbench. If you've been spooked enough, feel free to change back in graphics settings.";
                        UIManager.instance.ShowInformation(heliWeenMessage, 8f);
                        databaseManager.SetSettingAsInt("show_heliween_wb_message", 0f);
                    }
                }

                // Set after every check, whether or not the notice was shown, so the conditions
                // are re-tested every five seconds.
                m_NextSceneMessageTime = Time.time + 5f;
            }
        }
		/// <summary>
		/// Rebuilds the cone layout. It reads `cone_layout` from `sim_states` (the last row wins if
		/// several match) and destroys every `ConeGroup`. It then rotates a forward offset of
		/// (0,0,8) by the `ModelStart` rotation and instantiates the matching prefab under
		/// `m_Cones`. An unrecognised or empty value leaves no cones. Any exception is logged with
		/// its stack trace.
		/// </summary>
		public void HandleSceneryReset(string eventName, PluginEvent eventData)
		{
			try
			{
                //get current scene to determine poistion of cones, not arrow position, 
                //but persistent state of all cones on scenery
                string type = string.Empty;

                DatabaseManager databaseManager = DatabaseManager.instance;

                string sqlQuery = "select value from sim_states where param = 'cone_layout'";
                weldetro.json.query query = databaseManager.ExecuteQuery(sqlQuery);
                foreach (weldetro.json.rows row in query.rows)
                {
                    type = Util.GetFieldValue(row, "value");
                }


                //destroy cones
                ConeGroup[] cones = FindObjectsOfType<ConeGroup>();
                foreach (ConeGroup cone in cones)
                {
                    // `Destroy` takes effect at the end of the frame, so the old groups still
                    // exist while the new one is placed.
                    Destroy(cone.gameObject);
                }

                //place cones

                ConeGroup instance = null;
                Vector3 placementOffset = new Vector3(0, 0, 8);
                ModelStart modelStart = FindObjectOfType<ModelStart>();
                if (modelStart)
                {
                    Quaternion rotation = modelStart.transform.rotation;
                    // Only the rotation is applied: a `ModelStart` turned 90 degrees about y gives
                    // (8,0,0). Its position is not added, so `m_Cones` sits at that offset from
                    // the world origin.
                    placementOffset = rotation * placementOffset;
                }
                m_Cones.transform.position = placementOffset;
                if (type == "m" || type == "M" || type == "%M%")
                {
                    // `worldPositionStays` is false, so the prefab's local placement is kept
                    // relative to `m_Cones`.
                    instance = Instantiate(m_ConeGroupM, m_Cones.transform, false);
                }
                else if (type == "t" || type == "T" || type == "%T%")
                {
                    instance = Instantiate(m_ConeGroupT, m_Cones.transform, false);
                }
                else if (type == "s" || type == "S" || type == "%S%")
                {
                    instance = Instantiate(m_ConeGroupSquare, m_Cones.transform, false);
                }

                if (instance != null)
                {
                    Scenery scenery = FindObjectOfType<Scenery>();
                    if (scenery && !scenery.is3d)
                    {
                        // Floor placement applies only to non-3D sceneries; 3D ones keep the
                        // prefab's own heights.
                        instance.PlaceOnFloor();
                    }
                }
            }
			catch(Exception e)
			{
                Debug.LogException(e);
            }
		}

        /// <summary>
        /// Shown as an inspector button; sorts `m_Sceneries` by `label` with `string.CompareTo`,
        /// which throws if a label is null on the left side of a comparison.
        /// </summary>
        [Button]
        public void Sort()
        {
            m_Sceneries.Sort(delegate (SceneSetup a, SceneSetup b)
            {
                return a.label.CompareTo(b.label);
            });
        }

        [Button]
        public void UpdatedSceneSetups()
        {
        }
        /// <summary>
        /// For renderers in the active scene's hierarchies (active children only, the default of
        /// `GetComponentsInChildren`), it sets queue 1000 on materials whose shader name contains
        /// "standard" and leaves any shader containing "glass" alone. The check is case-insensitive
        /// and glass is tested first, so "Standard" gets 1000 and "Custom/Standard Glass" is
        /// untouched.
        /// </summary>
        [Button]
        public void SetRenderQueues()
        {
            try
            {
                List<GameObject> arr = new List<GameObject>();
                SceneManager.GetActiveScene().GetRootGameObjects(arr);
                for( int i = 0; i < arr.Count; i++)
                {
                    GameObject go = arr[i];

                    Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
                    foreach (Renderer renderer in renderers)
                    {
                        // `sharedMaterials` are the material assets themselves, so the new queue
                        // affects every renderer that uses them, not only this one.
                        Material[] mats = renderer.sharedMaterials;
                        foreach (Material m in mats)
                        {
                            if (m && m.shader)
                            {
                                if (m.shader.name.ToLower().Contains("glass"))
                                {
                                    // do nothing
                                }
                                else if (m.shader.name.ToLower().Contains("standard"))
                                {
                                    m.renderQueue = 1000;
                                }
                            }
                        }
                    }

                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
