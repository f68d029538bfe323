/*
 * Coroutine bodies for ApplicationManager that spread shutdown, scene-ready notification,
 * multiplayer room handling, plugin rendering and scene navigation over several frames by yielding
 * Unity wait instructions. They share the manager's state flags, such as isQuitting, isQuit,
 * allowQuitting, isRaceMode, isSceneReady, autoConnect and isOnline, and they read
 * applicationState to choose their branch. DisconnectProcess takes things down in a fixed order:
 * network, then plugins, scene roots and singleton managers, then asset bundles and audio, and
 * last the application itself. The ready coroutines wait on the model, and in race mode also on
 * the race manager, before they raise the static modelReady, sceneReady and uiReady events. Each
 * of these events is called inside its own try/catch, so a handler that throws cannot stop the
 * steps that follow.
 */
using PRIBETRO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro
{
    public partial class ApplicationManager : FBBehaviour
    {
        /// <summary>
        /// Sets isQuitting first and yields one frame before anything is disabled. Each later
        /// teardown step is separated by a yield, so each destruction gets its own frame. bQuit
        /// only decides whether Application.Quit is called at the end.
        /// </summary>
        private IEnumerator DisconnectProcess(bool bQuit)
        {
            isQuitting = true;
            yield return null;

            ModelController controller = modelController;
            if (controller)
            {
                // The model is only deactivated here. It is destroyed later, after the network and
                // plugin steps.
                controller.gameObject.SetActive(value: false);
            }

            yield return null;

            PhotonChatUI.Chat chat = PhotonChatUI.Chat.Instance;
            if (chat)
            {
                chat.Disconnect();
            }

            // Leaves three seconds after the chat disconnect before the multiplayer connection is
            // closed.
            yield return new WaitForSeconds(3f);

            MultiplayerConnector connector = MultiplayerConnector.instance;
            if (connector && connector.IsConnected())
            {
                connector.Disconnect();
                // The disconnect wait is capped at 30 seconds and polled every 5 seconds. That
                // allows about six checks before teardown goes on, even if isDisconnected never
                // turns true.
                float timeout = Time.time + 30f;
                while (!MultiplayerConnector.isDisconnected && Time.time < timeout)
                {
                    GC.Collect();
                    yield return new WaitForSeconds(5f);
                }
            }

            yield return null;

            GC.Collect();
            // isQuit is set only after the network step, whether or not the disconnect actually
            // finished.
            isQuit = true;
            Debug.Log("Destroying pluginManager");
            // The plugin manager exists to be destroyed only when m_EnableDLL is set.
            if (m_EnableDLL && pluginManager)
            {
                pluginManager.Destroy();
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying model controller");
            if (modelController)
            {
                Util.Destroy(modelController.gameObject);
                // Clears the field so the manager no longer holds the destroyed model. Any later
                // modelController.IsReady() call would then hit a null reference.
                modelController = null;
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying scene objects");
            // Roots are copied into a list first, and then each root is emptied of children and
            // destroyed. Only the active scene's roots are reached here, so the singletons below
            // are destroyed through their instance references instead.
            List<GameObject> rootObjects = new List<GameObject>();
            Scene activeScene = SceneManager.GetActiveScene();
            activeScene.GetRootGameObjects(rootObjects);
            foreach (GameObject current in rootObjects)
            {
                Util.DestroyAllChildren(current);
                Util.Destroy(current);
            }

            yield return null;

            Debug.Log("Destroying tx");
            Transmitter transmitter = Transmitter.instance;
            if (transmitter)
            {
                Util.Destroy(transmitter.gameObject);
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying training manager");
            TrainingManager trainingManager = TrainingManager.instance;
            if (trainingManager)
            {
                Util.Destroy(trainingManager.gameObject);
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying input manager");
            WeldetroInputManager inputManager = WeldetroInputManager.instance;
            if (inputManager)
            {
                Util.Destroy(inputManager.gameObject);
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying ui state manager");
            UIStateManager uiStateManager = UIStateManager.instance;
            if (uiStateManager)
            {
                Util.Destroy(uiStateManager.gameObject);
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying ui manager");
            UIManager uiManager = UIManager.instance;
            if (uiManager)
            {
                // The UI manager goes down in three frames: dialogs first, then child objects,
                // then its own GameObject.
                uiManager.DestroyAllDialogs();
                yield return null;

                Util.DestroyAllChildren(uiManager.gameObject);
                yield return null;

                GC.Collect();
                Util.Destroy(uiManager.gameObject);
                yield return null;

                GC.Collect();
            }

            yield return null;

            GC.Collect();
            Debug.Log("Unload assetBundles");
            // Unload(true) also destroys the objects that were loaded from each bundle, not just
            // the bundle data.
            IEnumerable<AssetBundle> assetBundles = AssetBundle.GetAllLoadedAssetBundles();
            foreach (AssetBundle current2 in assetBundles)
            {
                current2.Unload(unloadAllLoadedObjects: true);
            }

            yield return null;

            GC.Collect();
            yield return null;

            Debug.Log("Destroying sound manager");
            WeldetroSoundManager soundManager = WeldetroSoundManager.instance;
            // The mp3 player and bank loader are destroyed separately, and their fields are
            // nulled. This happens before the runtime manager and the sound manager object itself
            // go.
            if (soundManager && soundManager.mp3Player)
            {
                Util.Destroy(soundManager.mp3Player.gameObject);
                soundManager.mp3Player = null;
            }

            yield return null;

            if (soundManager && soundManager.bankLoader)
            {
                Util.Destroy(soundManager.bankLoader.gameObject);
                soundManager.bankLoader = null;
            }

            yield return null;

            WeldetroRuntimeManager runtimeManager = WeldetroRuntimeManager.Instance;
            if (runtimeManager)
            {
                Util.Destroy(runtimeManager.gameObject);
            }

            yield return null;

            if (soundManager)
            {
                Util.Destroy(soundManager.gameObject);
                // This clears only the local variable, not WeldetroSoundManager.instance.
                soundManager = null;
            }

            yield return null;

            GC.Collect();
            Debug.Log("Destroying camera manager");
            CameraManager cameraManager = CameraManager.instance;
            if (cameraManager)
            {
                Util.Destroy(cameraManager.gameObject);
            }

            // allowQuitting is set just before Application.Quit. When bQuit is false, the
            // coroutine ends with the scene torn down and the application still running.
            if (bQuit)
            {
                allowQuitting = true;
                Application.Quit();
                yield return new WaitForSeconds(3f);
            }
        }

        /// <summary>
        /// Joins chat after a fixed three-second delay, and only if a network manager instance
        /// exists.
        /// </summary>
        private IEnumerator ConnectService()
        {
            yield return new WaitForSeconds(3f);

            WeldetroNetworkManager networkManager = WeldetroNetworkManager.instance;
            if (networkManager != null)
            {
                networkManager.JoinChat();
            }
        }

        /// <summary>
        /// In work bench or flight state, polls the model every 0.2 seconds with no timeout. Then
        /// it raises modelReady with 0, waits delay seconds, and raises uiReady. Separate try
        /// blocks keep a failing modelReady handler from blocking uiReady.
        /// </summary>
        private IEnumerator ModelReadyProcess(float delay)
        {
            if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH || applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
            {
                while (!modelController.IsReady())
                {
                    yield return new WaitForSeconds(0.2f);
                }
            }

            try
            {
                ApplicationManager.modelReady?.Invoke(0);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            yield return new WaitForSeconds(delay);

            try
            {
                ApplicationManager.uiReady?.Invoke(0);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Waits for the model as ModelReadyProcess does, then raises sceneReady with the loaded
        /// scene and mode.
        /// </summary>
        private IEnumerator LevelLoaded(Scene scene, LoadSceneMode loadSceneMode, float delay)
        {
            if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH || applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
            {
                while (!modelController.IsReady())
                {
                    yield return new WaitForSeconds(0.2f);
                }
            }

            try
            {
                if (sceneReady != null)
                {
                    sceneReady(scene, loadSceneMode);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            yield return new WaitForSeconds(delay);

            // In race mode, polls the race manager once a second until it is ready or 30 seconds
            // have passed since the level loaded. That count includes the model wait and the
            // delay. For example, a 25-second model wait plus a 2-second delay leaves only about 3
            // seconds for the race manager.
            if (isRaceMode)
            {
                RaceManager raceManager = RaceManager.instance;
                if (raceManager)
                {
                    while (Time.timeSinceLevelLoad < 30f && !raceManager.IsReady())
                    {
                        yield return new WaitForSeconds(1f);
                    }

                    if (!raceManager.IsReady())
                    {
                        // Returns to the main menu if the race manager never became ready.
                        // Execution still continues, marks the scene ready and raises uiReady.
                        ClickGotoMainMenu();
                    }
                }
            }

            try
            {
                // Switches the GC to low-latency mode and collects once. isSceneReady is set
                // before uiReady fires, so handlers already see it as true.
                GCSettings.LatencyMode = GCLatencyMode.LowLatency;
                GC.Collect();
                isSceneReady = true;
                try
                {
                    if (uiReady != null)
                    {
                        uiReady(0);
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Waits, polling each second and with no timeout, until the connector reports a
        /// connection. Then it creates a room keyed by the current session's id.
        /// </summary>
        private IEnumerator MultiplayerRoomOpenProcess()
        {
            while (!MultiplayerConnector.isConnected)
            {
                yield return new WaitForSeconds(1f);
            }

            ServerOptions.CreateRoom(m_CurrentSession.id, m_CurrentSession, 5);
        }

        /// <summary>
        /// Calls LeaveRoom again every second for as long as the connector still reports being in a
        /// room. After one more second it turns off autoConnect and isOnline, and then disconnects.
        /// </summary>
        private IEnumerator NetworkDisconnectProcess()
        {
            while (MultiplayerConnector.inRoom)
            {
                PhotonNetwork.LeaveRoom(true);
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(1f);

            autoConnect = false;
            isOnline = false;
            MultiplayerConnector.Instance.Disconnect();
        }

        /// <summary>
        /// Never exits on its own. After each frame finishes rendering it calls UpdatePluginRender,
        /// until the coroutine is stopped.
        /// </summary>
        private IEnumerator PluginRenderProcess()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                UpdatePluginRender();
            }
        }

        /// <summary>
        /// The current level name is captured before "Empty" is loaded, so the same level is loaded
        /// back. isResizingByLoadingDummy stays true from the start until one frame after both
        /// loads are requested.
        /// </summary>
        private IEnumerator OnScreenResize()
        {
            isResizingByLoadingDummy = true;
            yield return new WaitForSeconds(1f);

            string levelName = Application.loadedLevelName;
            Application.LoadLevel("Empty");
            Application.LoadLevel(levelName);
            yield return null;

            isResizingByLoadingDummy = false;
        }

        /// <summary>
        /// Shows the loading dialog and waits one second. Then it sets up the plugin with false and
        /// -1 and sends a "goToWorkbench" plugin event, but only when the manager instance exists.
        /// </summary>
        private IEnumerator ProcessLoadBackToWorkbench()
        {
            UIStateManager uiStateManager = UIStateManager.instance;
            uiStateManager.HidePauseMenu();
            uiStateManager.ShowLoadingDialog();
            yield return new WaitForSeconds(1f);

            SetupPlugin(false, -1);
            ApplicationManager manager = instance;
            PluginEvent pluginEvent = new PluginEvent();
            if (manager)
            {
                manager.SendPluginEvent("goToWorkbench", pluginEvent);
            }
        }

        /// <summary>
        /// From the start menu, it shows the loading dialog, switches to the selected scene and
        /// sets up the plugin with true and -1, waiting one second between steps. Anywhere else it
        /// only hides the pause menu.
        /// </summary>
        private IEnumerator ProcessLoadSceneService()
        {
            UIStateManager uiStateManager = UIStateManager.instance;
            UIManager uiManager = UIManager.instance;
            if (uiManager.isStartMenu)
            {
                uiStateManager.ShowLoadingDialog();
                yield return new WaitForSeconds(1f);

                uiStateManager.GotoSelectedScene();
                yield return new WaitForSeconds(1f);

                SetupPlugin(true, -1);
            }
            else
            {
                UIStateManager.instance.HidePauseMenu();
            }
        }

        private IEnumerator ProcessReLoadSceneService()
        {
            ApplicationManager manager = instance;
            UIStateManager uiStateManager = UIStateManager.instance;
            // In flight race mode, race mode is cleared before LoadCurrentScene, so the reload
            // starts outside race mode. Flight outside race mode only hides the pause menu. Work
            // bench sends "goToScene". Any other state does nothing.
            if (manager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
            {
                if (isRaceMode)
                {
                    uiStateManager.ShowLoadingDialog();
                    yield return new WaitForSeconds(1f);

                    isRaceMode = false;
                    LoadCurrentScene();
                }
                else
                {
                    uiStateManager.HidePauseMenu();
                }
            }
            else if (manager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
            {
                uiStateManager.ShowLoadingDialog();
                yield return new WaitForSeconds(1f);

                if (manager)
                {
                    PluginEvent value = new PluginEvent();
                    manager.SendPluginEvent("goToScene", value);
                }
            }
        }

        /// <summary>
        /// Follows the same start-menu path as ProcessLoadSceneService, with 0.2-second waits, and
        /// passes sceneId to SetupPlugin in place of -1.
        /// </summary>
        private IEnumerator ProcessSelectedSceneService(int sceneId)
        {
            if (UIManager.instance.isStartMenu)
            {
                UIStateManager uiStateManager = UIStateManager.instance;
                uiStateManager.ShowLoadingDialog();
                yield return new WaitForSeconds(0.2f);

                UIStateManager.instance.GotoSelectedScene();
                yield return new WaitForSeconds(0.2f);

                SetupPlugin(true, sceneId);
            }
            else
            {
                UIStateManager.instance.HidePauseMenu();
            }
        }

        /// <summary>
        /// Waits delay seconds before calling ResetModelEvent.
        /// </summary>
        private IEnumerator RestartProcess(float delay)
        {
            yield return new WaitForSeconds(delay);
            ResetModelEvent();
        }
    }
}
