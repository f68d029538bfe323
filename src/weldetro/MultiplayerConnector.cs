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
    // Token: 0x02000085 RID: 133
    public class MultiplayerConnector : MonoBehaviour
    {
        // Token: 0x04000661 RID: 1633
        public static bool QuitOnLogout = false;

        // Token: 0x04000662 RID: 1634
        private static bool m_IsReady = false;

        // Token: 0x04000663 RID: 1635
        private static bool m_IsLobbyReady;

        // Token: 0x04000664 RID: 1636
        private static bool m_IsJoiningRoom;

        // Token: 0x04000665 RID: 1637
        public static bool IsReconnecting = false;

        // Token: 0x04000666 RID: 1638
        public static int region;

        /// <summary>
        /// Set while a multiplayer session is in use; cleared when the application goes back to the menu.
        /// </summary>
        public bool isMultiplayer;

        // Token: 0x04000667 RID: 1639
        public static MultiplayerConnector instance;

        // Token: 0x04000668 RID: 1640
        private static TypedLobby m_Lobby;

        // Token: 0x04000669 RID: 1641
        public string defaultLevelName = "Workbench_Release";

        // Token: 0x0400066A RID: 1642
        public string networkLevelName = string.Empty;

        // Token: 0x17000016 RID: 22
        // (get) Token: 0x0600032A RID: 810 RVA: 0x00015D70 File Offset: 0x00013F70
        public static bool isHost
        {
            get
            {
                return PhotonNetwork.isMasterClient;
            }
        }

        // Token: 0x17000017 RID: 23
        // (get) Token: 0x0600032B RID: 811 RVA: 0x00015D77 File Offset: 0x00013F77
        // (set) Token: 0x0600032C RID: 812 RVA: 0x00015D7E File Offset: 0x00013F7E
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

        // Token: 0x17000018 RID: 24
        // (get) Token: 0x0600032D RID: 813 RVA: 0x00015D86 File Offset: 0x00013F86
        public static bool insideLobby
        {
            get
            {
                return PhotonNetwork.insideLobby == true;
            }
        }

        // Token: 0x17000019 RID: 25
        // (get) Token: 0x0600032E RID: 814 RVA: 0x00015D92 File Offset: 0x00013F92
        public static bool isConnected
        {
            get
            {
                // m_IsReady is set only in OnConnectedToPhoton, and nothing in this class sets it
                // back to false. The offline and connection-state checks keep this from reporting
                // true after a disconnect or during quit.
                return m_IsReady == true
                       && PhotonNetwork.offlineMode == false
                       && PhotonNetwork.connectionState == ConnectionState.Connected;
            }
        }

        // Token: 0x1700001A RID: 26
        // (get) Token: 0x0600032F RID: 815 RVA: 0x00015DAC File Offset: 0x00013FAC
        public static bool isDisconnecting
        {
            get
            {
                return PhotonNetwork.connectionState == ConnectionState.Disconnecting;
            }
        }

        // Token: 0x1700001B RID: 27
        // (get) Token: 0x06000330 RID: 816 RVA: 0x00015DB6 File Offset: 0x00013FB6
        public static bool isDisconnected
        {
            get
            {
                return PhotonNetwork.connectionState == ConnectionState.Disconnected;
            }
        }

        // Token: 0x1700001C RID: 28
        // (get) Token: 0x06000331 RID: 817 RVA: 0x00015DC0 File Offset: 0x00013FC0
        public static bool inRoom
        {
            get
            {
                return PhotonNetwork.inRoom == true;
            }
        }

        // Token: 0x1700001D RID: 29
        // (get) Token: 0x06000332 RID: 818 RVA: 0x00015DCC File Offset: 0x00013FCC
        // (set) Token: 0x06000333 RID: 819 RVA: 0x00015DDA File Offset: 0x00013FDA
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

        // Token: 0x1700001E RID: 30
        // (get) Token: 0x06000334 RID: 820 RVA: 0x00015D5E File Offset: 0x00013F5E
        public static MultiplayerConnector Instance
        {
            get
            {
                return MultiplayerConnector.instance;
            }
        }

        // Token: 0x1700001F RID: 31
        // (get) Token: 0x06000335 RID: 821 RVA: 0x00015DE3 File Offset: 0x00013FE3
        public static TypedLobby Lobby
        {
            get
            {
                if (MultiplayerConnector.m_Lobby == null)
                {
                    // Created on first use. The lobby name must match the one joined in
                    // OnConnectedToMaster.
                    MultiplayerConnector.m_Lobby = new TypedLobby("AccuRC_Lobby", LobbyType.Default);
                }
                return MultiplayerConnector.m_Lobby;
            }
        }
        // Token: 0x06000336 RID: 822 RVA: 0x00015E0D File Offset: 0x0001400D
        public static void LevelLoading()
        {
            // Pausing the queue and setting the peer's loading flag always happen together. The
            // matching resume comes from the Loaded handlers or the scene coroutine.
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        // Token: 0x06000337 RID: 823 RVA: 0x00015E24 File Offset: 0x00014024
        public static void LoadLevel(string levelName)
        {
            // The level is recorded before pausing. While paused, messages stay queued instead of
            // reaching objects of the scene being replaced.
            PhotonNetwork.networkingPeer.SetLevelInPropsIfSynced(levelName, true, false);
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
            SceneManager.LoadScene(levelName);
        }

        // Token: 0x06000338 RID: 824 RVA: 0x00015E4D File Offset: 0x0001404D
        public static void LoadLevelAsync(string levelName)
        {
            PhotonNetwork.networkingPeer.SetLevelInPropsIfSynced(levelName, true, false);
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
            // Nothing here resumes the queue after the async load. A load-end handler or the scene
            // coroutine has to do it.
            SceneManager.LoadSceneAsync(levelName);
        }

        // Token: 0x06000339 RID: 825 RVA: 0x00015E76 File Offset: 0x00014076
        private void ModelLoading()
        {
            // Queue state is only changed while in a room. If the room is left between a start
            // event and its end event, the end handler returns early and the queue stays paused.
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        // Token: 0x0600033A RID: 826 RVA: 0x00015E94 File Offset: 0x00014094
        private void ModelLoaded()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
        }

        // Token: 0x0600033B RID: 827 RVA: 0x00015EA8 File Offset: 0x000140A8
        private void SceneLoading()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        // Token: 0x0600033C RID: 828 RVA: 0x00015EC6 File Offset: 0x000140C6
        private void SceneLoaded()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
        }

        // Token: 0x0600033D RID: 829 RVA: 0x00015EDA File Offset: 0x000140DA
        private void Loading()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        // Token: 0x0600033E RID: 830 RVA: 0x00015EF8 File Offset: 0x000140F8
        private void Loaded()
        {
            if (MultiplayerConnector.inRoom == false)
            {
                return;
            }
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
        }

        // Token: 0x0600033F RID: 831 RVA: 0x00015F0C File Offset: 0x0001410C
        private void Start()
        {
            UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
            // These are static events, so every handler added here must be removed in OnDestroy.
            // Otherwise the events keep calling a destroyed instance.
            LoadingManager.loadStarted += this.Loading;
            LoadingManager.loadEnded += this.Loaded;
            LoadingManager.modelLoadStarted += this.ModelLoading;
            LoadingManager.modelLoadEnded += this.ModelLoaded;
            LoadingManager.sceneLoadStarted += this.SceneLoading;
            LoadingManager.sceneLoadEnded += this.SceneLoaded;
            ApplicationManager.sceneReady += OnSceneReady;
            // Seconds the connection is kept alive while the application runs in the background.
            PhotonNetwork.BackgroundTimeout = 60f;
            // Stored preference. If it was never saved, the default is 0.
            MultiplayerConnector.region = PlayerPrefs.GetInt("MultiplayerRegion", 0);
        }

        // Token: 0x06000340 RID: 832 RVA: 0x00015FC0 File Offset: 0x000141C0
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

        // Token: 0x06000341 RID: 833 RVA: 0x000136F3 File Offset: 0x000118F3
        public void Reconnect()
        {
            // Disconnect returns early when not connected, so the flag is set in either case.
            this.Disconnect();
            MultiplayerConnector.IsReconnecting = true;
        }

        // Token: 0x06000342 RID: 834 RVA: 0x00003638 File Offset: 0x00001838
        public void Connect()
        {
            try
            {
                // The quit marker persists between runs. It is cleared before the state check, so
                // even an early return clears a leftover 1 that would block the lobby join.
                PlayerPrefs.SetInt("IsQuitting", 0);
                // Only a fully disconnected peer starts a new connection. Calling this while
                // connecting or connected does nothing.
                if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
                {
                    return;
                }
                // Scene sync is off because level changes go through LoadLevel and the scene
                // coroutine. Auto lobby join is off because OnConnectedToMaster joins the named
                // lobby itself.
                PhotonNetwork.automaticallySyncScene = false;
                PhotonNetwork.autoCleanUpPlayerObjects = true;
                // A load that was interrupted can leave the queue paused, so a fresh connection
                // always starts with traffic running.
                PhotonNetwork.isMessageQueueRunning = true;
                PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
                PhotonNetwork.autoJoinLobby = false;
                try
                {
                    // The application version is passed as the game version, so Photon only
                    // matches clients that report the same version.
                    PhotonNetwork.ConnectUsingSettings(Application.version);
                }
                catch
                {
                    Debug.LogWarning("Couldn't connect to server");
                }
                // Shown even when the connect call threw and only a warning was logged.
                UIManager.instance.ShowInformation("Connecting.", 3f);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }

        // Token: 0x06000343 RID: 835 RVA: 0x00015F08 File Offset: 0x00014108
        public bool IsConnected()
        {
            return PhotonNetwork.connected;
        }

        // Token: 0x06000344 RID: 836 RVA: 0x000036DC File Offset: 0x000018DC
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

        // Token: 0x06000345 RID: 837 RVA: 0x00003758 File Offset: 0x00001958
        private void OnConnectedToPhoton()
        {
            Debug.Log("AccuRC-Mod: Verbunden mit Photon!");
            ApplicationManager ApplicationManager = ApplicationManager.instance;
            if (ApplicationManager != null)
            {
                // If there is no ApplicationManager, Photon keeps whatever player name it already
                // had.
                PhotonNetwork.playerName = ApplicationManager.playerName;
            }
            MultiplayerConnector.m_IsReady = true;
        }

        // Token: 0x06000346 RID: 838 RVA: 0x000037B0 File Offset: 0x000019B0
        private void OnConnectedToMaster()
        {
            if (PlayerPrefs.GetInt("IsQuitting", 0) == 1)
            {
                return;
            }
            Debug.Log("AccuRC-Mod: Master erreicht, trete Lobby bei...");
            PhotonNetwork.JoinLobby(new TypedLobby("AccuRC_Lobby", LobbyType.Default));
        }

        // Token: 0x06000347 RID: 839 RVA: 0x000037E4 File Offset: 0x000019E4
        private void OnJoinedLobby()
        {
            try
            {
                Debug.Log("AccuRC-Mod: Lobby beigetreten!");
                // The scene coroutine waits on this flag before it tries to join a room.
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

        // Token: 0x06000348 RID: 840 RVA: 0x0000385C File Offset: 0x00001A5C
        private void OnPhotonCreateRoomFailed()
        {
            // The master client gets no message for a failed create.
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

        // Token: 0x06000349 RID: 841 RVA: 0x00003894 File Offset: 0x00001A94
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
            // A failed join always returns the player to the main menu.
            ApplicationManager.instance.ClickGotoMainMenu();
        }

        // Token: 0x0600034A RID: 842 RVA: 0x000038CB File Offset: 0x00001ACB
        private void OnCreatedRoom()
        {
            Debug.Log("OnCreatedRoom - starte Chat...");
        }

        // Token: 0x0600034B RID: 843 RVA: 0x000038E4 File Offset: 0x00001AE4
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

        // Token: 0x0600034C RID: 844 RVA: 0x0000395C File Offset: 0x00001B5C
        private void OnLevelWasLoaded(int level)
        {
        }

        // Token: 0x0600034D RID: 845 RVA: 0x0000395E File Offset: 0x00001B5E
        private void OnDisconnectedFromPhoton()
        {
            Debug.Log("AccuRC-Mod: Disconnect-Aufruf blockiert.");
        }

        // Token: 0x0600034E RID: 846 RVA: 0x0000398E File Offset: 0x00001B8E
        private void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Debug.Log("AccuRC-Mod: Blockiere Connect-Fehler.");
        }

        // Token: 0x0600034F RID: 847 RVA: 0x000039A2 File Offset: 0x00001BA2
        private void OnConnectionFail(DisconnectCause cause)
        {
            Debug.Log("AccuRC-Mod: Ignoriere Fehler: " + cause.ToString());
        }

        // Token: 0x06000350 RID: 848 RVA: 0x000039D0 File Offset: 0x00001BD0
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

        // Token: 0x06000351 RID: 849 RVA: 0x00003A48 File Offset: 0x00001C48
        private void OnLeftLobby()
        {
            // Cleared so that a later scene load waits again until the lobby is rejoined.
            MultiplayerConnector.m_IsLobbyReady = false;
        }



        // Token: 0x06000353 RID: 851 RVA: 0x00002EAD File Offset: 0x000010AD
        public static void CreateInstance()
        {
        }

        // Token: 0x06000354 RID: 852 RVA: 0x00003A54 File Offset: 0x00001C54
        private void Awake()
        {
            // The first instance becomes the singleton and survives scene loads. Any later copy
            // destroys its whole GameObject.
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

        // Token: 0x06000355 RID: 853 RVA: 0x00003A80 File Offset: 0x00001C80
        public static weldetro.json.session getSessionInfo(Room roomInfo)
        {
            // Any failed cast of a custom property is logged, and null is returned instead of a
            // session.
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
                // This is this client's round trip to the server, so every room gets the same
                // value.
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
        // Token: 0x06000356 RID: 854 RVA: 0x00003BE4 File Offset: 0x00001DE4
        public static weldetro.json.session getSessionInfo(RoomInfo roomInfo)
        {
            // Unlike the Room overload, a bad or missing custom property throws to the caller
            // here.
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

        // Token: 0x06000357 RID: 855 RVA: 0x00003D88 File Offset: 0x00001F88
        private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            UIManager.instance.ShowInformation(player.NickName + " joined.", 3f);
        }

        // Token: 0x06000358 RID: 856 RVA: 0x00003DB2 File Offset: 0x00001FB2
        private void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            UIManager.instance.ShowInformation(player.NickName + " left.", 3f);
        }

        // Token: 0x06000359 RID: 857 RVA: 0x00003DDC File Offset: 0x00001FDC
        public void StartLoading()
        {
            PhotonNetwork.isMessageQueueRunning = false;
            PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        }

        // Token: 0x0600035A RID: 858 RVA: 0x00003DED File Offset: 0x00001FED
        public IEnumerator OnSceneLoadedCoroutine()
        {
            // Polls every 0.5 s for at most 30 s (60 checks) until the lobby is joined. After the
            // time runs out it still continues, and the isConnected check decides what happens.
            for (float waited = 0f; waited < 30f && !MultiplayerConnector.isLobbyReady; waited += 0.5f)
            {
                yield return new WaitForSeconds(0.5f);
            }
            ApplicationManager applicationManager = ApplicationManager.instance;
            // Runs after the wait whether or not the lobby became ready.
            if (!MultiplayerConnector.isConnected)
            {
                yield break;
            }
            bool joinRoomOnLevelLoad = applicationManager.joinRoomOnLevelLoad;
            if (joinRoomOnLevelLoad)
            {
                applicationManager.JoinRoomLevelLoad();
                // The join may already have resumed the queue. Only a queue that is still paused
                // is restarted here, and the peer flag is cleared first so both stay in step.
                if (!PhotonNetwork.isMessageQueueRunning)
                {
                    PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = false;
                    PhotonNetwork.isMessageQueueRunning = true;
                }
            }
            yield break;
        }

        // Token: 0x0600035B RID: 859 RVA: 0x00003DfC File Offset: 0x00001FFC
        private void OnSceneReady(Scene s, LoadSceneMode l)
        {
            // Every sceneReady starts its own coroutine, so loads that overlap can have several
            // waits running at once.
            base.StartCoroutine(OnSceneLoadedCoroutine());
        }

        // Token: 0x06000360 RID: 864 RVA: 0x00003E4F File Offset: 0x0000204F
        private void OnApplicationQuit()
        {
            try
            {
                // The quit marker is written to disk here because the process is killed below,
                // which skips Unity's normal shutdown. Connect clears it again and
                // OnConnectedToMaster checks it, so no lobby is joined while shutting down.
                PlayerPrefs.SetInt("IsQuitting", 1);
                PlayerPrefs.Save();

                PhotonNetwork.autoJoinLobby = false; // Verhindert, dass es neu in der Lobby joint
                // Offline mode makes isConnected false from here on, so the scene coroutine stops
                // before it tries to join a room.
                PhotonNetwork.offlineMode = true;    // Wir tun so, als wären wir offline
                PhotonNetwork.Disconnect();

                // Gives the disconnect half a second to go out before the process ends.
                Thread.Sleep(500);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                // The process is killed even if the shutdown steps above threw, so quitting never
                // hangs on the network.
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
