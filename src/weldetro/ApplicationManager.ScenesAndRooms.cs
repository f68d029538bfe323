using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;
using PRIBETRO;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace weldetro
{
    public partial class ApplicationManager : FBBehaviour
    {

        System.Collections.IEnumerator DestroyApplicationCoroutine(bool bQuit)
        {
            
            try
            {
                isQuitting = true;
                ModelController controller = modelController;
                if (controller)
                {
                    controller.gameObject.SetActive(false);
                }

                PhotonChatUI.Chat photonChat = PhotonChatUI.Chat.Instance;
                if (photonChat)
                {
                    photonChat.Disconnect();
                }

                MultiplayerConnector multiplayer = MultiplayerConnector.instance;
                if (multiplayer && multiplayer.IsConnected())
                {
                    multiplayer.Disconnect();

                    float timeout = Time.time + 10.0f;

                    while (!MultiplayerConnector.isDisconnected && timeout < Time.time)
                    {
                        System.GC.Collect();
                    }
                }



                System.GC.Collect();

                isQuit = true;
                // Destroy Plugin
                Debug.Log("Destroying pluginManager");
                if (m_EnableDLL && pluginManager)
                {
                    pluginManager.Destroy();
                }



                System.GC.Collect();

                Debug.Log("Destroying model controller");
                if (modelController)
                {
                    Util.Destroy(modelController.gameObject);
                    modelController = null;
                }

                System.GC.Collect();
                Debug.Log("Destroying sound manager");
                WeldetroSoundManager soundMgr = WeldetroSoundManager.instance;

                if (soundMgr && soundMgr.mp3Player)
                {
                    Util.Destroy(soundMgr.mp3Player.gameObject);
                    soundMgr.mp3Player = null;
                }

                if (soundMgr && soundMgr.bankLoader)
                {
                    Util.Destroy(soundMgr.bankLoader.gameObject);
                    soundMgr.bankLoader = null;
                }

                WeldetroRuntimeManager runtimeMgr = WeldetroRuntimeManager.Instance;
                if (runtimeMgr)
                {
                    Util.Destroy(runtimeMgr.gameObject);
                }

                if (soundMgr)
                {
                    Util.Destroy(soundMgr.gameObject);
                    soundMgr = null;
                }
                System.GC.Collect();

                Debug.Log("Destroying camera manager");
                CameraManager camMgr = CameraManager.instance;

                if (camMgr)
                {
                    Camera cam = camMgr.currentCamera;

                    if (cam)
                    {
                        cam.transform.SetParent(null);

                        CameraController cc = cam.GetComponent<CameraController>();

                        if (cc)
                        {
                            cc.enabled = false;
                        }
                    }

                    Util.Destroy(camMgr.gameObject);

                }
                System.GC.Collect();

                Debug.Log("Destroying tx");
                Transmitter txMgr = Transmitter.instance;

                if (txMgr)
                {
                    Util.Destroy(txMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying training manager");
                TrainingManager trainMgr = TrainingManager.instance;

                if (trainMgr)
                {
                    Util.Destroy(trainMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying input manager");
                WeldetroInputManager inputMgr = WeldetroInputManager.instance;

                if (inputMgr)
                {
                    Util.Destroy(inputMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying ui state manager");
                UIStateManager uiStatMgr = UIStateManager.instance;

                if (uiStatMgr)
                {
                    Util.Destroy(uiStatMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying ui manager");
                UIManager uiMgr = UIManager.instance;

                if (uiMgr)
                {
                    Util.DestroyAllChildren(uiMgr.gameObject);
                    System.GC.Collect();
                    Util.Destroy(uiMgr.gameObject);
                }
                System.GC.Collect();
                PluginManager.instance.DestroyApplicationManager();
                System.GC.Collect();


                List<GameObject> children = Util.GetChildren(gameObject);

                foreach (GameObject child in children)
                {
                    Debug.Log("Destroying child:" + child.name);
                    Util.Destroy(child);
                    System.GC.Collect();
                }

                System.GC.Collect();

                Debug.Log("Unload assetBundles");
                IEnumerable<AssetBundle> bundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (AssetBundle bundle in bundles)
                {
                    bundle.Unload(true);
                }

                System.GC.Collect();

                if (bQuit)
                {
                    allowQuitting = true;
                    Application.Quit();
                }


            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (bQuit)
                {
                    allowQuitting = true;
                    Application.Quit();
                }
            }

            yield return new WaitForSeconds(0);
        }

        void DestroyApplication(bool bQuit)
        {
            try
            {
                isQuitting = true;
                ModelController controller = modelController;
                if (controller)
                {
                    controller.gameObject.SetActive(false);
                }

                PhotonChatUI.Chat photonChat = PhotonChatUI.Chat.Instance;
                if (photonChat)
                {
                    photonChat.Disconnect();
                }

                MultiplayerConnector multiplayer = MultiplayerConnector.instance;
                if (multiplayer && multiplayer.IsConnected())
                {
                    multiplayer.Disconnect();

                    float timeout = Time.time + 10.0f;

                    while (!MultiplayerConnector.isDisconnected && timeout < Time.time)
                    {
                        System.GC.Collect();
                    }
                }

                

                System.GC.Collect();

                isQuit = true;
                // Destroy Plugin
                Debug.Log("Destroying pluginManager");
                if (m_EnableDLL && pluginManager)
                {
                    pluginManager.Destroy();
                }

                

                System.GC.Collect();

                Debug.Log("Destroying model controller");
                if (modelController)
                {
                    Util.Destroy(modelController.gameObject);
                    modelController = null;
                }

                System.GC.Collect();
                Debug.Log("Destroying sound manager");
                WeldetroSoundManager soundMgr = WeldetroSoundManager.instance;

                if (soundMgr && soundMgr.mp3Player)
                {
                    Util.Destroy(soundMgr.mp3Player.gameObject);
                    soundMgr.mp3Player = null;
                }

                if (soundMgr && soundMgr.bankLoader)
                {
                    Util.Destroy(soundMgr.bankLoader.gameObject);
                    soundMgr.bankLoader = null;
                }

                WeldetroRuntimeManager runtimeMgr = WeldetroRuntimeManager.Instance;
                if (runtimeMgr)
                {
                    Util.Destroy(runtimeMgr.gameObject);
                }

                if (soundMgr)
                {
                    Util.Destroy(soundMgr.gameObject);
                    soundMgr = null;
                }
                System.GC.Collect();

                Debug.Log("Destroying camera manager");
                CameraManager camMgr = CameraManager.instance;

                if (camMgr)
                {
                    Camera cam = camMgr.currentCamera;

                    if (cam)
                    {
                        cam.transform.SetParent(null);

                        CameraController cc = cam.GetComponent<CameraController>();

                        if (cc)
                        {
                            cc.enabled = false;
                        }
                    }

                    Util.Destroy(camMgr.gameObject);

                }
                System.GC.Collect();

                Debug.Log("Destroying tx");
                Transmitter txMgr = Transmitter.instance;

                if (txMgr)
                {
                    Util.Destroy(txMgr.gameObject);
                }
                System.GC.Collect();
                
                Debug.Log("Destroying training manager");
                TrainingManager trainMgr = TrainingManager.instance;

                if (trainMgr)
                {
                    Util.Destroy(trainMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying input manager");
                WeldetroInputManager inputMgr = WeldetroInputManager.instance;
                
                if (inputMgr)
                {                    
                    Util.Destroy(inputMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying ui state manager");
                UIStateManager uiStatMgr = UIStateManager.instance;
                
                if (uiStatMgr)
                {                 
                    Util.Destroy(uiStatMgr.gameObject);
                }
                System.GC.Collect();

                Debug.Log("Destroying ui manager");
                UIManager uiMgr = UIManager.instance;
                
                if (uiMgr)
                {
                    Util.DestroyAllChildren(uiMgr.gameObject);
                    System.GC.Collect();
                    Util.Destroy(uiMgr.gameObject);
                }
                System.GC.Collect();
                PluginManager.instance.DestroyApplicationManager();
                System.GC.Collect();


                List<GameObject> children = Util.GetChildren(gameObject);

                foreach(GameObject child in children)
                {
                    Debug.Log("Destroying child:" + child.name);
                    Util.Destroy(child);
                    System.GC.Collect();
                }

                System.GC.Collect();

                Debug.Log("Unload assetBundles");
                IEnumerable<AssetBundle> bundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (AssetBundle bundle in bundles)
                {
                    bundle.Unload(true);
                }

                System.GC.Collect();

                if (bQuit)
                {
                    allowQuitting = true;
                    Application.Quit();
                }


            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void OnApplicationQuit()
        {
            // Workaround for destroying at the right times on same thread
            if (!allowQuitting)
            {
                Application.CancelQuit();
                StartCoroutine(DestroyApplicationCoroutine(true));
            }
            System.GC.Collect();
        }

        
        public SceneryManager getSceneryManager()
        {
            return m_SceneryManager;
        }
      
        public void StartNetworking()
        {
        }

       

        public void JoinRoom()
        {
        }

        System.Collections.IEnumerator JoinChatCo()
        {
            yield return null;
            // Joined online only, as the chat dialog joins; the chat user is the Photon player's ID as text,
            // as the chat handler matches senders to players.
            ChatHandler chatHandler = ChatHandler.Instance;
            if (MultiplayerConnector.isConnected && MultiplayerConnector.inRoom && (chatHandler.Client == null || !chatHandler.Client.CanChat))
            {
                chatHandler.ChatUsername = PhotonNetwork.player.ID.ToString();
                chatHandler.StartChat();
                chatHandler.Connect();
            }
            yield return StartCoroutine(ConnectService());
        }


        void OnJoinedRoom()
        {
            try
            {
                if (string.IsNullOrEmpty(playerName))
                {
                    playerName = PlayerPrefs.GetString("playerName", "Player");
                }

                MultiplayerConnector.isJoiningRoom = false;
                if (MultiplayerConnector.isConnected)
                {
                    CreateNeworkPilotObject();
                }

                SetupStartPositions();
                PhotonNetwork.automaticallySyncScene = false;

                if (MultiplayerConnector.isHost)
                {
                    UpdateCurrentRoomState();
                }
                else
                {
                    Room room = PhotonNetwork.room;
                    if (room != null)
                    {

                        json.session session = MultiplayerConnector.getSessionInfo(room);

                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.type = "onJoinRoom";
                        pluginEvent.arg1 = JsonUtility.ToJson(session);
                        string jsonData = JsonUtility.ToJson(pluginEvent);

                        if (m_EnableDLL)
                        {
                            pluginManager.PostPluginEvent("onJoinRoom", jsonData);
                        }
                    }
                }

                PhotonChatUI.Chat photonChat = chat;
                if (photonChat)
                {
                    photonChat.gameObject.SetActive(true);
                }

                StartCoroutine(JoinChatCo());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            

        }

        void OnLeftRoom()
        {
            try
            {
                PhotonNetwork.automaticallySyncScene = false;

                if (enableSpectatorMode)
                {
                    enableSpectatorMode = false;
                }

                HideSpectatorUI();

                CreatePlayerObject();
                if (m_RaceController)
                {
                    Destroy(m_RaceController);
                    m_RaceController = null;
                }

                PhotonChatUI.Chat photonChat = chat;
                if (photonChat)
                {
                    photonChat.gameObject.SetActive(false);
                }

                // We can do this because we've left the room, we won't start a networked player
                SetupStartPositions();

                

            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        void OnDisconnectedFromPhoton()
        {
            HideSpectatorUI();
            PhotonChatUI.Chat photonChat = chat;
            if (photonChat)
            {
                photonChat.gameObject.SetActive(false);
            }

            if (m_RaceController)
            {
                Destroy(m_RaceController);
                m_RaceController = null;
            }
        }
        void CreatePlayerObject()
        {
            loadingStatusMessage = "Creating Player";
            LoadingManager loadingManager = LoadingManager.instance;
            if (m_ModelControllerPrefab)
            {

            
                GameObject playerObject = GameObject.Instantiate(m_ModelControllerPrefab);
                
                if (playerObject)
                {
                    ModelController controller = playerObject.GetComponent<ModelController>();

                    if (controller)
                    {
                        if (m_ModelController)
                        {
                            Model avatar = m_ModelController.modelAvatar;

                            if (avatar)
                            {
                                avatar.transform.SetParent(controller.modelGameObject.transform, false);
                                controller.modelAvatar = avatar;
                                avatar.modelController = controller;
                            }
                            else if (controller)
                            {
                                loadingManager.LoadModel(modelPrefabName, controller);
                            }
                        }
                        else if (controller)
                        {
                            loadingManager.LoadModel(modelPrefabName, controller);
                        }

                        if (controller.modelAvatar)
                        {
                            controller.modelAvatar.isNetworkAvatar = false;
                        }
                    }
                    
                    if (pilotObject)
                    {
                        GameObject.Destroy(pilotObject);
                        pilotObject = null;
                        modelController = null;
                    }

                    modelController = playerObject.GetComponent<ModelController>();
                    pilotObject = playerObject;
                }
            }
            else
            {
                Debug.LogError("No model controller prefab set.");
            }
        }

        void CreateNeworkPilotObject()
        {
            try
            {
                loadingStatusMessage = "Creating Player";
                LoadingManager loadingManager = LoadingManager.instance;

                GameObject m_networkedPlayer = PhotonNetwork.Instantiate("prefabs/ModelControllerPlayer", Vector3.zero, Quaternion.identity, 0);
                ModelController controller = m_networkedPlayer.GetComponent<ModelController>();

                if (controller)
                {
                    if (controller.modelGameObject)
                    {
                        controller.modelGameObject.SetActive(false);
                    }
                    controller.isNetworkPlayer = true;
                    controller.playerId = PhotonNetwork.player.ID;
                }

                PluginEvent pluginEvent = new PluginEvent();




                SendPluginEvent("createPlayerObject", pluginEvent);



                if (m_ModelController)
                {
                    Model avatar = m_ModelController.modelAvatar;

                    if (avatar)
                    {
                        avatar.transform.SetParent(controller.modelGameObject.transform, false);
                        controller.modelAvatar = avatar;
                        avatar.modelController = controller;
                    }
                    else if (controller)
                    {
                        loadingManager.LoadModel(modelPrefabName, controller);
                    }
                }
                else if (controller)
                {
                    loadingManager.LoadModel(modelPrefabName, controller);
                }


                if (modelController)
                {
                    modelController.modelAvatar = null;

                    controller.modelPrefabName = modelController.modelPrefabName;
                }
                if (pilotObject)
                {
                    GameObject.DestroyImmediate(pilotObject);
                    pilotObject = null;
                    modelController = null;
                }

                modelController = m_networkedPlayer.GetComponent<ModelController>();
                pilotObject = m_networkedPlayer;



            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        public int CreatePluginModelData(string jsonData)
        {
            
            return 0;
        }

        public void DestroyModelAvatar(int modelId)
        {
           
        }

        public void SetModelAvatarTransform(int modelId, Vector3 position, Quaternion rotation)
        {
            
        }

        public void SetModelAvatarData(int modelId, string data)
        {
            
        }

        public bool IsCollidingWithModel(Vector3 pos, float radius)
        {
            ModelController[] controllers = FindObjectsOfType<ModelController>();
            foreach(ModelController mc in controllers)
            {
                Vector3 pos1 = mc.transform.position;
                pos1.y = 0;
                pos.y = 0;
                float distance = (pos1 - pos).magnitude;

                if ( distance < radius)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetStartTransform(Vector3 modelPosition, Quaternion modelOrientation)
        {
            modelStartPosition = modelPosition;
            modelStartRotation = modelOrientation;
            
            if (m_EnableDLL)
            {
                pluginManager.SetModelStartPosition(modelPosition);
                pluginManager.SetModelStartOrientation(modelOrientation);
            }
        }

        public void SetupStartPositions()
        {
            Vector3 modelStart = Vector3.zero;
            Quaternion modelOrientation = Quaternion.identity;
            WeldetroVec camPos = WeldetroVec.zero;

            if (MultiplayerConnector.inRoom)
            {
                // Find ModelStart for Multiplayer Start Position
                ModelStart mideol = FindObjectOfType<ModelStart>();
                if (mideol)
                {
                    cameraStartPosition = mideol.transform.position;
                }

                // Get all the ModelStart positions
                // Shuffle the positions
                // Loop through the shuffled positions
                // Check if we're colliding with another ModelController
                // If so, skip, if not assign as start position.
                List<ModelStartPosition> startPositions = new List<ModelStartPosition>(FindObjectsOfType<ModelStartPosition>());
                FBCollectionUtil.Shuffle(ref startPositions);
                for (int i = 0; i < startPositions.Count; i++)
                {
                    ModelStartPosition pos = startPositions[i];
                    if (IsCollidingWithModel(pos.transform.position, 2))
                    {
                        continue;
                    }

                    modelStart = pos.transform.position;
                    modelOrientation = pos.transform.rotation;


                    WeldetroVec firstStartPositon = WeldetroVec.zero;
                    firstStartPositon.x = modelStart.x;
                    firstStartPositon.y = modelStart.y;
                    firstStartPositon.z = modelStart.z;

                    WeldetroVec firstStartRot = WeldetroVec.zero;
                    firstStartRot.x = modelOrientation.x;
                    firstStartRot.y = modelOrientation.y;
                    firstStartRot.z = modelOrientation.z;
                    firstStartRot.w = modelOrientation.w;

                    if (!isRaceMode)
                    {


                        if (modelStart != Vector3.zero && m_EnableDLL)
                        {
                            modelStartPosition = modelStart;
                            modelStartRotation = modelOrientation;

                            pluginManager.SetModelStartPosition(modelStart);
                            pluginManager.SetModelStartOrientation(modelOrientation);

                            break;
                        }
                    }
                    else
                    {
                        if (modelStart != Vector3.zero && m_EnableDLL)
                        {
                            modelStartPosition = modelStart;
                            modelStartRotation = modelOrientation;

                            pluginManager.SetModelStartPosition(modelStart);
                            pluginManager.SetModelStartOrientation(modelOrientation);

                            break;
                        }
                    }
                }
            }
            else
            {
                bool is3d = false;
                Scenery scenery = FindObjectOfType<Scenery>();
                if (scenery)
                {
                    is3d = scenery.is3d;
                }
                ModelStart modelStarter = FindObjectOfType<ModelStart>();

                if (modelStarter)
                {
                    cameraStartPosition = modelStarter.transform.position;

                    ModelStartPosition[] positions = FindObjectsOfType<ModelStartPosition>();



                    foreach (ModelStartPosition pos in positions)
                    {
                        if (!pos.isMainStartPosition)
                        {
                            continue;
                        }

                        modelStart = pos.transform.position;
                        modelOrientation = pos.transform.rotation;


                        WeldetroVec firstStartPositon = WeldetroVec.zero;
                        firstStartPositon.x = modelStart.x;
                        firstStartPositon.y = modelStart.y;
                        firstStartPositon.z = modelStart.z;

                        WeldetroVec firstStartRot = WeldetroVec.zero;
                        firstStartRot.x = modelOrientation.x;
                        firstStartRot.y = modelOrientation.y;
                        firstStartRot.z = modelOrientation.z;
                        firstStartRot.w = modelOrientation.w;


                        if (!isRaceMode)
                        {

                        
                                modelStartPosition = modelStart;
                                modelStartRotation = modelOrientation;

                                pluginManager.SetModelStartPosition(modelStart);
                                pluginManager.SetModelStartOrientation(modelOrientation);

                        }
                        else
                        {
                                modelStartPosition = modelStart;
                                modelStartRotation = modelOrientation;

                                pluginManager.SetModelStartPosition(modelStart);
                                pluginManager.SetModelStartOrientation(modelOrientation);

                        }
                        break;
                    }

                    
                }
            }

            // Set cameras
            camPos.x = cameraStartPosition.x;
            camPos.y = cameraStartPosition.y;
            camPos.z = cameraStartPosition.z;
            if (m_EnableDLL)
            {
                pluginManager.SetCameraPosition(camPos);
            }




        }

        void SetupLevel(int level)
        {
            try
            {
                Terrain t = Terrain.activeTerrain;
                if (t)
                {
                    t.collectDetailPatches = false;
                }
                Debug.Log("OnLevelWasLoaded " + level);

                SceneryManager sm = SceneryManager.instance;
                if (sm)
                {
                    sm.createCollision();
                }
                SendPluginEvent("OnLevelWasLoaded", new PluginEvent());

                Scenery scenery = FindObjectOfType<Scenery>();

                if (scenery)
                {

                    CameraManager cm = CameraManager.instance;
                    if (cm)
                    {

                        cm.SetSkyboxEnable(scenery.showSkybox, scenery.clearColour);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void ResetLevel(int level)
        {
            try
            {
                Vector3 modelStart = Vector3.zero;
                WeldetroVec camPos = WeldetroVec.zero;

                // Get MS and DropPosition for Camera
                GameObject ms = GameObject.Find("ModelStart");
                if (ms)
                {
                    cameraStartPosition = ms.transform.position;

                    GameObject dp = GameObject.Find("DropPosition");
                    if (dp)
                    {
                        modelStart = dp.transform.position;
                        if (modelStart != Vector3.zero)
                        {
                            if (m_EnableDLL)
                            {
                                pluginManager.SetModelStartPosition(modelStart);
                            }
                        }
                    }
                }
                else
                {
                    cameraStartPosition = Vector3.zero;
                }

                // Set cameras
                camPos.x = cameraStartPosition.x;
                camPos.y = cameraStartPosition.y;
                camPos.z = cameraStartPosition.z;
                if (m_EnableDLL)
                {
                    pluginManager.SetCameraPosition(camPos);
                }

                Terrain t = Terrain.activeTerrain;
                if (t)
                {
                    t.collectDetailPatches = false;
                }
                Debug.Log("OnLevelWasLoaded " + level);

                SceneryManager sm = SceneryManager.instance;
                if (sm)
                {
                }
                SendPluginEvent("OnLevelWasLoaded", new PluginEvent());

                Scenery scenery = FindObjectOfType<Scenery>();

                if (scenery)
                {

                    CameraManager cm = CameraManager.instance;
                    if (cm)
                    {

                        cm.SetSkyboxEnable(scenery.showSkybox, scenery.clearColour);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);

            }
        }

        public void SetupGlobalShaderLOD()
        {
            // Set shader global LOD
            try
            {
                bool preferSimpleLighting = GetSettingAsBool("simple_lighting", false);

                // for testing
                if (PlayerPrefs.HasKey("simple_lighting"))
                {
                    preferSimpleLighting = PlayerPrefs.GetInt("simple_lighting", 0) == 1 ? true : false;
                }

                if (!preferSimpleLighting)
                {
                    int lodOffset = 0;
                    UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                    if ((applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH || scene.name.Contains("Workbench")))
                    {
                        // ADD FOR WORKBENCH
                        lodOffset = 200;
                    }
                    else
                    {
                        lodOffset = 0;
                    }

                    switch (renderQuality)
                    {
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                            Shader.globalMaximumLOD = 50 + lodOffset;
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                            Shader.globalMaximumLOD = 100 + lodOffset;
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                            Shader.globalMaximumLOD = 100 + lodOffset;
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                            Shader.globalMaximumLOD = 200 + lodOffset;
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                            Shader.globalMaximumLOD = 300 + lodOffset;
                            break;
                    }
                }
                else
                {
                    if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH || SceneManager.GetActiveScene().name.Contains("Workbench"))
                    {
                        Shader.globalMaximumLOD = 200;
                    }
                    else
                    {
                        Shader.globalMaximumLOD = 100;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SceneWasUnloadedCallback(Scene scene)
        {
            sceneUnloaded?.Invoke(scene);
			currentSceneLoaded = -1;
        }

        System.Collections.IEnumerator SetModelLoadCompleteCoroutine(float delay, bool val)
        {
            float timeElapsed = 0;

            while (timeElapsed < delay)
            {
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            ModelController controller = modelController;
            if (controller)
            {
                controller.isLoading = false;
                yield return null;
                controller.SetVisible(true);
            }
            
            yield return null;
        }

        public void TriggerSceneReady(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                if (sceneReady != null)
                {
                    sceneReady.Invoke(scene, loadSceneMode);
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void TriggerUiReady()
        {
            try
            {
                if (uiReady != null)
                {
                    uiReady.Invoke(0);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        System.Collections.IEnumerator SetSceneLoadCompleteCoroutine(float delay, bool val, Scene scene, LoadSceneMode loadSceneMode)
        {
            float timeElapsed = 0;

            while (timeElapsed < delay)
            {
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            try
            {
                sceneReady?.Invoke(scene, loadSceneMode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            yield return null;
        }

        public void SceneWasLoadedCallback(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                SetupStartPositions();

                try
                {
                    sceneLoaded?.Invoke(scene, loadSceneMode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                pluginManager.SetLoadComplete(true);

                currentSceneLoaded = scene.buildIndex;


            }

            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void SetLoadComplete(float delay, bool val, Scene scene, LoadSceneMode loadSceneMode)
        {
            StartCoroutine(SetSceneLoadCompleteCoroutine(delay, val, scene, loadSceneMode));
        }

        public void SceneWasUnloaded(Scene scene)
        {
            try
            {
                isSceneReady = false;
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    Resources.UnloadUnusedAssets();
                }
                if (isRaceMode)
                {
                    if (selectedScenery)
                    {
                        if (!selectedScenery.isRaceTrack)
                        {
                            isRaceMode = false;
                        }
                    }
                }
                System.GC.Collect();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void JoinRoomLevelLoad()
        {
            try
            {
                if (m_JoinRoomOnLevelLoad)
                {
                    if (m_CurrentSession != null)
                    {
                        isRaceMode = (m_CurrentSession.type == "race");
                    }

                    if (MultiplayerConnector.isConnected && MultiplayerConnector.isLobbyReady)
                    {
                        if (PhotonNetwork.insideLobby)
                        {
                            MultiplayerConnector.isJoiningRoom = true;
                            PhotonNetwork.JoinRoom(sessionId);
                        }

                    }

                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public IEnumerator CreateRoomOnLevelLoad()
        {
            while (pluginManager.getGameState() != PluginManager.GameState.E_GAME_STATE_WAITING_FOR_PLAYERS)
            {
                yield return null;
            }

            createRoomOnLevelLoadComplete = true;
            StartCoroutine(MultiplayerRoomOpenProcess());

            yield return null;
        }

        public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                if (enterRaceModeOnLevelLoad)
                {
                    isRaceMode = true;
                    enterRaceModeOnLevelLoad = false;
                }
                if (m_IsInitialised)
                {
                    m_CurrentScenery = FindObjectOfType<Scenery>();
                    SetupLevel(scene.buildIndex);
                    AdjustSettingsManager asm = FindObjectOfType<AdjustSettingsManager>();
                    if (asm)
                    {
                        Terrain[] terrains = FindObjectsOfType<Terrain>();
                        asm.SetMainTerrain(terrains);
                        if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                        {
                            asm.enabled = false;
                        }
                        else
                        {
                            asm.enabled = true;
                        }
                    }

                    SetupGlobalShaderLOD();
                    SetupShadowQuality();

                    RealtimeReflection[] realtimeProbes = FindObjectsOfType<RealtimeReflection>();
                    foreach(RealtimeReflection realtimeProbe in realtimeProbes)
                    {
                        realtimeProbe.isResetNeeded = true;
                    }
                    if (m_ModelController)
                    {
                        Model avatar = m_ModelController.modelAvatar;
                        if (avatar)
                        {
                            PlayerPrefs.SetString("ModelId", avatar.modelId.ToString());
                        }
                    }
                    PlayerPrefs.Save();
                    UIManager uiManager = UIManager.instance;

                    if (uiManager)
                    {
                        if (uiManager.isStartMenu)
                        {
                            pluginManager.Unload();
                        }

                        if (isRaceMode && applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                        {
                            Dialog d = uiManager.GetDialog("race_session_start");
                            if (d)
                            {
                                d.Show();
                            }
                        }

                    }


                    if (m_CreateRoomOnLevelLoad)
                    {
                        m_CreateRoomOnLevelLoad = false;
                        StartCoroutine(CreateRoomOnLevelLoad());
                    }




                    // Check if this scene is a scenery object
                    Scenery s = FindObjectOfType<Scenery>();
                    if (s)
                    {
                        if (s.data)
                        {
                            selectedScenery = s.data;
                        }
                        else
                        {
                            Debug.LogWarning("Scene data not set: " + Application.loadedLevelName);
                        }
                    }
                }

                if (MultiplayerConnector.inRoom)
                {
                    StartCoroutine(JoinChatCo());
                }

                if (isRaceMode)
                {
                    if (selectedScenery)
                    {
                        if (!selectedScenery.isRaceTrack)
                        {
                            isRaceMode = false;
                        }
                    }
                }

                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    Resources.UnloadUnusedAssets();
                }
                

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                isSceneLoading = false;
                isSceneReady = true;
            }
        }

        public void InitInputState()
        {
            try
            {
                CameraManager camMgr = CameraManager.instance;

                m_InputState.audioListenerState = new WeldetroAudioListenerState();
                m_InputState.playerInputState = new WeldetroPlayerInputState();
                m_InputState.cameraData = new WeldetroCameraData();
                m_InputState.cameraTransform = new WeldetroTransform();

                int numFunctions = 128;
                int numButtons = 128;

                CameraController cc = camMgr.GetCameraController();
                if (cc)
                {
                    m_InputState.cameraData = cc.GetData();
                }
                m_InputState.playerInputState.functions = new float[numFunctions];
                m_InputState.playerInputState.axes = new float[numFunctions];
                m_InputState.playerInputState.rawAxes = new float[numFunctions];
                m_InputState.playerInputState.prevRawAxes = new float[numFunctions];
                m_InputState.playerInputState.map = new int[numFunctions];
                m_InputState.playerInputState.channel = new int[numFunctions];
                m_InputState.playerInputState.values = new int[numFunctions];
                m_InputState.playerInputState.buttons = new int[numButtons];
                m_InputState.playerInputState.reversed = new int[numFunctions];
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.functions, 0.0f);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.axes, 0.0f);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.rawAxes, 0.0f);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.prevRawAxes, 0.0f);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.map, 0);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.channel, 0);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.values, 0);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.buttons, 0);
                FBCollectionUtil.MemSet(ref m_InputState.playerInputState.reversed, 0);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
