/*
 * Turns messages from a native plugin into calls on Unity-side managers, and also holds the button
 * entry points and camera and quality setup helpers. PluginCallback receives an int event hash and
 * a pointer to an ANSI JSON string, builds PluginEventData entries and only enqueues them on
 * m_PluginEventQueue. HandleEventCallback later looks the hash up in m_EventMap and calls the
 * matching Handle method with a PluginEvent. That event's string fields arg1 to arg4 are either
 * used raw or parsed with JsonUtility into the json.* types. PluginCallbackRet is the synchronous
 * path: it answers a query at once through pluginManager.SetResult. Handlers share the class's
 * fields, such as enableCreateDialogs, the cached m_ModelController and the camera tuning values.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

using AmplifyBloom;



using PRIBETRO;




using UnityEngine;

using CreateDialogData = weldetro.json.dialog_data;

namespace weldetro
{
    public partial class ApplicationManager : FBBehaviour
    {
        /// <summary>
        /// Reacts to a debug-text message in arg1 whose eventName is "displayText" or "clearText";
        /// any other eventName does nothing. The JSON is parsed only when DebugTextManager.instance
        /// exists, and there is no local try, so a parse error reaches the caller
        /// (HandleEventCallback logs it).
        /// </summary>
        private void HandleDebugTextManager(string eventName, PluginEvent eventData)
        {
            var debugTextManager = DebugTextManager.instance;
            if (debugTextManager != null)
            {
                var data = JsonUtility.FromJson<json.debug_text_data>(eventData.arg1);

                // "displayText" places text by id at x, y, while "clearText" takes no fields, so
                // only the first branch reads the rest of the parsed data.
                if (data.eventName == "displayText")
                {
                    debugTextManager.displayText(data.id, data.x, data.y, data.text);
                }
                else if(data.eventName == "clearText")
                {
                    debugTextManager.clearText();
                }
            }
        }

        private void HandleDialogSetVisible(string eventName, PluginEvent eventData)
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void HandleAddSelectedObject(string eventName, PluginEvent eventData)
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void HandleRemoveSelectedObject(string eventName, PluginEvent eventData)
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void HandleClearObjectSelection(string eventName, PluginEvent eventData)
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Reads dialog geometry from arg1 as json.dialog_data and applies it to the named HTML
        /// dialog. The dialog is reset only when its current pixel size differs from width_abs by
        /// height_abs, and it is then moved to the absolute position in either case. For example,
        /// an 800x600 dialog sent 800x600 is only moved, while one sent 1024x600 is reset and then
        /// moved.
        /// </summary>
        private void HandleResizeDialog(string eventName, PluginEvent eventData)
        {
            var json = JsonUtility.FromJson<json.dialog_data>(eventData.arg1);

            var manager = UIManager.instance;
            // The Unity object bool check also treats a destroyed manager as absent, so the
            // handler does nothing before the UI exists.
            if (manager)
            {
                var dialog = manager.GetHtmlDialog(json.name);
                if (dialog)
                {
                    if (dialog.pixelSize.x != json.width_abs || dialog.pixelSize.y != json.height_abs)
                    {
                        dialog.Reset();
                    }
                    dialog.SetPixelPosition(new Vector2(json.position_abs_x, json.position_abs_y));
                }
            }
        }

        /// <summary>
        /// Same lookup as HandleResizeDialog but only moves the dialog. Size fields in the message
        /// are ignored here.
        /// </summary>
        private void HandleUpdateDialogPosition(string eventName, PluginEvent eventData)
        {
            var json = JsonUtility.FromJson<json.dialog_data>(eventData.arg1);

            var manager = UIManager.instance;
            if (manager)
            {
                var dialog = manager.GetHtmlDialog(json.name);
                if (dialog)
                {
                    dialog.SetPixelPosition(new Vector2(json.position_abs_x, json.position_abs_y));
                }
            }
        }

        /// <summary>
        /// Expects width and height as decimal integers in arg1 and arg2 and a bool literal in arg3
        /// ("true" or "false", in any letter case). A value that does not parse throws before
        /// Reload is called, and the exception reaches the caller because there is no try here.
        /// </summary>
        private void HandleReload(string eventName, PluginEvent eventData)
        {
            var loadingManager = LoadingManager.instance;
            if (loadingManager)
            {
                var width = int.Parse(eventData.arg1);
                var height = int.Parse(eventData.arg2);
                var fullscreen = bool.Parse(eventData.arg3);
                loadingManager.Reload(width, height, fullscreen);
            }
        }

        /// <summary>
        /// Application.Quit is ignored when running inside the Unity Editor, so this handler only
        /// ends a built player.
        /// </summary>
        public void HandleQuit(string eventName, PluginEvent eventData)
        {
            Application.Quit();
        }

        /// <summary>
        /// Button entry point with the same effect as HandleStartRace. The start time is set 5
        /// seconds ahead on Photon's network clock, so every client compares against the same
        /// moment rather than its own local time.
        /// </summary>
        public void ClickStartRace()
        {
            try
            {
                var manager = RaceManager.instance;
                if (manager)
                {
                    manager.raceStartTime = PhotonNetwork.time + 5.0;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Applies speed and turbulence from arg1 to every WindZone currently in the scene whose
        /// mode is Directional. Spherical zones are left unchanged, and zones created after this
        /// call do not receive the values.
        /// </summary>
        private void HandleModelWind(string eventName, PluginEvent eventData)
        {
            try
            {
                var json = JsonUtility.FromJson<json.model_wind>(eventData.arg1);
                var windArray = UnityEngine.Object.FindObjectsOfType(typeof(WindZone)) as WindZone[];
                foreach(var zone in windArray)
                {
                    if(zone.mode == WindZoneMode.Directional)
                    {
                        zone.windMain = json.speed;
                        zone.windTurbulence = json.turbulence;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }            
        }

        /// <summary>
        /// Reads a json.chat_data from arg1 and uses only its user_id. When Util.GetPlayerById
        /// finds no player, nothing is sent.
        /// </summary>
        private void HandleKickPlayer(string eventName, PluginEvent eventData)
        {
            try
            {
                var data = JsonUtility.FromJson<json.chat_data>(eventData.arg1);
                var player = Util.GetPlayerById(data.user_id);
                if (player != null)
                {
                    PhotonNetwork.CloseConnection(player);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Switches on spectator mode. The check makes a repeated message a no-op instead of
        /// writing the field again.
        /// </summary>
        public void HandleSpectateMode(string eventName, PluginEvent eventData)
        {
            if (!enableSpectatorMode)
            {
                enableSpectatorMode = true;
            }
        }

        /// <summary>
        /// Counterpart of HandleSpectateMode: clears enableSpectatorMode. The field is the only
        /// state either handler touches.
        /// </summary>
        public void HandleFlyMode(string eventName, PluginEvent eventData)
        {
            if (enableSpectatorMode)
            {
                enableSpectatorMode = false;
            }
        }

        /// <summary>
        /// Stores arg1 as an unparsed string in componentData. Any parsing of it is left to the
        /// code that reads the field.
        /// </summary>
        public void HandleModelData(string eventName, PluginEvent eventData)
        {
            try
            {
                componentData = eventData.arg1;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Plugin-side twin of ClickStartRace. It gives the race a five second lead on
        /// PhotonNetwork.time, and does nothing if RaceManager.instance is absent.
        /// </summary>
        public void HandleStartRace(string eventName, PluginEvent eventData)
        {
            try
            {
                var manager = RaceManager.instance;
                if (manager)
                {
                    manager.raceStartTime = PhotonNetwork.time + 5.0;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void HandleAutoStartRace(string eventName, PluginEvent eventData)
        {

        }


        /// <summary>
        /// The camera controller is looked up by the object name "_accurcCamera" only while
        /// m_CameraController is still unset, so after the first success later events skip the
        /// scene search. The camera data is parsed only when CameraManager.instance exists.
        /// </summary>
        public void HandleCameraUpdate(string eventName, PluginEvent eventData)
        {
            if (!m_CameraController)
            {
                var dcam = GameObject.Find("_accurcCamera");
                if(dcam)
                {
                    m_CameraController = dcam.GetComponent<CameraController>();
                }
            }
            var cameraMgr = CameraManager.instance;
            if (cameraMgr)
            {
                var json = JsonUtility.FromJson<json.camera_data>(eventData.arg1);
                // Lens values are applied only when the message marks the camera active; inactive
                // updates are parsed and then dropped.
                if (json.active)
                {
                    // yFOV arrives in radians and is converted to degrees. For example, 1.0472 rad
                    // times Mathf.Rad2Deg is about 60 degrees.
                    cameraMgr.fieldOfView = json.yFOV * Mathf.Rad2Deg;
                    cameraMgr.nearClipPlane = json.nearDistance;
                    cameraMgr.farClipPlane = json.farDistance;                
                }
            }
        }

        /// <summary>
        /// Fills m_ModelController from m_PilotObject the first time both are available. Until then
        /// every call retries, so handlers that depend on the controller call this first.
        /// </summary>
        public void CacheModel()
        {
            // cache model controller here
            if (!m_ModelController && m_PilotObject)
            {
                m_ModelController = m_PilotObject.GetComponent<ModelController>();
            }
        }

        /// <summary>
        /// CacheModel runs first so that UpdateModelComponents sees the model controller once the
        /// pilot object exists.
        /// </summary>
        public void HandleModelUpdate(string eventName, PluginEvent eventData)
        {
            CacheModel();

            UpdateModelComponents();
        }

        public void HandleComponentUpdate(string eventName, PluginEvent eventData)
        {
            CacheModel();

            if (m_EnableDLL && m_ModelController)
            {
            }
        }

        /// <summary>
        /// Parses a component change from arg1 and delivers it to two places: the avatar under
        /// m_ModelController and the view of this.modelController.
        /// </summary>
        public void HandleComponentSwap(string eventName, PluginEvent eventData)
        {
            try
            {
                var componentData = JsonUtility.FromJson<json.component_data>(eventData.arg1);
                if (m_ModelController)
                {
                    // If the controller exists but its avatar has not been created yet, the whole
                    // event is put in m_UnhandledEventQueue to be applied later. When
                    // m_ModelController itself is missing, the event is not queued at all.
                    if (m_ModelController.modelAvatar)
                    {
                        m_ModelController.modelAvatar.ChangeComponent(componentData);
                    }
                    else
                    {
                        m_UnhandledEventQueue.Enqueue(eventData);
                    }
                }

                // The view notification is independent of the avatar branch above, so the view is
                // told of the change even when the avatar call was deferred.
                var ctrl = this.modelController;
                if (ctrl)
                {
                    var view = ctrl.modelControllerView;
                    if (view)
                    {
                        view.OnModelComponentChange(componentData);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Signals that a model finished loading by invoking modelReady with 0. The
        /// null-conditional call makes this a no-op when nothing is subscribed.
        /// </summary>
        public void HandleLoadModelEnd(string eventName, PluginEvent eventData)
        {
            try
            {
                modelReady?.Invoke(0);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Starts loading a model. It expects arg1 as an integer reference id, arg3 as a resource
        /// path and arg4 as json.model_data; arg2 is not read. Any failure, including the argument
        /// checks below, is caught and logged, and the steps after the failure point are skipped.
        /// </summary>
        public void HandleLoadModel(string eventName, PluginEvent eventData)
        {
            try
            {
                // isCgMode is cleared before validation, so it ends up false even when the message
                // is rejected.
                isCgMode = false;
                if (String.IsNullOrEmpty(eventData.arg1)) throw new ArgumentException("Parameter cannot be null", "eventData.arg1");                
                if (String.IsNullOrEmpty(eventData.arg3)) throw new ArgumentException("Parameter cannot be null", "eventData.arg3");
                if (String.IsNullOrEmpty(eventData.arg4)) throw new ArgumentException("Parameter cannot be null", "eventData.arg4");

                // int.Parse throws on non-numeric text; the catch below then logs it, and none of
                // the model fields after this point are updated.
                modelReferenceId = int.Parse(eventData.arg1);
                var resource = eventData.arg3;
                // force the resource path to lowercase to be able to load the resource
                resource = resource.ToLower();
                var prefab = eventData.arg4;
                modelData = JsonUtility.FromJson<json.model_data>(prefab);
                modelResourceName = resource;
                modelPrefabName = modelData.prefab;
                // Both modelConfigId and userModelReferenceId take modelData.modelId. The separate
                // integer from arg1 goes only to modelReferenceId.
                modelConfigId = modelData.modelId;
                userModelReferenceId = modelData.modelId;
                if (enableModelLoad)
                {
                    var loadingManager = LoadingManager.instance;
                    loadingManager.LoadModel(modelData.prefab);
                    // m_ModelController is used without a null check, so it must already be cached
                    // (see CacheModel). Otherwise the exception is logged and the camera refresh
                    // below does not run.
                    var modelAvatar = m_ModelController.modelAvatar;
                    if (modelAvatar)
                    {
                        var model = modelAvatar.GetComponent<Model>();
                        if (model)
                        {
                            model.SetModelData(modelData);
                        }
                    }

                    var ctrl = this.modelController;
                    if (ctrl)
                    {
                        // Marks the avatar as driven locally rather than over the network.
                        if (ctrl.modelAvatar)
                        {
                            ctrl.modelAvatar.isNetworkAvatar = false;
                        }
                    }
                }

                // Runs whether or not enableModelLoad is set, so the camera is refreshed for every
                // accepted model message.
                var cameraMgr = CameraManager.instance;
                if (cameraMgr)
                {
                    cameraMgr.MakeViewDirty(1f);
                    cameraMgr.MakeDirty(0.5f);
                }

                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Stores the camera name from arg1 as given; nothing here checks that such a camera
        /// exists.
        /// </summary>
        public void HandleSetCurrentCamera(string eventName, PluginEvent eventData)
        {
            try
            {
                cameraName = eventData.arg1;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Dispatches one queued event by its int hash through m_EventMap. The handler receives
        /// eventName.ToString(), that is the decimal hash, not the original event type text, so
        /// handlers here never depend on that argument. Exceptions thrown by any handler are caught
        /// and logged here, which is why several handlers have no try of their own.
        /// </summary>
        public void HandleEventCallback(int eventName, PluginEvent eventData)
        {
            try
            {
                PluginEventDelegate handler;
                if (m_EventMap.TryGetValue(eventName, out handler))
                {
                    handler(eventName.ToString(), eventData);
                }
                else
                {
                    Debug.Log("Event not handled: " + eventName);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Entry point for the native plugin's event callback. Events are only enqueued here; no
        /// handler runs inside this callback. Marshal.PtrToStringAnsi returns null for a zero
        /// pointer, so a zero pointer, an empty string or a zero hash all end in the error log
        /// below.
        /// </summary>
        private void PluginCallback(int eventName, IntPtr pEventData)
        {
            try
            {
                string str = Marshal.PtrToStringAnsi(pEventData);

                if (eventName != 0 && !string.IsNullOrEmpty(str))
                {
                    // A hash equal to Util.hashInt("events") marks a batch: the string is a
                    // json.plugin_events whose events list is split into one queued entry per
                    // element, in list order.
                    var eventsHash = Util.hashInt("events");
                    if (eventName == eventsHash)
                    {
                        var json = JsonUtility.FromJson<json.plugin_events>(str);
                        foreach (var evt in json.events)
                        {
                            PluginEventData data = new PluginEventData();
                            // Each batched entry is keyed by the hash of its own type string,
                            // which is the key HandleEventCallback looks up in m_EventMap. Its
                            // type and four args are copied into a fresh PluginEvent.
                            data.eventHash = Util.hashInt(evt.type);
                            data.eventName = evt.type;
                            data.pluginEvent = new PluginEvent();
                            data.pluginEvent.type = evt.type;
                            data.pluginEvent.arg1 = evt.arg1;
                            data.pluginEvent.arg2 = evt.arg2;
                            data.pluginEvent.arg3 = evt.arg3;
                            data.pluginEvent.arg4 = evt.arg4;                            
                            m_PluginEventQueue.Enqueue(data);
                        }
                    }
                    else
                    {
                        // A single event keeps the hash the plugin passed and has no name. Its
                        // whole string is deserialized as one PluginEvent.
                        PluginEventData data = new PluginEventData();
                        data.eventHash = eventName;
                        data.eventName = string.Empty;
                        if (str.Length > 0 && str != string.Empty)
                        {
                            data.pluginEvent = JsonUtility.FromJson<PluginEvent>(str);
                        }                                                
                        m_PluginEventQueue.Enqueue(data);
                    }
                }
                else
                {
                    Debug.LogError("Bad event data eventNameHash: " + eventName);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }            
        }

        /// <summary>
        /// Synchronous counterpart of PluginCallback: instead of queueing, it computes a reply and
        /// hands it back with pluginManager.SetResult before returning. Only the
        /// "getModelSetupData" hash produces a reply; other hashes are parsed and then dropped.
        /// There is no try here, so exceptions propagate out of the callback.
        /// </summary>
        private void PluginCallbackRet(int eventName, IntPtr pEventData)
        {
            string str = Marshal.PtrToStringAnsi(pEventData);

            if (eventName != 0 && !string.IsNullOrEmpty(str))
            {
                PluginEventData data = new PluginEventData();
                data.eventHash = eventName;
                data.eventName = string.Empty;
                if (str.Length > 0 && str != string.Empty)
                {
                    data.pluginEvent = JsonUtility.FromJson<PluginEvent>(str);
                }

                var hashName = Util.hashInt("getModelSetupData");
                if (eventName == hashName)
                {
                    // arg1 names a prefab under prefabs/Models/Setup/Models/ in Resources. The
                    // name is tried as sent and then in lower case. For example, "Alpha" is tried
                    // first as "Alpha" and then as "alpha".
                    var go = Resources.Load<GameObject>(@"prefabs/Models/Setup/Models/" + data.pluginEvent.arg1);
                    if (!go)
                    {
                        go = Resources.Load<GameObject>(@"prefabs/Models/Setup/Models/" + data.pluginEvent.arg1.ToLower());
                    }
                    if (!go)
                    {
                        Debug.LogError("No model data found: " + data.pluginEvent.arg1);
                    }
                    if(go)
                    {
                        // A prefab without a ModelPhysicsSetup component, like a missing prefab,
                        // leads to no SetResult call.
                        ModelPhysicsSetup mps = go.GetComponent<ModelPhysicsSetup>();
                        if (mps)
                        {
                            json.model_physics_setup_data msd = mps.toJson();
                            string js = JsonUtility.ToJson(msd);
                            pluginManager.SetResult(js);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Sends "StartTests" to the plugin with an empty PluginEvent; every argument is left at
        /// its default.
        /// </summary>
        public void ClickStartTests()
        {
            try
            {
                PluginEvent pluginEvent = new PluginEvent();
                SendPluginEvent("StartTests", pluginEvent);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Mirrors ClickStartTests with the "StopTests" name and an empty payload.
        /// </summary>
        public void ClickStopTests()
        {
            try
            {
                PluginEvent pluginEvent = new PluginEvent();
                SendPluginEvent("StopTests", pluginEvent);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// isOnline is set only after Connect returns; if Connect throws, the flag keeps its old
        /// value.
        /// </summary>
        public void ClickConnect()
        {
            try
            {
                MultiplayerConnector.Instance.Connect();
                isOnline = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Same as ClickConnect, but it sets autoConnect first, so that flag is set even when
        /// Connect throws.
        /// </summary>
        private void HandleConnect(string eventName, PluginEvent eventData)
        {
            try
            {
                autoConnect = true;
                MultiplayerConnector.Instance.Connect();
                isOnline = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void HandleDisconnect(string eventName, PluginEvent eventData)
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Sets MultiplayerConnector.isJoiningRoom before asking Photon to join the fixed room
        /// "test". The flag stays set if JoinRoom throws.
        /// </summary>
        public void ClickJoinSession()
        {
            try
            {
                MultiplayerConnector.isJoiningRoom = true;
                PhotonNetwork.JoinRoom("test");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void HandleJoinSession(string eventName, PluginEvent eventData)
        {
            
        }

        private void HandleLeaveSession(string eventName, PluginEvent eventData)
        {

        }

        public void ClickCreateSession()
        {
        }

        private void HandleCreateSession(string eventName, PluginEvent eventData)
        {
            
        }

        private void HandleStartSession(string eventName, PluginEvent eventData)
        {
           
        }

        private void HandleEndSession(string eventName, PluginEvent eventData)
        {
         
        }

        /// <summary>
        /// Copies refreshSessionList from the json.multiplayer payload in arg1; no other field of
        /// that payload is read here.
        /// </summary>
        public void HandleRefreshSessionList(string eventName, PluginEvent eventData)
        {
            try
            {
                var json = JsonUtility.FromJson<json.multiplayer>(eventData.arg1);

                refreshSessionList = json.refreshSessionList;                  
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Takes arg1 as the lobby id and arg2 as the message text as raw strings.
        /// HandleSendChatData is the JSON variant that passes a whole json.chat_data.
        /// </summary>
        private void HandleSendChatMessage(string eventName, PluginEvent eventData)
        {
            try
            {
                string lobbyId = eventData.arg1;
                string message = eventData.arg2;
                var multiplayerManager = WeldetroNetworkManager.instance;
                if (multiplayerManager)
                {
                    multiplayerManager.sendChatMessage(lobbyId, message);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void HandleSendChatData(string eventName, PluginEvent eventData)
        {
            try
            {
                var data = JsonUtility.FromJson<json.chat_data>(eventData.arg1);
                var multiplayerManager = WeldetroNetworkManager.instance;
                if (multiplayerManager)
                {
                    multiplayerManager.SendChatMessage(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        /// <summary>
        /// Leaving chat is gated on enableCreateDialogs, unlike HandleJoinChat, which always runs.
        /// </summary>
        private void HandleLeaveChat(string eventName, PluginEvent eventData)
        {
            if (enableCreateDialogs)
            {
                var manager = WeldetroNetworkManager.instance;
                if (manager != null)
                {
                    manager.LeaveChat();
                }
            }
        }

        private void HandleJoinChat(string eventName, PluginEvent eventData)
        {
            try
            {
               var multiplayerManager = WeldetroNetworkManager.instance;
                if(multiplayerManager != null)
                {
                    multiplayerManager.JoinChat();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// UIManager.instance is dereferenced without a check, so this relies on the UI manager
        /// existing whenever enableCreateDialogs is set.
        /// </summary>
        private void HandlePaintDialog(string eventName, PluginEvent eventData)
        {
            if (enableCreateDialogs)
            {
                var dialogName = eventData.arg1;
                UIManager.instance.PaintDialog(dialogName);
            }
        }

        private void HandleShowDialogs(string eventName, PluginEvent eventData)
        {
            if (enableCreateDialogs)
            {
            }
        }

        /// <summary>
        /// Reads name and visible from arg1. visible 0 hides the named dialog, 1 shows it, and any
        /// other value is ignored.
        /// </summary>
        private void HandleShowDialog(string eventName, PluginEvent eventData)
        {
            if (enableCreateDialogs)
            {
                CreateDialogData json = JsonUtility.FromJson<CreateDialogData>(eventData.arg1);
                string controlName = json.name;
                int visible = json.visible;

                switch (visible)
                {
                    case 0:
                    { //HIDE DIALOG
                        UIManager.instance.HideDialog(controlName);

                        break;
                    }
                    case 1:
                    { //SHOW DIALOG
                        UIManager.instance.ShowDialog(controlName);
                        break;
                    }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the named dialog whatever the visible field says; only name is read from the
        /// payload.
        /// </summary>
        private void HandleOverrideShow(string eventName, PluginEvent eventData)
        {
            if (enableCreateDialogs)
            {
                json.dialog_data json = JsonUtility.FromJson<json.dialog_data>(eventData.arg1);
                string controlName = json.name;

                UIManager.instance.ShowDialog(controlName);
            }
        }

        /// <summary>
        /// Hides the named dialog unconditionally, the mirror of HandleOverrideShow.
        /// </summary>
        private void HandleOverrideHide(string eventName, PluginEvent eventData)
        {
            if (enableCreateDialogs)
            {
                json.dialog_data json = JsonUtility.FromJson<json.dialog_data>(eventData.arg1);
                string controlName = json.name;

                UIManager.instance.HideDialog(controlName);
            }
        }

        /// <summary>
        /// Unpacks one setting, name in arg1 and value in arg2, and forwards it to
        /// HandleSettingsChanged as a pair.
        /// </summary>
        private void HandleSettingChangedEvent(string eventName, PluginEvent eventData)
        {
            string name = eventData.arg1;
            string value = eventData.arg2;
            HandleSettingsChanged(name, value);
        }

        /// <summary>
        /// Replays every stored row of the settings table through HandleSettingsChanged, taking the
        /// "param" and "value" fields of each row. The try surrounds the whole loop, so an
        /// exception on one row stops the remaining rows from being applied.
        /// </summary>
        private void HandleSettingsAppliedEvent(string eventName, PluginEvent eventData)
        {
            try
            {
                string query = "select * from settings";
                json.query json = ExecuteQuery(query);
                foreach(var row in json.rows)
                {
                    string fieldName = Util.GetFieldValue(row, "param");
                    string value = Util.GetFieldValue(row, "value");
                    HandleSettingsChanged(fieldName, value);
                }               
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Resolution arrives as floats and is cast to int, which truncates toward zero. For
        /// example, 1920.7 by 1080.2 becomes 1920 by 1080.
        /// </summary>
        private void HandleConfigRenderSystemDefaults(string eventName, PluginEvent eventData)
        {
            var json = JsonUtility.FromJson<json.render_system_config>(eventData.arg1);
            Screen.SetResolution((int)json.resolution.x, (int)json.resolution.y, json.fullscreen);
        }

        /// <summary>
        /// Applies the same json.render_system_config fields as HandleConfigRenderSystemDefaults,
        /// with the same truncation.
        /// </summary>
        private void HandleConfigureRenderSystem(string eventName, PluginEvent eventData)
        {
            var json = JsonUtility.FromJson<json.render_system_config>(eventData.arg1);            
            Screen.SetResolution((int)json.resolution.x, (int)json.resolution.y, json.fullscreen);
        }

        /// <summary>
        /// Takes arg1 as the setting name and arg2 as the stored value to restore, and passes both
        /// to HandleRevertSetting.
        /// </summary>
        private void HandleRevertSettingEvent(string eventName, PluginEvent eventData)
        {
            string name = eventData.arg1;
            string value = eventData.arg2;
            HandleRevertSetting(name, value);
        }

        /// <summary>
        /// Restores one saved setting by name; names it does not list are ignored.
        /// "savedresolution" carries XML and "savedfullscreen" a text flag.
        /// </summary>
        private void HandleRevertSetting(string name, string value)
        {
            try
            {
                if(name == "savedresolution")
                {
                    try
                    {                                            
                       // The value must contain a resolution element with integer width and height
                       // attributes. For example, a resolution element with width 1280 and height
                       // 720 gives 1280 by 720. A missing element or attribute makes int.Parse
                       // throw, and the inner catch logs only the message.
                       using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(value)))
                       {
                            reader.ReadToFollowing("resolution");
                            string str_width = reader.GetAttribute("width");
                            string str_height = reader.GetAttribute("height");
                            int width = int.Parse(str_width);
                            int height = int.Parse(str_height);
                            // The resolution is changed only when it differs from the current one,
                            // and the current fullscreen state is kept.
                            if(Screen.width != width || Screen.height != height)
                            {                              
                                Screen.SetResolution(width, height, Screen.fullScreen);
                            }
                        }
                    }
                    catch(System.Exception exc)
                    {
                        Debug.Log(exc.Message);
                    }
                }
                else if(name == "savedfullscreen")
                {
                    // Only the exact lower-case strings "true" and "yes" enable fullscreen; "True"
                    // or "1" turn it off.
                    bool val = value == "true" || value == "yes";
                    Screen.fullScreen = val;
                }
                else if (name == "savedfsaa")
                {
                }
                
                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Pushes all four image values onto whichever camera CameraManager reports as current at
        /// call time, so call it again after the current camera changes.
        /// </summary>
        public void UpdateCameraProperties()
        {
            UpdateCameraSaturation();
            UpdateCameraBrightness();
            UpdateCameraContrast();
            UpdateCameraBloom();
        }

        private void UpdateCameraSaturation()
        {
            // Maps the settings to the effect's scale. For example, saturation 0.5 with boost 0
            // gives 1 + 0.5 * 0.6 = 1.3, a sum of 0 gives 1.0, and a sum of -1 gives 0.4.
            var final = (float)(1.0f + (saturation + saturationBoost) * 0.6f);
            var camMgr = CameraManager.instance;
            if(camMgr)
            {
                var current = camMgr.currentCamera;
                if (current)
                {
                    ContrastSaturationBrightness contrast_saturation_brightness = current.gameObject.GetComponent<ContrastSaturationBrightness>();
                    if (contrast_saturation_brightness)
                    {
                        contrast_saturation_brightness.saturationAmount = final;
                    }
                }
            }
        }

        private void UpdateCameraBloom()
        {
            var camMgr = CameraManager.instance;
            if (camMgr)
            {
                var current = camMgr.currentCamera;
                if (current)
                {
                    AmplifyBloomEffect bloom = current.gameObject.GetComponent<AmplifyBloomEffect>();
                    if (bloom)
                    {
                        bloom.OverallIntensity = bloomIntensity;
                        // The intensity is written in every case, but the component stays enabled
                        // only above 0.001. A value of 0 therefore turns the effect off instead of
                        // running it at zero strength.
                        bloom.enabled = (bloomIntensity > 0.001f);
                    }
                }
            }
        }

        /// <summary>
        /// Writes brightness unchanged to the current camera's ContrastSaturationBrightness. Unlike
        /// saturation, no scaling is applied.
        /// </summary>
        private void UpdateCameraBrightness()
        {
            var camMgr = CameraManager.instance;
            if (camMgr)
            {
                var current = camMgr.currentCamera;
                if (current)
                {
                    ContrastSaturationBrightness contrast_saturation_brightness = current.gameObject.GetComponent<ContrastSaturationBrightness>();
                    if (contrast_saturation_brightness)
                    {
                        contrast_saturation_brightness.brightnessAmount = brightness;
                    }
                }
            }
        }

        /// <summary>
        /// Writes contrast unchanged, using the same lookup chain as the brightness and saturation
        /// updates.
        /// </summary>
        private void UpdateCameraContrast()
        {
            var camMgr = CameraManager.instance;
            if (camMgr)
            {
                var current = camMgr.currentCamera;
                if (current)
                {
                    ContrastSaturationBrightness contrast_saturation_brightness = current.gameObject.GetComponent<ContrastSaturationBrightness>();
                    if (contrast_saturation_brightness)
                    {
                        contrast_saturation_brightness.contrastAmount = contrast;
                    }
                }
            }
        }

        /// <summary>
        /// Application.targetFrameRate gets the truncated integer, while AutomaticTargetFrameRate
        /// keeps the fractional value. For example, 59.94 sets 59 for Unity and 59.94 for the
        /// component, which is then reset to use it.
        /// </summary>
        public void SetupFPS(double fps)
        {
            Application.targetFrameRate = (int)fps;
            var afr = this.gameObject.GetComponent<AutomaticTargetFrameRate>();
            if(afr)
            {
                afr.selectedTargetFrameRate = (float)fps;
                afr.Reset();
            }
        }

        /// <summary>
        /// Picks the workbench scene. When the "auto_workbench" setting is not 1, the "workbench"
        /// setting alone decides: 0 loads Workbench_Room, 1 Workbench_Hangar, 2 Heliween_Workbench,
        /// and any other value loads nothing. With the setting at 1, all three dates are built in
        /// the current year.
        /// </summary>
        public void LoadWorkbenchScene()
        {
            try
            {
                var dbManager = DatabaseManager.instance;
                int auto = dbManager.GetSettingAsInt("auto_workbench", 1);                
                if (auto == 1)
                {
                    DateTime now = System.DateTime.Today;
                    DateTime halloween_a = new DateTime(now.Year, 12, 25);
                    DateTime halloween_b = new DateTime(now.Year, 10, 27);
                    DateTime halloween_c = new DateTime(now.Year, 11, 1);                    
                    // The net effect of the nested checks: on the day equal to halloween_a (same
                    // day and month), the workbench setting decides. Otherwise, a day from
                    // halloween_b through halloween_c inclusive forces Heliween_Workbench, and any
                    // other day falls back to the workbench setting.
                    if (System.DateTime.Today.Day == halloween_a.Day)
                    {
                        if (System.DateTime.Today.Month == halloween_a.Month)
                        {
                            int workbench = dbManager.GetSettingAsInt("workbench", 0);
                            switch (workbench)
                            {
                                case 0:
                                {
                                    SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Room");
                                    break;
                                }
                                case 1:
                                {
                                    SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Hangar");
                                    break;
                                }
                                case 2:
                                {
                                    SceneryManager.instance.LoadSceneryByNameAsync("Heliween_Workbench");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the day number matches halloween_a but the month does
                            // not. It applies the same window test as the outer else branch below.
                            if (System.DateTime.Today >= halloween_b && System.DateTime.Today <= halloween_c)
                            {
                                SceneryManager.instance.LoadSceneryByNameAsync("Heliween_Workbench");
                            }
                            else
                            {
                                int workbench = dbManager.GetSettingAsInt("workbench", 0);
                                switch (workbench)
                                {
                                    case 0:
                                    {
                                        SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Room");
                                        break;
                                    }
                                    case 1:
                                    {
                                        SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Hangar");
                                        break;
                                    }
                                    case 2:
                                    {
                                        SceneryManager.instance.LoadSceneryByNameAsync("Heliween_Workbench");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (System.DateTime.Today >= halloween_b && System.DateTime.Today <= halloween_c)
                        {
                            SceneryManager.instance.LoadSceneryByNameAsync("Heliween_Workbench");
                        }
                        else
                        {
                            int workbench = dbManager.GetSettingAsInt("workbench", 0);
                            switch (workbench)
                            {
                                case 0:
                                {
                                    SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Room");
                                    break;
                                }
                                case 1:
                                {
                                    SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Hangar");
                                    break;
                                }
                                case 2:
                                {
                                    SceneryManager.instance.LoadSceneryByNameAsync("Heliween_Workbench");
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    int workbench = dbManager.GetSettingAsInt("workbench", 0);
                    switch (workbench)
                    {
                        case 0:
                        {
                            SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Room");
                            break;
                        }
                        case 1:
                        {
                            SceneryManager.instance.LoadSceneryByNameAsync("Workbench_Hangar");
                            break;
                        }
                        case 2:
                        {
                            SceneryManager.instance.LoadSceneryByNameAsync("Heliween_Workbench");
                            break;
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
        /// The database value "vsync" is the default, but a "vsync" key in PlayerPrefs overrides
        /// it: 1 means on and any other integer means off.
        /// </summary>
        public void SetupVsync()
        {
            try
            {
                var dbManager = DatabaseManager.instance;
                bool vsync = dbManager.GetSettingAsBool("vsync", false);
                if (PlayerPrefs.HasKey("vsync"))
                {
                    vsync = (PlayerPrefs.GetInt("vsync", 0) == 1 ? true : false);
                }
                if (vsync)
                {
                    // vSyncCount is written only when it changes, so a repeated call leaves
                    // QualitySettings untouched.
                    if (QualitySettings.vSyncCount != 1)
                    {
                        QualitySettings.vSyncCount = 1;
                    }
                }
                else
                {
                    if (QualitySettings.vSyncCount != 0)
                    {
                        QualitySettings.vSyncCount = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Maps a quality keyword to renderQuality and a graphics tier, and reapplies the heavy
        /// quality setup only when the level actually changed. If Unity defines no quality levels
        /// it returns before anything is touched.
        /// </summary>
        public void setRenderQuality(string value)
        {
            var qualityList = QualitySettings.names;
            if (qualityList.Length == 0)
            {
                return;
            }

            var temp = renderQuality;
            // "off" maps to the same level as "ultralow". An unknown keyword leaves renderQuality
            // unchanged, so only the tier and the steps after the change check run again.
            switch(value)
            {
                case "off":         renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW; break;
                case "ultralow":    renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW; break;
                case "low":         renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW;  break;
                case "medium":      renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM; break;
                case "high":        renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH; break;
                case "ultrahigh":   renderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH; break;
            }

            // ULTRA_LOW and LOW share Tier1, MEDIUM gets Tier2, and HIGH and ULTRA_HIGH share
            // Tier3.
            switch (this.renderQuality)
            {
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:              { Graphics.activeTier = UnityEngine.Rendering.GraphicsTier.Tier1; break; }
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:           { Graphics.activeTier = UnityEngine.Rendering.GraphicsTier.Tier2; break; }
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:       { Graphics.activeTier = UnityEngine.Rendering.GraphicsTier.Tier3; break; }
            }

            // Compares against the value saved before the switch. For example, MEDIUM to "high"
            // reapplies everything, while "medium" when already MEDIUM skips this block.
            if (temp != renderQuality)
            {
                LoadingManager.instance.SetupQuality();

                InvalidateGuiTextureData();
                
                try
                {
                    // The enum's integer value is used as the index into Unity's quality levels,
                    // so the enum order must match the QualitySettings.names order.
                    QualitySettings.SetQualityLevel((int)renderQuality, true);
                                        
                    SetupVsync();
                    m_ModelController.SetupQuality();                    
                }
                catch (Exception e)
                {
                    // If any of the quality steps throws, UnlockGraphics is called on the plugin
                    // manager before the exception is logged.
                    m_PluginManager.UnlockGraphics();
                    Debug.LogException(e);
                }

                // Every RealtimeReflection in the scene is flagged for reset after a level change.
                RealtimeReflection[] arr = UnityEngine.Object.FindObjectsOfType<RealtimeReflection>();
                foreach (var rr in arr)
                {
                    rr.isResetNeeded = true;
                }
            }
            
            // Shader LOD, shadow quality and the camera manager's copy of renderQuality are
            // refreshed on every call, whether or not the level changed. The camera manager is
            // also marked dirty.
            SetupGlobalShaderLOD();
            SetupShadowQuality();
            var cameraMgr = CameraManager.instance;
            if (cameraMgr)
            {
                cameraMgr.renderQuality = renderQuality;
                cameraMgr.isDirty = true;
            }
            
        }

    }
}
