/*
 * Drives the loading of asset bundles, scenes and model avatars through four state machines, and
 * Update advances each of them one step per frame. Entry points such as the Select... methods and
 * both Reload overloads store the selection and then set a state to Start, which zeroes that
 * machine's timer. Later steps wait on those timers, on ApplicationManager flags and on plugin
 * events sent through SendPluginEvent. Model bundles load asynchronously and reach
 * modelAssetBundles through a completed callback. Other bundles load synchronously from the
 * streaming assets folder, reusing any loaded bundle of the same name. Models created here are
 * tracked in m_Models so that model bundles no tracked model refers to can be released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using weldetro;
using Sirenix.OdinInspector;

namespace weldetro
{
    /// <summary>
    /// Used as a single instance. Awake assigns _instance and keeps the object across scene loads,
    /// and the instance getter falls back to a scene search whenever _instance is null.
    /// </summary>
    public class LoadingManager : MonoBehaviour
    {
        /// <summary>
        /// Steps of the full load run by UpdateLoadState, in this order at run time: Start,
        /// BundleLoad, TriggerLoad, ModelLoading, SceneReady, MultiplayerConnect, RaceMode,
        /// ModelPrepare, UiReady, Finish, then back to None. UpdateLoadState has no case for
        /// BundleLoaded or TriggerModelLoad, so those values fall to the default branch and cause
        /// no transition.
        /// </summary>
        public enum LoadingState
        {
            None,
            Start,
            BundleLoad,
            BundleLoaded,
            TriggerLoad,
            TriggerModelLoad,
            ModelLoading,
            SceneReady,
            MultiplayerConnect,
            RaceMode,
            ModelPrepare,
            UiReady,
            Finish
        }

        /// <summary>
        /// Steps run by UpdateSceneLoadState: Start, ModelPrepare, ModelReset, UiReady, Finish,
        /// then None. Nothing in this class sets Start; the machine begins when some caller assigns
        /// it through sceneLoadingState. SceneReady has no case and falls to the default branch.
        /// </summary>
        public enum SceneLoadingState
        {
            None,
            Start,
            ModelPrepare,
            ModelReset,
            SceneReady,
            UiReady,
            Finish
        }

        /// <summary>
        /// Steps run by UpdateModelLoadState: Start, BundleLoad, TriggerLoad, ModelLoading,
        /// ModelPrepare, UiReady, Finish, then None. The Select... methods set Start, and
        /// ModelReady can jump straight to ModelPrepare. BundleLoaded has no case in the switch.
        /// </summary>
        public enum ModelLoadingState
        {
            None,
            Start,
            BundleLoad,
            BundleLoaded,
            TriggerLoad,
            ModelLoading,
            ModelPrepare,
            UiReady,
            Finish
        }

        /// <summary>
        /// Steps run by UpdateReloadState. The run order differs from the declaration order: Start,
        /// BundleLoad, SceneLoad, SceneLoading, SceneReady, TriggerLoad, ModelLoading,
        /// ModelPrepare, UiReady, Finish, then None. BundleLoaded has no case, and the Reload
        /// overloads are the only methods here that set Start.
        /// </summary>
        public enum ReloadingState
        {
            None,
            Start,
            BundleLoad,
            SceneLoad,
            SceneLoading,
            SceneReady,
            BundleLoaded,
            TriggerLoad,
            ModelLoading,
            ModelPrepare,
            UiReady,
            Finish
        }


        /// <summary>
        /// loadStarted fires once, on the frame LoadingState.Start is processed, because that step
        /// leaves Start at once. loadEnded fires at its Finish. sceneLoadStarted fires on every
        /// frame spent in SceneLoadingState.Start until that step's waits pass, not just once.
        /// modelLoadStarted comes from TriggerModelLoadStart. modelLoadEnded is raised at Finish by
        /// both the model-load and the reload machines.
        /// </summary>
        public static event UnityEngine.Events.UnityAction loadStarted;
        public static event UnityEngine.Events.UnityAction loadEnded;
        public static event UnityEngine.Events.UnityAction sceneLoadStarted;
        public static event UnityEngine.Events.UnityAction sceneLoadEnded;
        public static event UnityEngine.Events.UnityAction modelLoadStarted;
        public static event UnityEngine.Events.UnityAction modelLoadEnded;

        /// <summary>
        /// Assigned in Awake. The instance getter fills it lazily with FindObjectOfType, so
        /// instance returns null while no active LoadingManager exists.
        /// </summary>
        private static LoadingManager _instance;

        public static LoadingManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<LoadingManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Last scene reported through ApplicationManager.sceneLoaded. The SceneReady step of
        /// UpdateLoadState forwards it together with loadSceneMode.
        /// </summary>
        [SerializeField]
        public Scene scene;

        /// <summary>
        /// Non-null only while ModelLoadingState.Start waits for Resources.UnloadUnusedAssets to
        /// finish. It is set back to null before the machine moves on, so the next model load
        /// starts a fresh unload operation.
        /// </summary>
        [SerializeField]
        AsyncOperation m_UnloadUnusedAssetsOperation;

        /// <summary>
        /// Latest asynchronous model bundle request. Each BundleLoad step and LoadNetworkModel
        /// replace it, the TriggerLoad steps poll its isDone, and LoadAssetBundle reads it first.
        /// Nothing here sets it back to null, so after a load it still holds the finished request,
        /// whose isDone stays true.
        /// </summary>
        [SerializeField]
        AssetBundleCreateRequest m_ModelAssetBundleCreateRequest;

        [SerializeField]
        AssetBundleCreateRequest m_SceneAssetBundleCreateRequest;

        public AssetBundle thumbsComponentsAssetBundle
        {
            get
            {
                return m_ThumbsComponentsAssetBundle;
            }
            set
            {
                m_ThumbsComponentsAssetBundle = value;
            }
        }

        public AssetBundle thumbsModelsAssetBundle
        {
            get
            {
                return m_ThumbsModelsAssetBundle;
            }
            set
            {
                m_ThumbsModelsAssetBundle = value;
            }
        }

        public AssetBundle thumbsWallpapersAssetBundle
        {
            get
            {
                return m_ThumbsWallpapersAssetBundle;
            }
            set
            {
                m_ThumbsWallpapersAssetBundle = value;
            }
        }

        /// <summary>
        /// Model id that the model-load and reload machines use to build the bundle path and the
        /// plugin event arguments. Set it through the Select... or Reload methods, which store it
        /// before the machine leaves None.
        /// </summary>
        public int selectedModelId
        {
            get
            {
                return m_SelectedModelId;
            }
            set
            {
                m_SelectedModelId = value;
            }
        }

        /// <summary>
        /// Stored by both Reload overloads. The reload sequence itself chooses the scenery by
        /// selectedSceneName, not by this id.
        /// </summary>
        public int selectedSceneId
        {
            get
            {
                return m_SelectedSceneId;
            }
            set
            {
                m_SelectedSceneId = value;
            }
        }

        /// <summary>
        /// Sent as arg2 of the addModelFromRefDB and addModel plugin events for reference models.
        /// The user-model and reload entry points set it to an empty string.
        /// </summary>
        public string selectedModelName
        {
            get
            {
                return m_SelectedModelName;
            }
            set
            {
                m_SelectedModelName = value;
            }
        }

        /// <summary>
        /// Passed to SceneryManager.LoadSceneryByNameAsync by the SceneLoad step of the reload
        /// machine whenever the application is not on the workbench.
        /// </summary>
        public string selectedSceneName
        {
            get
            {
                return m_SelectedSceneName;
            }
            set
            {
                m_SelectedSceneName = value;
            }
        }

        /// <summary>
        /// Load mode of the last loaded scene. SceneLoaded updates it together with scene, so the
        /// two always describe the same event.
        /// </summary>
        [SerializeField]
        public LoadSceneMode loadSceneMode;

        /// <summary>
        /// Loaded in Start and kept until UnloadShadersBundle releases it with Unload(true), which
        /// also unloads every asset loaded from it.
        /// </summary>
        [SerializeField]
        AssetBundle m_ShadersBundle;

        [SerializeField]
        AssetBundle m_WallpapersBundle;

        [SerializeField]
        AssetBundle m_WorkbenchBundle;

        [SerializeField]
        AssetBundle m_ThumbsSceneryAssetBundle;

        /// <summary>
        /// Time.time stamp of the latest LoadComponentBundle call, written whether or not the
        /// bundle was cached. timeSinceComponentLoad measures from this stamp.
        /// </summary>
        [SerializeField]
        float m_ComponentLoadTime;

        /// <summary>
        /// Seconds since loadingState last became Start: the setter zeroes it and Update adds
        /// Time.deltaTime on every frame. Later steps never reset it, so a check such as
        /// m_StateTime &gt; 1.0f in UiReady counts from Start, not from entering UiReady.
        /// </summary>
        [SerializeField]
        float m_StateTime;

        /// <summary>
        /// Same scheme for sceneLoadingState: it is zeroed only on Start. Once the Start step's
        /// wait of more than 3 s has passed, the 1.0f checks in ModelPrepare, ModelReset and
        /// UiReady are already met.
        /// </summary>
        [SerializeField]
        float m_SceneStateTime;

        /// <summary>
        /// Same scheme for modelLoadingState. The ModelLoading step waits until this exceeds 10 s
        /// counted from Start, and that count includes the frames spent unloading assets and
        /// reading the bundle.
        /// </summary>
        [SerializeField]
        float m_ModelStateTime;

        /// <summary>
        /// Same scheme for reloadingState. The SceneLoading wait of 3 s and the ModelLoading wait
        /// of 10 s both count from Start, so time spent loading the scene counts toward the model
        /// wait.
        /// </summary>
        [SerializeField]
        float m_ReloadingStateTime;

        [SerializeField]
        bool m_IsInitialLoad;

        /// <summary>
        /// Set to true by ModelReady together with the jump to a ModelPrepare step. Nothing in this
        /// class sets it back to false.
        /// </summary>
        [SerializeField]
        bool m_IsModelReady;

        /// <summary>
        /// Backing fields of the four machines. Write them through the properties so that entering
        /// Start resets the matching timer; a direct write would leave the timer running.
        /// </summary>
        [SerializeField]
        LoadingState m_LoadingState;

        [SerializeField]
        SceneLoadingState m_SceneLoadingState;

        [SerializeField]
        ModelLoadingState m_ModelLoadingState;

        [SerializeField]
        ReloadingState m_ReloadingState;

        [SerializeField]
        int m_SelectedModelId;

        [SerializeField]
        int m_SelectedSceneId;

        [SerializeField]
        string m_SelectedModelName = string.Empty;

        [SerializeField]
        string m_SelectedSceneName = string.Empty;

        /// <summary>
        /// Only the Reload overloads set this, and only the TriggerLoad step of the reload machine
        /// reads it. The model-load machine branches on selectedUserModel instead, and
        /// SelectReferenceModel... leaves this flag untouched.
        /// </summary>
        [SerializeField]
        bool m_SelectedReferenceModel;

        [SerializeField]
        bool m_SelectedUserModel;

        /// <summary>
        /// In the TriggerLoad steps, true chooses the workshop and workbench route and false
        /// chooses the current-scene route. Reload derives it from whether the application is on
        /// the workbench when the reload is requested.
        /// </summary>
        [SerializeField]
        bool m_SelectedWorkbench;

        public bool selectedUserModel
        {
            get
            {
                return m_SelectedUserModel;
            }
            set
            {
                m_SelectedUserModel = value;
            }
        }

        public bool selectedReferenceModel
        {
            get
            {
                return m_SelectedReferenceModel;
            }
            set
            {
                m_SelectedReferenceModel = value;
            }
        }

        public bool selectedWorkbench
        {
            get
            {
                return m_SelectedWorkbench;
            }
            set
            {
                m_SelectedWorkbench = value;
            }
        }

        public bool isInitialLoad
        {
            get
            {
                return m_IsInitialLoad;
            }
            set
            {
                m_IsInitialLoad = value;
            }
        }

        public bool isModelReady
        {
            get
            {
                return m_IsModelReady;
            }
            set
            {
                m_IsModelReady = value;
            }
        }

        [SerializeField]
        AssetBundle m_ThumbsComponentsAssetBundle;

        [SerializeField]
        AssetBundle m_ThumbsModelsAssetBundle;

        [SerializeField]
        AssetBundle m_ThumbsWallpapersAssetBundle;

        /// <summary>
        /// Model bundles this manager treats as loaded. Entries come from OnModelAssetBundleLoaded
        /// and from CreateModelAvatar; the latter skips duplicates, the callback does not. The
        /// unload methods remove the bundles they release.
        /// </summary>
        [SerializeField]
        List<AssetBundle> m_ModelAssetBundles = new List<AssetBundle>();

        /// <summary>
        /// Models created by CreateModelAvatar or CreateModelNetworkAvatar, plus any passed to
        /// AddModel. UnloadUnusedModelBundles keeps a model bundle only when one of these models'
        /// reference resources matches its name.
        /// </summary>
        [SerializeField]
        List<Model> m_Models = new List<Model>();

        /// <summary>
        /// Component bundles keyed by the type string used to load them. Keys are case-sensitive,
        /// so LoadAllComponentBundles, which uses names such as "Blades", and
        /// LoadComponentBundle("blades") store their entries under different keys.
        /// </summary>
        [SerializeField]
        Dictionary<string, AssetBundle> m_ComponentAssetBundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// Adds without a duplicate check. A model added twice stays listed until RemoveModel is
        /// called twice, because List.Remove drops only the first match.
        /// </summary>
        public void AddModel(Model model)
        {
            m_Models.Add(model);
        }

        public void RemoveModel(Model model)
        {
            m_Models.Remove(model);
        }

        /// <summary>
        /// Completed callback attached in every BundleLoad step. The cast assumes the operation is
        /// an AssetBundleCreateRequest. When the file cannot be read, req.assetBundle is null and
        /// that null is still added; the unload loops skip null entries.
        /// </summary>
        void OnModelAssetBundleLoaded(AsyncOperation op)
        {
            AssetBundleCreateRequest req = op as AssetBundleCreateRequest;
            modelAssetBundles.Add(req.assetBundle);
        }

        public AssetBundleCreateRequest modelAssetBundleCreateRequest
        {
            get
            {
                return m_ModelAssetBundleCreateRequest;
            }
            set
            {
                m_ModelAssetBundleCreateRequest = value;
            }
        }

        public AssetBundleCreateRequest sceneAssetBundleCreateRequest
        {
            get
            {
                return m_SceneAssetBundleCreateRequest;
            }
            set
            {
                m_SceneAssetBundleCreateRequest = value;
            }
        }

        /// <summary>
        /// Assigning the current value does nothing. Setting Start while already in Start therefore
        /// leaves m_StateTime running; only a real change to Start zeroes it.
        /// </summary>
        public LoadingState loadingState
        {
            get
            {
                return m_LoadingState;
            }
            set
            {
                if (m_LoadingState != value)
                {
                    m_LoadingState = value;
                    switch (m_LoadingState)
                    {
                        case LoadingState.Start:
                            m_StateTime = 0.0f;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same change-only setter as loadingState; it zeroes m_SceneStateTime when the state
        /// changes to Start.
        /// </summary>
        public SceneLoadingState sceneLoadingState
        {
            get
            {
                return m_SceneLoadingState;
            }
            set
            {
                if (m_SceneLoadingState != value)
                {
                    m_SceneLoadingState = value;
                    switch (m_SceneLoadingState)
                    {
                        case SceneLoadingState.Start:
                            m_SceneStateTime = 0.0f;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same change-only setter; it zeroes m_ModelStateTime when the state changes to Start.
        /// </summary>
        public ModelLoadingState modelLoadingState
        {
            get
            {
                return m_ModelLoadingState;
            }
            set
            {
                if (m_ModelLoadingState != value)
                {
                    m_ModelLoadingState = value;
                    switch (m_ModelLoadingState)
                    {
                        case ModelLoadingState.Start:
                            m_ModelStateTime = 0.0f;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Logs the old and new value on every real change and, like the other setters, zeroes its
        /// timer only when the new value is Start.
        /// </summary>
        public ReloadingState reloadingState
        {
            get
            {
                return m_ReloadingState;
            }
            set
            {
                if (m_ReloadingState != value)
                {
                    Debug.Log("Reload current state: " + m_ReloadingState);
                    Debug.Log("Reload new state: " + value);
                    m_ReloadingState = value;
                    switch (m_ReloadingState)
                    {
                        case ReloadingState.Start:
                            m_ReloadingStateTime = 0.0f;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        public List<AssetBundle> modelAssetBundles
        {
            get
            {
                return m_ModelAssetBundles;
            }
            set
            {
                m_ModelAssetBundles = value;
            }
        }

        public AssetBundle shadersBundle
        {
            get
            {
                return m_ShadersBundle;
            }
            set
            {
                m_ShadersBundle = value;
            }
        }

        public AssetBundle wallpapersBundle
        {
            get
            {
                return m_WallpapersBundle;
            }
            set
            {
                m_WallpapersBundle = value;
            }
        }

        public AssetBundle workbenchBundle
        {
            get
            {
                return m_WorkbenchBundle;
            }
            set
            {
                m_WorkbenchBundle = value;
            }
        }

        public AssetBundle thumbsSceneryAssetBundle
        {
            get
            {
                return m_ThumbsSceneryAssetBundle;
            }
            set
            {
                m_ThumbsSceneryAssetBundle = value;
            }
        }

        public float componentLoadTime
        {
            get
            {
                return m_ComponentLoadTime;
            }
            set
            {
                m_ComponentLoadTime = value;
            }
        }

        /// <summary>
        /// Example: if the last LoadComponentBundle ran at Time.time 12.0 and the time is now 15.5,
        /// this returns 3.5. While the stamp is still 0 it equals Time.time.
        /// </summary>
        public float timeSinceComponentLoad
        {
            get
            {
                return Time.time - m_ComponentLoadTime;
            }
        }

        /// <summary>
        /// Returns at once if the bundle is already held. Otherwise it first adopts a loaded bundle
        /// named exactly "thumbs_scenery", because Unity will not load the same bundle file twice,
        /// and only when none matches does it load the file from the streaming assets folder.
        /// </summary>
        public void LoadSceneThumbsBundle()
        {
            if (!thumbsSceneryAssetBundle)
            {
                var bundlename = "thumbs_scenery";
                var lowerCasePrefabName = bundlename.ToLower();
                var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (var b in loadedBundles)
                {
                    if (b.name == bundlename)
                    {
                        thumbsSceneryAssetBundle = b;
                        return;
                    }
                }
                thumbsSceneryAssetBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
        }

        /// <summary>
        /// Releases the bundle only while ApplicationManager reports isQuitting; at any other time
        /// the call leaves it loaded. Unload(true) also unloads the assets loaded from it.
        /// </summary>
        public void UnloadSceneThumbsBundle()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if(appManager.isQuitting && thumbsSceneryAssetBundle)
            {
                thumbsSceneryAssetBundle.Unload(true);
                thumbsSceneryAssetBundle = null;
            }
        }

        /// <summary>
        /// Same find-or-load pattern as LoadSceneThumbsBundle, for the bundle named "wallpapers".
        /// </summary>
        public void LoadWallpapersBundle()
        {
            if (!wallpapersBundle) 
            {
                var bundlename = "wallpapers";
                var lowerCasePrefabName = bundlename.ToLower();
                var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (var b in loadedBundles)
                {
                    if (b.name == bundlename)
                    {
                        wallpapersBundle = b;
                        return;
                    }
                }
                wallpapersBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
        }

        /// <summary>
        /// Also called from OnDestroy, and there too it unloads only while isQuitting is set.
        /// Unload(false) frees the bundle but keeps assets already loaded from it.
        /// </summary>
        public void UnloadWallpapersBundle()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if(appManager.isQuitting && wallpapersBundle)
            {
                wallpapersBundle.Unload(false);
                wallpapersBundle = null;
            }
        }

        /// <summary>
        /// Maps a prefab path to its bundle file: the folders are dropped, the name is lowercased
        /// and the platform extension is appended. Example: "Models/Heli_A" with an extension of
        /// "ab" gives the streaming assets folder combined with "heli_a.ab".
        /// </summary>
        public string GetBundlePathFromPrefab(string prefabName)
        {
            var fileName = Path.GetFileName(prefabName);
            var bundleExtension = Util.GetBundleExtension();
            var bundleName = fileName.ToLower() + "." + bundleExtension;
            var assetBundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
            return assetBundlePath;
        }

        /// <summary>
        /// Matches on the file name alone, compared exactly and case-sensitively with
        /// AssetBundle.name. A loaded bundle with the same file name from another folder therefore
        /// also counts.
        /// </summary>
        public bool IsAssetBundleLoaded(string assetBundlePath)
        {
            var fileName = Path.GetFileName(assetBundlePath);
            var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
            foreach(var b in loadedBundles)
            {
                if(b.name == fileName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same file-name match as IsAssetBundleLoaded, but returns the first matching bundle, or
        /// null when none matches.
        /// </summary>
        public AssetBundle GetLoadedBundle(string assetBundlePath)
        {
            var fileName = Path.GetFileName(assetBundlePath);
            var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
            foreach (var b in loadedBundles)
            {
                if (b.name == fileName)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a loaded bundle with the same file name before touching the disk, and otherwise
        /// loads the file synchronously. A failed load logs the path and returns null, and any
        /// exception is logged and also yields null.
        /// </summary>
        public AssetBundle LoadAssetBundle(string assetBundlePath)
        {
            try
            {
                // This runs before the name search so that a bundle still arriving through the
                // pending request is registered by then, and the search can find it instead of
                // reading the file a second time.
                if (modelAssetBundleCreateRequest != null)
                {
                    // Reading assetBundle completes a pending request synchronously.
                    var pendingBundle = modelAssetBundleCreateRequest.assetBundle;
                }

                var fileName = Path.GetFileName(assetBundlePath);
                var bundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (var b in bundles)
                {
                    if (b.name == fileName)
                    {
                        return b;
                    }
                }

                var bundle = AssetBundle.LoadFromFile(assetBundlePath);
                if(bundle == null)
                {
                    Debug.Log("Bundle null. Path: " + assetBundlePath);
                }
                return bundle;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Starts the read without looking for a loaded bundle of the same name. LoadNetworkModel
        /// checks with IsAssetBundleLoaded first; the BundleLoad steps of the state machines do
        /// not.
        /// </summary>
        public AssetBundleCreateRequest LoadAssetBundleAsync(string assetBundlePath)
        {
            return AssetBundle.LoadFromFileAsync(assetBundlePath);
        }

        /// <summary>
        /// Unloads only the first loaded bundle whose name equals the file name, with Unload(false)
        /// so that instantiated assets survive. It does not remove the bundle from
        /// modelAssetBundles or from the component dictionary.
        /// </summary>
        public void UnloadAssetBundle(string assetBundlePath)
        {
            var fileName = Path.GetFileName(assetBundlePath);
            var bundles = AssetBundle.GetAllLoadedAssetBundles();
            foreach (var b in bundles)
            {
                if (b.name == fileName)
                {
                    b.Unload(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Same find-or-load pattern as the scenery and wallpaper loaders, for the bundle named
        /// "workbench".
        /// </summary>
        public void LoadWorkbenchBundle()
        {
            if (!workbenchBundle) 
            {
                var bundlename = "workbench";
                var lowerCasePrefabName = bundlename.ToLower();
                var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (var b in loadedBundles)
                {
                    if (b.name == bundlename)
                    {
                        workbenchBundle = b;
                        return;
                    }
                }
                workbenchBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
        }

        /// <summary>
        /// Unlike the scenery and wallpaper unloaders, this one does not depend on isQuitting; it
        /// unloads whenever a bundle is held.
        /// </summary>
        public void UnloadWorkbenchBundle()
        {
            if (workbenchBundle) 
            {
                workbenchBundle.Unload(false);
                workbenchBundle = null;
            }
        }

        /// <summary>
        /// Raises modelLoadStarted synchronously. Every Select... and Reload entry point calls it
        /// before changing any selection field, so handlers still see the previous selection.
        /// </summary>
        public void TriggerModelLoadStart()
        {
            if (modelLoadStarted != null)
            {
                modelLoadStarted();
            }
        }

        public void ModelLoading(int val)
        {
        }

        /// <summary>
        /// Handler for ApplicationManager.modelReady, subscribed in Awake. When no scene load is
        /// under way and the scene is ready, it moves a running model-load sequence straight to
        /// ModelPrepare, or failing that a running reload. This can cut short the 10 s wait of the
        /// ModelLoading steps.
        /// </summary>
        public void ModelReady(int val)
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager.weldetroState.isSceneLoading == 0)
                {
                    if (appManager.isSceneReady)
                    {
                        // The model-load machine takes precedence: if both it and a reload are
                        // running, only modelLoadingState is advanced.
                        if (modelLoadingState != ModelLoadingState.None)
                        {
                            modelLoadingState = ModelLoadingState.ModelPrepare;
                            isModelReady = true;
                        }
                        else if (reloadingState != ReloadingState.None)
                        {
                            reloadingState = ReloadingState.ModelPrepare;
                            isModelReady = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // The scene the load sequences announce as ready once the model is in it.
        void SceneLoaded(Scene s, LoadSceneMode l)
        {
            // Subscribed in Awake to ApplicationManager.sceneLoaded. It only records the pair; the
            // SceneReady step of UpdateLoadState forwards it later.
            scene = s;
            loadSceneMode = l;
        }

        /// <summary>
        /// Handler for ApplicationManager.sceneReady, subscribed in Awake. A scene without a name
        /// is skipped, and any exception is logged.
        /// </summary>
        public void SceneReady(Scene s, LoadSceneMode l)
        {
            try
            {
                if (!string.IsNullOrEmpty(s.name))
                {
                    // Any scene whose name contains "workbench" in any letter case triggers a load
                    // of every component bundle.
                    if (s.name.ToLower().Contains("workbench"))
                    {
                        LoadAllComponentBundles();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Takes the singleton slot unconditionally, so a second LoadingManager replaces _instance,
        /// and keeps this object across scene loads. The four ApplicationManager events are static,
        /// so their handlers reach this instance whichever scene raises them.
        /// </summary>
        public void Awake()
        {
            try
            {
                _instance = this;
                DontDestroyOnLoad(this);

                ApplicationManager.modelLoading += ModelLoading;
                ApplicationManager.modelReady += ModelReady;
                ApplicationManager.sceneReady += SceneReady;
                ApplicationManager.sceneLoaded += SceneLoaded;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Releases the wallpapers bundle (only while quitting), every component bundle and every
        /// model bundle. Model bundles are unloaded with true, which also unloads the model assets
        /// loaded from them.
        /// </summary>
        void OnDestroy()
        {
            UnloadWallpapersBundle();
            UnloadAllComponentBundles();
            UnloadAllModelBundles(true);
        }

        /// <summary>
        /// [Button] exposes this in the Odin Inspector. Unload(true) also unloads every shader and
        /// material already loaded from the bundle.
        /// </summary>
        [Button]
        public void UnloadShadersBundle()
        {
            if(shadersBundle) 
            {
                shadersBundle.Unload(true);
                shadersBundle = null;
            }
        }

        /// <summary>
        /// Unlike the other fixed-name loaders, this has no early exit when shadersBundle is
        /// already set, so each call searches the loaded bundles again. A match is reused rather
        /// than loading the file a second time.
        /// </summary>
        [Button]
        public void LoadShadersBundle()
        {
            try
            {
                var bundlename = "shaders";
                var lowerCasePrefabName = bundlename.ToLower();
                var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (var b in loadedBundles)
                {
                    if (b.name == bundlename)
                    {
                        shadersBundle = b;
                        return;
                    }
                }
                shadersBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
            catch(Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Shaders are loaded once here, before the first Update can run any state machine.
        /// </summary>
        void Start()
        {
            LoadShadersBundle();
        }

        /// <summary>
        /// Nothing advances while ApplicationManager is missing or quitting, and the timers stop
        /// with it. A step that returns early leaves only its own Update...State method, so the
        /// other machines and the four timers still run that frame. The timers are added after the
        /// steps, so a state set to Start is processed first with its timer at zero.
        /// </summary>
        void Update()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if(appManager && !appManager.isQuitting)
            {
                UpdateLoadState();
                UpdateModelLoadState();
                UpdateSceneLoadState();
                UpdateReloadState();

                m_StateTime += Time.deltaTime;
                m_SceneStateTime += Time.deltaTime;
                m_ModelStateTime += Time.deltaTime;
                m_ReloadingStateTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Settles the model after a scene change. It waits for the scene, sends the model state
        /// that matches workbench or flight, resets and shows the model, waits for the model to
        /// report a normal state, then signals that the UI is ready and adjusts garbage collection,
        /// shader LOD and shadows.
        /// </summary>
        void UpdateSceneLoadState()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                switch (sceneLoadingState)
                {
                    case SceneLoadingState.None:
                        {
                            break;
                        }
                    case SceneLoadingState.Start:
                        {
                            if (sceneLoadStarted != null)
                            {
                                sceneLoadStarted();
                            }

                            // Leaves Start only when three conditions hold together: more than 3 s
                            // since Start, no scene loading in ApplicationManager, and more than 1
                            // s since the current level loaded.
                            if (m_SceneStateTime > 3.0f)
                            {
                                if(appManager.isSceneLoading == false)
                                {
                                    if (Time.timeSinceLevelLoad > 1.0f)
                                    {
                                        sceneLoadingState = SceneLoadingState.ModelPrepare;
                                    }
                                }
                            }
                            break;
                        }
                    case SceneLoadingState.ModelPrepare:
                        {
                            if (m_SceneStateTime > 1.0f)
                            {
                                if (appManager.isSceneLoading == false)
                                {
                                    if (Time.timeSinceLevelLoad > 1.0f)
                                    {
                                        // The model state is sent in arg1 as the integer of the
                                        // Model.ModelStates member, as a string:
                                        // MODEL_STATE_FLIGHT in flight and MODEL_STATE_WORKBENCH
                                        // on the workbench. Other application states send nothing
                                        // but still move on to ModelReset.
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH
                                            || appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = ((appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) ? (int)Model.ModelStates.MODEL_STATE_FLIGHT : (int)Model.ModelStates.MODEL_STATE_WORKBENCH).ToString();
                                            appManager.SendPluginEvent("setModelState", pe);
                                        }
                                        sceneLoadingState = SceneLoadingState.ModelReset;
                                    }
                                }
                            }
                            break;
                        }
                    case SceneLoadingState.ModelReset:
                        {
                            if (m_SceneStateTime > 1.0f)
                            {
                                if (appManager.isSceneLoading == false)
                                {
                                    if (Time.timeSinceLevelLoad > 1.0f)
                                    {
                                        // Here ResetModel comes before showModel, whereas the
                                        // ModelPrepare step of UpdateLoadState sends showModel
                                        // first and resets afterwards.
                                        appManager.ResetModel();
                                        appManager.SendPluginEvent("showModel", new PluginEvent());
                                        sceneLoadingState = SceneLoadingState.UiReady;
                                    }
                                }
                            }
                            break;
                        }
                    case SceneLoadingState.UiReady:
                        {
                            try
                            {
                                if (m_SceneStateTime > 1.0f)
                                {
                                    // Waits while the model controller reports less than 3 s since
                                    // its last reset, which is the case right after the ResetModel
                                    // of the ModelReset step.
                                    if (appManager.modelController.timeSinceReset < 3.0)
                                    {
                                        return;
                                    }

                                    // In flight the model must be in the flight state with a
                                    // normal flight sub-state; on the workbench it must be in the
                                    // workbench state with a normal workbench sub-state. Other
                                    // application states skip these checks. Each failed check
                                    // returns, and the step is tried again next frame.
                                    if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                    {
                                        if (appManager.modelController.modelState != Model.ModelStates.MODEL_STATE_FLIGHT)
                                        {
                                            return;
                                        }

                                        if (appManager.modelController.modelFlightState != Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
                                        {
                                            return;
                                        }
                                    }
                                    else if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                    {
                                        if (appManager.modelController.modelState != Model.ModelStates.MODEL_STATE_WORKBENCH)
                                        {
                                            return;
                                        }

                                        if (appManager.modelController.modelWorkbenchState != Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL)
                                        {
                                            return;
                                        }
                                    }


                                    appManager.TriggerUiReady();

                                    sceneLoadingState = SceneLoadingState.Finish;
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }
                            break;
                        }
                    case SceneLoadingState.Finish:
                        {
                            try
                            {
                                // Flight switches the .NET garbage collector to LowLatency and
                                // every other state uses Interactive. GC.Collect then forces a
                                // collection of the garbage left by the load.
                                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.LowLatency;
                                }
                                else
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.Interactive;
                                }
                                GC.Collect();

                                try
                                {
                                    // Shader LOD and shadow setup have their own try block, so a
                                    // failure there still lets the machine return to None and
                                    // raise sceneLoadEnded.
                                    appManager.SetupGlobalShaderLOD();
                                    appManager.SetupShadowQuality();
                                }
                                catch (Exception exception)
                                {
                                    Debug.LogException(exception);
                                }

                                // The state is set to None before sceneLoadEnded is raised, so a
                                // handler can start another scene load without this step
                                // overwriting its assignment.
                                sceneLoadingState = SceneLoadingState.None;

                                if (sceneLoadEnded != null)
                                {
                                    sceneLoadEnded();
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Reloads the model and the scene together. It shows the loading screen, releases the old
        /// model's bundles, starts reading the new model bundle, loads the workbench or scenery
        /// scene, waits for it, selects the model through plugin events, then prepares, resets and
        /// shows the model and waits for a normal model state before reporting completion.
        /// </summary>
        void UpdateReloadState()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;

                if (!appManager)
                {
                    return;
                }

                switch (reloadingState)
                {
                    case ReloadingState.None:
                        {
                            break;
                        }
                    case ReloadingState.Start:
                        {
                            UIManager uiManager = UIManager.instance;
                            uiManager.ShowLoadingScreen();

                            // Both calls use Unload(true): first the bundles no tracked model
                            // refers to, then the current avatar's own bundle. That also unloads
                            // every asset loaded from those bundles, including ones the current
                            // avatar still references.
                            UnloadUnusedModelBundles();

                            var model = appManager.modelController.modelAvatar;
                            if (model)
                            {
                                UnloadModelBundle(model);
                            }

                            reloadingState = ReloadingState.BundleLoad;

                            break;
                        }
                    case ReloadingState.BundleLoad:
                        {
                            // User models resolve their resource through
                            // DatabaseManager.GetModelResource and all others through
                            // GetReferenceModelResource. Either way the path is the streaming
                            // assets folder plus the lowercased file name and the bundle
                            // extension.
                            string bundlePath = string.Empty;

                            if (selectedUserModel)
                            {
                                bundlePath = GetModelBundlePath(selectedModelId);
                            }
                            else
                            {
                                bundlePath = GetReferenceModelBundlePath(selectedModelId);
                            }

                            // The read continues over the following frames while the scene loads;
                            // only the TriggerLoad step waits for it to finish.
                            modelAssetBundleCreateRequest = LoadAssetBundleAsync(bundlePath);
                            modelAssetBundleCreateRequest.completed += OnModelAssetBundleLoaded;
                            reloadingState = ReloadingState.SceneLoad;
                            break;
                        }
                    case ReloadingState.SceneLoad:
                        {
                            // On the workbench the workbench scene is loaded; in any other
                            // application state the scenery named by selectedSceneName is loaded
                            // asynchronously.
                            switch (appManager.applicationState)
                            {
                                case WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH:
                                    {
                                        appManager.LoadWorkbenchScene();
                                        break;
                                    }
                                default:
                                    {
                                        SceneryManager sceneryManager = SceneryManager.instance;
                                        sceneryManager.LoadSceneryByNameAsync(selectedSceneName);
                                        break;
                                    }
                            }
                            reloadingState = ReloadingState.SceneLoading;
                            break;
                        }
                    case ReloadingState.SceneLoading:
                        {
                            // Leaves SceneLoading once more than 3 s have passed since Start, no
                            // scene is loading and the new level has been loaded for more than 1
                            // s.
                            if (m_ReloadingStateTime > 3.0f)
                            {
                                if (appManager.isSceneLoading == false)
                                {
                                    if (Time.timeSinceLevelLoad > 1.0f)
                                    {
                                        reloadingState = ReloadingState.SceneReady;
                                    }
                                }
                            }
                            break;
                        }
                    case ReloadingState.SceneReady:
                        {
                            // Passes through in a single frame. The scene readiness check is
                            // already done by the SceneLoading step.
                            reloadingState = ReloadingState.TriggerLoad;
                            break;
                        }
                    case ReloadingState.TriggerLoad:
                        {
                            // Returns on each frame until the asynchronous bundle read finishes; a
                            // null request skips the wait.
                            if (modelAssetBundleCreateRequest != null)
                            {
                                if (!modelAssetBundleCreateRequest.isDone) 
                                {
                                    Debug.Log("model asset bundle load complete");
                                    return;
                                }
                            }

                            // selectModel always carries the model id in arg1. The reference-model
                            // branch adds arg2 "true", the last scene branch for models that are
                            // neither reference nor user models adds "false", and the other
                            // branches send no arg2.
                            if (selectedReferenceModel)
                            {
                                if (appManager)
                                {
                                    PluginEvent pe = new PluginEvent();
                                    pe.arg1 = selectedModelId.ToString();
                                    pe.arg2 = "true";
                                    appManager.SendPluginEvent("selectModel", pe);
                                }
                            }
                            else if (selectedUserModel)
                            {
                                if (selectedWorkbench)
                                {
                                    UIManager uiManager = UIManager.instance;
                                    if (uiManager.isStartMenu)
                                    {
                                        // From the start menu the model id is written to the
                                        // sim_states table and a start-menu entry is clicked
                                        // instead of sending selectModel. The query reads
                                        // appManager.selectedModelId, not selectedModelId of this
                                        // manager.
                                        string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                                        appManager.ExecuteQuery(query);
                                        appManager.ClickStartMenuWorkshop();
                                    }
                                    else
                                    {
                                        // Outside the start menu, leaving flight for the workbench
                                        // is requested with goToWorkbench, which is sent before
                                        // selectModel.
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            appManager.SendPluginEvent("goToWorkbench", pe);
                                        }

                                        if (appManager)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = selectedModelId.ToString();
                                            appManager.SendPluginEvent("selectModel", pe);
                                        }
                                    }
                                }
                                else
                                {
                                    UIManager uiManager = UIManager.instance;
                                    if (uiManager.isStartMenu)
                                    {
                                        string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                                        appManager.ExecuteQuery(query);
                                        appManager.ClickStartMenuCurrentScene();
                                    }
                                    else
                                    {
                                        // The scene route mirrors the workbench route: when the
                                        // application is on the workbench, goToScene is sent
                                        // before selectModel.
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            appManager.SendPluginEvent("goToScene", pe);
                                        }

                                        if (appManager)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = selectedModelId.ToString();
                                            appManager.SendPluginEvent("selectModel", pe);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reached only when neither selectedReferenceModel nor
                                // selectedUserModel is set; only the workbench route here checks
                                // uiManager for null.
                                if (selectedWorkbench)
                                {
                                    UIManager uiManager = UIManager.instance;

                                    if (uiManager)
                                    {
                                        if (uiManager.isStartMenu)
                                        {
                                            string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                                            appManager.ExecuteQuery(query);
                                            appManager.ClickStartMenuWorkshop();
                                        }
                                        else
                                        {
                                            if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                            {
                                                PluginEvent pe = new PluginEvent();
                                                appManager.SendPluginEvent("goToWorkbench", pe);
                                            }

                                            if (appManager)
                                            {
                                                PluginEvent pe = new PluginEvent();
                                                pe.arg1 = selectedModelId.ToString();
                                                appManager.SendPluginEvent("selectModel", pe);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    UIManager uiManager = UIManager.instance;
                                    if (uiManager.isStartMenu)
                                    {
                                        string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                                        appManager.ExecuteQuery(query);
                                        appManager.ClickStartMenuCurrentScene();
                                    }
                                    else
                                    {
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            appManager.SendPluginEvent("goToScene", pe);
                                        }

                                        if (appManager)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = selectedModelId.ToString();
                                            pe.arg2 = "false";
                                            appManager.SendPluginEvent("selectModel", pe);
                                        }
                                    }
                                }
                            }

                            reloadingState = ReloadingState.ModelLoading;
                            break;
                        }
                    case ReloadingState.ModelLoading:
                        {
                            // Waits for more than 10 s since Start and for ApplicationManager to
                            // stop loading the model. ModelReady can skip this wait by setting
                            // ModelPrepare directly.
                            if (m_ReloadingStateTime > 10.0f)
                            {
                                if (appManager.isModelLoading == false)
                                {
                                    reloadingState = ReloadingState.ModelPrepare;
                                }
                            }
                            break;
                        }
                    case ReloadingState.ModelPrepare:
                        {
                            // Stays here while a model is loading or the model state is still
                            // unknown. Workbench and flight set the model state, reset and show
                            // the model; playback moves on without touching the model; any other
                            // application state keeps the machine here.
                            if (appManager.isModelLoading == true)
                            {
                                return;
                            }

                            if (appManager.modelController.modelState == Model.ModelStates.MODEL_STATE_UNKNOWN)
                            {
                                return;
                            }

                            if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH
                                || appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                            {
                                PluginEvent pe = new PluginEvent();
                                pe.arg1 = ((appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) ? (int)Model.ModelStates.MODEL_STATE_FLIGHT : (int)Model.ModelStates.MODEL_STATE_WORKBENCH).ToString();
                                appManager.SendPluginEvent("setModelState", pe);

                                appManager.ResetModel();
                                appManager.SendPluginEvent("showModel", new PluginEvent());

                                reloadingState = ReloadingState.UiReady;
                            }
                            else if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK)
                            {
                                reloadingState = ReloadingState.UiReady;
                            }
                            break;
                        }
                    case ReloadingState.UiReady:
                        {
                            try
                            {
                                // Same readiness checks as the UiReady step of the scene machine:
                                // more than 1 s since Start, at least 3 s since the model reset,
                                // and a normal model state in flight or on the workbench.
                                if (m_ReloadingStateTime > 1.0f)
                                {
                                    if (appManager.modelController.timeSinceReset < 3.0)
                                    {
                                        return;
                                    }

                                    if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                    {
                                        if (appManager.modelController.modelState != Model.ModelStates.MODEL_STATE_FLIGHT)
                                        {
                                            return;
                                        }

                                        if (appManager.modelController.modelFlightState != Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
                                        {
                                            return;
                                        }
                                    }
                                    else if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                    {
                                        if (appManager.modelController.modelState != Model.ModelStates.MODEL_STATE_WORKBENCH)
                                        {
                                            return;
                                        }

                                        if (appManager.modelController.modelWorkbenchState != Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL)
                                        {
                                            return;
                                        }
                                    }

                                    appManager.TriggerUiReady();
                                    // Besides signalling UI ready, the reload reports
                                    // reloadComplete to the plugin and then reapplies volume on
                                    // the new avatar.
                                    appManager.SendPluginEvent("reloadComplete", new PluginEvent());

                                    var modelController = appManager.modelController;
                                    if(modelController)
                                    {
                                        var modelAvatar = modelController.modelAvatar;
                                        if(modelAvatar)
                                        {
                                            modelAvatar.SetupVolume();
                                        }
                                    }

                                    // FindObjectsOfType returns only active objects, so
                                    // AmbientSound components that are inactive at this moment
                                    // keep their old volume.
                                    var ambientSources = GameObject.FindObjectsOfType<AmbientSound>();
                                    foreach(var ambient in ambientSources)
                                    {
                                        ambient.SetupVolume();
                                    }

                                    reloadingState = ReloadingState.Finish;
                                }
                            }
                            catch(Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    case ReloadingState.Finish:
                        {
                            try
                            {
                                // Same garbage collector handling as the other Finish steps, but
                                // without shader LOD or shadow setup. The end is reported through
                                // modelLoadEnded, the same event the model-load machine raises.
                                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.LowLatency;
                                }
                                else
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.Interactive;
                                }
                                GC.Collect();

                                reloadingState = ReloadingState.None;

                                if (modelLoadEnded != null)
                                {
                                    modelLoadEnded();
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Switches to another model without reloading the scene. It shows the loading screen,
        /// frees unused assets and model bundles, reads the new model bundle asynchronously, asks
        /// the plugin to add or select the model and to change between workbench and scene, waits
        /// for loading to settle, then sets the state, resets and shows the model and waits for a
        /// normal state.
        /// </summary>
        void UpdateModelLoadState()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;

                if (!appManager)
                {
                    return;
                }

                switch (modelLoadingState)
                {
                    case ModelLoadingState.None:
                        {
                            break;
                        }
                    case ModelLoadingState.Start:
                        {
                            UIManager uiManager = UIManager.instance;
                            uiManager.ShowLoadingScreen();

                            // On the first frame in Start, Resources.UnloadUnusedAssets is
                            // launched. Each later frame calls UnloadUnusedModelBundles again and
                            // polls the operation, and moves to BundleLoad once it is done. The
                            // loading screen is shown again on each of those frames.
                            if (m_UnloadUnusedAssetsOperation == null)
                            {
                                m_UnloadUnusedAssetsOperation = Resources.UnloadUnusedAssets();
                            }
                            else
                            {
                                UnloadUnusedModelBundles();
                                if (m_UnloadUnusedAssetsOperation.isDone)
                                {
                                    m_UnloadUnusedAssetsOperation = null;
                                    modelLoadingState = ModelLoadingState.BundleLoad;
                                }
                            }

                            break;
                        }
                    case ModelLoadingState.BundleLoad:
                        {
                            string bundlePath = string.Empty;

                            if (selectedUserModel)
                            {
                                bundlePath = GetModelBundlePath(selectedModelId);
                            }
                            else
                            {
                                bundlePath = GetReferenceModelBundlePath(selectedModelId);
                            }

                            // Unlike the reload machine, this goes straight to TriggerLoad because
                            // no scene load comes in between.
                            modelAssetBundleCreateRequest = LoadAssetBundleAsync(bundlePath);
                            modelAssetBundleCreateRequest.completed += OnModelAssetBundleLoaded;
                            modelLoadingState = ModelLoadingState.TriggerLoad;
                            break;
                        }
                    case ModelLoadingState.TriggerLoad:
                        {
                            if (modelAssetBundleCreateRequest != null)
                            {
                                if (!modelAssetBundleCreateRequest.isDone) 
                                {
                                    Debug.Log("model asset bundle load complete");
                                    return;
                                }
                            }

                            // Reference models (selectedUserModel false) are added rather than
                            // selected. From the start menu, addModelFromRefDB carries the id and
                            // name before the start-menu entry is clicked. Elsewhere addModel
                            // carries them, but only when appManager.selectedModelData is set.
                            if (!selectedUserModel)
                            {
                                if (selectedWorkbench)
                                {
                                    UIManager uiManager = UIManager.instance;
                                    if (uiManager.isStartMenu)
                                    {
                                        PluginEvent pe = new PluginEvent();
                                        pe.arg1 = selectedModelId.ToString();
                                        pe.arg2 = selectedModelName;
                                        appManager.SendPluginEvent("addModelFromRefDB", pe);

                                        appManager.ClickStartMenuWorkshop();
                                    }
                                    else
                                    {
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            appManager.SendPluginEvent("goToWorkbench", pe);
                                        }

                                        // If appManager.selectedModelData is not set, no model
                                        // event is sent, yet the machine still moves to
                                        // ModelLoading and waits there.
                                        var ms = appManager.selectedModelData;
                                        if (ms)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = selectedModelId.ToString();
                                            pe.arg2 = selectedModelName;
                                            appManager.SendPluginEvent("addModel", pe);
                                        }
                                    }
                                }
                                else
                                {
                                    UIManager uiManager = UIManager.instance;
                                    if (uiManager.isStartMenu)
                                    {
                                        PluginEvent pe = new PluginEvent();
                                        pe.arg1 = selectedModelId.ToString();
                                        pe.arg2 = selectedModelName;
                                        appManager.SendPluginEvent("addModelFromRefDB", pe);

                                        appManager.ClickStartMenuCurrentScene();
                                    }
                                    else
                                    {
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            appManager.SendPluginEvent("goToScene", pe);
                                        }

                                        var ms = appManager.selectedModelData;
                                        if (ms)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = selectedModelId.ToString();
                                            pe.arg2 = selectedModelName;
                                            appManager.SendPluginEvent("addModel", pe);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // User models follow the same routes as in the reload machine: a
                                // sim_states update plus a start-menu click, or goToWorkbench or
                                // goToScene followed by selectModel with the id in arg1.
                                if (selectedWorkbench)
                                {
                                    UIManager uiManager = UIManager.instance;

                                    if (uiManager)
                                    {
                                        if (uiManager.isStartMenu)
                                        {
                                            string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                                            appManager.ExecuteQuery(query);
                                            appManager.ClickStartMenuWorkshop();
                                        }
                                        else
                                        {
                                            if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                            {
                                                PluginEvent pe = new PluginEvent();
                                                appManager.SendPluginEvent("goToWorkbench", pe);
                                            }

                                            if (appManager)
                                            {
                                                PluginEvent pe = new PluginEvent();
                                                pe.arg1 = selectedModelId.ToString();
                                                appManager.SendPluginEvent("selectModel", pe);
                                            }
                                        }
                                    }
                                }
                                else
                                {  
                                    UIManager uiManager = UIManager.instance;
                                    if (uiManager.isStartMenu)
                                    {
                                        string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                                        appManager.ExecuteQuery(query);
                                        appManager.ClickStartMenuCurrentScene();
                                    }
                                    else
                                    {
                                        if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            appManager.SendPluginEvent("goToScene", pe);
                                        }

                                        if (appManager)
                                        {
                                            PluginEvent pe = new PluginEvent();
                                            pe.arg1 = selectedModelId.ToString();
                                            appManager.SendPluginEvent("selectModel", pe);
                                        }
                                    }

                                }
                            }
                            modelLoadingState = ModelLoadingState.ModelLoading;
                            break;
                        }
                    case ModelLoadingState.ModelLoading:
                        {
                            // Waits for more than 10 s since Start, counting the unload and
                            // bundle-read frames, and for model loading to end.
                            if (m_ModelStateTime > 10.0f)
                            {
                                if (appManager.isModelLoading == false)
                                {
                                    modelLoadingState = ModelLoadingState.ModelPrepare;
                                }
                            }
                            break;
                        }
                    // Unlike the reload machine there is no playback branch here: only workbench
                    // and flight move on to UiReady, and other application states stay in
                    // ModelPrepare.
                    case ModelLoadingState.ModelPrepare:
                        {
                            if (appManager.isModelLoading == true)
                            {
                                return;
                            }

                            if (appManager.modelController.modelState == Model.ModelStates.MODEL_STATE_UNKNOWN)
                            {
                                return;
                            }

                            if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH
                                || appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                            {
                                PluginEvent pe = new PluginEvent();
                                pe.arg1 = ((appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) ? (int)Model.ModelStates.MODEL_STATE_FLIGHT : (int)Model.ModelStates.MODEL_STATE_WORKBENCH).ToString();
                                appManager.SendPluginEvent("setModelState", pe);

                                appManager.ResetModel();
                                appManager.SendPluginEvent("showModel", new PluginEvent());

                                modelLoadingState = ModelLoadingState.UiReady;
                            }

                            break;
                        }
                    case ModelLoadingState.UiReady:
                        {
                            try
                            {
                                // Same readiness checks as the other UiReady steps. Once they
                                // pass, UI ready is triggered and the machine moves to Finish.
                                if (m_ModelStateTime > 1.0f)
                                {
                                    if (appManager.modelController.timeSinceReset < 3.0)
                                    {
                                        return;
                                    }

                                    if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                    {
                                        if (appManager.modelController.modelState != Model.ModelStates.MODEL_STATE_FLIGHT)
                                        {
                                            return;
                                        }

                                        if (appManager.modelController.modelFlightState != Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
                                        {
                                            return;
                                        }
                                    }
                                    else if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                    {
                                        if (appManager.modelController.modelState != Model.ModelStates.MODEL_STATE_WORKBENCH)
                                        {
                                            return;
                                        }

                                        if (appManager.modelController.modelWorkbenchState != Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL)
                                        {
                                            return;
                                        }
                                    }

                                    appManager.TriggerUiReady();

                                    modelLoadingState = ModelLoadingState.Finish;
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    case ModelLoadingState.Finish:
                        {
                            try
                            {
                                // Same garbage collector settings as the other Finish steps. The
                                // state returns to None before modelLoadEnded so that a handler
                                // can start another load; no shader LOD or shadow setup runs here.
                                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.LowLatency;
                                }
                                else
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.Interactive;
                                }
                                GC.Collect();

                                modelLoadingState = ModelLoadingState.None;

                                if (modelLoadEnded != null)
                                {
                                    modelLoadEnded();
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Bundle path of DatabaseManager's current model resource, used by the BundleLoad step of
        /// the full load. It follows the same file-name rule as GetBundlePathFromPrefab.
        /// </summary>
        string GetModelBundlePath()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            DatabaseManager databaseManager = DatabaseManager.instance;
            var modelResource = databaseManager.GetCurrentModelResource();
            var fileName = Path.GetFileName(modelResource);
            var bundleExtension = Util.GetBundleExtension();
            string bundleName = fileName.ToLower() + "." + bundleExtension;
            var bundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
            return bundlePath;
        }

        /// <summary>
        /// Same file-name rule, for the user model resource of the given configuration id.
        /// </summary>
        string GetModelBundlePath(int modelConfigId)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            DatabaseManager databaseManager = DatabaseManager.instance;
            var modelResource = databaseManager.GetModelResource(modelConfigId);
            var fileName = Path.GetFileName(modelResource);
            var bundleExtension = Util.GetBundleExtension();
            string bundleName = fileName.ToLower() + "." + bundleExtension;
            var bundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
            return bundlePath;
        }

        /// <summary>
        /// Same file-name rule, for the reference model resource of the given id.
        /// UnloadUnusedModelBundles and UnloadModelBundle use the same resource lookup and compare
        /// names without the extension.
        /// </summary>
        string GetReferenceModelBundlePath(int modelConfigId)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            DatabaseManager databaseManager = DatabaseManager.instance;
            var modelResource = databaseManager.GetReferenceModelResource(modelConfigId);
            var fileName = Path.GetFileName(modelResource);
            var bundleExtension = Util.GetBundleExtension();
            string bundleName = fileName.ToLower() + "." + bundleExtension;
            var bundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
            return bundlePath;
        }

        /// <summary>
        /// Full load, started when loadingState is set to Start through the property. It raises
        /// loadStarted and reads the current model's bundle asynchronously. Once the scene is ready
        /// it asks the plugin to create the model, forwards scene readiness and checks race
        /// readiness. It then sets the state, shows and resets the model, waits for UI readiness,
        /// adjusts garbage collection and quality, and raises loadEnded.
        /// </summary>
        void UpdateLoadState()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;

                if (!appManager)
                {
                    return;
                }

                SceneryManager sceneryManager = SceneryManager.instance;

                switch (loadingState)
                {
                    case LoadingState.None:
                        {
                            break;
                        }
                    case LoadingState.Start:
                        {
                            if (loadStarted != null)
                            {
                                loadStarted();
                            }

                            loadingState = LoadingState.BundleLoad;
                            break;
                        }
                    case LoadingState.BundleLoad:
                        {
                            string bundlePath = GetModelBundlePath();
                            modelAssetBundleCreateRequest = LoadAssetBundleAsync(bundlePath);
                            modelAssetBundleCreateRequest.completed += OnModelAssetBundleLoaded;
                            loadingState = LoadingState.TriggerLoad;
                            break;
                        }
                    // After the bundle read finishes, only workbench and flight move on, once more
                    // than 1 s has passed since Start; any other application state stays in
                    // TriggerLoad.
                    case LoadingState.TriggerLoad:
                        {
                            if (modelAssetBundleCreateRequest != null)
                            {
                                if (!modelAssetBundleCreateRequest.isDone) 
                                {
                                    return;
                                }
                            }

                            if ((appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                || (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT))
                            {
                                if (m_StateTime > 1.0f)
                                {
                                    loadingState = LoadingState.ModelLoading;
                                }
                            }

                            break;
                        }
                    case LoadingState.ModelLoading:
                        {
                            // Needs more than 1 s since Start, a ready scene and more than 3 s
                            // since the level loaded before createModel is sent; other application
                            // states wait here.
                            if ((appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                || (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT))
                            {
                                if (m_StateTime > 1.0f)
                                {
                                    if (appManager.isSceneReady == false)
                                    {
                                        return;
                                    }

                                    if (Time.timeSinceLevelLoad > 3.0f)
                                    {
                                        appManager.SendPluginEvent("createModel", new PluginEvent());
                                        loadingState = LoadingState.SceneReady;
                                    }
                                }
                            }

                            break;
                        }
                    case LoadingState.SceneReady:
                        {
                            // Holds until the scene is ready and no model is loading. Only then is
                            // scene readiness forwarded and the machine moved to
                            // MultiplayerConnect.
                            if (appManager.isSceneReady == false)
                            {
                                return;
                            }

                            if (appManager.isModelLoading == true)
                            {
                                return;
                            }

                            // This passes the scene last loaded and its load mode.
                            appManager.TriggerSceneReady(scene, loadSceneMode);

                            loadingState = LoadingState.MultiplayerConnect;

                            break;
                        }
                    case LoadingState.MultiplayerConnect:
                        {
                            try
                            {
                                if(MultiplayerConnector.isConnected)
                                {
                                }

                                // Moves on to RaceMode on the first frame it is processed,
                                // connected or not.
                                loadingState = LoadingState.RaceMode;
                            }
                            catch(Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                            break;
                        }
                    case LoadingState.RaceMode:
                        {
                            try
                            {
                                // In race mode with a RaceManager present, this waits up to 30 s
                                // of level time for the race to report ready. If the race is still
                                // not ready after that, it goes back to the main menu and still
                                // moves to ModelPrepare. Example: at 12 s and not ready it
                                // returns; at 31 s and not ready it calls ClickGotoMainMenu.
                                if (appManager.isRaceMode)
                                {
                                    RaceManager rm = RaceManager.instance;
                                    if (rm)
                                    {
                                        if (Time.timeSinceLevelLoad < 30.0f && !rm.IsReady())
                                        {
                                            return;
                                        }

                                        if (!rm.IsReady())
                                        {
                                            appManager.ClickGotoMainMenu();
                                        }
                                    }
                                }

                                loadingState = LoadingState.ModelPrepare;
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }
                            break;
                        }
                    // Same gate as the other ModelPrepare steps: it waits while a model is loading
                    // or the model state is unknown, and only workbench or flight move on.
                    case LoadingState.ModelPrepare:
                        {
                            if (appManager.isModelLoading == true)
                            {
                                return;
                            }

                            if (appManager.modelController.modelState == Model.ModelStates.MODEL_STATE_UNKNOWN)
                            {
                                return;
                            }

                            if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH
                                || appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                            {
                                PluginEvent pe = new PluginEvent();
                                pe.arg1 = ((appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT) ? (int)Model.ModelStates.MODEL_STATE_FLIGHT : (int)Model.ModelStates.MODEL_STATE_WORKBENCH).ToString();
                                appManager.SendPluginEvent("setModelState", pe);

                                appManager.SendPluginEvent("showModel", new PluginEvent());
                                appManager.ResetModel();

                                loadingState = LoadingState.UiReady;
                            }

                            break;
                        }
                    case LoadingState.UiReady:
                        {
                            try
                            {
                                // Unlike the other machines, this does not check the model's
                                // flight or workbench sub-state. It waits for at least 3 s since
                                // the reset, at least 3 s of level time and no model loading.
                                if (m_StateTime > 1.0f)
                                {
                                    if (appManager.modelController.timeSinceReset < 3.0)
                                    {
                                        return;
                                    }

                                    if (Time.timeSinceLevelLoad < 3.0f)
                                    {
                                        return;
                                    }

                                    if (appManager.isModelLoading == true)
                                    {
                                        return;
                                    }

                                    appManager.TriggerUiReady();
                                    loadingState = LoadingState.Finish;
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    case LoadingState.Finish:
                        {
                            try
                            {
                                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.LowLatency;
                                }
                                else
                                {
                                    System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.Interactive;
                                }
                                GC.Collect();

                                // The state returns to None before quality setup and loadEnded. A
                                // failure in shader or shadow setup is caught by its own try and
                                // cannot leave the machine in Finish.
                                loadingState = LoadingState.None;

                                try
                                {
                                    appManager.SetupGlobalShaderLOD();
                                    appManager.SetupShadowQuality();
                                }
                                catch(Exception exception)
                                {
                                    Debug.LogException(exception);
                                }

                                if (loadEnded != null)
                                {
                                    loadEnded();
                                }
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Unload(false) keeps components already instantiated from these bundles. The finally
        /// block empties the dictionary even when an unload throws, so the next LoadComponentBundle
        /// looks again among loaded bundles or on disk.
        /// </summary>
        public void UnloadAllComponentBundles()
        {
            try
            {
                foreach (var bundle in m_ComponentAssetBundles.Values)
                {
                    if (bundle != null) 
                    {
                        bundle.Unload(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // Runs whether or not an unload failed, so no dictionary entry can refer to a
                // bundle that was already unloaded.
                m_ComponentAssetBundles.Clear();
            }
        }

        /// <summary>
        /// Loads one bundle per component category, named "components_" plus the lowercased
        /// category plus the bundle extension, from the streaming assets folder. Each category has
        /// its own try block, so a missing or failing file only skips that entry. Example:
        /// "TailBlades" becomes components_tailblades with the extension appended.
        /// </summary>
        public void LoadAllComponentBundles()
        {
            try
            {
                List<string> bundleNames = new List<string>();
                bundleNames.Add("Batteries");
                bundleNames.Add("Blades");
                bundleNames.Add("Bodyshells");
                bundleNames.Add("Boom");
                bundleNames.Add("Canopies");
                bundleNames.Add("Engines");
                bundleNames.Add("ESC");
                bundleNames.Add("Fuselages");
                bundleNames.Add("Glowschemes");
                bundleNames.Add("Governor");
                bundleNames.Add("Gyros");
                bundleNames.Add("Horns");
                bundleNames.Add("Lipos");
                bundleNames.Add("Motors");
                bundleNames.Add("Mufflers");
                bundleNames.Add("Nimh");
                bundleNames.Add("Paddles");
                bundleNames.Add("Props");
                bundleNames.Add("rx");
                bundleNames.Add("Servos");
                bundleNames.Add("Skids");
                bundleNames.Add("Spinners");
                bundleNames.Add("TailBlades");
                bundleNames.Add("TailFin");
                bundleNames.Add("Weights");

                foreach (var bundleName in bundleNames)
                {
                    try
                    {
                        var bundleExtension = Util.GetBundleExtension();
                        var fileName = "components_" + bundleName.ToLower() + "." + bundleExtension;
                        var lowerCasePrefabName = fileName.ToLower();
                        var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);

                        AssetBundle bundle = null;
                        var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                        // Unlike the other searches, this loop does not stop at the first match;
                        // if several loaded bundles share the name, the last one wins.
                        foreach (var b in loadedBundles)
                        {
                            if (b.name == fileName)
                            {
                                bundle = b;
                            }
                        }

                        if (!bundle)
                        {
                            // No File.Exists check here, unlike in LoadComponentBundle. A missing
                            // file gives a null bundle, which is then not stored.
                            bundle = AssetBundle.LoadFromFile(assetBundlePath);
                        }

                        if (bundle)
                        {
                            // Dictionary.Add throws if the key is already present, for example
                            // when a workbench scene is reported again without
                            // UnloadAllComponentBundles in between. The per-category catch logs it
                            // and keeps the existing entry.
                            m_ComponentAssetBundles.Add(bundleName, bundle);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Only unloads the component bundles. They come back on demand through
        /// LoadComponentBundle, or all at once when the next workbench scene is reported.
        /// </summary>
        public void SetupQuality()
        {
            UnloadAllComponentBundles();
        }

        /// <summary>
        /// Returns a cached non-null entry directly. Otherwise it adopts a loaded bundle with the
        /// matching file name, or loads the file when it exists, and caches the result under the
        /// exact type string. Returns null when neither is found or an exception is logged.
        /// </summary>
        public AssetBundle LoadComponentBundle(string type)
        {
            try
            {
                componentLoadTime = Time.time;

                AssetBundle bundle = null;
                // A key that maps to null counts as missing, so a bundle that could not be found
                // before is looked up again on the next call.
                var keyExists = m_ComponentAssetBundles.TryGetValue(type, out bundle);
                if (!keyExists || bundle == null)
                {
                    var bundleExtension = Util.GetBundleExtension();
                    var fileName = "components_" + type.ToLower() + "." + bundleExtension;
                    var lowerCasePrefabName = fileName.ToLower();
                    var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);

                    var loadedBundles = AssetBundle.GetAllLoadedAssetBundles();
                    foreach (var b in loadedBundles)
                    {
                        if (b.name == fileName)
                        {
                            bundle = b;
                        }
                    }

                    if (!bundle)
                    {
                        if (File.Exists(assetBundlePath))
                        {
                            bundle = AssetBundle.LoadFromFile(assetBundlePath);
                        }
                    }

                    if (bundle)
                    {
                        m_ComponentAssetBundles[type] = bundle;
                    }
                }
                return bundle;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The streaming assets folder with a trailing slash, for callers that append a file name
        /// by string concatenation.
        /// </summary>
        public string GetBundlePath()
        {
            var path = Application.streamingAssetsPath + "/";
            return path;
        }

        /// <summary>
        /// Unloads every tracked model bundle with the given flag, where true also unloads the
        /// model assets loaded from them, and then empties the list.
        /// </summary>
        public void UnloadAllModelBundles(bool unloadAllLoadedObjects)
        {
            try
            {
                foreach (var bundle in modelAssetBundles)
                {
                    if (bundle != null) 
                    {
                        bundle.Unload(unloadAllLoadedObjects);
                    }
                }

                // Reached only if every Unload call returned normally. After an exception the
                // catch skips this, and the list keeps all entries, including those already
                // unloaded.
                modelAssetBundles.Clear();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Collects the lowercased reference resource file names of all live tracked models, then
        /// unloads with true every tracked bundle whose name without extension is not among them.
        /// Destroyed entries in m_Models fail the Unity null check and are skipped, but they stay
        /// in the list. Example: models that refer to Heli_A keep the bundle heli_a and drop every
        /// other tracked model bundle.
        /// </summary>
        public void UnloadUnusedModelBundles()
        {
            try
            {
                DatabaseManager databaseManager = DatabaseManager.instance;

                var modelResources = new List<string>();
                foreach (var model in m_Models)
                {
                    if (model)
                    {
                        var modelResource = databaseManager.GetReferenceModelResource(model.modelReferenceId);
                        var fileName = Path.GetFileName(modelResource);
                        fileName = fileName.ToLower();
                        modelResources.Add(fileName);
                    }
                }

                // Removals are collected first because removing items from modelAssetBundles while
                // enumerating it would throw InvalidOperationException.
                var assetBundlesToReleaseList = new List<AssetBundle>();
                foreach (var bundle in modelAssetBundles)
                {
                    if (bundle != null)
                    {
                        var fileName = Path.GetFileNameWithoutExtension(bundle.name);
                        fileName = fileName.ToLower();

                        if (!modelResources.Contains(fileName))
                        {
                            bundle.Unload(true);
                            assetBundlesToReleaseList.Add(bundle);
                        }
                    }
                }

                // Removal happens after the enumeration has ended, so the list can now be changed.
                foreach (var bundleToRelease in assetBundlesToReleaseList)
                {
                    modelAssetBundles.Remove(bundleToRelease);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The inverse of UnloadUnusedModelBundles: it unloads with true only the tracked bundles
        /// whose name matches the given model's reference resource. A null or destroyed model
        /// leaves the name list empty, so nothing is unloaded.
        /// </summary>
        public void UnloadModelBundle(Model model)
        {
            try
            {
                DatabaseManager databaseManager = DatabaseManager.instance;

                var modelResources = new List<string>();
 
                if (model)
                {
                    var modelResource = databaseManager.GetReferenceModelResource(model.modelReferenceId);
                    var fileName = Path.GetFileName(modelResource);
                    fileName = fileName.ToLower();
                    modelResources.Add(fileName);
                }

                var assetBundlesToReleaseList = new List<AssetBundle>();
                foreach (var bundle in modelAssetBundles)
                {
                    if (bundle != null)
                    {
                        var fileName = Path.GetFileNameWithoutExtension(bundle.name);
                        fileName = fileName.ToLower();

                        if (modelResources.Contains(fileName))
                        {
                            bundle.Unload(true);
                            assetBundlesToReleaseList.Add(bundle);
                        }
                    }
                }

                foreach (var bundleToRelease in assetBundlesToReleaseList)
                {
                    modelAssetBundles.Remove(bundleToRelease);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Coroutine route for reference models that runs without the state machine; start it with
        /// StartCoroutine. arg1 of the model event comes from
        /// appManager.selectedModelData.referenceId and arg2 from modelName. WaitForSeconds uses
        /// scaled time, so with Time.timeScale at 0 the wait never ends.
        /// </summary>
        public IEnumerator SelectReferenceModelAndGoToWBCoroutine(int id, string modelName)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            UIStateManager uiStateMachine = UIStateManager.instance;
            UIManager uiManager = UIManager.instance;
            if (uiManager.isStartMenu)
            {
                uiManager.ShowLoadingScreen();
                // The 1 s wait comes between showing the loading screen and sending the plugin
                // events, so the screen is shown before the events.
                yield return new WaitForSeconds(1.0f);

                if (appManager)
                {
                    var ms = appManager.selectedModelData;
                    if (ms)
                    {
                        PluginEvent pe = new PluginEvent();
                        pe.arg1 = ms.referenceId.ToString();
                        pe.arg2 = modelName;
                        appManager.SendPluginEvent("addModelFromRefDB", pe);
                    }
                }

                // ClickStartMenuWorkshop runs even when appManager.selectedModelData is not set
                // and no model was added.
                appManager.ClickStartMenuWorkshop();
            }
            else
            {
                // Outside the start menu the loading screen and the wait happen only when a
                // UIManager exists; in flight, goToWorkbench is requested before addModel.
                if (uiManager)
                {
                    uiManager.ShowLoadingScreen();
                    yield return new WaitForSeconds(1.0f);
                }

                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    PluginEvent pe = new PluginEvent();
                    appManager.SendPluginEvent("goToWorkbench", pe);
                }

                var modelSetupData = appManager.selectedModelData;
                if (modelSetupData)
                {
                    PluginEvent pe = new PluginEvent();
                    pe.arg1 = modelSetupData.referenceId.ToString();
                    pe.arg2 = modelName;
                    appManager.SendPluginEvent("addModel", pe);
                }
            }
        }

        /// <summary>
        /// Mirror of the workbench coroutine. From the start menu it clicks the current-scene
        /// entry; elsewhere it sends goToScene when the application is on the workbench, before
        /// addModel.
        /// </summary>
        public IEnumerator SelectReferenceModelAndGoToSceneCoroutine(int id, string modelName)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            UIStateManager uiStateMachine = UIStateManager.instance;
            UIManager uiManager = UIManager.instance;
            if (uiManager.isStartMenu)
            {
                uiManager.ShowLoadingScreen();
                yield return new WaitForSeconds(1.0f);

                if (appManager)
                {
                    var ms = appManager.selectedModelData;
                    if (ms)
                    {
                        PluginEvent pe = new PluginEvent();
                        pe.arg1 = ms.referenceId.ToString();
                        pe.arg2 = modelName;
                        appManager.SendPluginEvent("addModelFromRefDB", pe);
                    }
                }

                appManager.ClickStartMenuCurrentScene();
            }
            else
            {
                if (uiManager)
                {
                    uiManager.ShowLoadingScreen();
                    yield return new WaitForSeconds(1.0f);
                }

                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    PluginEvent pe = new PluginEvent();
                    appManager.SendPluginEvent("goToScene", pe);
                }

                if (appManager)
                {
                    var ms = appManager.selectedModelData;
                    if (ms)
                    {
                        PluginEvent pe = new PluginEvent();
                        pe.arg1 = ms.referenceId.ToString();
                        pe.arg2 = modelName;
                        appManager.SendPluginEvent("addModel", pe);
                    }
                }
            }
        }

        /// <summary>
        /// Records a reference-model selection for the workbench route. The direct start-menu path
        /// runs only when the start menu is shown and the application is in the start-menu state;
        /// in every other case UpdateModelLoadState takes over from Start.
        /// </summary>
        public void SelectReferenceModelAndGoToWB(int id, string modelName)
        {
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.TriggerModelLoadStart();
            selectedModelId = id;
            selectedModelName = modelName;
            selectedUserModel = false;
            selectedWorkbench = true;

            // In the direct path the model is added and the workshop opened within this call, and
            // modelLoadingState stays unchanged.
            if (UIManager.instance.isStartMenu)
            {
                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU)
                {
                    PluginEvent pe = new PluginEvent();
                    pe.arg1 = selectedModelId.ToString();
                    pe.arg2 = selectedModelName;
                    appManager.SendPluginEvent("addModelFromRefDB", pe);

                    appManager.ClickStartMenuWorkshop();
                }
                else
                {
                    modelLoadingState = ModelLoadingState.Start;
                }
            }
            else
            {
                modelLoadingState = ModelLoadingState.Start;
            }
        }

        /// <summary>
        /// Same as SelectReferenceModelAndGoToWB for the scene route; the direct path clicks the
        /// current-scene entry instead of the workshop.
        /// </summary>
        public void SelectReferenceModelAndGoToScene(int id, string modelName)
        {
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.TriggerModelLoadStart();

            selectedModelId = id;
            selectedModelName = modelName;
            selectedUserModel = false;
            selectedWorkbench = false;

            if (UIManager.instance.isStartMenu)
            {
                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_START_MENU)
                {
                    PluginEvent pe = new PluginEvent();
                    pe.arg1 = selectedModelId.ToString();
                    pe.arg2 = selectedModelName;
                    appManager.SendPluginEvent("addModelFromRefDB", pe);

                    appManager.ClickStartMenuCurrentScene();
                }
                else
                {
                    modelLoadingState = ModelLoadingState.Start;
                }
            }
            else
            {
                modelLoadingState = ModelLoadingState.Start;
            }
        }

        /// <summary>
        /// Entry point for user models. It always goes through the model-load machine, whose
        /// TriggerLoad step handles the start-menu case itself. The name is cleared because the
        /// user-model events send only the id.
        /// </summary>
        public void SelectModelAndGoToWB(int id)
        {
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.TriggerModelLoadStart();

            selectedModelId = id;
            selectedModelName = string.Empty;
            selectedUserModel = true;
            selectedWorkbench = true;

            modelLoadingState = ModelLoadingState.Start;
        }

        /// <summary>
        /// Scene-route twin of SelectModelAndGoToWB, with selectedWorkbench false so that
        /// TriggerLoad takes the current-scene branches.
        /// </summary>
        public void SelectModelAndGoToScene(int id)
        {
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.TriggerModelLoadStart();

            selectedModelId = id;
            selectedModelName = string.Empty;
            selectedUserModel = true;
            selectedWorkbench = false;

            modelLoadingState = ModelLoadingState.Start;
        }

        /// <summary>
        /// Ignored while a reload is running. It reloads the current model and scene from the
        /// database as a user model, and keeps the workbench route if the application is on the
        /// workbench.
        /// </summary>
        public void Reload()
        {
            if (reloadingState == ReloadingState.None)
            {
                LoadingManager loadingManager = LoadingManager.instance;
                loadingManager.TriggerModelLoadStart();

                ApplicationManager appManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;

                selectedModelId = databaseManager.GetCurrentModelId();
                selectedSceneId = databaseManager.GetCurrentSceneId();
                selectedModelName = string.Empty;
                selectedReferenceModel = false;
                selectedUserModel = true;
                selectedWorkbench = (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH);
                selectedSceneName = databaseManager.GetCurrentSceneName();

                reloadingState = ReloadingState.Start;
            }
        }

        /// <summary>
        /// Same guard as Reload(). The flag chooses a reference or a user model, so exactly one of
        /// the two selection flags is true, and the scene name is looked up from sceneId.
        /// </summary>
        public void Reload(int modelId, int sceneId, bool bReferenceModel)
        {
            if (reloadingState == ReloadingState.None)
            {
                LoadingManager loadingManager = LoadingManager.instance;
                loadingManager.TriggerModelLoadStart();

                ApplicationManager appManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;

                selectedModelId = modelId;
                selectedSceneId = sceneId;
                selectedModelName = string.Empty;
                selectedReferenceModel = bReferenceModel;
                selectedUserModel = !bReferenceModel;
                selectedWorkbench = (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH);
                selectedSceneName = databaseManager.GetSceneNameFromId(sceneId);

                reloadingState = ReloadingState.Start;
            }
        }

        /// <summary>
        /// Coroutine route for user models; start it with StartCoroutine. Both the sim_states query
        /// and selectModel take appManager.selectedModelId. When no UIManager exists, the coroutine
        /// ends without doing anything.
        /// </summary>
        public IEnumerator SelectModelAndGoToWBCoroutine(int id)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            UIManager uiManager = UIManager.instance;
            if (uiManager)
            {
                if (uiManager.isStartMenu)
                {
                    uiManager.ShowLoadingScreen();
                    yield return new WaitForSeconds(1.0f);

                    string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                    appManager.ExecuteQuery(query);
                    appManager.ClickStartMenuWorkshop();
                }
                else
                {
                    uiManager.ShowLoadingScreen();
                    yield return new WaitForSeconds(1.0f);

                    if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                    {
                        PluginEvent pe = new PluginEvent();
                        appManager.SendPluginEvent("goToWorkbench", pe);
                    }

                    if (appManager)
                    {
                        PluginEvent pe = new PluginEvent();
                        pe.arg1 = appManager.selectedModelId.ToString();
                        appManager.SendPluginEvent("selectModel", pe);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the pause menu first, even when no UIManager exists. Otherwise it mirrors the
        /// workbench coroutine with the current-scene entry and goToScene.
        /// </summary>
        public IEnumerator SelectModelAndGoToSceneCoroutine(int id)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            UIStateManager uiStateMachine = UIStateManager.instance;
            uiStateMachine.HidePauseMenu();

            UIManager uiManager = UIManager.instance;
            if (uiManager)
            {
                if (uiManager.isStartMenu)
                {
                    uiManager.ShowLoadingScreen();
                    yield return new WaitForSeconds(1.0f);

                    string query = "update sim_states set value = " + appManager.selectedModelId + " where param = 'model_id'";
                    appManager.ExecuteQuery(query);
                    appManager.ClickStartMenuCurrentScene();
                }
                else
                {
                    uiManager.ShowLoadingScreen();
                    yield return new WaitForSeconds(1.0f);

                    if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                    {
                        PluginEvent pe = new PluginEvent();
                        appManager.SendPluginEvent("goToScene", pe);
                    }

                    if (appManager)
                    {
                        PluginEvent pe = new PluginEvent();
                        pe.arg1 = appManager.selectedModelId.ToString();
                        appManager.SendPluginEvent("selectModel", pe);
                    }
                }
            }
        }

        /// <summary>
        /// Finds or loads the bundle for a prefab, instantiates the prefab from it and returns its
        /// Model component, or null. The bundle is tracked in m_ModelAssetBundles and the model in
        /// m_Models. Shader LOD and shadow quality are applied again in the finally block, even
        /// when creation fails.
        /// </summary>
        public Model CreateModelAvatar(string prefabName)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            LoadingManager loadingManager = LoadingManager.instance;

            Model model = null;
            AssetBundle bundle = null;

            try
            {
                appManager.loadingStatusMessage = "Creating Model";

                GameObject loadedModel = null;

                var prefabFilename = Path.GetFileName(prefabName);

                if (!loadedModel)
                {
                    try
                    {
                        var bundleExtension = Util.GetBundleExtension();

                        if (!bundle)
                        {
                            // First candidate: the lowercased file name with the bundle extension.
                            // The file must exist on disk, and an already loaded bundle is
                            // preferred to loading it again.
                            var bundleName = prefabFilename.ToLower() + "." + bundleExtension;
                            var assetBundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
                            if (!string.IsNullOrEmpty(bundleName))
                            {
                                if (File.Exists(assetBundlePath))
                                {
                                    bundle = GetLoadedBundle(assetBundlePath);
                                    if (!bundle)
                                    {
                                        bundle = LoadAssetBundle(assetBundlePath);
                                    }
                                }
                            }
                        }

                        // Fallback when the first candidate gave no bundle: the lowercased file
                        // name without an extension, with the same existence check and preference
                        // for a loaded bundle.
                        if (!bundle)
                        {
                            var lowerCasePrefabName = prefabFilename.ToLower();
                            var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                            if (!string.IsNullOrEmpty(lowerCasePrefabName))
                            {
                                if (File.Exists(assetBundlePath))
                                {
                                    bundle = GetLoadedBundle(assetBundlePath);
                                    if (!bundle)
                                    {
                                        bundle = LoadAssetBundle(assetBundlePath);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }

                try
                {
                    if (Application.isEditor)
                    {
                        if(!loadedModel && bundle)
                        {
                            // The asset is addressed as the prefab file name plus ".prefab" in its
                            // original letter case, while the bundle file name is lowercased.
                            loadedModel = bundle.LoadAsset<GameObject>(prefabFilename + ".prefab");
                        }
                    }
                    else
                    {
                        if(!loadedModel && bundle)
                        {
                            loadedModel = bundle.LoadAsset<GameObject>(prefabFilename + ".prefab");
                        }
                    }

                    if (loadedModel)
                    {
                        var prefabInstance = GameObject.Instantiate(loadedModel);
                        if(prefabInstance)
                        {
                            prefabInstance.transform.localPosition = Vector3.zero;
                            prefabInstance.transform.localRotation = Quaternion.identity;
                        }
                        // GetComponent returns null when the prefab root has no Model component,
                        // and the method then returns null.
                        model = prefabInstance.GetComponent<Model>();
                    }
                    else
                    {
                        Debug.Log("Prefab null." + prefabName);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                // The bundle is added only if it is not already tracked, so several avatars from
                // one bundle leave a single entry.
                if (bundle)
                {
                    if(!m_ModelAssetBundles.Contains(bundle))
                    {
                        m_ModelAssetBundles.Add(bundle);
                    }
                }

                if(model)
                {
                    loadingManager.AddModel(model);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                try
                {
                    appManager.SetupGlobalShaderLOD();
                    appManager.SetupShadowQuality();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            return model;
        }

        /// <summary>
        /// Same two-candidate bundle lookup and instantiation as CreateModelAvatar. It neither adds
        /// the bundle to m_ModelAssetBundles nor reapplies shader LOD or shadow quality.
        /// </summary>
        public Model CreateModelNetworkAvatar(string prefabName)
        {
            ApplicationManager appManager = ApplicationManager.instance;
            LoadingManager loadingManager = LoadingManager.instance;

            Model model = null;
            AssetBundle bundle = null;

            try
            {
                appManager.loadingStatusMessage = "Creating Model";

                GameObject loadedModel = null;

                var prefabFilename = Path.GetFileName(prefabName);

                if (!loadedModel)
                {
                    try
                    {
                        var bundleExtension = Util.GetBundleExtension();

                        if (!bundle)
                        {
                            var bundleName = prefabFilename.ToLower() + "." + bundleExtension;
                            var assetBundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
                            if (!string.IsNullOrEmpty(bundleName))
                            {
                                if (File.Exists(assetBundlePath))
                                {
                                    bundle = GetLoadedBundle(assetBundlePath);
                                    if (!bundle)
                                    {
                                        bundle = LoadAssetBundle(assetBundlePath);
                                    }
                                }
                            }
                        }

                        if (!bundle)
                        {
                            var lowerCasePrefabName = prefabFilename.ToLower();
                            var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                            if (!string.IsNullOrEmpty(lowerCasePrefabName))
                            {
                                if (File.Exists(assetBundlePath))
                                {
                                    bundle = GetLoadedBundle(assetBundlePath);
                                    if (!bundle)
                                    {
                                        bundle = LoadAssetBundle(assetBundlePath);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }

                try
                {
                    if (!loadedModel && bundle)
                    {
                        loadedModel = bundle.LoadAsset<GameObject>(prefabFilename + ".prefab");
                    }

                    if (loadedModel)
                    {
                        var prefabInstance = GameObject.Instantiate(loadedModel);
                        if (prefabInstance)
                        {
                            prefabInstance.transform.localPosition = Vector3.zero;
                            prefabInstance.transform.localRotation = Quaternion.identity;
                        }
                        model = prefabInstance.GetComponent<Model>();
                    }
                    else
                    {
                        Debug.Log("Prefab null." + prefabName);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                if (model)
                {
                    loadingManager.AddModel(model);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return model;
        }

        /// <summary>
        /// Replaces the controller's model synchronously: it marks the controller as loading,
        /// clears its avatar, creates the new avatar and links the two both ways. The finally block
        /// clears isLoading even if creation throws.
        /// </summary>
        public void LoadModel(string prefabName, ModelController modelController)
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;

                modelController.isLoading = true;
                modelController.modelAvatar = null;

                // Every child of modelGameObject is destroyed before the new avatar exists, so a
                // failed creation leaves the controller empty with modelAvatar null.
                Util.DestroyAllChildren(modelController.modelGameObject);

                modelController.modelPrefabName = prefabName;

                Model modelAvatar = CreateModelAvatar(prefabName);
                if (modelAvatar)
                {
                    modelAvatar.modelController = modelController;
                    modelController.modelAvatar = modelAvatar;

                    // Called while the avatar is still a root object, before any reparenting.
                    DontDestroyOnLoad(modelAvatar);

                    // Avatars of physics type PLANE_CSHARP stay at the root. Others go under
                    // modelGameObject with SetParent(..., false), which keeps the zeroed local
                    // position and rotation, so the avatar sits at its parent's origin.
                    if (modelAvatar.referenceModelSetupData.physicsType != Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
                    {
                        modelAvatar.transform.SetParent(modelController.modelGameObject.transform, false);
                    }
                    modelAvatar.InitialiseModel();
                }

                modelController.SetupQuality();

                // OnModelLoaded is reported when not connected, or when hosting and either the
                // controller has no ModelControllerView or its PhotonView belongs to this client.
                // A connected non-host never reports it here.
                if (MultiplayerConnector.isConnected)
                {
                    if (MultiplayerConnector.isHost)
                    {
                        ModelControllerView modelControllerView = modelController.GetComponent<ModelControllerView>();
                        if (modelControllerView)
                        {
                            PhotonView photonView = PhotonView.Get(modelControllerView);
                            if (photonView)
                            {
                                if (photonView.isMine)
                                {
                                    appManager.OnModelLoaded();
                                }
                            }
                        }
                        else
                        {
                            appManager.OnModelLoaded();
                        }
                    }
                }
                else
                {
                    appManager.OnModelLoaded();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                modelController.isLoading = false;
            }
        }

        /// <summary>
        /// Coroutine version of LoadModel that spreads the work over frames; start it with
        /// StartCoroutine. If no bundle with that file name is loaded, it first waits for an
        /// asynchronous read, then replaces the avatar and loads the prefab asynchronously. There
        /// is no try/finally, so an exception ends the coroutine with isLoading still true.
        /// </summary>
        public IEnumerator LoadNetworkModel(string prefabName, ModelController modelController)
        {
            modelController.isLoading = true;

            var bundlePath = GetBundlePathFromPrefab(prefabName);
            if (!IsAssetBundleLoaded(bundlePath))
            {
                // This overwrites modelAssetBundleCreateRequest, which the TriggerLoad steps poll.
                // No completed callback is attached, so this bundle is not added to
                // modelAssetBundles here.
                modelAssetBundleCreateRequest = LoadAssetBundleAsync(bundlePath);
                while (!modelAssetBundleCreateRequest.isDone)
                {
                    yield return null;
                }
            }

            ApplicationManager appManager = ApplicationManager.instance;

            modelController.modelAvatar = null;

            Util.DestroyAllChildren(modelController.modelGameObject);

            modelController.modelPrefabName = prefabName;

            yield return null;

            AssetBundle bundle = null;
            AssetBundleRequest bundleRequest = null;
            GameObject loadedModel = null;

            var prefabFilename = Path.GetFileName(prefabName);

            if (!loadedModel)
            {
                var bundleExtension = Util.GetBundleExtension();

                if (!bundle)
                {
                    var bundleName = prefabFilename.ToLower() + "." + bundleExtension;
                    var assetBundlePath = Path.Combine(Application.streamingAssetsPath, bundleName);
                    // In the editor both candidate paths point to the AssetBundles/Windows folder
                    // next to the project's Assets folder instead of the streaming assets folder.
                    if(Application.isEditor)
                    {
                            assetBundlePath = Path.Combine(Application.dataPath, "../AssetBundles/Windows/" + bundleName);
                    }
                    if (!string.IsNullOrEmpty(bundleName))
                    {
                        if (File.Exists(assetBundlePath))
                        {
                            bundle = GetLoadedBundle(assetBundlePath);
                            if (!bundle)
                            {
                                bundle = LoadAssetBundle(assetBundlePath);
                            }
                        }
                    }
                }

                if (!bundle)
                {
                    var lowerCasePrefabName = prefabFilename.ToLower();
                    var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                    if(Application.isEditor)
                    {
                        assetBundlePath = Path.Combine(Application.dataPath, "../AssetBundles/Windows/" + lowerCasePrefabName);
                    }
                    if (!string.IsNullOrEmpty(lowerCasePrefabName))
                    {
                        if (File.Exists(assetBundlePath))
                        {
                            bundle = GetLoadedBundle(assetBundlePath);
                            if (!bundle)
                            {
                                bundle = LoadAssetBundle(assetBundlePath);
                            }
                        }
                    }
                }
            }

            if (!loadedModel && bundle)
            {
                // bundleRequest is only awaited; loadedModel is then taken from a synchronous
                // LoadAsset call rather than from bundleRequest.asset.
                bundleRequest = bundle.LoadAssetAsync<GameObject>(prefabFilename + ".prefab");
            }

            if (bundleRequest != null)
            {
                while (!bundleRequest.isDone)
                {
                    yield return null;
                }
            }

            // Runs after the asynchronous request has finished, so LoadAsset here returns the
            // prefab that request has just loaded.
            if (!loadedModel && bundle)
            {
                loadedModel = bundle.LoadAsset<GameObject>(prefabFilename + ".prefab");
            }

            if (loadedModel)
            {
                var prefabInstance = GameObject.Instantiate(loadedModel);
                if (prefabInstance)
                {
                    prefabInstance.transform.localPosition = Vector3.zero;
                    prefabInstance.transform.localRotation = Quaternion.identity;
                }
                Model modelAvatar = prefabInstance.GetComponent<Model>();

                if (modelAvatar)
                {
                    modelAvatar.modelController = modelController;
                    modelController.modelAvatar = modelAvatar;

                    DontDestroyOnLoad(modelAvatar);

                    if (modelAvatar.referenceModelSetupData.physicsType != Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
                    {
                        modelAvatar.transform.SetParent(modelController.modelGameObject.transform, false);
                    }

                    // The avatar is marked as a network avatar before InitialiseModel runs.
                    modelAvatar.isNetworkAvatar = true;
                    modelAvatar.InitialiseModel();
                }
            }

            modelController.SetupQuality();

            if (MultiplayerConnector.isConnected)
            {
                if (MultiplayerConnector.isHost)
                {
                    ModelControllerView modelControllerView = modelController.GetComponent<ModelControllerView>();
                    if (modelControllerView)
                    {
                        PhotonView photonView = PhotonView.Get(modelControllerView);
                        if (photonView)
                        {
                            if (photonView.isMine)
                            {
                                appManager.OnModelLoaded();
                            }
                        }
                    }
                    else
                    {
                        appManager.OnModelLoaded();
                    }
                }
            }
            else
            {
                appManager.OnModelLoaded();
            }

            modelController.isLoading = false;
        }

        /// <summary>
        /// Overload for the application's main model controller; it does nothing when
        /// ApplicationManager has none.
        /// </summary>
        public void LoadModel(string prefabName)
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;
                if (appManager.modelController)
                {
                    LoadModel(prefabName, appManager.modelController);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Preloads the canopies, blades and tailblades component bundles under lowercase keys.
        /// With an empty cache, each is found by its lowercase file name among loaded bundles or
        /// loaded from disk.
        /// </summary>
        void OnJoinedRoom()
        {
            try
            {
                LoadComponentBundle("canopies");
                LoadComponentBundle("blades");
                LoadComponentBundle("tailblades");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Unlike the scenery and wallpaper loaders, this does not search the loaded bundles first.
        /// If "thumbs_models" is already loaded under another owner, LoadFromFile fails and the
        /// property stays null.
        /// </summary>
        public void LoadThumbsModelsBundle()
        {
            if (!thumbsModelsAssetBundle)
            {
                var bundlename = "thumbs_models";
                var lowerCasePrefabName = bundlename.ToLower();
                var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                thumbsModelsAssetBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
        }

        /// <summary>
        /// Releases the bundle only while quitting, with Unload(false), so thumbnails already taken
        /// from it stay valid.
        /// </summary>
        public void UnloadThumbsModelsBundle()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if(appManager.isQuitting && thumbsModelsAssetBundle)
            {
                thumbsModelsAssetBundle.Unload(false);
                thumbsModelsAssetBundle = null;
            }
        }

        /// <summary>
        /// Same direct load as LoadThumbsModelsBundle, for "thumbs_components", without a search of
        /// loaded bundles.
        /// </summary>
        public void LoadThumbsComponentsBundle()
        {
            if (!thumbsComponentsAssetBundle)
            {
                var bundlename = "thumbs_components";
                var lowerCasePrefabName = bundlename.ToLower();
                var assetBundlePath = Path.Combine(Application.streamingAssetsPath, lowerCasePrefabName);
                thumbsComponentsAssetBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
        }

        /// <summary>
        /// Keeps the bundle while the application is on the workbench and releases it with
        /// Unload(false) in any other application state.
        /// </summary>
        public void UnloadThumbsComponentsBundle()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if(appManager.applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
            {
                if (thumbsComponentsAssetBundle)
                {
                    thumbsComponentsAssetBundle.Unload(false);
                    thumbsComponentsAssetBundle = null;
                }
            }
        }
    }
}
