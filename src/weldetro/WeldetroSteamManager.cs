using UnityEngine;
using Steamworks;
using Sirenix.OdinInspector;
using System.IO;
using System;

namespace weldetro
{
    [DisallowMultipleComponent]
    class WeldetroSteamManager : MonoBehaviour
    {
        /// <summary>
        /// Static so it outlives scene loads. It is set only after SteamAPI.Init succeeds, and any
        /// later Awake that reaches the check below throws instead of initialising again.
        /// </summary>
        private static bool s_EverInialized = false;

        [SerializeField]
        private string m_WindowLibFile = @"steam_api.dll";
        [SerializeField]
        private string m_WindowLibFile_x64 = @"steam_api64.dll";
        [SerializeField]
        private string m_MacLibFile = @"libsteam_api.dylib";

        [SerializeField]
        private string m_WindowLibHash = string.Empty;
        [SerializeField]
        private string m_WindowLibHash_x64 = string.Empty;
        [SerializeField]
        private string m_MacLibHash = string.Empty;

        private bool m_bShowMessage = false;
        private bool m_bInitialized = false;
        private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
        private static WeldetroSteamManager s_instance = null;
        private static WeldetroSteamManager Instance {
            get { return s_instance; }
        }
        /// <summary>
        /// Dereferences Instance, so it needs a manager to exist. In the editor one exists but this
        /// stays false.
        /// </summary>
        public static bool Initialized {
            get {
                return Instance.m_bInitialized;
            }
        }
        private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText) {
            UnityEngine.Debug.LogWarning(pchDebugText);
        }

        /// <summary>
        /// Player builds only. If the file is still there after the delete attempt, whether or not
        /// the delete threw, the player quits.
        /// </summary>
        private void DeleteSteamAppID() {
            if (Application.isEditor)
                return;

            if (File.Exists("steam_appid.txt")) {
                try {
                    File.Delete("steam_appid.txt");
                }
                catch (Exception e) {
                    Debug.Log(e.Message);
                }

                if (File.Exists("steam_appid.txt")) {
                    Debug.LogError("Cannot delete steam_appid.txt. Quitting...");
                    Application.Quit();
                }
            }
        }
        /// <summary>
        /// Order matters: plugin hashes are recorded first, then a duplicate manager quits the app,
        /// then the library checks, the restart check and Init run.
        /// </summary>
        void Awake() {
            # region Non valid application state
            // In the editor the manager registers itself and is then disabled, so Init, callbacks
            // and Shutdown never run and Initialized stays false.
            if (Application.isEditor) {
                s_instance = this;

                gameObject.SetActive(false);
                return;
            }
            if (!Application.isEditor) {
                if (Application.platform == RuntimePlatform.WindowsPlayer) {
                    // 64-bit Windows reports AMD64 directly, or through PROCESSOR_ARCHITEW6432 for
                    // a 32-bit process under WOW64; either case hashes the x64 library.
                    if (Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITECTURE" ) == "AMD64" || Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432" ) == "AMD64") {
                        // Save file hash to database
                        DatabaseManager dbManager = DatabaseManager.instance;
                        if (dbManager) {
                            // Hashes the copy next to the executable as lib1 and the one in the
                            // data Plugins folder as lib2. An empty hash skips the write and
                            // leaves the stored setting as it was.
                            string fileHash = PluginManager.GetFileHash("./" + m_WindowLibFile_x64);
                            if (!string.IsNullOrEmpty( fileHash ))
                                dbManager.SetSetting("lib1", fileHash);

                            fileHash = PluginManager.GetFileHash("./AccuRC_Data/Plugins/" + m_WindowLibFile_x64);
                            if (!string.IsNullOrEmpty( fileHash ))
                                dbManager.SetSetting("lib2", fileHash);
                        }
                    } else {
                        DatabaseManager dbManager = DatabaseManager.instance;
                        if (dbManager) {
                            string fileHash = PluginManager.GetFileHash("./" + m_WindowLibFile);
                            if (!string.IsNullOrEmpty( fileHash ))
                                dbManager.SetSetting("lib1", fileHash);

                            fileHash = PluginManager.GetFileHash("./AccuRC_Data/Plugins/" + m_WindowLibFile);
                            if (!string.IsNullOrEmpty( fileHash ))
                                dbManager.SetSetting("lib2", fileHash);
                        }
                    }
                } else if (Application.platform == RuntimePlatform.OSXPlayer) {
                    DatabaseManager dbManager = DatabaseManager.instance;
                    if (dbManager) {
                        // macOS records a single hash under the key lib.
                        string fileHash = PluginManager.GetFileHash("./" + m_MacLibFile);
                        if (!string.IsNullOrEmpty( fileHash ))
                            dbManager.SetSetting("lib", fileHash);
                    }
                }
            }
            #endregion

