/*
 * Keeps one scene-surviving object that runs the client's Photon session. Connect starts a
 * connection, OnConnectedToMaster joins a fixed typed lobby, and OnJoinedLobby sets isLobbyReady.
 * OnSceneLoadedCoroutine waits for that flag after each ready scene before asking
 * ApplicationManager to join a room. LoadingManager events pause Photon's message queue during
 * loads while in a room and resume it afterwards. An "IsQuitting" key in PlayerPrefs links
 * quitting to the lobby join: OnApplicationQuit sets it to 1 so OnConnectedToMaster skips the
 * lobby, and Connect clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace weldetro
{
    public class MultiplayerConnector : MonoBehaviour
    {
        public static bool QuitOnLogout = false;

        /// <summary>
        /// Set true in OnConnectedToPhoton and read by isConnected.
        /// </summary>
        private static bool m_IsReady = false;

        /// <summary>
        /// Set by OnJoinedLobby and cleared by OnLeftLobby; OnSceneLoadedCoroutine polls it.
        /// </summary>
        private static bool m_IsLobbyReady;

        private static bool m_IsJoiningRoom;

        public static bool IsReconnecting = false;

        /// <summary>
        /// Read from PlayerPrefs "MultiplayerRegion" in Start, with 0 as the default.
        /// </summary>
        public static int region;

        /// <summary>
        /// Set while a multiplayer session is in use; cleared when the application goes back to the menu.
        /// </summary>
        public bool isMultiplayer;

        /// <summary>
        /// Set by the first Awake; later copies destroy their own GameObject.
        /// </summary>
        public static MultiplayerConnector instance;

        private static TypedLobby m_Lobby;

        public string defaultLevelName = "Workbench_Release";

        public string networkLevelName = string.Empty;

        public static bool isHost
        {
            get
            {
                return PhotonNetwork.isMasterClient;
            }
        }

        public static bool isJoiningRoom
        {
            get
            {
                return m_IsJoiningRoom == true;
            }
            set
            {
                m_IsJoiningRoom = value;
            }
        }

        public static bool insideLobby
        {
            get
            {
                return PhotonNetwork.insideLobby == true;
            }
        }

        /// <summary>
        /// All three must hold: the Photon connect callback has run, offline mode is off, and the
        /// state is Connected. Offline mode from OnApplicationQuit makes this false.
        /// </summary>
        public static bool isConnected
        {
            get
            {
                return m_IsReady == true
                       && PhotonNetwork.offlineMode == false
                       && PhotonNetwork.connectionState == ConnectionState.Connected;
            }
        }

        public static bool isDisconnecting
        {
            get
            {
                return PhotonNetwork.connectionState == ConnectionState.Disconnecting;
            }
        }

        public static bool isDisconnected
        {
            get
            {
                return PhotonNetwork.connectionState == ConnectionState.Disconnected;
            }
        }

        public static bool inRoom
        {
            get
            {
                return PhotonNetwork.inRoom == true;
            }
        }

        public static bool isLobbyReady
        {
            get
            {
                return m_IsLobbyReady == true;
            }
            set
            {
                m_IsLobbyReady = value;
            }
        }

        public static MultiplayerConnector Instance
        {
            get
            {
                return MultiplayerConnector.instance;
            }
        }

        /// <summary>
        /// Created lazily on first read, with the same name and type that OnConnectedToMaster
        /// passes to JoinLobby.
        /// </summary>
        public static TypedLobby Lobby
        {
            get
            {
                if (MultiplayerConnector.m_Lobby == null)
                {
                    MultiplayerConnector.m_Lobby = new TypedLobby("AccuRC_Lobby", LobbyType.Default);
                }
                return MultiplayerConnector.m_Lobby;
            }
        }
        /// <summary>
        /// Unlike the private loading handlers, this pauses the queue even outside a room.
        /// </summary>
        public static void LevelLoading()
        {
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        /// <summary>
        /// Room properties record the level if scene sync applies, then the queue is paused before
        /// the synchronous load. That way, incoming messages wait for the new scene instead of
        /// reaching objects being torn down. The queue starts again only in the end handlers while
        /// in a room, in OnSceneLoadedCoroutine after a room join, or in Connect.
        /// </summary>
        public static void LoadLevel(string levelName)
        {
            PhotonNetwork.networkingPeer.SetLevelInPropsIfSynced(levelName, true, false);
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
            SceneManager.LoadScene(levelName);
        }

        /// <summary>
        /// Same pause as LoadLevel, but the load is only started and finishes later.
        /// </summary>
        public static void LoadLevelAsync(string levelName)
        {
            PhotonNetwork.networkingPeer.SetLevelInPropsIfSynced(levelName, true, false);
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
            SceneManager.LoadSceneAsync(levelName);
        }

        /// <summary>
        /// Every loading handler returns early outside a room. A load outside a room therefore
        /// neither pauses nor resumes the queue.
        /// </summary>
        private void ModelLoading()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        private void ModelLoaded()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
        }

        private void SceneLoading()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        private void SceneLoaded()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
        }

        private void Loading()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        private void Loaded()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
        }

        /// <summary>
        /// The object survives scene changes, so these subscriptions stay live until OnDestroy
        /// removes the same handlers. A value of 60 for BackgroundTimeout means the connection is
        /// kept for 60 seconds while the application is in the background.
        /// </summary>
        private void Start()
        {
            UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
            LoadingManager.loadStarted += this.Loading;
            LoadingManager.loadEnded += this.Loaded;
            LoadingManager.modelLoadStarted += this.ModelLoading;
            LoadingManager.modelLoadEnded += this.ModelLoaded;
            LoadingManager.sceneLoadStarted += this.SceneLoading;
            LoadingManager.sceneLoadEnded += this.SceneLoaded;
            ApplicationManager.sceneReady += OnSceneReady;
            PhotonNetwork.BackgroundTimeout = 60f;
            MultiplayerConnector.region = PlayerPrefs.GetInt("MultiplayerRegion", 0);
        }

        private void OnDestroy()
        {
            LoadingManager.loadStarted -= this.Loading;
            LoadingManager.loadEnded -= this.Loaded;
            LoadingManager.modelLoadStarted -= this.ModelLoading;
            LoadingManager.modelLoadEnded -= this.ModelLoaded;
            LoadingManager.sceneLoadStarted -= this.SceneLoading;
            LoadingManager.sceneLoadEnded -= this.SceneLoaded;
            ApplicationManager.sceneReady -= OnSceneReady;
        }

        /// <summary>
        /// The flag is set even when Disconnect returns early because no connection exists.
        /// </summary>
        public void Reconnect()
        {
            this.Disconnect();
            MultiplayerConnector.IsReconnecting = true;
        }

        /// <summary>
        /// Clearing "IsQuitting" first matters: a value of 1 left from an earlier quit would make
        /// OnConnectedToMaster skip the lobby. Only a fully Disconnected state goes ahead;
        /// Connecting or Connected return silently.
        /// </summary>
        public void Connect()
        {
            try
            {
                PlayerPrefs.SetInt("IsQuitting", 0);
                if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
                {
                    return;
                }
                PhotonNetwork.automaticallySyncScene = false;
                PhotonNetwork.autoCleanUpPlayerObjects = true;
                PhotonNetwork.isMessageQueueRunning = true;
                PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
                // The lobby is joined explicitly in OnConnectedToMaster, so the automatic join is
                // turned off.
                PhotonNetwork.autoJoinLobby = false;
                try
                {
                    // Application.version is passed as the game version, so Photon matches only
                    // clients of the same build.
                    PhotonNetwork.ConnectUsingSettings(Application.version);
                }
                catch
                {
                    Debug.LogWarning("Couldn't connect to server");
                }
                // Shown even when the inner catch has logged a failed connect.
                UIManager.instance.ShowInformation("Connecting.", 3f);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }

        public bool IsConnected()
        {
            return PhotonNetwork.connected;
        }

        public void Disconnect()
        {
            try
            {
                if (!PhotonNetwork.connected)
                {
                    return;
                }
                PhotonNetwork.Disconnect();
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Copies the player name only when ApplicationManager exists, then marks the connection
        /// ready for isConnected.
        /// </summary>
        private void OnConnectedToPhoton()
        {
            Debug.Log("AccuRC-Mod: Verbunden mit Photon!");
            ApplicationManager ApplicationManager = ApplicationManager.instance;
            if (ApplicationManager != null)
            {
                PhotonNetwork.playerName = ApplicationManager.playerName;
            }
            MultiplayerConnector.m_IsReady = true;
        }

        private void OnConnectedToMaster()
        {
            // Stops a lobby join that a master connection would otherwise start while the
            // application is shutting down.
            if (PlayerPrefs.GetInt("IsQuitting", 0) == 1)
            {
                return;
            }
            Debug.Log("AccuRC-Mod: Master erreicht, trete Lobby bei...");
            PhotonNetwork.JoinLobby(new TypedLobby("AccuRC_Lobby", LobbyType.Default));
        }

        /// <summary>
        /// Setting isLobbyReady ends the wait in OnSceneLoadedCoroutine.
        /// </summary>
        private void OnJoinedLobby()
        {
            try
            {
                Debug.Log("AccuRC-Mod: Lobby beigetreten!");
                MultiplayerConnector.isLobbyReady = true;
                UIManager UiManager = UIManager.instance;
                if (UiManager)
                {
                    UiManager.ShowInformation("Connected to server.", 2f);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// The master client gets no message here; other clients see a short notice.
        /// </summary>
        private void OnPhotonCreateRoomFailed()
        {
            if (MultiplayerConnector.isHost)
            {
                return;
            }
            UIManager UiManager = UIManager.instance;
            if (UiManager)
            {
                UiManager.ShowInformation("Create room failed.", 1f);
            }
        }

        /// <summary>
        /// A non-host whose join fails is sent back to the main menu after the notice.
        /// </summary>
        private void OnPhotonJoinRoomFailed()
        {
            if (MultiplayerConnector.isHost)
            {
                return;
            }
            UIManager UiManager = UIManager.instance;
            if (UiManager)
            {
                UiManager.ShowInformation("Join room failed.", 1f);
            }
            ApplicationManager.instance.ClickGotoMainMenu();
        }

        private void OnCreatedRoom()
        {
            Debug.Log("OnCreatedRoom - starte Chat...");
        }

        /// <summary>
        /// Plugins get a "joinedRoom" event before the on-screen notice. Any exception is logged
        /// with its stack, so the callback never throws into Photon.
        /// </summary>
        private void OnJoinedRoom()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager)
                {
                    applicationManager.SendPluginEvent("joinedRoom", new PluginEvent());
                }
                UIManager uiManager = UIManager.instance;
                if (uiManager)
                {
                    uiManager.ShowInformation("Joined room.", 1f);
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        private void OnLevelWasLoaded(int level)
        {
        }

        /// <summary>
        /// These three callbacks only log. They change no flags and attempt no reconnect.
        /// </summary>
        private void OnDisconnectedFromPhoton()
        {
            Debug.Log("AccuRC-Mod: Disconnect-Aufruf blockiert.");
        }

        private void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Debug.Log("AccuRC-Mod: Blockiere Connect-Fehler.");
        }

        private void OnConnectionFail(DisconnectCause cause)
        {
            Debug.Log("AccuRC-Mod: Ignoriere Fehler: " + cause.ToString());
        }

        /// <summary>
        /// Chat teardown, the "leftRoom" plugin event and the notice each run only if their
        /// singleton exists. An exception logs just its message and skips the remaining steps.
        /// </summary>
        private void OnLeftRoom()
        {
            try
            {
                Debug.Log("OnLeftRoom");
                ChatHandler ChatHandler = ChatHandler.Instance;
                if (ChatHandler)
                {
                    ChatHandler.Disconnect();
                }
                PhotonChatUI.ChatUI chatUI = PhotonChatUI.ChatUI.Instance;
                if (chatUI != null)
                {
                    chatUI.isConnected = false;
                }

                ApplicationManager ApplicationManager = ApplicationManager.instance;
                if (ApplicationManager)
                {
                    ApplicationManager.SendPluginEvent("leftRoom", new PluginEvent());
                }
                UIManager UiManager = UIManager.instance;
                if (UiManager)
                {
                    UiManager.ShowInformation("Left room.", 1f);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Returning to false makes later scene loads wait in OnSceneLoadedCoroutine again.
        /// </summary>
        private void OnLeftLobby()
        {
            MultiplayerConnector.m_IsLobbyReady = false;
        }



        public static void CreateInstance()
        {
        }

        /// <summary>
        /// The first instance claims the static slot and survives loads; any later one destroys its
        /// GameObject. The shown code never clears the slot.
        /// </summary>
        private void Awake()
        {
            if (MultiplayerConnector.instance == null)
            {
                MultiplayerConnector.instance = this;
                UnityEngine.Object.DontDestroyOnLoad(this);
                return;
            }
            if (this != MultiplayerConnector.instance)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        /// <summary>
        /// Builds a session from the room's custom properties with direct casts. A value of another
        /// type makes a cast throw, which is logged, and null is returned. Latency is this client's
        /// round trip to the server, not a room value.
        /// </summary>
        public static weldetro.json.session getSessionInfo(Room roomInfo)
        {
            try
            {
                weldetro.json.session session = new weldetro.json.session();

                session.id = (string)roomInfo.CustomProperties["id"];
                session.type = (string)roomInfo.CustomProperties["type"];
                session.name = (string)roomInfo.CustomProperties["name"];
                session.scenery = (string)roomInfo.CustomProperties["scenery"];
                session.sceneryId = (int)roomInfo.CustomProperties["sceneryId"];
                session.canJoin = (bool)roomInfo.CustomProperties["canJoin"];

                session.numCurrentPlayers = roomInfo.PlayerCount;
                session.numMaxPlayers = roomInfo.MaxPlayers;
                session.latency = PhotonNetwork.networkingPeer.RoundTripTime;

                session.players.count = roomInfo.PlayerCount;
                session.spectators.count = roomInfo.PlayerCount;

                return session;
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            return null;
        }
        /// <summary>
        /// Same mapping as the Room overload, but with no catch: a bad property throws to the
        /// caller.
        /// </summary>
        public static weldetro.json.session getSessionInfo(RoomInfo roomInfo)
        {
            weldetro.json.session session = new weldetro.json.session();

            session.id = (string)roomInfo.CustomProperties["id"];
            session.type = (string)roomInfo.CustomProperties["type"];
            session.name = (string)roomInfo.CustomProperties["name"];
            session.scenery = (string)roomInfo.CustomProperties["scenery"];
            session.sceneryId = (int)roomInfo.CustomProperties["sceneryId"];
            session.canJoin = (bool)roomInfo.CustomProperties["canJoin"];

            session.numCurrentPlayers = roomInfo.PlayerCount;
            session.numMaxPlayers = roomInfo.MaxPlayers;
            session.latency = PhotonNetwork.networkingPeer.RoundTripTime;

            // Both counts get the full PlayerCount.
            session.players.count = roomInfo.PlayerCount;
            session.spectators.count = roomInfo.PlayerCount;

            return session;
        }

        private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            UIManager.instance.ShowInformation(player.NickName + " joined.", 3f);
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            UIManager.instance.ShowInformation(player.NickName + " left.", 3f);
        }

        /// <summary>
        /// Pauses unconditionally, like LevelLoading, without reading inRoom.
        /// </summary>
        public void StartLoading()
        {
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        /// <summary>
        /// Polls every 0.5 s for at most 30 s for the lobby. If it is ready after 1.2 s, the checks
        /// at 0, 0.5 and 1.0 fail and the one at 1.5 passes. After a timeout it still goes on, but
        /// stops if isConnected is false.
        /// </summary>
        public IEnumerator OnSceneLoadedCoroutine()
        {
            for (float waited = 0f; waited < 30f && !MultiplayerConnector.isLobbyReady; waited += 0.5f)
            {
                yield return new WaitForSeconds(0.5f);
            }
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (!MultiplayerConnector.isConnected)
            {
                yield break;
            }
            bool joinRoomOnLevelLoad = applicationManager.joinRoomOnLevelLoad;
            if (joinRoomOnLevelLoad)
            {
                applicationManager.JoinRoomLevelLoad();
                // The queue may still be paused from the load. Restarting it lets the join's
                // responses be dispatched.
                if (!PhotonNetwork.isMessageQueueRunning)
                {
                    PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
                    PhotonNetwork.isMessageQueueRunning = true;
                }
            }
            yield break;
        }

        /// <summary>
        /// Each ready scene starts a new wait for the lobby.
        /// </summary>
        private void OnSceneReady(Scene s, LoadSceneMode l)
        {
            base.StartCoroutine(OnSceneLoadedCoroutine());
        }

        private void OnApplicationQuit()
        {
            try
            {
                // Saved at once so the flag holds even though the process is killed below.
                PlayerPrefs.SetInt("IsQuitting", 1);
                PlayerPrefs.Save();

                PhotonNetwork.autoJoinLobby = false; // Verhindert, dass es neu in der Lobby joint
                PhotonNetwork.offlineMode = true;    // Wir tun so, als wären wir offline
                PhotonNetwork.Disconnect();

                // Half a second lets the disconnect go out. Killing the process then skips the
                // rest of Unity's shutdown, and the catch kills it too if any step throws.
                Thread.Sleep(500);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
