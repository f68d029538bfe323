/*
 * Runs ApplicationManager's per-frame loop, which links the Unity scene to a native simulation
 * plugin reached through pluginManager. Each frame pushes mouse, keyboard and network input to the
 * plugin, steps it, handles the events it has queued, and then reads its state back to drive the
 * model, the pilot object, the playback camera and the debug lines. The plugin's positions and
 * rotations use the opposite z direction, so every vector and quaternion has its z flipped on the
 * way in and out. A slower interval tick refreshes camera culling masks, hides the cursor,
 * auto-disconnects idle online sessions and publishes connection state to the plugin. Host and
 * client sync the Photon room's custom properties, and OnGUI maps hotkeys to dialogs, transmitter
 * functions and plugin events.
 */
using weldetro.json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace weldetro
{
    public partial class ApplicationManager : PRIBETRO.FBBehaviour
    {
        /// <summary>
        /// Physics-rate tick: polls mouse-button edges and input state, then gives every live model
        /// controller its fixed step.
        /// </summary>
        private void FixedUpdate()
        {
            if (isQuitting)
                return;

            UpdateMouseButtonInput();

            WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;
            weldetroInputManager.UpdateWeldetroInputState(ref m_InputState);

            // The static list is copied first so that a controller can register or unregister
            // during its own update without breaking the loop.
            ModelController[] modelControllers = ModelController.modelControllers.ToArray();
            foreach (ModelController modelController in modelControllers)
            {
                // Unity's overloaded bool test skips entries whose objects have been destroyed but
                // are still in the list.
                if (modelController)
                    modelController.FixedUpdateModelController();
            }
        }

        /// <summary>
        /// Per-frame order matters: input first, then the plugin step, then queued events, then
        /// controllers, and last the state read-back and debug drawing that depend on the step just
        /// taken.
        /// </summary>
        private void Update()
        {
            if (isQuitting)
            {
                // While quitting, the frame does no work other than requesting a garbage
                // collection.
                System.GC.Collect();
                return;
            }

            // The mouse position is stored here and used later by UpdateMouseButtonInput in
            // FixedUpdate, so button events report the position from the most recent frame.
            UpdateMousePosition();
            WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;
            weldetroInputManager.UpdateWeldetroInputState(ref m_InputState);

            // The plugin steps before queued events are handled and before state is read back, so
            // UpdateWeldetroState sees the results of this frame's step.
            PluginUpdate();

            // Events queued by plugin callbacks are handled on the main thread after the step, so
            // handlers can safely touch Unity objects.
            UpdateMessageQueue();

            ModelController[] modelControllers = ModelController.modelControllers.ToArray();
            foreach (ModelController modelController in modelControllers)
            {
                if (modelController)
                    modelController.UpdateModelController();
            }

            // Screen size is refreshed before UpdateWeldetroState and UpdateDebugDisplay, so both
            // see this frame's dimensions.
            UpdateScreenSize();
            UpdateWeldetroState();
            UpdateDebugDisplay();
        }

        /// <summary>
        /// While in a Photon room, outgoing commands are flushed at the end of every frame so that
        /// messages queued during the frame go out right away.
        /// </summary>
        private void LateUpdate()
        {
            if (MultiplayerConnector.inRoom)
            {
                PhotonNetwork.SendOutgoingCommands();
            }
        }

        /// <summary>
        /// Turns the plugin's debug output on or off to follow GLDebug.displayLines, and while it
        /// is on, redraws each enabled plugin line every frame.
        /// </summary>
        private void UpdateDebugDisplay()
        {
            PluginManager pluginManager = PluginManager.instance;
            if (GLDebug.instance)
            {
                // The flag goes to the plugin even when it is false, so turning the lines off in
                // GLDebug also stops the plugin from producing them.
                bool enableDebugDisplay = GLDebug.instance.displayLines;
                pluginManager.SetEnableDebugDisplay(enableDebugDisplay);

                if (enableDebugDisplay)
                {
                    WeldetroDebugData data = pluginManager.GetDebugData();
                    if (data.lines != null)
                    {
                        foreach (WeldetroDebugLine line in data.lines)
                        {
                            // The enabled field is an int flag, and only the value 1 counts as on.
                            if (line.enabled == 1)
                            {
                                // Endpoints have z negated to convert from the plugin's axes to
                                // Unity's; a plugin point (1, 2, 5) is drawn at (1, 2, -5).
                                Vector3 a = new Vector3(line.start.x, line.start.y, -line.start.z);
                                Vector3 b = new Vector3(line.end.x, line.end.y, -line.end.z);
                                Color colour = Util.ToColor(line.colour);
                                GLDebug.DrawLine(a, b, colour);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the session with the Photon room: the host writes its scenery and session flags
        /// into the room's custom properties, and a client reads them back into currentSession.
        /// </summary>
        public void UpdateCurrentRoomState()
        {
            try
            {
                // Does nothing when the plugin is disabled or there is no connection, and any
                // exception from the property calls is logged and not rethrown.
                if (!m_EnableDLL)
                    return;

                if (!MultiplayerConnector.isConnected)
                    return;

                Room room = PhotonNetwork.room;
                if (room != null)
                {
                    ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

                    // Only the host publishes properties; on a client the else branch rebuilds
                    // currentSession from the room, so the client's session mirrors what the host
                    // last set.
                    if (MultiplayerConnector.isHost)
                    {
                        // Host sets the scenery name and id
                        SceneryManager sceneryManager = SceneryManager.instance;
                        customProperties.Add("scenery", sceneryManager.gameStateSceneName);
                        customProperties.Add("sceneryId", sceneryManager.gameStateSceneId);
                        customProperties.Add("type", m_CurrentSession.type);

                        // In race mode the room stops accepting joins once the race has started;
                        // in every other mode canJoin is always true.
                        if (isRaceMode)
                        {
                            var canJoin = !RaceManager.instance.raceStarted;
                            customProperties.Add("canJoin", canJoin);
                        }
                        else
                        {
                            var canJoin = true;
                            customProperties.Add("canJoin", canJoin);
                        }

                        // isNight and isRace are added only when a session exists, so a room can
                        // carry scenery and canJoin without these two keys.
                        if (currentSession != null)
                        {
                            customProperties.Add("isNight", currentSession.isNight);
                            customProperties.Add("isRace", currentSession.isRace);
                        }

                        room.SetCustomProperties(customProperties);
                    }
                    else
                    {
                        // Otherwise we just update our local state with the room properties
                        currentSession = MultiplayerConnector.getSessionInfo(room);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Builds a session entry for each room in the Photon lobby list, limited to one refresh
        /// every three seconds.
        /// </summary>
        public void UpdateRoomList()
        {
            if (!m_EnableDLL)
                return;

            if (isQuitting)
                return;

            // Three conditions must hold: connected, the connector's lobby is marked ready, and
            // Photon reports being inside the lobby.
            bool isConnectedAndReady =
                MultiplayerConnector.isConnected && MultiplayerConnector.isLobbyReady && PhotonNetwork.insideLobby;
            // nextRefreshSessionListTime gates the refresh; with a refresh at t=10 s, the next one
            // can happen only when Time.time exceeds 13 s.
            bool canRequestUpdate = nextRefreshSessionListTime < Time.time;
            if (isConnectedAndReady && canRequestUpdate)
            {
                multiplayer m = new multiplayer();
                // The room array is copied into a list before iterating, and each RoomInfo is
                // turned into a session by the same getSessionInfo that clients use for the
                // current room.
                List<RoomInfo> rooms = new List<RoomInfo>(PhotonNetwork.GetRoomList());
                for (int i = 0; i < rooms.Count; ++i)
                {
                    RoomInfo roomInfo = rooms[i];
                    session sessionInfo = MultiplayerConnector.getSessionInfo(roomInfo);
                    m.session.Add(sessionInfo);
                }

                // The timer moves only after a refresh, so while the lobby is not ready the check
                // runs again on every call.
                nextRefreshSessionListTime = Time.time + 3.0f;
            }
        }

        /// <summary>
        /// Advances the native simulation one step with the smoothed frame delta, but only after
        /// the plugin is loaded, enabled and initialised and the app is not quitting.
        /// </summary>
        private void PluginUpdate()
        {
            try
            {
                if (pluginManager.isLoaded)
                {
                    if (isQuit)
                        return;

                    if (m_EnableDLL && m_IsInitialised)
                    {
                        try
                        {
                            // The false argument and Time.smoothDeltaTime are passed straight
                            // through; smoothDeltaTime reduces the effect of single-frame hitches
                            // on the step size.
                            bool plugin_ok = pluginManager.Step(false, Time.smoothDeltaTime);
                            // A false return from Step is treated as fatal: the window is hidden
                            // and the application quits.
                            if (!plugin_ok)
                            {
                                HideWindow();
                                Application.Quit();
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Drains both event queues completely each frame: plugin callback events first, then
        /// events that were not handled earlier.
        /// </summary>
        private void UpdateMessageQueue()
        {
            try
            {
                // Events are dequeued one at a time, so if a handler throws, the event that failed
                // is lost, the rest stay queued for the next frame, and the exception is logged
                // below.
                while (m_PluginEventQueue.Count > 0)
                {
                    PluginEventData e = m_PluginEventQueue.Dequeue();
                    HandleEventCallback(e.eventHash, e.pluginEvent);
                }

                while (m_UnhandledEventQueue.Count > 0)
                {
                    PluginEvent pluginEvent = m_UnhandledEventQueue.Dequeue();
                    // Unhandled events carry only their type string, so the hash that the handler
                    // dispatches on is computed here from that string.
                    HandleEventCallback(Util.hashInt(pluginEvent.type), pluginEvent);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Picks the current camera's culling mask from the application state and whether a
        /// fullscreen dialog or a load is hiding the scene.
        /// </summary>
        private void UpdateCameraMask()
        {
            if (isQuitting)
                return;

            CameraManager cameraManager = CameraManager.instance;
            UIManager uiManager = UIManager.instance;
            switch (applicationState)
            {
                case WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH:
                {
                    Camera playbackCamera = cameraManager.currentCamera;
                    if (playbackCamera)
                    {
                        // When a fullscreen dialog covers the workbench or a model or scene is
                        // loading, the camera renders the reduced fullscreen layer set and its
                        // RenderToTexture is switched off; otherwise both are restored.
                        if (uiManager.isFullscreenDialogDisplayed
                            || isModelLoading
                            || isSceneLoading)
                        {
                            playbackCamera.cullingMask = workbenchFullscreenLayers.value;
                            RenderToTexture comp = playbackCamera.gameObject.GetComponent<RenderToTexture>();
                            if (comp)
                                comp.enabled = false;
                        }
                        else
                        {
                            playbackCamera.cullingMask = workbenchLayers.value;
                            RenderToTexture comp = playbackCamera.gameObject.GetComponent<RenderToTexture>();
                            if (comp)
                                comp.enabled = true;
                        }
                    }
                    // Marks the view dirty with 0.5 so the camera manager redraws after the mask
                    // change.
                    if (cameraManager)
                        cameraManager.MakeViewDirty(0.5f);
                    break;
                }
                case WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT:
                {
                    Camera playbackCamera = cameraManager.currentCamera;
                    if (playbackCamera)
                    {
                    }
                    break;
                }
                // Playback uses the flight layer sets and only swaps to the fullscreen set while a
                // fullscreen dialog is shown; RenderToTexture is left alone here.
                case WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK:
                {
                    Camera playbackCamera = cameraManager.currentCamera;
                    if (playbackCamera)
                    {
                        if (uiManager.isFullscreenDialogDisplayed)
                        {
                            playbackCamera.cullingMask = flightFullscreenLayers.value;
                        }
                        else
                        {
                            playbackCamera.cullingMask = flightLayers.value;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// In flight the cursor hides once three seconds pass without input and shows again on the
        /// next interaction; in every other state it is forced visible.
        /// </summary>
        private void UpdateCursorVisibility()
        {
            if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
            {
                // Example: with the last interaction at t=10 s, the cursor is hidden from any
                // frame where Time.time exceeds 13 s.
                if (lastUserInteractionTime + 3.0 < Time.time)
                {
                    // The visible flag is checked before writing so the cursor state is set only
                    // when it actually changes.
                    if (Cursor.visible)
                        Cursor.visible = false;
                }
                else if (!Cursor.visible)
                {
                    Cursor.visible = true;
                }
            }
            else if (!Cursor.visible)
            {
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Slower housekeeping tick: refreshes camera masks, expires the user-interaction flag,
        /// auto-disconnects idle online sessions, updates the cursor, and pushes network state to
        /// the plugin.
        /// </summary>
        public override void IntervalUpdate(float dt)
        {
            UpdateCameraMask();

            // isUserInteracting uses the same three-second window as the cursor and goes false
            // once no interaction has been seen for that long.
            if (isUserInteracting)
            {
                if (lastUserInteractionTime + 3.0f < Time.time)
                    isUserInteracting = false;
            }

            UIManager uiManager = UIManager.instance;
            if (uiManager)
            {
                // In flight, an online player is disconnected only when the level has run more
                // than 25 s, the online menu has been hidden for over 120 s, and they are
                // connected but neither in a room nor joining one.
                if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    // timeSinceLevelLoad is used to avoid disconnecting immediately after game has started. This prevents being disconnected accidently 
                    if (Time.timeSinceLevelLoad > 25f && uiManager.onlineMenu)
                    {
                        Dialog dialog = uiManager.onlineMenu.dialog;

                        if (!dialog.visible
                            && MultiplayerConnector.isConnected
                            && !MultiplayerConnector.isJoiningRoom
                            && !PhotonNetwork.inRoom
                            && dialog.timeSinceHide > 120.0f)
                        {
                            // autoConnect is cleared before Disconnect so that the connection is
                            // not opened again automatically.
                            autoConnect = false;
                            isOnline = false;
                            MultiplayerConnector.Instance.Disconnect();
                        }
                    }
                }
                else if (uiManager && uiManager.isStartMenu)
                {
                    // On the start menu, a connection that is outside the lobby and not joining a
                    // room is dropped once the start menu dialog has been visible for more than
                    // three seconds.
                    if (MultiplayerConnector.isConnected && !MultiplayerConnector.insideLobby)
                    {
                        if (!MultiplayerConnector.isJoiningRoom)
                        {
                            Dialog dialog = uiManager.startMenu.dialog;
                            if (dialog.visible && dialog.showTime > 3.0f)
                            {
                                DisconnectAndLeaveRoom();
                            }
                        }
                    }
                }
            }

            UpdateCursorVisibility();

            // Network state is sent to the plugin only while connected, so after a disconnect the
            // plugin keeps the last state it was given.
            if (MultiplayerConnector.isConnected)
            {
                WeldetroNetworkState networkState = new WeldetroNetworkState();
                // The plugin struct stores its flags as ints, so each bool is converted to 1 or 0.
                networkState.isConnected = 1;
                networkState.isInLobby = MultiplayerConnector.insideLobby ? 1 : 0;
                networkState.isInRoom = MultiplayerConnector.inRoom ? 1 : 0;
                networkState.isJoiningRoom = MultiplayerConnector.isJoiningRoom ? 1 : 0;
                if (PhotonNetwork.room != null)
                {
                    var info = MultiplayerConnector.getSessionInfo(PhotonNetwork.room);
                    networkState.sceneryId = info.sceneryId;
                }
                else
                {
                    // A sceneryId of -1 tells the plugin that there is no current room.
                    networkState.sceneryId = -1;
                }

                networkState.isHost = MultiplayerConnector.isHost ? 1 : 0;
                m_PluginManager.SetWeldetroNetworkState(networkState);
            }

            // Once the player is in a room and spectator mode is off, any spectator UI still
            // active in the hierarchy is hidden.
            if (MultiplayerConnector.isConnected
              && MultiplayerConnector.inRoom
              && !enableSpectatorMode
              && uiManager
              && uiManager.spectatorUI
              && uiManager.spectatorUI.activeInHierarchy)
            {
                HideSpectatorUI();
            }
        }

        /// <summary>
        /// Leaves the room if in one, turns off auto-connect and online mode, and disconnects, all
        /// in the same call.
        /// </summary>
        public void DisconnectAndLeaveRoom()
        {
            if (MultiplayerConnector.inRoom)
                PhotonNetwork.LeaveRoom();

            autoConnect = false;
            isOnline = false;
            MultiplayerConnector.Instance.Disconnect();
        }

        /// <summary>
        /// Coroutine version of the disconnect: it clears the online flags and leaves the room,
        /// waits one frame, then clears the welcome dialog's connect callback, shows the start
        /// menu, and finally disconnects.
        /// </summary>
        public IEnumerator DisconnectAndLeaveRoomCoroutine()
        {
            autoConnect = false;
            isOnline = false;

            if (MultiplayerConnector.inRoom)
            {
                PhotonNetwork.LeaveRoom();
            }

            // The single-frame yield separates LeaveRoom from Disconnect, and the UI changes below
            // happen after it.
            yield return null;

            UIManager uiManager = UIManager.instance;
            if (uiManager)
            {
                if (uiManager.welcomeDialog)
                {
                    // Clearing onClickConnect means a connect click on the welcome dialog no
                    // longer runs whatever callback was set there.
                    uiManager.welcomeDialog.onClickConnect = null;
                }

                if (uiManager.startMenu)
                {
                    uiManager.startMenu.dialog.Show();
                }
            }

            MultiplayerConnector.Instance.Disconnect();
        }

        /// <summary>
        /// Copies the plugin's rigid-body array into rigidBodyData keyed by body id; only the first
        /// numRigidBodies entries are read.
        /// </summary>
        private void UpdateWeldetroRigidBodyData()
        {
            WeldetroRigidBodies rigidBodies = pluginManager.GetWeldetroRigidBodiesData();

            for (int i = 0; i < rigidBodies.numRigidBodies; ++i)
            {
                WeldetroRigidBodyData body = rigidBodies.bodies[i];

                // If two bodies share an id, the later one in the array replaces the earlier one.
                rigidBodyData[body.id] = body;
            }
        }

        /// <summary>
        /// Applies the plugin's per-component data to the current model avatar, looking up each
        /// entry by its id.
        /// </summary>
        private void UpdateWeldetroComponentData()
        {
            WeldetroTypes.ApplicationState appState = applicationState;
            Model currentModel = m_ModelController.modelAvatar;
            if (currentModel)
            {
                if (appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    // Only in the workbench is the per-class cache cleared first, so components
                    // removed while editing do not leave stale entries behind.
                    currentModel.componentDataByClass.Clear();
                }

                WeldetroModelComponentsData componentData = pluginManager.GetModelComponentsData();
                for (int componentIndex = 0, numComponents = componentData.numComponents;
                    componentIndex < numComponents;
                    ++componentIndex)
                {
                    // The loop runs to numComponents but skips any index past the array's length;
                    // a count of 12 with 10 entries processes only the first 10.
                    if (componentIndex >= componentData.componentData.Length)
                        continue;

                    currentModel.SetComponentDataById(ref componentData.componentData[componentIndex]);
                }
            }
        }

        /// <summary>
        /// Reads the plugin state after the step and uses it to set the loading and ready flags,
        /// the playback camera, model states, visibility and the pilot object's transform and
        /// velocities.
        /// </summary>
        private void UpdateWeldetroState()
        {
            try
            {
                // Nothing is read unless the plugin is loaded, enabled and initialised, which
                // matches the conditions PluginUpdate needs before it steps.
                if (!pluginManager.isLoaded || !m_EnableDLL || !m_IsInitialised)
                    return;

                WeldetroTypes.ApplicationState appState = applicationState;

                // The state is filled into the m_WeldetroState field by ref, and a local copy is
                // used for the rest of the method.
                pluginManager.GetCurrentState(ref m_WeldetroState);
                WeldetroState state = m_WeldetroState;

                // While a model is loading, it is never marked ready; after loading ends,
                // readiness follows the plugin's modelData.isReady, but only if a model controller
                // exists.
                if (state.isModelLoading == 1)
                {
                    isModelLoading = true;
                    isModelReady = false;
                }
                else
                {
                    isModelLoading = false;
                    if (modelController)
                    {
                        isModelReady = (state.modelData.isReady == 1);
                    }
                    else
                    {
                        isModelReady = false;
                    }
                }

                // In playback the plugin drives the camera; the up, forward and right vectors are
                // read here, but only position, orientation and field of view are applied.
                if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_PLAYBACK)
                {
                    CameraManager cameraManager = CameraManager.instance;
                    if (cameraManager)
                    {
                        WeldetroVec posSv = state.cameraData.transform.position;
                        WeldetroVec rotSv = state.cameraData.transform.orientation;
                        WeldetroVec upSv = state.cameraData.up;
                        WeldetroVec forwardSv = state.cameraData.forward;
                        WeldetroVec rightSv = state.cameraData.right;

                        // The position has z negated, and the quaternion has x and y negated,
                        // which gives the same z mirror as the position; for example a plugin
                        // quaternion (0.1, 0.2, 0.3, 0.9) becomes (-0.1, -0.2, 0.3, 0.9).
                        Vector3 pos = new Vector3(posSv.x, posSv.y, -posSv.z);
                        Quaternion rot = new Quaternion(-rotSv.x, -rotSv.y, +rotSv.z, rotSv.w);

                        cameraManager.SetPosition(pos);
                        cameraManager.SetRotation(rot);

                        // The plugin gives a vertical field of view in radians and Unity expects
                        // degrees; 1.0 rad becomes about 57.3 degrees.
                        cameraManager.fieldOfView = weldetroState.cameraData.yFOV*Mathf.Rad2Deg;
                    }
                }

                // Masks are recomputed while a model or scene is loading so the fullscreen layers
                // apply during the load; spectator mode skips this and leaves the camera alone.
                if (!enableSpectatorMode)
                {
                    // Update the camera layers if the model/or scene changes
                    if (state.isModelLoading == 1
                        || state.isSceneLoading == 1)
                    {
                        UpdateCameraMask();
                    }
                }

                WeldetroModelData model = state.modelData;

                WeldetroVec newModelPositionSv = model.position;
                WeldetroVec newModelRotationSv = model.orientation;

                if (modelController)
                {
                    // The plugin's integer sub-state is cast to either the flight or the workbench
                    // enum, depending on the main model state; in other states the sub-state is
                    // ignored.
                    modelController.modelState = (Model.ModelStates) model.modelState;
                    if (modelController.modelState == Model.ModelStates.MODEL_STATE_FLIGHT)
                    {
                        modelController.modelFlightState = (Model.ModelFlightStates) model.modelSubState;
                    }
                    else if (modelController.modelState == Model.ModelStates.MODEL_STATE_WORKBENCH)
                    {
                        modelController.modelWorkbenchState = (Model.ModelWorkbenchStates) model.modelSubState;
                    }

                    // While resetting, the model is kept hidden whatever the plugin reports for
                    // visibility.
                    if (modelController.IsResetting())
                    {
                        modelController.SetVisible(false);
                    }
                    else
                    {
                        modelController.SetVisible(model.isVisible == 1);
                    }
                }

                if (modelController)
                {
                    // This local Model variable hides the modelController property inside the
                    // block, so the this. prefix below refers to the controller and not to the
                    // avatar.
                    Model modelController = this.modelController.modelAvatar;
                    // The plugin transform is applied only when the model's setup data names a
                    // physics type other than PLANE_CSHARP; for that type the pilot object's
                    // transform and velocities are left untouched here.
                    if (modelController && modelController.referenceModelSetupData &&
                        modelController.referenceModelSetupData.physicsType !=
                        Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
                    {
                        Vector3 newModelPosition = new Vector3(newModelPositionSv.x, newModelPositionSv.y,
                            -newModelPositionSv.z);
                        Quaternion newModelRotation =
                            new Quaternion(-newModelRotationSv.x, -newModelRotationSv.y, +newModelRotationSv.z,
                                newModelRotationSv.w);

                        // Each position axis must have a magnitude under 100000, or the whole
                        // position is skipped and the previous one kept; x=150000 or a NaN both
                        // fail the test, since comparisons with NaN are false.
                        if (Mathf.Abs(newModelPosition.x) < 100000
                            && Mathf.Abs(newModelPosition.y) < 100000
                            && Mathf.Abs(newModelPosition.z) < 100000)
                        {
                            pilotObject.transform.position = newModelPosition;
                        }
                        // The same bound is applied to all four quaternion parts before the
                        // rotation is written, so invalid rotations from the plugin are ignored.
                        if (Mathf.Abs(newModelRotation.x) < 100000
                            && Mathf.Abs(newModelRotation.y) < 100000
                            && Mathf.Abs(newModelRotation.z) < 100000
                            && Mathf.Abs(newModelRotation.w) < 100000)
                        {
                            pilotObject.transform.rotation = newModelRotation;
                        }

                        // Linear and angular velocities get the same z negation as positions
                        // before they are stored on the controller.
                        this.modelController.linearVelocity = new Vector3(model.linearVelocity.x, model.linearVelocity.y,
                            -model.linearVelocity.z);
                        this.modelController.angularVelocity = new Vector3(model.angularVelocity.x, model.angularVelocity.y,
                            -model.angularVelocity.z);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Pulls the plugin's model position, orientation and visibility and applies them to
        /// m_ModelController; model data is read at index 0.
        /// </summary>
        private void UpdateModel()
        {
            if (m_EnableDLL)
            {
                WeldetroVec position = pluginManager.GetModelPosition();
                WeldetroVec orientation = pluginManager.GetModelOrientation();

                if (m_ModelController)
                {
                    m_ModelController.setPosition(position);
                    m_ModelController.setRotation(orientation);

                    WeldetroModelData modelData = pluginManager.GetModelData(0);
                    m_ModelController.SetVisible(modelData.isVisible == 1);
                }
            }
        }

        /// <summary>
        /// Records the current time as the last interaction and raises isUserInteracting; the
        /// three-second cursor and interaction timeouts are measured from here.
        /// </summary>
        public void TriggerUserInteractionEvent()
        {
            lastUserInteractionTime = Time.time;
            isUserInteracting = true;
        }

        /// <summary>
        /// Sends press and release events to the plugin only when the left or right button changes
        /// state, so a held button produces one press and no repeats.
        /// </summary>
        private void UpdateMouseButtonInput()
        {
            bool enableMouseInput = m_EnableDLLInput && m_EnableMouseInput;
            if (pluginManager.isLoaded && enableMouseInput)
            {
                bool buttonState = Input.GetMouseButton(0);
                if (buttonState != isLeftMouseButtonPressed)
                {
                    TriggerUserInteractionEvent();

                    // The y coordinate is flipped to a top-left origin: on a 1080-pixel-high
                    // screen, Unity y=100 is sent as 980; the last argument is the button index.
                    if (buttonState)
                        pluginManager.MousePressed(mousePosition.x, Screen.height - mousePosition.y, 0);
                    else
                        pluginManager.MouseReleased(mousePosition.x, Screen.height - mousePosition.y, 0);

                    // The stored state is updated after the event is sent, and it is the baseline
                    // for detecting the next change.
                    isLeftMouseButtonPressed = buttonState;
                }

                bool buttonState2 = Input.GetMouseButton(1);
                if (buttonState2 != isRightMouseButtonPressed)
                {
                    TriggerUserInteractionEvent();
                    if (buttonState2)
                        pluginManager.MousePressed(mousePosition.x, Screen.height - mousePosition.y, 1);
                    else
                        pluginManager.MouseReleased(mousePosition.x, Screen.height - mousePosition.y, 1);

                    isRightMouseButtonPressed = buttonState2;
                }
            }
        }

        /// <summary>
        /// Sends a mouse-move event to the plugin only when the integer pixel position changes,
        /// passing the position, the delta and the state of all three buttons.
        /// </summary>
        public void UpdateMousePosition()
        {
            try
            {
                if (m_EnableDLLInput && m_EnableMouseInput)
                {
                    // The position is truncated to whole pixels, so sub-pixel movement does not
                    // count as a move.
                    Vector2I newMousePosition = new Vector2I((int) Input.mousePosition.x, (int) Input.mousePosition.y);
                    if (mousePosition.x != newMousePosition.x || mousePosition.y != newMousePosition.y)
                    {
                        bool buttonStateLeft = Input.GetMouseButton(0);
                        bool buttonStateRight = Input.GetMouseButton(1);
                        bool buttonStateMiddle = Input.GetMouseButton(2);

                        // The delta is taken from the previous stored position; moving from
                        // (100,200) to (103,195) gives (3,-5), which is sent as (3,5) because y
                        // points down for the plugin.
                        Vector2I mouseMove = new Vector2I(newMousePosition.x - mousePosition.x,
                            newMousePosition.y - mousePosition.y);
                        if (m_EnableDLL)
                        {
                            pluginManager.MouseMoved(newMousePosition.x, Screen.height - newMousePosition.y,
                                mouseMove.x,
                                -mouseMove.y, buttonStateLeft, buttonStateRight, buttonStateMiddle);
                        }

                        TriggerUserInteractionEvent();

                        // lastMouseMoveTime is only set on real movement, while the interaction
                        // event above also resets the cursor timeout.
                        lastMouseMoveTime = Time.time;
                    }

                    // These fields are written on every call, so on a frame with no movement
                    // prevMousePosition ends up equal to mousePosition.
                    prevMousePosition = mousePosition;
                    mousePosition = newMousePosition;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        /// <summary>
        /// Applies every component transform the plugin reports for model id 0 to
        /// m_ModelController, in the order of the plugin's index.
        /// </summary>
        private void UpdateModelComponents()
        {
            if (m_EnableDLL)
            {
                int modelId = 0;
                int numModelUpdates = pluginManager.GetNumModelTransforms(modelId);
                for (int i = 0; i < numModelUpdates; ++i)
                {
                    WeldetroObjectTransform objectTransform = pluginManager.GetModelTransform(modelId, i);
                    m_ModelController.SetComponentTransform(objectTransform);
                }
            }
        }

        /// <summary>
        /// Handles GUI events: key presses run the hotkeys and are forwarded to the plugin, and key
        /// releases and scroll-wheel input are forwarded as well, all only while the plugin is
        /// enabled.
        /// </summary>
        private void OnGUI()
        {
            Event e = Event.current;

            if (m_EnableDLL)
            {
                switch (e.type)
                {
                    case EventType.KeyDown:
                    {
                        bool enableKeyboardInput = m_EnableDLLInput && m_EnableKeyboardInput;
                        // Keyboard handling needs both input flags on and no outstanding keyboard
                        // locks; while keyboardLockInputRefCount is above zero, keys reach neither
                        // the hotkeys nor the plugin.
                        if (enableKeyboardInput && keyboardLockInputRefCount == 0)
                        {
                            // Ctrl+Shift+D flips the GLDebug line display and m_IsDebugLineEnabled
                            // together, and UpdateDebugDisplay then passes the new setting to the
                            // plugin.
                            if (e.control && e.shift && e.keyCode == KeyCode.D)
                            {
                                GLDebug.instance.displayLines = !GLDebug.instance.displayLines;
                                m_IsDebugLineEnabled = !m_IsDebugLineEnabled;
                            }

                            if (e.control && e.shift && e.keyCode == KeyCode.F)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (!uiManager.fixedWingDialog.dialog.visible)
                                {
                                    uiManager.modelEditor.dialog.Show();
                                }
                            }

                            // The hotkey checks are separate if statements, so one key event can
                            // match more than one block, for example both Shift+M and Ctrl+M style
                            // checks or a plain-key check further down.
                            if (e.shift && e.keyCode == KeyCode.M)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (!uiManager.modelEditor.dialog.visible)
                                {
                                    uiManager.modelEditor.dialog.Show();
                                }
                            }

                            if (e.shift && e.keyCode == KeyCode.F1)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (uiManager)
                                {
                                    if (uiManager.flightRecorder)
                                    {
                                        uiManager.flightRecorder.OnOpen();
                                        uiManager.flightRecorder.dialog.Show();
                                    }

                                    UIStateManager uiStateManager = UIStateManager.instance;
                                    if (uiStateManager)
                                    {
                                        uiStateManager.isRecorderVisible = true;
                                    }
                                }
                            }

                            // These Ctrl shortcuts send named plugin events with empty payloads;
                            // the plugin receives only the name.
                            if (e.control && e.keyCode == KeyCode.M)
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                SendPluginEvent("toggleFactoryDebug", pluginEvent);
                            }

                            if (e.control && e.keyCode == KeyCode.RightArrow)
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                SendPluginEvent("factoryDebugNext", pluginEvent);
                            }
                            else if (e.control && e.keyCode == KeyCode.LeftArrow)
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                SendPluginEvent("factoryDebugPrev", pluginEvent);
                            }

                            if (e.shift && e.keyCode == KeyCode.F3)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (!uiManager.airFoilPanel.dialog.visible)
                                {
                                    uiManager.airFoilPanel.dialog.Show();
                                }
                            }

                            if (e.shift && e.keyCode == KeyCode.Alpha3)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (!uiManager.componentSelector.dialog.visible)
                                {
                                    uiManager.componentSelector.dialog.Show();
                                }
                                else
                                {
                                    uiManager.componentSelector.dialog.Hide();
                                }
                            }

                            if (e.shift && e.keyCode == KeyCode.Alpha2)
                            {
                                // Show the splash screen again
                                ModelStart modelStart = FindObjectOfType<ModelStart>();
                                // Shift+2 creates the logo prefab only if none is already in the
                                // scene, so pressing it again while the logo exists does nothing.
                                RotorHeadLogo rotorHeadLogo = FindObjectOfType<RotorHeadLogo>();
                                if (!rotorHeadLogo)
                                {
                                    GameObject prefab = Resources.Load<GameObject>("prefabs/RotorHeadsLogo");
                                    if (prefab)
                                    {
                                        GameObject instance = Instantiate(prefab);
                                        if (instance)
                                        {
                                            // Without a ModelStart the logo is placed 900 units
                                            // along world forward; with one, it is placed 30 units
                                            // in front along the start's facing and turned to
                                            // match it.
                                            if (!modelStart)
                                            {
                                                instance.transform.position = Vector3.forward * 900.0f;
                                            }
                                            else
                                            {
                                                instance.transform.position = modelStart.transform.rotation *
                                                                              Vector3.forward * 30.0f;
                                                instance.transform.rotation = modelStart.transform.rotation;
                                            }
                                        }
                                    }
                                }
                            }


                            // Keys 1, 2 and 3 select one of the RPM1 to RPM3 functions, turn the
                            // other two off, and release throttle hold each time.
                            if (e.keyCode == KeyCode.Alpha1)
                            {
                                Transmitter tx = Transmitter.instance;
                                TransmitterFunction modelProp1 = tx.GetTransmitterFunction("RPM1");
                                TransmitterFunction modelProp2 = tx.GetTransmitterFunction("RPM2");
                                TransmitterFunction modelProp3 = tx.GetTransmitterFunction("RPM3");
                                modelProp1.SetKeyActive(true);
                                modelProp2.SetKeyActive(false);
                                modelProp3.SetKeyActive(false);

                                TransmitterFunction throttleHold = tx.GetTransmitterFunction("ThrottleHold");
                                throttleHold.SetKeyActive(false);
                            }
                            else if (e.keyCode == KeyCode.Alpha2)
                            {
                                Transmitter tx = Transmitter.instance;
                                TransmitterFunction modelProp1 = tx.GetTransmitterFunction("RPM1");
                                TransmitterFunction modelProp2 = tx.GetTransmitterFunction("RPM2");
                                TransmitterFunction modelProp3 = tx.GetTransmitterFunction("RPM3");
                                modelProp1.SetKeyActive(false);
                                modelProp2.SetKeyActive(true);
                                modelProp3.SetKeyActive(false);

                                TransmitterFunction throttleHold = tx.GetTransmitterFunction("ThrottleHold");
                                throttleHold.SetKeyActive(false);
                            }
                            else if (e.keyCode == KeyCode.Alpha3)
                            {
                                Transmitter tx = Transmitter.instance;
                                TransmitterFunction modelProp1 = tx.GetTransmitterFunction("RPM1");
                                TransmitterFunction modelProp2 = tx.GetTransmitterFunction("RPM2");
                                TransmitterFunction modelProp3 = tx.GetTransmitterFunction("RPM3");
                                modelProp1.SetKeyActive(false);
                                modelProp2.SetKeyActive(false);
                                modelProp3.SetKeyActive(true);

                                // Hack: Set throttle hold off
                                TransmitterFunction throttleHold = tx.GetTransmitterFunction("ThrottleHold");
                                throttleHold.SetKeyActive(false);
                            }


                            if (e.keyCode == KeyCode.H)
                            {
                                Transmitter tx = Transmitter.instance;
                                TransmitterFunction throttleHold = tx.GetTransmitterFunction("ThrottleHold");
                                throttleHold.SetKeyActive(!throttleHold.IsKeyActive());
                            }
                            else if (e.keyCode == KeyCode.I)
                            {
                                Transmitter tx = Transmitter.instance;
                                TransmitterFunction funcMode = tx.GetTransmitterFunction("IdleUp");
                                funcMode.SetKeyActive(true);
                                funcMode = tx.GetTransmitterFunction("Normal");
                                funcMode.SetKeyActive(false);


                                // Hack: Set throttle hold off
                                TransmitterFunction throttleHold = tx.GetTransmitterFunction("ThrottleHold");
                                throttleHold.SetKeyActive(false);
                            }
                            else if (e.keyCode == KeyCode.N)
                            {
                                Transmitter tx = Transmitter.instance;
                                TransmitterFunction funcMode = tx.GetTransmitterFunction("Normal");
                                funcMode.SetKeyActive(true);
                                funcMode = tx.GetTransmitterFunction("IdleUp");
                                funcMode.SetKeyActive(false);

                                // Hack: Set throttle hold off
                                TransmitterFunction throttleHold = tx.GetTransmitterFunction("ThrottleHold");
                                throttleHold.SetKeyActive(false);
                            }

                            // W switches between flight and the workshop only when the keyboard
                            // setting is qwerty, and Z does the same only for azerty, so the same
                            // physical key works on both layouts.
                            if (e.keyCode == KeyCode.W)
                            {
                                bool useWASD =
                                    DatabaseManager.instance.GetSetting("keyboard", string.Empty) == "qwerty";
                                if (useWASD)
                                {
                                    if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                    {
                                        ClickStartMenuWorkshop();
                                    }
                                    else if (applicationState ==
                                             WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                    {
                                        ClickStartMenuCurrentScene();
                                    }
                                }
                            }
                            else if (e.keyCode == KeyCode.Z)
                            {
                                bool useWASD =
                                    DatabaseManager.instance.GetSetting("keyboard", string.Empty) == "azerty";
                                if (useWASD)
                                {
                                    if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                                    {
                                        ClickStartMenuWorkshop();
                                    }
                                    else if (applicationState ==
                                             WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                                    {
                                        ClickStartMenuCurrentScene();
                                    }
                                }
                            }

                            // Q toggles the HUD dialog and V toggles the virtual transmitter, each
                            // only when that UI object exists.
                            if (e.keyCode == KeyCode.Q)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (uiManager && uiManager.hud)
                                {
                                    if (uiManager.hud.dialog.visible)
                                    {
                                        uiManager.hud.dialog.Hide();
                                    }
                                    else
                                    {
                                        uiManager.hud.dialog.Show();
                                    }
                                }
                            }

                            if (e.keyCode == KeyCode.V)
                            {
                                UIManager uiManager = UIManager.instance;
                                if (uiManager && uiManager.virtualTransmitter)
                                {
                                    if (uiManager.virtualTransmitter.dialog.visible)
                                    {
                                        uiManager.virtualTransmitter.dialog.Hide();
                                    }
                                    else
                                    {
                                        uiManager.virtualTransmitter.dialog.Show();
                                    }
                                }
                            }
                            else if (e.keyCode == KeyCode.Space)
                            {
                                // Space resets the model; it is an else branch of the V check, so
                                // the two cannot both run for one event.
                                ResetModel();
                            }

                            if (e.keyCode == KeyCode.KeypadPlus)
                            {
                                // Keypad plus moves to the next execution mode; with a count of 3,
                                // mode 2 goes to 3, which reaches the count and wraps to FREE.
                                int newMode = (int) executionMode;

                                newMode++;
                                // The execution mode cycles and wraps back to the first mode (FREE)
                                // after the last one.
                                if (newMode >= (int) ExecutionMode.EXECUTION_MODE_COUNT)
                                {
                                    newMode = (int) ExecutionMode.EXECUTION_MODE_FREE;
                                }

                                executionMode = (ExecutionMode) newMode;
                            }

                            // Every key press that gets past the input gate counts as interaction
                            // and reaches the plugin, whether or not a hotkey above matched it;
                            // shift is read live from both shift keys.
                            TriggerUserInteractionEvent();
                            pluginManager.KeyPressed((int) e.keyCode, e.character,
                                Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
                        }
                        break;
                    }
                    // Key releases go through the same input gate as presses, so the plugin only
                    // receives releases when it could also have received the presses.
                    case EventType.KeyUp:
                    {
                        bool enableKeyboardInput = m_EnableDLLInput && m_EnableKeyboardInput;
                        if (enableKeyboardInput && keyboardLockInputRefCount == 0)
                        {
                            TriggerUserInteractionEvent();
                            pluginManager.KeyReleased((int) e.keyCode, e.character,
                                Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
                        }
                        break;
                    }
                    case EventType.ScrollWheel:
                    {
                        bool enableMouseInput = m_EnableDLLInput && m_EnableMouseInput;

                        // Scroll input goes to the plugin only when the pointer is not over UI, so
                        // scrolling a panel does not also move the simulation view.
                        if (m_EnableDLLInput && !UIManager.instance.isMouseOver && enableMouseInput)
                        {
                            TriggerUserInteractionEvent();
                            pluginManager.MouseWheel(e.delta.x, e.delta.y);
                        }
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
        }

        private void OnPreCull()
        {
        }

        private void OnPreCull(Camera cam)
        {
        }

        private void UpdatePluginRender()
        {
        }

        private IEnumerator CallPluginAtEndOfFrames()
        {
            while (true)
            {
                yield return null;
            }
        }


        public void OnPreRender()
        {
        }

        public void OnPreRender(Camera cam)
        {
        }

        public void OnPostRender()
        {
        }

        public void OnPostRender(Camera cam)
        {
        }

        /// <summary>
        /// Turns on auto-connect for the ConnectAndJoinRandom component on this object, if present,
        /// and activates the children of the Race_Panel object.
        /// </summary>
        public void JoinRace()
        {
            ConnectAndJoinRandom connectAndJoinRandomScript = GetComponent<ConnectAndJoinRandom>();
            if (connectAndJoinRandomScript)
            {
                connectAndJoinRandomScript.AutoConnect = true;
            }

            Util.SetGameObjectChildrenActive("Race_Panel", true);
        }

        /// <summary>
        /// Same auto-connect switch as JoinRace, but without showing the race panel.
        /// </summary>
        public void JoinFreeFlight()
        {
            ConnectAndJoinRandom connectAndJoinRandomScript = GetComponent<ConnectAndJoinRandom>();
            if (connectAndJoinRandomScript)
            {
                connectAndJoinRandomScript.AutoConnect = true;
            }
        }

        /// <summary>
        /// Shows or hides all children of the NetworkUI object based on isNetworkUIVisible; if the
        /// object is not found, neither the UI nor the flag changes.
        /// </summary>
        public void ToggleNetworkUI()
        {
            GameObject networkUI = GameObject.Find("NetworkUI");
            if (networkUI)
            {
                if (isNetworkUIVisible)
                {
                    Util.DeactiveAllChildren(networkUI);
                    isNetworkUIVisible = false;
                }
                else
                {
                    Util.ActiveAllChildren(networkUI);
                    isNetworkUIVisible = true;
                }
            }
        }

        /// <summary>
        /// Passes the start position to the plugin only when it is enabled, and logs any exception
        /// from the call rather than rethrowing it.
        /// </summary>
        public void SetModelStartPosition(Vector3 position)
        {
            try
            {
                if (m_EnableDLL)
                {
                    pluginManager.SetModelStartPosition(position);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
