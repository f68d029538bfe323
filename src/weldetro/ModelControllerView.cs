/*
 * Keeps one model controller in step across the players in a networked room: the owning player
 * sends its state and the other players apply it to their copy. The owner streams a fixed sequence
 * of values through OnPhotonSerializeView and also sends a JSON snapshot by RPC, every 3 seconds
 * or on every pass while resetting. Component setups are queued in m_SendModelSetupQueue and sent
 * in batches. Receivers buffer incoming setups in m_ReceiverModelSetupQueue and apply them to the
 * avatar once the model is nearly still or enters normal flight. UpdateView drives all timed work
 * and must be called repeatedly from outside, as the class defines no Update of its own. The
 * shared isSetupDirty flag is raised by joins, resets and flight entry, and is cleared only when a
 * setup is actually posted or requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Implementing IPunObservable lets an observing view call OnPhotonSerializeView. The component
    /// expects a ModelController on the same GameObject, which Awake and Start fetch.
    /// </summary>
    public class ModelControllerView : MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// The inspector value is overwritten by GetComponent in both Awake and Start, so the
        /// sibling component always wins.
        /// </summary>
        [SerializeField]
        private ModelController m_ModelController;

        /// <summary>
        /// Holds the raw JSON strings received through OnPostModelSetupRPC, never empty ones.
        /// UpdateLogic or OnEnterFlightState decode them, and the list is cleared after each pass.
        /// </summary>
        [SerializeField]
        private List<string> m_ReceiverModelSetupQueue = new List<string>();

        /// <summary>
        /// Holds the JSON component setups built by PostModelSetup and its overload. Each string
        /// goes out as a separate OnPostModelSetupRPC to the other players, and the list is then
        /// cleared.
        /// </summary>
        [SerializeField]
        private List<string> m_SendModelSetupQueue = new List<string>();

        /// <summary>
        /// Scratch list reused by PostModelSetup and PostModelSetupCoroutine; it is cleared and
        /// refilled from the avatar's dictionary on each build.
        /// </summary>
        [SerializeField]
        private List<json.component_data> m_ComponentsData = new List<json.component_data>();

        /// <summary>
        /// Network time at Start and again at OnJoinedRoom. timeSinceJoined gates the setup
        /// exchange at 15 seconds and remote visibility at 5 seconds.
        /// </summary>
        [SerializeField]
        private double m_TimeJoined;

        [SerializeField]
        private double m_TimeLoaded;

        /// <summary>
        /// Raised whenever the model setup should be exchanged again. UpdateView lowers it only
        /// after the owner posts or a remote copy requests.
        /// </summary>
        [SerializeField]
        private bool m_IsSetupDirty;

        /// <summary>
        /// Each next-update field holds a Time.time deadline. They all start at zero, so the first
        /// check fires at once.
        /// </summary>
        private float m_ReceiverNextQueueUpdate;

        private float m_SendNextQueueUpdate;

        private float m_NextUpdateAvatar;

        private float m_NextUpdatePlayerText;

        public bool isSetupDirty
        {
            get => m_IsSetupDirty;
            set => m_IsSetupDirty = value;
        }

        public double timeJoined
        {
            get => m_TimeJoined;
            set => m_TimeJoined = value;
        }

        /// <summary>
        /// Seconds spent in the room, measured on the network clock. For example, joined at 100.0
        /// with the clock now at 116.5 gives 16.5, which passes UpdateView's "&gt; 15" gate.
        /// </summary>
        public double timeSinceJoined => PhotonNetwork.time - m_TimeJoined;

        public double timeLoaded
        {
            get => m_TimeLoaded;
            set => m_TimeLoaded = value;
        }

        public double timeSinceLoaded => PhotonNetwork.time - m_TimeLoaded;

        public ModelController modelController
        {
            get => m_ModelController;
            set => m_ModelController = value;
        }

        /// <summary>
        /// Both branches must handle the same 13 values in the same order and with the same types,
        /// because the stream is positional. A value added on one side only shifts every later
        /// read.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            try
            {
                var modelController = this.modelController;
                // When there is no controller, nothing is written or read for this view. Both
                // sides make the same check.
                if (!modelController)
                    return;

                // Only the owner's side writes; every other player takes the read branch.
                if (stream.isWriting)
                {
                    // authoritative state

                    // queries
                    var appMgr = ApplicationManager.instance;

                    var modelReferenceId = modelController.modelReferenceId;
                    // Serialize with ref writes the local value when writing and replaces it with
                    // the received value when reading. That is why the read branch first copies
                    // the current value into a local variable.
                    stream.Serialize(ref modelReferenceId);

                    var isVisible = modelController.isVisible;
                    stream.Serialize(ref isVisible);

                    // The application state comes from the global ApplicationManager, not from the
                    // controller. Receivers therefore get the sender's app-wide state and store it
                    // on their copy of the controller.
                    var applicationState = (int)ApplicationManager.instance.applicationState;
                    stream.Serialize(ref applicationState);

                    var modelState = (int)modelController.modelState;
                    stream.Serialize(ref modelState);

                    var modelFlightState = (int)modelController.modelFlightState;
                    stream.Serialize(ref modelFlightState);

                    var playerId = modelController.playerId;
                    stream.Serialize(ref playerId);

                    var linearVelocity = modelController.linearVelocity;
                    var angularVelocity = modelController.angularVelocity;
                    stream.Serialize(ref linearVelocity);
                    stream.Serialize(ref angularVelocity);

                    var isResetting = modelController.IsResetting();
                    stream.Serialize(ref isResetting);

                    var isReady = modelController.IsReady();
                    stream.Serialize(ref isReady);

                    var isLoading = modelController.isLoading;
                    stream.Serialize(ref isLoading);

                    // Only the presence of an avatar is sent, not the avatar itself.
                    var avatarAvailable = modelController.modelAvatar != null;
                    stream.Serialize(ref avatarAvailable);

                    var timeSinceReset = modelController.timeSinceReset;
                    stream.Serialize(ref timeSinceReset);
                }
                else
                {
                    // remote state

                    var modelReferenceId = 0;
                    // The reference id is read only to keep the stream aligned and is then
                    // dropped. It reaches the controller only through ReadNetworkData.
                    stream.Serialize(ref modelReferenceId);

                    var isVisible = modelController.isVisible;
                    stream.Serialize(ref isVisible);
                    modelController.isVisible = isVisible;

                    var applicationState = (int)modelController.applicationState;
                    stream.Serialize(ref applicationState);
                    modelController.applicationState = (WeldetroTypes.ApplicationState)applicationState;

                    var modelState = (int)modelController.modelState;
                    stream.Serialize(ref modelState);
                    modelController.modelState = (Model.ModelStates)modelState;

                    var modelFlightState = (int)modelController.modelFlightState;
                    stream.Serialize(ref modelFlightState);
                    modelController.modelFlightState = (Model.ModelFlightStates)modelFlightState;

                    var playerId = modelController.playerId;
                    stream.Serialize(ref playerId);
                    modelController.playerId = playerId;

                    var linearVelocity = modelController.linearVelocity;
                    var angularVelocity = modelController.angularVelocity;
                    stream.Serialize(ref linearVelocity);
                    stream.Serialize(ref angularVelocity);
                    modelController.linearVelocity = linearVelocity;
                    modelController.angularVelocity = angularVelocity;

                    // isResetting is consumed but not applied; avatarAvailable and timeSinceReset
                    // below are handled the same way.
                    var isResetting = false;
                    stream.Serialize(ref isResetting);

                    var isReady = false;
                    stream.Serialize(ref isReady);
                    // isReady set here feeds the !isReady branch in UpdateNetworkAvatarVisibility,
                    // which keeps a remote model hidden.
                    modelController.isReady = isReady;

                    var isLoading = false;
                    stream.Serialize(ref isLoading);
                    modelController.isLoading = isLoading;

                    var avatarAvailable = false;
                    stream.Serialize(ref avatarAvailable);

                    var timeSinceReset = 0f;
                    stream.Serialize(ref timeSinceReset);
                }
            }
            catch (Exception e)
            {
                // An exception midway leaves the remaining values of this message unhandled. It is
                // logged and not rethrown.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Fills a snapshot for OnPostModelData. The viewId is set only when a view is found;
        /// otherwise the field keeps whatever the caller passed in. The name comes from the local
        /// ApplicationManager, not from the controller.
        /// </summary>
        public virtual void WriteNetworkData(ref json.model_ctrl_network_data data)
        {
            try
            {
                var photonView = PhotonView.Get(this);
                if (photonView)
                {
                    data.viewId = photonView.viewID;
                }

                var appMgr = ApplicationManager.instance;

                // gameplay data 
                var playerName = appMgr.playerName;
                data.multiplayerName = playerName;

                data.sModelPrefabName = modelController.modelPrefabName;
                data.iModelReferenceId = modelController.modelReferenceId;
                data.iApplicationState = (int)modelController.applicationState;
                data.iModelState = (int)modelController.modelState;
                data.iPlayerId = modelController.playerId;
                data.bIsVisible = modelController.isVisible;

                data.vel = modelController.linearVelocity;
                data.angVel = modelController.angularVelocity;

                var isResetting = modelController.IsResetting();
                data.bIsResetting = isResetting;

                data.bIsSpectator = modelController.isSpectator;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Applies a snapshot to a remote copy. Fields are assigned in order, so an exception
        /// partway leaves the earlier fields updated and the later ones untouched.
        /// </summary>
        public virtual void ReadNetworkData(json.model_ctrl_network_data data)
        {
            try
            {
                var playerName = data.multiplayerName;
                modelController.playerName = playerName;

                // set name
                RacerName nameText;
                // Assumes the name object carries a RacerName; an empty incoming name leaves the
                // shown text unchanged, although the controller's playerName is still overwritten
                // above.
                if (modelController.playerNameObject)
                {
                    nameText = modelController.playerNameObject.GetComponent<RacerName>();
                    if (!string.IsNullOrEmpty(playerName))
                    {
                        nameText.SetText(playerName);
                    }
                }

                if (modelController.playerNameObject)
                {
                    if (!modelController.playerNameObject.activeSelf)
                        modelController.playerNameObject.SetActive(true);
                }

                // update model prefab name
                modelController.modelPrefabName = data.sModelPrefabName;
                var modelReferenceId = data.iModelReferenceId;
                modelController.isVisible = data.bIsVisible;

                // A reload happens only when a non-zero id changes. For example, current 7 and
                // incoming 9 destroys the avatar for the old modelDataId (if that is non-zero) and
                // creates plugin data from the JSON {modelReferenceId: 9}. Current 0 and incoming
                // 9 only stores 9.
                if (modelController.modelReferenceId != 0 && modelController.modelReferenceId != modelReferenceId)
                {
                    var appMgr = ApplicationManager.instance;
                    if (appMgr)
                    {
                        // destroy plugin model data
                        if (modelController.modelDataId != 0)
                        {
                            appMgr.DestroyModelAvatar(modelController.modelDataId);
                        }

                        // create new json loading data
                        var jsonData = new json.model_load_data();
                        jsonData.modelReferenceId = modelReferenceId;
                        var loadJsonData = JsonUtility.ToJson(jsonData);

                        // load from plugin
                        modelController.modelDataId = appMgr.CreatePluginModelData(loadJsonData);
                    }
                }
                // Stored after the comparison, so the check above sees the old id.
                modelController.modelReferenceId = modelReferenceId;

                // update states
                modelController.applicationState = (WeldetroTypes.ApplicationState)data.iApplicationState;
                modelController.modelState = (Model.ModelStates)data.iModelState;
                modelController.playerId = data.iPlayerId;

                // apply velocities
                modelController.linearVelocity = data.vel;
                modelController.angularVelocity = data.angVel;

                modelController.isSpectator = data.bIsSpectator;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void Awake()
        {
            // Fetched here so other components can use the controller before Start runs.
            modelController = GetComponent<ModelController>();
        }

        void Start()
        {
            // Subscribes to scene loads so the player name is refreshed after each scene change.
            // OnDestroy removes the handler so the static event does not keep calling a destroyed
            // component.
            ApplicationManager.sceneLoaded += SceneWasLoaded;
            modelController = GetComponent<ModelController>();
            // Sets the join time at spawn as well, so timeSinceJoined is valid even if
            // OnJoinedRoom never fires for this object.
            timeJoined = PhotonNetwork.time;
        }

        void OnDestroy()
        {
            ApplicationManager.sceneLoaded -= SceneWasLoaded;
        }

        /// <summary>
        /// Copies the local player's name onto the controller. This also happens on remote copies,
        /// until their next snapshot or name RPC overwrites it.
        /// </summary>
        public void SceneWasLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            var appMgr = ApplicationManager.instance;
            if (appMgr)
            {
                modelController.playerName = appMgr.playerName;
            }
        }

        /// <summary>
        /// Reloads the model for a remote copy. It returns early while a load is running, outside a
        /// room, with an empty prefab name, with no model GameObject, or when this player owns the
        /// view. isLoading stays true until cleared elsewhere, so every later call stops at the
        /// first check until then.
        /// </summary>
        private void SetupModelPrefab()
        {
            try
            {
                if (modelController.isLoading)
                    return;

                var appMgr = ApplicationManager.instance;
                var lddMgr = LoadingManager.instance;
                var modelCtrl = this.modelController;
                var isInRoom = MultiplayerConnector.inRoom;
                
                if (!isInRoom)
                    return;

                if (modelCtrl.modelPrefabName == string.Empty)
                    return;

                if (!modelCtrl.modelGameObject)
                {
                    Debug.LogError("Model gameobject not set.");
                    return;
                }

                var pv = PhotonView.Get(this);

                if(pv && pv.isMine)
                    return;

                // destroy all childrens and attach new
                if (modelCtrl.modelGameObject)
                {
                    // Old children are removed before the new load, so two models never sit under
                    // the same container.
                    Util.DestroyAllChildren(modelCtrl.modelGameObject);
                }

                modelCtrl.modelGameObject.SetActive(false);
                var prefabName = modelCtrl.modelPrefabName;
                modelCtrl.isLoading = true;
                // The load coroutine runs on this component, so disabling or destroying this
                // GameObject stops it.
                StartCoroutine(lddMgr.LoadNetworkModel(prefabName, modelCtrl));

                // Marks whatever avatar is set at this point as a network avatar.
                if (modelCtrl.modelAvatar)
                {
                    modelCtrl.modelAvatar.isNetworkAvatar = true;
                }

                // Re-enables the container only for AI players; for human players, the visibility
                // pass decides.
                if (modelCtrl.isAiPlayer)
                {
                    modelCtrl.modelGameObject.SetActive(true);
                }

                // Marks the setup dirty so UpdateView asks the owner for component setups once an
                // avatar exists.
                isSetupDirty = true;
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                Debug.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// UpdateView calls this at most every 5 seconds. On a remote copy it reloads the model
        /// when there is no avatar or when the avatar's reference id differs from the controller's.
        /// On the owner it copies the locally chosen prefab name into the controller.
        /// </summary>
        private void UpdateNetworkAvatar()
        {
            var isInRoom = MultiplayerConnector.inRoom;
            if (!isInRoom)
                return;

            var appMgr = ApplicationManager.instance;
            var modelCtrl = this.modelController;
            var pv = PhotonView.Get(this);
            if (pv)
            {
                if (!pv.isMine && isInRoom)
                {
                    // received model setup
                    if (modelCtrl.modelAvatar == null)
                    {
                        if (modelCtrl.modelGameObject)
                        {
                            modelCtrl.modelGameObject.SetActive(false);
                        }

                        // The container is hidden first, so the old model is not shown while the
                        // new one loads.
                        SetupModelPrefab();

                        // Links the avatar's Model component back to this controller, because the
                        // avatar is created by the loader and not by the controller.
                        if (modelCtrl.modelAvatar)
                        {
                            var modelAvatar = modelCtrl.modelAvatar.GetComponent<Model>();
                            if (modelAvatar)
                            {
                                modelAvatar.modelController = modelCtrl;
                            }
                        }
                    }
                    else if (modelCtrl.modelReferenceId != modelCtrl.modelAvatar.modelReferenceId)
                    {
                        if (modelCtrl.modelGameObject)
                        {
                            modelCtrl.modelGameObject.SetActive(false);
                        }

                        SetupModelPrefab();

                        if (modelCtrl.modelAvatar)
                        {
                            var modelAvatar = modelCtrl.modelAvatar.GetComponent<Model>();
                            if (modelAvatar)
                            {
                                modelAvatar.modelController = modelCtrl;
                            }
                        }
                    }

                }
                else if(pv.isMine && isInRoom)
                {
                    if(modelCtrl.modelAvatar == null)
                    {
                        var modelGroupGO = Util.GetChildByName(this.gameObject, "Model");
                        if(modelGroupGO && modelCtrl.modelAvatar)
                        {
                            modelCtrl.modelAvatar.transform.SetParent(modelGroupGO.transform, false);
                            modelCtrl.modelAvatar.transform.localPosition = Vector3.zero;
                            modelCtrl.modelAvatar.transform.localRotation = Quaternion.identity;
                        }
                    }

                    // Human owners take the prefab name from ApplicationManager, and
                    // WriteNetworkData then sends it as sModelPrefabName. AI players keep their
                    // own name.
                    if (!modelCtrl.isAiPlayer)
                    {
                        modelCtrl.modelPrefabName = appMgr.modelPrefabName;
                    }
                }
            }
        }

        /// <summary>
        /// Per-call driver. It first handles the dirty setup exchange, then runs UpdateLogic, and
        /// finally does the avatar and visibility work, which only happens in a room.
        /// </summary>
        public void UpdateView()
        {
            var appMgr = ApplicationManager.instance;
            var modelCtrl = this.modelController;

            // For example, 20 seconds after joining with the flag raised: the owner posts only in
            // normal flight and more than 5 seconds after a reset, and a remote copy requests only
            // once an avatar exists. Otherwise the flag stays raised and the check repeats on the
            // next call.
            if(timeSinceJoined > 15 && isSetupDirty)
            {
                var pv = PhotonView.Get(this);
                if(pv)
                {
                    if (pv.isMine)
                    {
                        if(modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL && modelController.timeSinceReset > 5)
                        {
                            PostModelSetup();
                            // Cleared only after posting, so a skipped post is retried.
                            isSetupDirty = false;
                        }
                    }
                    else
                    {
                        if (modelCtrl.modelAvatar)
                        {
                            RequestModelSetup();
                            isSetupDirty = false;
                        }
                    }
                }
            }

            UpdateLogic();

            if (PhotonNetwork.inRoom)
            {
                // Runs the first time at once, then every 5 seconds.
                if (m_NextUpdateAvatar < Time.time)
                {
                    UpdateNetworkAvatar();
                    m_NextUpdateAvatar = Time.time + 5f;
                }

                // Tests the local application state. In the workbench, every remote avatar is
                // hidden; elsewhere, the full visibility rules run.
                if (appMgr.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    var pv = PhotonView.Get(this);

                    if (pv)
                    {
                        if (!pv.isMine && MultiplayerConnector.inRoom)
                        {
                            if (modelCtrl.modelAvatar)
                            {
                                modelCtrl.modelAvatar.gameObject.SetActive(false);
                            }
                        }
                    }
                }
                else
                {
                     UpdateNetworkAvatarVisibility();
                }
            }
        }

        /// <summary>
        /// Converts the raw event byte to ENetworkEvents. Only the controller-data event is
        /// handled, and its content must be a JSON string, or the cast throws.
        /// </summary>
        public void OnEvent(byte eventcode, object content, int senderid)
        {
            WeldetroTypes.ENetworkEvents code = (WeldetroTypes.ENetworkEvents)eventcode;
            switch (code)
            {
                case WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_CTRL_DATA:
                    // The controller data goes to every view; each reads only what carries its own id.
                    var data = JsonUtility.FromJson<json.model_ctrl_network_data>((string)content);
                    var pv = PhotonView.Get(this);
                    // Owned views never apply their own data, and a view applies only snapshots
                    // stamped with its own viewID.
                    if (pv && !pv.isMine && data.viewId == pv.viewID)
                    {
                        ReadNetworkData(data);
                    }
                    break;
            }
        }

        [PunRPC]
        public void OnMultiplayerNameRPC(string name)
        {
            // Sets only the controller's name; the name text is refreshed by UpdateLogic within 5
            // seconds.
            modelController.playerName = name;
        }

        public void SetMultiplayerName(string name)
        {
            if (MultiplayerConnector.inRoom)
            {
                // set multiplayer player name
                var pv = PhotonView.Get(this);
                if (pv)
                {
                    // Sent to the other players only; the caller's own copy is not changed by this
                    // call.
                    pv.RPC("OnMultiplayerNameRPC", PhotonTargets.Others, name);
                }
            }
        }

        [PunRPC]
        public void OnModelPrefabRPC(string name)
        {
            // Empty or null names are ignored, so a reset without a prefab name never clears a
            // remote copy's prefab.
            if (!string.IsNullOrEmpty(name))
            {
                modelController.modelPrefabName = name;
            }
        }

        public void SetModelPrefab(string name)
        {
            if (MultiplayerConnector.inRoom)
            {
                // set model prefab name
                var pv = PhotonView.Get(this);
                if (pv)
                {
                    pv.RPC("OnModelPrefabRPC", PhotonTargets.Others, name);
                }
            }
        }

        [PunRPC]
        public void OnPostModelDataRPC(string dataStr)
        {
            var data = JsonUtility.FromJson<json.model_ctrl_network_data>(dataStr);
            // Unlike OnEvent, this applies the snapshot without comparing view ids; the RPC
            // already targets this view.
            ReadNetworkData(data);
        }

        /// <summary>
        /// Builds a snapshot every time it is called, but sends it only when ApplicationManager
        /// exists and the player is in a room. It goes to the other players as JSON.
        /// </summary>
        public void OnPostModelData()
        {
            var data = new json.model_ctrl_network_data();
            WriteNetworkData(ref data);
            
            var appMgr = ApplicationManager.instance;
            if (appMgr && MultiplayerConnector.inRoom)
            {
                var pv = PhotonView.Get(this);

                if (pv)
                {
                    var json = JsonUtility.ToJson(data);
                    pv.RPC("OnPostModelDataRPC", PhotonTargets.Others, json);
                }
            }
        }

        /// <summary>
        /// Three jobs: refresh the name text every 5 seconds, keep the owner's snapshot cadence,
        /// and flush the setup queues every 3 seconds while the model is nearly still.
        /// </summary>
        private void UpdateLogic()
        {
            if (MultiplayerConnector.inRoom == false)
                return;


            if (m_NextUpdatePlayerText < Time.time)
            {

                if (modelController.playerNameObject)
                {
                    if (!modelController.playerNameObject.activeSelf)
                        modelController.playerNameObject.SetActive(true);
                }

                // A remote copy shows the name received from the network; the owner shows the
                // local ApplicationManager name.
                if (!modelController.IsMine())
                {
                    if (modelController.playerNameObject)
                    {
                        var nameText = modelController.playerNameObject.GetComponent<RacerName>();
                        if (!string.IsNullOrEmpty(modelController.playerName))
                        {
                            nameText.SetText(modelController.playerName);
                        }
                    }
                }
                else
                {
                    if (modelController.playerNameObject)
                    {
                        var appMgr = ApplicationManager.instance;
                        var nameText = modelController.playerNameObject.GetComponent<RacerName>();
                        if (!string.IsNullOrEmpty(appMgr.playerName))
                        {
                            nameText.SetText(appMgr.playerName);
                        }
                    }
                }

                m_NextUpdatePlayerText = Time.time + 5;
            }

            if (modelController.IsMine())
            {
                var isResetting = modelController.IsResetting();
                // While resetting, a snapshot goes out on every call and nextModelDataUpdate is
                // not moved, so the 3-second cadence resumes from its old deadline.
                if (isResetting)
                {
                    OnPostModelData();
                }
                else
                {
                    // For example, at time 10.2 with the deadline at 10.0, a snapshot is posted
                    // and the next deadline becomes 13.2.
                    if (modelController.nextModelDataUpdate < Time.time)
                    {
                        OnPostModelData();
                        modelController.nextModelDataUpdate = Time.time + 3;
                    }
                }

                var vel = modelController.linearVelocity;
                // Setups move only while speed is below 0.01. For example, velocity (0.005, 0,
                // 0.005) has magnitude about 0.007 and flushes. Because the timer advances only
                // inside this block, a model that was moving flushes as soon as it slows, if the
                // deadline has passed.
                if (vel.magnitude < 0.01)
                {
                    // send queued model setups
                    if (m_SendNextQueueUpdate < Time.time)
                    {
                        if (m_SendModelSetupQueue.Count > 0)
                        {
                            var pv = PhotonView.Get(this);
                            if (pv)
                            {
                                foreach (var componentData in m_SendModelSetupQueue)
                                {
                                    // One RPC per component string, in queue order.
                                    pv.RPC("OnPostModelSetupRPC", PhotonTargets.Others, componentData);
                                }

                                // Cleared only when a view was found; otherwise the entries wait
                                // for the next pass.
                                m_SendModelSetupQueue.Clear();
                            }
                        }

                        // The deadline advances even when the queue was empty.
                        m_SendNextQueueUpdate = Time.time + 3;
                    }
                }
            }
            else
            {
                var vel = modelController.linearVelocity;
                if (vel.magnitude < 0.01)
                {
                    // receiver post queued model setups
                    if (m_ReceiverNextQueueUpdate < Time.time)
                    {
                        if (m_ReceiverModelSetupQueue.Count > 0)
                        {
                            // Without a view, viewId stays 0, and only entries stamped with 0
                            // match.
                            var viewId = 0;
                            var pv = PhotonView.Get(this);
                            if (pv)
                            {
                                viewId = pv.viewID;
                            }

                            foreach (var componentData in m_ReceiverModelSetupQueue)
                            {
                                if (!string.IsNullOrEmpty(componentData))
                                {
                                    var data = JsonUtility.FromJson<json.component_data>(componentData);
                                    var avatar = modelController.modelAvatar;
                                    // Entries stamped for another view, or arriving before an
                                    // avatar exists, are not applied.
                                    if (avatar && viewId == data.viewId)
                                    {
                                        avatar.ChangeComponentNetwork(data);
                                    }
                                }
                            }

                            // Every entry is removed after the pass, applied or not.
                            m_ReceiverModelSetupQueue.Clear();
                        }

                        m_ReceiverNextQueueUpdate = Time.time + 3;
                    }
                }
            }
        }

        public void OnModelComponentChange(json.component_data componentData)
        {
        }

        /// <summary>
        /// Only buffers the JSON. Decoding and applying happen later, in UpdateLogic or
        /// OnEnterFlightState.
        /// </summary>
        [PunRPC]
        public void OnPostModelSetupRPC(string dataStr)
        {
            try
            {

                // Null and empty strings are never buffered.
                if (m_ReceiverModelSetupQueue != null && !string.IsNullOrEmpty(dataStr))
                {
                    m_ReceiverModelSetupQueue.Add(dataStr);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        [PunRPC]
        void RequestModelSetupRPC()
        {
            // Every receiver runs this, but PostModelSetup acts only where the view is owned, so
            // only the owner answers.
            PostModelSetup();
        }

        /// <summary>
        /// Called by a peer player that does not own this view, to ask the owner for its model setup
        /// </summary>
        private void RequestModelSetup()
        {
            // The owner's answer is not immediate: it is queued by PostModelSetup and sent when
            // the owner's model is nearly still or enters normal flight.
            var appMgr = ApplicationManager.instance;
            if (appMgr && MultiplayerConnector.inRoom)
            {
                var pv = PhotonView.Get(this);
                if (pv)
                {
                    pv.RPC("RequestModelSetupRPC", PhotonTargets.Others);
                }
            }
        }

        /// <summary>
        /// Called by the owner of the view to queue the model setup information
        /// </summary>
        private void PostModelSetup()
        {
            // Stamps each component with this view's id so receivers can filter by it. Because the
            // stamped objects are the avatar's own dictionary values, the stamp stays on them.
            var pv = PhotonView.Get(this);
            if(pv && pv.isMine)
            {
                var modelCtrl = this.modelController;
                var modelAvatar = modelCtrl.modelAvatar;
                if (modelAvatar)
                {
                    // build array list of current data
                    m_ComponentsData.Clear();
                    m_ComponentsData.AddRange(modelAvatar.modelComponentDataByReference.Values);

                    var viewId = pv.viewID;
                    // Count is captured once; the list is not changed inside the loop.
                    for (int i=0, count=m_ComponentsData.Count; i < count; i++)
                    {
                        // send json component setups
                        var data = m_ComponentsData[i];
                        if (data != null)
                        {
                            data.viewId = viewId;
                            // Matching is on the lower-cased type: three exact names or five
                            // substrings. For example, "MainRotorHead" becomes "mainrotorhead",
                            // contains "rotor", and is queued.
                            var configType = data.configType.ToLower();
                            if (
                                configType == "wbmainblades" ||
                                configType == "wbtailblades" ||
                                configType == "wbcanopy" ||
                                configType.Contains("rotor") ||
                                configType.Contains("prop") ||
                                configType.Contains("canopy") ||
                                configType.Contains("boom") ||
                                configType.Contains("skid"))
                            {
                                var jsonStr = JsonUtility.ToJson(data);
                                if (!string.IsNullOrEmpty(jsonStr))
                                {
                                    // Nothing removes duplicates, so two posts before a flush send
                                    // each setup twice.
                                    m_SendModelSetupQueue.Add(jsonStr);
                                }
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator PostModelSetupCoroutine()
        {
            // Waits 10 seconds, then checks ownership once, then polls every second until normal
            // flight. Leaving the room or losing the avatar during the wait is not rechecked.
            yield return new WaitForSeconds(10);
            PhotonView pv = PhotonView.Get(this);
            if (pv && pv.isMine)
            {
                var modelCtrl = this.modelController;
                var modelAvatar = modelCtrl.modelAvatar;
                if (modelAvatar)
                {
                    while (modelController.modelFlightState != Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
                    {
                        yield return new WaitForSeconds(1);
                    }

                    // build array list of current data
                    m_ComponentsData.Clear();
                    // Builds from the same avatar dictionary as PostModelSetup.
                    m_ComponentsData.AddRange(modelAvatar.modelComponentDataByReference.Values);

                    var count = m_ComponentsData.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // send json component setups
                        var data = m_ComponentsData[i];
                        if (data != null)
                        {
                            // Accepts exact lower-cased names only, a narrower set than
                            // PostModelSetup's substring match. Entries keep whatever viewId they
                            // already carry, because none is stamped here.
                            var configType = data.configType.ToLower();
                            if (
                                configType == "wbmainblades" ||
                                configType == "wbtailblades" ||
                                configType == "wbcanopy" ||
                                configType == "wbskids" ||
                                configType == "wbboom")
                            {
                                var jsonStr = JsonUtility.ToJson(data);
                                if (!string.IsNullOrEmpty(jsonStr))
                                {
                                    m_SendModelSetupQueue.Add(jsonStr);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Call when the model load is finished and changes have been applied
        /// </summary>
        public void OnPostModelSetup()
        {
            // Only raises the flag; the actual post waits for the conditions in UpdateView.
            isSetupDirty = true;
        }

        /// <summary>
        /// Queues one component setup without the config-type filter. It acts only for the owner
        /// with an avatar, and the view id is stamped only when the controller has a photonView.
        /// </summary>
        public void PostModelSetup(json.component_data data)
        {
            try
            {
                if (modelController)
                {
                    if (modelController.IsMine())
                    {
                        var modelAvatar = modelController.modelAvatar;
                        if (modelAvatar && data != null)
                        {
                            if (modelController.photonView)
                                data.viewId = modelController.photonView.viewID;
                            var jsonStr = JsonUtility.ToJson(data);
                            if (!string.IsNullOrEmpty(jsonStr))
                            {
                                m_SendModelSetupQueue.Add(jsonStr);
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

        private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            try
            {
                // A newcomer gets the owner's setup through the normal dirty path, subject to the
                // owner's own 15-second join time.
                isSetupDirty = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
        }

        private void OnJoinedRoom()
        {
            try
            {
                // Restarts the join clock, so the setup exchange and remote visibility wait again
                // after each room join.
                timeJoined = PhotonNetwork.time;
                isSetupDirty = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        public void OnEnterModelState(Model.ModelStates state)
        {
            switch (state)
            {
                case Model.ModelStates.MODEL_STATE_FLIGHT:
                    // Only the owner re-posts on entering flight; remote copies wait for their own
                    // triggers.
                    if (modelController.IsMine())
                    {
                        isSetupDirty = true;
                    }
                    break;
            }
        }

        public void OnLeaveModelState(Model.ModelStates state)
        {
            switch (state)
            {
                case Model.ModelStates.MODEL_STATE_FLIGHT:
                    break;
            }
        }

        public void OnEnterFlightState(Model.ModelFlightStates state)
        {
            switch (state)
            {
                // Entering normal flight flushes both queues at once, whatever the speed or timer.
                // The receiver pass here applies entries without comparing view ids, unlike
                // UpdateLogic.
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                    if (MultiplayerConnector.inRoom)
                    {
                        var pv = PhotonView.Get(this);
                        if (pv)
                        {
                            foreach (var componentData in m_SendModelSetupQueue)
                            {
                                pv.RPC("OnPostModelSetupRPC", PhotonTargets.Others, componentData);
                            }

                            // The send queue is cleared only when a view exists, as in
                            // UpdateLogic.
                            m_SendModelSetupQueue.Clear();

                            foreach (var componentData in m_ReceiverModelSetupQueue)
                            {
                                if (!string.IsNullOrEmpty(componentData))
                                {
                                    var data = JsonUtility.FromJson<json.component_data>(componentData);
                                    var avatar = modelController.modelAvatar;
                                    if (avatar)
                                    {
                                        avatar.ChangeComponentNetwork(data);
                                    }
                                }
                            }

                            m_ReceiverModelSetupQueue.Clear();
                        }
                    }
                    break;
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_RESET:
                    break;
            }
        }


        

        public void OnReset()
        {
            var appMgr = ApplicationManager.instance;

            // Falls back to the local ApplicationManager name when the controller has none.
            var playerName = modelController.playerName;
            if (string.IsNullOrEmpty(playerName))
            {
                playerName = appMgr.playerName;
            }

            if (modelController.playerNameObject)
            {
                var nameText = modelController.playerNameObject.GetComponent<RacerName>();
                if (!string.IsNullOrEmpty(playerName))
                {
                    nameText.SetText(playerName);
                }
            }
            // Broadcasts the name and then the prefab; receivers drop an empty prefab name in
            // OnModelPrefabRPC.
            SetMultiplayerName(playerName);

            var prefabName = modelController.modelPrefabName;
            SetModelPrefab(prefabName);

            // Only the owner in a room re-posts its setup after a reset.
            if (MultiplayerConnector.inRoom && modelController.IsMine())
            {
                isSetupDirty = true;
            }
        }

        public void OnLeaveFlightState(Model.ModelFlightStates state)
        {
            switch (state)
            {
                case Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL:
                    break;
            }
        }

        public void OnEnterWorkbenchState(Model.ModelWorkbenchStates state)
        {
            switch (state)
            {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_RESET:
                    break;
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    break;
            }
        }

        public void OnLeaveWorkbenchState(Model.ModelWorkbenchStates state)
        {
            switch (state)
            {
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_RESET:
                    break;
                case Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL:
                    break;
            }
        }

        public void TriggerModelLoaded()
        {
            // Records the network time of the load; timeSinceLoaded measures from here.
            timeLoaded = PhotonNetwork.time;
        }

        /// <summary>
        /// For remote human players with an avatar, the model stays hidden in priority order:
        /// spectator, joined under 5 seconds ago, loading, not ready. It is shown only after more
        /// than 3 seconds in the current flight-machine state, in flight mode, in normal flight,
        /// and away from the origin. The owner's container is always active. Workbench and
        /// spectator passes then run on top.
        /// </summary>
        public void UpdateNetworkAvatarVisibility()
        {
            try
            {
                var modelCtrl = modelController;

                if (modelCtrl.photonView && MultiplayerConnector.inRoom)
                {
                    if (!modelCtrl.photonView.isMine)
                    {
                        if (!modelCtrl.isAiPlayer && modelCtrl.modelAvatar)
                        {
                            if (modelCtrl.isSpectator)
                            {
                                if (modelCtrl.modelGameObject && modelCtrl.modelGameObject.activeInHierarchy)
                                {
                                    modelCtrl.modelGameObject.SetActive(false);
                                }
                            }
                            else if (modelCtrl.modelControllerView.timeSinceJoined < 5)
                            {
                                if (modelCtrl.modelGameObject.activeInHierarchy)
                                {
                                    modelCtrl.modelGameObject.SetActive(false);
                                }
                            }
                            else if (modelCtrl.isLoading)
                            {
                                if (modelCtrl.modelGameObject.activeInHierarchy)
                                {
                                    modelCtrl.modelGameObject.SetActive(false);
                                }
                            }
                            else if (!modelCtrl.isReady)
                            {
                                if (modelCtrl.modelGameObject.activeInHierarchy)
                                {
                                    modelCtrl.modelGameObject.SetActive(false);
                                }
                            }
                            else if (modelCtrl.flightFSM.timeSinceStateChange > 3 && modelCtrl.modelState == Model.ModelStates.MODEL_STATE_FLIGHT && modelCtrl.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL)
                            {
                                // object.Equals compares exactly, unlike Vector3's == operator, so
                                // a position of (0, 0, 0.000001) already counts as placed.
                                if(!object.Equals(modelCtrl.modelAvatar.gameObject.transform.position, Vector3.zero))
                                {
                                    // The avatar follows the networked isVisible flag, while the
                                    // container is switched separately below.
                                    if (modelCtrl.modelAvatar.gameObject.activeInHierarchy != modelCtrl.isVisible)
                                    {
                                        modelCtrl.modelAvatar.gameObject.SetActive(modelCtrl.isVisible);
                                    }

                                    if (modelCtrl.modelGameObject && !modelCtrl.modelGameObject.activeInHierarchy)
                                    {
                                        modelCtrl.modelGameObject.SetActive(true);
                                    }
                                }
                                else
                                {
                                    if (modelCtrl.modelGameObject.activeInHierarchy)
                                    {
                                        modelCtrl.modelGameObject.SetActive(false);
                                    }
                                }
                            }
                            else
                            {
                                if (modelCtrl.modelGameObject.activeInHierarchy)
                                {
                                    modelCtrl.modelGameObject.SetActive(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!modelCtrl.modelGameObject.activeInHierarchy)
                        {
                            modelCtrl.modelGameObject.SetActive(true);
                        }
                    }
                }

                // The workbench pass runs after the flight rules and can override the avatar's
                // active state.
                if (modelCtrl.modelWorkbenchState == Model.ModelWorkbenchStates.MODEL_WORKBENCH_STATE_NORMAL)
                {
                    UpdateNetworkWorkbenchVisibility();
                }

                UpdateSpecatatorVisivility();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// With spectator mode on, hides the local human player's own avatar in a room. A missing
        /// avatar throws here, and the exception is caught and logged.
        /// </summary>
        public void UpdateSpecatatorVisivility()
        {
            try
            {
                var modelCtrl = modelController;
                if (!modelCtrl.isAiPlayer)
                {
                    var appMgr = ApplicationManager.instance;
                    if (appMgr.enableSpectatorMode)
                    {
                        var pv = PhotonView.Get(this);
                        if (pv)
                        {
                            if(pv.isMine)
                            {
                                if (MultiplayerConnector.inRoom)
                                {
                                    if(modelCtrl.modelAvatar.gameObject.activeInHierarchy)
                                    {
                                        modelCtrl.modelAvatar.gameObject.SetActive(false);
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

        /// <summary>
        /// Tests room membership through PhotonNetwork.room instead of MultiplayerConnector. Remote
        /// avatars in the workbench model state are hidden; otherwise they follow isVisible. The
        /// owner's container is kept active.
        /// </summary>
        public void UpdateNetworkWorkbenchVisibility()
        {
            try
            {
                var modelCtrl = modelController;
                if (PhotonNetwork.room != null)
                {
                    var pv = PhotonView.Get(this);
                    if (pv)
                    {
                        if (!pv.isMine)
                        {
                            if (modelCtrl.modelState == Model.ModelStates.MODEL_STATE_WORKBENCH)
                            {
                                if (modelCtrl.modelAvatar)
                                {
                                    modelCtrl.modelAvatar.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                if (modelCtrl.modelAvatar)
                                {
                                    modelCtrl.modelAvatar.gameObject.SetActive(modelCtrl.isVisible);
                                }
                            }
                        }
                        else
                        {
                            if (!modelCtrl.modelGameObject.activeInHierarchy)
                            {
                                modelCtrl.modelGameObject.SetActive(true);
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
    }
}