            // A second manager reaching Awake in the same session is destroyed, and the whole
            // application quits.
            if (s_instance != null) {
                Destroy(gameObject);
                Application.Quit();
                return;
            }

            // Registered before the twice-initialised check, so if that check throws, this object
            // is still the instance.
            s_instance = this;
            if (s_EverInialized) {
                throw new System.Exception("Tried to initialize the steam twice in one session");
            }

            // Kept across scene loads so OnDestroy, which shuts the API down, does not run on
            // scene changes.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            // These checks only log; startup continues either way.
            if (!Packsize.Test()) {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!DllCheck.Test()) {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.

                // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
                // remove steam_appid.txt from the game depot. eg: "(AppId_t)480" or "new AppId_t(480)".
                // See the Valve documentation for more information: https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
                DeleteSteamAppID();
                // True means Steam is relaunching the game, so this process quits.
                if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid)) {
                    Application.Quit();
                    return;
                }
            }
            catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

                Application.Quit();
                return;
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
            // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            m_bInitialized = SteamAPI.Init();
            // On failure s_EverInialized stays false, and Update counts toward the forced quit.
            if (!m_bInitialized) {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

                UIManager manager = UIManager.instance;
                if (manager) {
                    manager.ShowMessageBox("Steam initialisation failed. Refer to Valve's documentation or contact support.", 20f);
                }

                return;
            }

            s_EverInialized = true;
        }

        // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
        void OnEnable() {
            if (s_instance == null) {
                s_instance = this;
            }

            // OnEnable also runs right after Awake. The hook is installed only after a successful
            // Init, and only once.
            if (!m_bInitialized) {
                return;
            }

            if (m_SteamAPIWarningMessageHook == null) {
                // Set up our callback to recieve warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to recieve warnings.
                m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                // The field keeps the delegate referenced so it is not garbage collected while
                // native code holds the callback.
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }
        }

        // OnApplicationQuit gets called too early to shutdown the SteamAPI.
        // Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
        // Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be guarenteed upon Shutdown. Prefer OnDisable().
        void OnDestroy() {
            try {
                // Only the registered instance shuts down; a destroyed duplicate leaves the API
                // running.
                if (s_instance != this) {
                    return;
                }

                s_instance = null;

                if (!m_bInitialized) {
                    return;
                }

                SteamAPI.Shutdown();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Without a successful Init, a message shows once after 30 s and the app quits after 60 s.
        /// Time.timeSinceLevelLoad restarts on every scene load, so a scene change restarts both
        /// timers.
        /// </summary>
        void Update() {
            if (!m_bInitialized) {
                if (Time.timeSinceLevelLoad > 30 && !m_bShowMessage) {
                    UIManager manager = UIManager.instance;
                    if (manager) {
                        manager.ShowMessageBox("Steam api initialisation failed. Refer to Valve's documentation or contact support. The program will now close.", 30f);
                    }
                    m_bShowMessage = true;
                }

                if (Time.timeSinceLevelLoad > 60) {
                    Application.Quit();
                }

                return;
            }

            // Steam callbacks are dispatched only here, once per frame.
            SteamAPI.RunCallbacks();
        }

        [Button]
        public void UpdateFileHashes() {
            // Relative paths resolve against the working directory, which in the editor is the
            // project folder.
            m_WindowLibHash = PluginManager.GetFileHash("./Assets/Plugins/x86/" + m_WindowLibFile);
            m_WindowLibHash_x64 = PluginManager.GetFileHash("./Assets/Plugins/x86_64/" + m_WindowLibFile_x64);
            m_MacLibHash = PluginManager.GetFileHash("./Assets/Plugins/" + m_MacLibFile);
        }
    }
}
