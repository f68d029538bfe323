/*
 * Applies setting changes that arrive as name/value strings, and performs the startup sequence
 * that connects Unity to the native plugin through pluginManager. Start runs first: it creates the
 * application manager, sizes the input-state arrays, fills m_EventMap so plugin events reach
 * handlers here, then runs InitPlugin, SetupUI and the database and transmitter loads. InitPlugin,
 * SetupPlugin and SetupPluginCoroutine follow one order: register the native callbacks, set
 * folders, send the screen modes and system settings as JSON, then mark m_IsInitialised, which
 * SendPluginEvent checks before posting. The FSM and scenery handlers turn plugin state changes
 * into scene loads and update applicationState and currentLevel.
 */
using PRIBETRO;
using Rewired;
using weldetro;
using weldetro.json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using FSMData = weldetro.json.fsm_data;


namespace weldetro {
public partial class ApplicationManager : FBBehaviour
{
    /// <summary>
    /// Maps one setting name to its effect, mostly by writing a field or calling an update method.
    /// Names match exactly and are case-sensitive, so "sceneryGamma" and "visualTxVisible" differ
    /// in case from the other names. An empty name or value is logged and ignored. A parse failure
    /// in any branch is caught by the outer catch and logged, and the field it would have set keeps
    /// its old value.
    /// </summary>
    void HandleSettingsChanged(string name, string value)
    {
        try
        {
            UIManager uiMgr = UIManager.instance;
            if (string.IsNullOrEmpty(name))
            {
                Debug.Log("Parameter name empty");
                return;
            }
            if (string.IsNullOrEmpty(value))
            {
                Debug.Log("Parameter value empty");
                return;
            }
            // This test is not part of the else-if chain below, but no other name can match it, so
            // at most one branch still runs. Any value other than "mph" selects km/h.
            if (name == "unitsspeed")
            {
                speedUnits = value == "mph" ? ESpeedUnits.Mph : ESpeedUnits.Kmh;
            }
            if (name == "rotor_disc_blur")
            {
                // Only the exact string "true" enables the blur. "True" or "1" disable it.
                enableRotorDiscBlur = value == "true";
            }
            else if (name == "adapter_mode")
            {
                inputMode = value;

            }
            else if (name == "mastervolume")
            {
                // Parsed with the invariant culture, so "75.5" gives 75.5 on every system locale.
                // SetVolume then divides it by 100.
                float newVolume = float.Parse(value, CultureInfo.InvariantCulture);
                SetVolume(newVolume);
            }
            else if (name == "visualtxposition")
            {
            }
            else if (name == "visualTxVisible")
            {
            }
            else if (name == "visualtxscale")
            {
            }
            else if (name == "vsync")
            {
                // The value itself is not passed, so SetupVsync has to obtain the new setting
                // elsewhere. maxQueuedFrames is set to 0 on every vsync change, whatever the
                // value.
                SetupVsync();
                QualitySettings.maxQueuedFrames = 0;
            }
            else if (name == "framerate")
            {
                // A stored "framerate" PlayerPref takes priority over the incoming value. Both
                // paths clamp to 30–2000 and force 30 at low render quality. For example, "25"
                // becomes 30, "5000" becomes 2000, and "144" at E_RENDER_QUALITY_LOW becomes 30.
                if(PlayerPrefs.HasKey("framerate"))
                {
                    // The default of 60 is never used here, because HasKey has already confirmed
                    // the key exists.
                    float fFrameRate = PlayerPrefs.GetFloat("framerate", 60.0f);
                    if(fFrameRate < 30.0f)
                        fFrameRate = 30.0f;
                    if(fFrameRate > 2000.0f)
                        fFrameRate = 2000.0f;

                    if(renderQuality == WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW)
                        fFrameRate = 30.0f;
                    SetupFPS(fFrameRate);
                }
                else
                {
                    double fFrameRate = double.Parse(value, CultureInfo.InvariantCulture);
                    if(fFrameRate < 30.0)
                        fFrameRate = 30.0;
                    if(fFrameRate > 2000.0)
                        fFrameRate = 2000.0;

                    if(renderQuality == WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW)
                        fFrameRate = 30.0;
                    SetupFPS(fFrameRate);
                }
            }
            else if (name == "resolution")
            {
                // The screen size is not changed while the application state is flight. The
                // reflection reset below still runs in that state.
                if (applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    try
                    {
                        // The value is XML carrying width and height attributes on a resolution
                        // element, for example width="1920" height="1080". A parse error is logged
                        // by the inner catch, and the reflection reset that follows still runs.
                        using(XmlReader reader = XmlReader.Create(new StringReader(value)))
                        {
                            // GUI texture data is invalidated before the new size is read. It
                            // happens even when the size turns out to be unchanged.
                            InvalidateGuiTextureData();
                            reader.ReadToFollowing("resolution");
                            string sWidth = reader.GetAttribute("width");
                            string sHeight = reader.GetAttribute("height");

                            int width = int.Parse(sWidth);
                            int height = int.Parse(sHeight);
                            // SetResolution is skipped when the size already matches. The current
                            // fullscreen flag is kept.
                            if(Screen.width != width || Screen.height != height)
                            {
                                Screen.SetResolution(width, height, Screen.fullScreen);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.Log(e.Message);
                    }
                }

                // Fix reflections
                RealtimeReflection[] realtimeReflections = (RealtimeReflection[])RealtimeReflection.FindObjectsOfType(typeof(RealtimeReflection));
                // Every RealtimeReflection in the loaded scenes is flagged so it rebuilds at the
                // new screen size.
                foreach(RealtimeReflection realtimeReflection in realtimeReflections)
                {
                    realtimeReflection.isResetNeeded = true;
                }
            }
            else if (name == "fullscreen")
            {
                if (applicationState != WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                {
                    // "true" or "yes" request fullscreen. Any other value requests windowed mode.
                    bool fullscreen = (value == "true" || value == "yes");
                    if (Screen.fullScreen != fullscreen)
                    {
                        InvalidateGuiTextureData();
                        Screen.fullScreen = fullscreen;
                    }
                }

                // Fix reflections
                RealtimeReflection[] realtimeReflections = (RealtimeReflection[])RealtimeReflection.FindObjectsOfType(typeof(RealtimeReflection));
                foreach(RealtimeReflection realtimeReflection in realtimeReflections)
                {
                    realtimeReflection.isResetNeeded = true;
                }
                // The cursor mode depends on Screen.fullScreen, so the cursor is reapplied after
                // the mode changes. This also runs in flight, when the mode was not changed.
                SetupCursor();
            }
            else if (name == "multiplayer_name")
            {
                playerName = value;
            }
            else if (name == "renderquality")
            {
                // The raw string is passed on unchanged. setRenderQuality does the interpretation.
                setRenderQuality(value);
            }
            else if (name == "shadows")
            {
            }
            else if (name == "fsaa")
            {
                try
                {
                    // A stored "fsaa" PlayerPref takes priority over the incoming value. Otherwise
                    // the value is tried as a plain integer such as "4", then as XML with an "aa"
                    // attribute.
                    if(PlayerPrefs.HasKey("fsaa"))
                    {
                        QualitySettings.antiAliasing = PlayerPrefs.GetInt("fsaa");
                    }
                    else
                    {
                        int aa = 0;
                        if(int.TryParse(value, out aa))
                        {
                            QualitySettings.antiAliasing = aa;
                        }
                        else
                        {
                            using(XmlReader reader = XmlReader.Create(new StringReader(value)))
                            {
                                reader.ReadToFollowing("fsaa");
                                string sAA = reader.GetAttribute("aa");
                                QualitySettings.antiAliasing = int.Parse(sAA);
                            }
                            // Update database
                            {
                                // Only the XML path writes the result back to the settings table.
                                // The number is read from QualitySettings.antiAliasing, so it is
                                // the value Unity actually holds.
                                string updateQuery = "update settings set value='" + QualitySettings.antiAliasing + "' where param = 'fsaa'";
                                ExecuteQuery(updateQuery);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            else if (name == "scenerysaturation")
            {
                // The value is an integer percentage: "120" gives a saturation of 1.2. A value
                // such as "1.5" makes int.Parse throw, so the field stays unchanged.
                int iSaturation = int.Parse(value);
                float fSaturation = (float)iSaturation / 100.0f;
                saturation = fSaturation;
                UpdateCameraSaturation();
            }
            else if (name == "sceneryGamma")
            {
                // Same percentage scale as saturation: "100" gives a brightness of 1.0.
                int iBrightness = int.Parse(value);
                float fBrightness = (float)iBrightness / 100.0f;
                brightness = fBrightness;
                UpdateCameraBrightness();
            }
            else if (name == "contrast")
            {
                int iContrast = int.Parse(value);
                float fContrast = (float)iContrast / 100.0f;
                contrast = fContrast;
                // Contrast is refreshed through the same UpdateCameraBrightness call that the
                // gamma setting uses.
                UpdateCameraBrightness();
            }
            else if (name == "smokequality")
            {
                // An unrecognised value leaves smokeQuality at its previous level.
                if(value == "ultrahigh")
                    smokeQuality = WeldetroTypes.ESmokeQuality.E_SMOKE_QUALITY_ULTRA_HIGH;
                else if(value == "high")
                    smokeQuality = WeldetroTypes.ESmokeQuality.E_SMOKE_QUALITY_HIGH;
                else if(value == "low")
                    smokeQuality = WeldetroTypes.ESmokeQuality.E_SMOKE_QUALITY_LOW;
                else if(value == "none")
                    smokeQuality = WeldetroTypes.ESmokeQuality.E_SMOKE_QUALITY_OFF;
            }
            else if (name == "wbroom")
            {
                // Only the exact string "on" enables the room. Every other value disables it.
                workbenchRoomEnabled = (value == "on");
            }
            else if (name == "wbreflection")
            {
                workbenchRefelectionEnable = (value == "on");
            }
            else if (name == "videoresolution")
            {
                // Expects "WIDTHxHEIGHT", for example "1280x720" gives (1280, 720). Parts after
                // the second are ignored. A value with no 'x' leaves selectedVideoResolution
                // unchanged.
                string[] components = value.Split('x');
                if (components.Length >= 2)
                {
                    int width = int.Parse(components[0]);
                    int height = int.Parse(components[1]);
                    selectedVideoResolution = new Vector2I(width, height);
                }
            }
            else if (name == "language" && uiMgr) 
            {
                string languageCode = value;
                if (!string.IsNullOrEmpty(languageCode))
                {
                    // The code is also saved under "languageCode", which SetupUI reads back at the
                    // next startup. Without a UIManager the language is neither applied nor saved.
                    uiMgr.languageTextSetter.setLanguage(languageCode);
                    PlayerPrefs.SetString("languageCode", languageCode);
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    public void SetVolume(float fVolume)
    {
        // The volume arrives as a percentage, so 50 sets the AudioListener and the FMOD bus to 0.5.
        AudioListener.volume = fVolume / 100.0f;

        string pattern = "bus:/";
        // "bus:/" is the FMOD Studio path of the master bus, so every bus under it follows this
        // volume.
        FMOD.Studio.Bus masterBus = WeldetroRuntimeManager.GetBus(pattern);
        masterBus.setVolume(fVolume / 100.0f);
    }

    public void setShadows(WeldetroTypes.EShadows val)
    {
        m_ShadowQuality = val;
    }

    public WeldetroTypes.EShadows getShadows()
    {
        return m_ShadowQuality;
    }

    /// <summary>
    /// "off", "ultralow" and any unrecognised string all map to E_SHADOWS_OFF. This only stores the
    /// level; applyShadowSettings pushes it to the model and the scenery.
    /// </summary>
    void setShadowsAsString(string val)
    {
        if (val == "ultrahigh")
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_ULTRA_HIGH);
        else if(val == "high")
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_HIGH);
        else if(val == "medium")
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_MEDIUM);
        else if(val == "low")
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_LOW);
        else if(val == "off")
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_OFF);
        else if(val == "ultralow")
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_OFF);
        else
            setShadows(WeldetroTypes.EShadows.E_SHADOWS_OFF);
    }

    /// <summary>
    /// Asks the model and the first Scenery found to reapply their quality. Either one may be
    /// absent, and each is skipped independently.
    /// </summary>
    public void applyShadowSettings()
    {
        try
        {
            ModelController modelController = this.modelController;
            if(modelController)
                modelController.SetupQuality();
            Scenery scenery = UnityEngine.GameObject.FindObjectOfType<Scenery>();
            if(scenery)
                scenery.SetupQuality();
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// Events are dropped silently until the plugin is enabled and m_IsInitialised has been set by
    /// one of the setup methods. Each event is serialised with JsonUtility before posting.
    /// </summary>
    public void SendPluginEvent(string eventName, PluginEvent eventData)
    {
        if(m_EnableDLL && m_IsInitialised)
        {
            string json = JsonUtility.ToJson(eventData);
            pluginManager.PostPluginEvent(eventName, json);
        }
    }

    /// <summary>
    /// arg1 holds dialog_data JSON. The dialog is created from its anchor, position and size, then
    /// given its z-order and placed at the absolute pixel coordinates from the same data. When
    /// enableCreateDialogs is false, or CreateDialog returns null, nothing else happens.
    /// </summary>
    void HandleCreateDialog(string eventName, PluginEvent eventData)
    {
        try
        {
            if(enableCreateDialogs)
            {
                var data = JsonUtility.FromJson<weldetro.json.dialog_data>(eventData.arg1);
                var dialogName = data.name;
                var path = data.path;
                var anchorName = data.anchor_position;
                var position = new Vector2(data.position_x, data.position_y);
                var size = new Vector2(data.px_width, data.px_height);
                var dialog = UIManager.instance.CreateDialog(dialogName, path, position, size, anchorName);
                if (dialog != null)
                {
                    dialog.Zorder = data.zorder;
                    var pixelPosition = new Vector2((float)data.position_abs_x, (float)data.position_abs_y);
                    dialog.SetPixelPosition(pixelPosition);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Scene editor mode takes priority and always loads "SceneEditor". Otherwise the scene named
    /// by the database's current scene is loaded. An empty name loads nothing and leaves
    /// currentLevel unchanged.
    /// </summary>
    public void LoadCurrentScene()
    {
        // Get scene to load from database
        SceneryManager sceneryMgr = SceneryManager.instance;
        DatabaseManager databaseMgr = DatabaseManager.instance;
        // A missing "IsSceneEditor" setting counts as false.
        bool isSceneEditor = databaseMgr.GetSettingAsBool("IsSceneEditor", false);
        if(!isSceneEditor)
        {
            string sceneName = databaseMgr.GetCurrentSceneName();
            if (!string.IsNullOrEmpty(sceneName))
            {
                currentLevel = sceneName;
                // sceneId is set before the async load starts, so the loader sees the matching id.
                sceneryMgr.sceneId = databaseMgr.GetCurrentSceneId();
                sceneryMgr.LoadSceneryByNameAsync(currentLevel);
            }
        }
        else
        {
            currentLevel = "SceneEditor";
            sceneryMgr.sceneId = databaseMgr.GetCurrentSceneId();
            sceneryMgr.LoadSceneryByNameAsync(currentLevel);
        }
    }

    /// <summary>
    /// Ids of zero or below are ignored. Otherwise the id is stored as the database's current scene
    /// before its name is looked up, so the choice persists even when that name is empty and
    /// nothing loads.
    /// </summary>
    public void LoadCurrentScene(int id)
    {
        if(id > 0)
        {
            // Get scene to load from database
            SceneryManager sceneryMgr = SceneryManager.instance;
            DatabaseManager databaseMgr = DatabaseManager.instance;
            {
                int currentSceneId = databaseMgr.GetCurrentSceneId();
                databaseMgr.SetCurrentSceneId(id);
            }
            {
                string sceneName = databaseMgr.GetCurrentSceneName();
                if (!string.IsNullOrEmpty(sceneName))
                {
                    currentLevel = sceneName;
                    sceneryMgr.sceneId = databaseMgr.GetCurrentSceneId();
                    sceneryMgr.LoadSceneryByNameAsync(currentLevel);
                }
            }
        }
    }

    /// <summary>
    /// arg1 holds fsm_data JSON. On "changeComplete" the scene for the new state is requested
    /// first; applicationState is updated only after that. So during LoadWorkbenchScene or
    /// LoadCurrentScene it still holds the previous state, and a state with no case here only
    /// updates the field.
    /// </summary>
    void handleFSMEvent(string eventName, PluginEvent eventData)
    {
        try
        {
             Debug.Log("handleFSMEvent eventName: " + eventName);
            FSMData data = JsonUtility.FromJson<FSMData>(eventData.arg1);

            if(data.eventName == "changeComplete")
            {
                // currentState is an integer cast straight to the enum. An integer that matches no
                // member falls through the switch and is still stored.
                WeldetroTypes.ApplicationState appState = (WeldetroTypes.ApplicationState)data.currentState;
                Debug.Log("handleFSMEvent appState: " + appState);
                switch(appState)
                {
                case WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH:
                         LoadWorkbenchScene();
                         break;

                case WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT:
                         LoadCurrentScene();
                         break;
                }

                applicationState = (WeldetroTypes.ApplicationState)data.currentState;
            }
            else if(data.eventName == "enterState")
            {
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + " trace: " + e.StackTrace);
        }
    }

    /// <summary>
    /// Any completed model FSM change marks the camera view dirty with 0.5. Other event names are
    /// ignored.
    /// </summary>
    void handleModelFSMEvent(string eventName, PluginEvent eventData)
    {
        try
        {
            FSMData data = JsonUtility.FromJson<FSMData>(eventData.arg1);
            if(data.eventName == "changeComplete")
            {
                var cameraMgr = CameraManager.instance;
                if (cameraMgr)
                {
                    cameraMgr.MakeViewDirty(0.5f);
                }
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + " trace: " + e.StackTrace);
        }
    }

    /// <summary>
    /// Same handling as handleModelFSMEvent, for the workbench model FSM.
    /// </summary>
    void handleModelWorkbenchFSMEvent(string eventName, PluginEvent eventData)
    {
        try
        {
            FSMData data = JsonUtility.FromJson<FSMData>(eventData.arg1);
            if(data.eventName == "changeComplete")
            {
                var cameraMgr = CameraManager.instance;
                if (cameraMgr)
                {
                    cameraMgr.MakeViewDirty(0.5f);
                }
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + " trace: " + e.StackTrace);
        }
    }

    /// <summary>
    /// arg1 carries the scenery id as text and arg3 the scenery_data JSON. The scene is loaded by
    /// name, and the id and name are recorded in currentSceneryData.
    /// </summary>
    void HandleLoadSceneryComplete(string eventName, PluginEvent eventData)
    {
        try
        {
            cameraStartPosition = new Vector3(0.0f, 0.0f, 0.0f);

            // Id
            int id = 0;
            // If parsing fails, TryParse leaves id at 0. The error is logged and loading continues
            // with id 0.
            if(!int.TryParse(eventData.arg1, out id))
            {
                Debug.LogError("Cannot parse scenery id: " + eventData.arg1);

            }

            // Data
            var data = JsonUtility.FromJson<scenery_data>(eventData.arg3);
            currentLevel = data.sceneName;

            // GameObject.Find only searches the scenes loaded at this moment, before
            // LoadSceneryByNameAsync below starts. If no "ModelStart" object exists, the start
            // position stays at the origin.
            var modelStart = GameObject.Find("ModelStart");
            if(modelStart)
            {
                cameraStartPosition = modelStart.transform.position;
            }
            SceneryManager.instance.LoadSceneryByNameAsync(currentLevel);

            currentSceneryData.id = id;
            currentSceneryData.name = data.sceneName;
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + " trace: " + e.StackTrace);
        }
    }

    /// <summary>
    /// Builds the list of layers that the "Model" layer collides with, following Unity's layer
    /// collision matrix, and passes it to the plugin as JSON.
    /// </summary>
    void UpdateModelCollisionMatrix()
    {
        try
        {
            var data = new model_layer_data();
            var layerData = new layer_data();
            // NameToLayer returns -1 when no layer is named "Model".
            data.layer.value = LayerMask.NameToLayer("Model");
            data.layer.name = "Model";

            // Calculate layers collidable with model
            for(var i = 0; i <= 31; i++)
            {
                // Unity has 32 layers (0–31), so every layer is checked. A layer counts as
                // collidable unless the collision between it and Model is ignored.
                if(!Physics.GetIgnoreLayerCollision(data.layer.value, i))
                {
                    var name = LayerMask.LayerToName(i);
                    // Unnamed layers are left out even when they collide. A matrix with only
                    // "Default" and "Model" named therefore yields at most those two entries.
                    if(name.Length > 0)
                    {
                        var element = new layer_data();
                        element.value = i;
                        element.name = name;
                        data.collidableLayers.Add(element);
                    }
                }
            }
            string json = JsonUtility.ToJson(data);
            pluginManager.SetModelCollisionMatrixJSON(json);
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + " trace: \n" + e.StackTrace);
        }
    }

    /// <summary>
    /// In fullscreen the custom texture is drawn as a software cursor with its hotspot at the
    /// top-left corner. In a window the operating system cursor is restored.
    /// </summary>
    void SetupCursor()
    {
        Cursor.visible = true;
        if (Screen.fullScreen)
            Cursor.SetCursor(m_CursorTexture, Vector2.zero, CursorMode.ForceSoftware);
        else
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// Startup setup used from Start. It matches SetupPlugin, but calls Initialise instead of Load,
    /// also sets the streaming folder, and never starts in the workbench or a chosen scene
    /// (startSceneId -1). It also sets GC latency, absolute network send rates and a default
    /// "directinput" setting.
    /// </summary>
    void InitPlugin()
    {
        try
        {
            loadingStatusMessage = "Setting up physics";
            if(m_EnableDLL)
            {
                // The delegates are kept in fields because native code holds only the function
                // pointers. An unreferenced delegate could be garbage collected while the plugin
                // still calls it. Both callbacks are registered before Initialise, so the plugin
                // can call back during initialisation.
                pluginCallbackDelegate = new PluginCallbackDelegate(PluginCallback);
                IntPtr pluginCallbackIntPtr = Marshal.GetFunctionPointerForDelegate(pluginCallbackDelegate);
                pluginManager.SetPluginCallback(pluginCallbackIntPtr);

                pluginCallbackRetDelegate = new PluginCallbackRetDelegate(PluginCallbackRet);
                IntPtr pluginCallbackRetIntPtr = Marshal.GetFunctionPointerForDelegate(pluginCallbackRetDelegate);
                pluginManager.SetPluginCallbackRet(pluginCallbackRetIntPtr);
            }

            if(!enableRenderWindow)
            {
                HideWindow();
            }
            Application.targetFrameRate = 60;

            windowSize = new Vector2(Screen.width, Screen.height);
            SetupCursor();
            CreatePlayerObject();

            if(m_EnableDLL)
            {
                pluginManager.SetUseEditor(false);
                // The folders are relative paths, so they are resolved against the process working
                // directory.
                pluginManager.SetInstallFolder("./");
                pluginManager.SetAppDataFolder("../Media/");
                pluginManager.SetFlightEquationsFolder("../Data/");
                pluginManager.SetTempDataFolder("../User/Temp/");
                pluginManager.SetUserDataFolder("../User/");

                pluginManager.SetStreamingFolder(Application.streamingAssetsPath);
            }

            if(m_EnableDLL)
            {
                weldetro.json.resolution_data resolutionData = new weldetro.json.resolution_data();
                // Every display mode Unity reports is sent with a "W x H" label, for example "1920
                // x 1080". The antialiasing choices offered are fixed at 0, 2, 4 and 8 samples.
                foreach(Resolution resolution in Screen.resolutions)
                {
                    weldetro.json.resolution_entry entry = new weldetro.json.resolution_entry();
                    entry.label = resolution.width + " x " + resolution.height;
                    entry.width = resolution.width;
                    entry.height = resolution.height;
                    resolutionData.resolutions.Add(entry);
                }
                resolutionData.availableFSAA.Add(new fsaa_entry("0", 0));
                resolutionData.availableFSAA.Add(new fsaa_entry("2", 2));
                resolutionData.availableFSAA.Add(new fsaa_entry("4", 4));
                resolutionData.availableFSAA.Add(new fsaa_entry("8", 8));
                string json = JsonUtility.ToJson(resolutionData);
                pluginManager.SetAvailableResolutionsJSON(json);
                // The plugin's own keyboard and mouse handling is enabled exactly when the
                // matching flag here is false.
                if(!enableKeyboardInput)
                {
                    pluginManager.SetEnableKeyboard(true);
                }
                else
                {
                    pluginManager.SetEnableKeyboard(false);
                }

                if(!enableMouseInput)
                {
                    pluginManager.SetEnableMouse(true);
                }
                else
                {
                    pluginManager.SetEnableMouse(false);
                }

                // The collision matrix is sent before Initialise, so the plugin has it when it
                // starts.
                UpdateModelCollisionMatrix();

                weldetro.json.system_settings_data data = new weldetro.json.system_settings_data();
                data.screenWidth = Screen.width;
                data.screenHeight = Screen.height;
                // Sends the name of the active Unity quality level, not its index.
                data.renderQuality = QualitySettings.names[QualitySettings.GetQualityLevel()];
                data.isFullscreen = Screen.fullScreen;
                data.isStartWorkbench = false;
                data.modelsPhysicsSetupData = m_ModelsData;
                data.startSceneId = -1;
                {
                    // Setup Wizard Data
                    string key = "setup_wizard_data";
                    string defaultVal = string.Empty;
                    {
                        string val = PlayerPrefs.GetString(key, defaultVal);
                        // Wizard data saved in PlayerPrefs goes with the settings. With nothing
                        // saved, setupWizardData keeps the default from the data class.
                        if(val != defaultVal)
                        {
                            data.setupWizardData = JsonUtility.FromJson<setup_wizard_data>(val);
                        }
                    }
                }
                string settingsJson = JsonUtility.ToJson(data);
                pluginManager.Initialise(IntPtr.Zero, settingsJson);

                // From here on SendPluginEvent posts to the plugin.
                m_IsInitialised = true;

                // Set keycodes
                int numKeys = 510;
                // Registers names for key codes 0–509. Enum.GetName returns null for any integer
                // that is not a KeyCode member, so those codes are sent with a null name.
                for(int i = 0; i < numKeys; i++)
                {
                    UnityEngine.KeyCode key = (UnityEngine.KeyCode)i;
                    string keyName = Enum.GetName(typeof(UnityEngine.KeyCode), key);
                    pluginManager.SetKeycode(keyName, i);
                }
            }

            GameObject debugText = GameObject.Find("DebugText");
            if(debugText)
            {
                DbgText text = debugText.GetComponent<DbgText>();
                text.setDbgText("Initialising");
                if(m_EnableDLL)
                {
                    // The debug text first shows "Initialising", then is overwritten at once with
                    // the model height reported by the plugin.
                    WeldetroVec position = pluginManager.GetModelPosition();
                    text.setDbgText(position.y.ToString());
                }
            }

            if(m_EnableDLL && executionMode == ExecutionMode.EXECUTION_MODE_EXTERNAL)
            {
                // The plugin is started from here only in external execution mode.
                pluginManager.Run();
            }
            // This runs after the plugin setup, so the first state update sees an initialised
            // plugin. It relies on the arrays that InitWeldetroState created earlier in Start.
            UpdateWeldetroState();

            // Optimise settings
            GCSettings.LatencyMode = GCLatencyMode.LowLatency;

            Util.SetGameObjectChildrenActive("Race_Panel", false);
            Util.SetGameObjectChildrenActive("NetworkUI", false);
            // Both rates are set to a fixed 2. SetupPlugin and SetupPluginCoroutine double
            // whatever value is current.
            PhotonNetwork.sendRateOnSerialize = 2;
            PhotonNetwork.sendRate = 2;

            // Set default directinput setting
            if(!HasSetting("directinput"))
            {
                SetSetting("directinput", "true");
            }

            Transmitter transmitter = Transmitter.instance;
            if (transmitter)
                transmitter.LoadUserTx();

            UpdateRxmapData();
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + "trace:" + e.StackTrace);
        }
    }

    /// <summary>
    /// Coroutine form of SetupPlugin. All the work runs in the first step, before the single yield,
    /// so the coroutine ends one frame later without splitting the setup across frames.
    /// </summary>
    private IEnumerator SetupPluginCoroutine(bool bGotoScene, int startScene)
    {
        isSceneReady = false;
        isModelReady = false;
        loadingStatusMessage = "Setting up physics";
        LoadingManager loadingMgr = LoadingManager.instance;
        // Get models information
        if (loadingMgr)
            loadingMgr.loadingState = LoadingManager.LoadingState.Start;

        if(m_EnableDLL)
        {
            pluginCallbackDelegate = new PluginCallbackDelegate(PluginCallback);
            IntPtr pluginCallbackIntPtr = Marshal.GetFunctionPointerForDelegate(pluginCallbackDelegate);
            pluginManager.SetPluginCallback(pluginCallbackIntPtr);

            pluginCallbackRetDelegate = new PluginCallbackRetDelegate(PluginCallbackRet);
            IntPtr pluginCallbackRetIntPtr = Marshal.GetFunctionPointerForDelegate(pluginCallbackRetDelegate);
            pluginManager.SetPluginCallbackRet(pluginCallbackRetIntPtr);
        }

        if(!enableRenderWindow)
        {
            HideWindow();
        }
        Application.targetFrameRate = 60;

        windowSize = new Vector2(Screen.width, Screen.height);
        SetupCursor();
        CreatePlayerObject();

        if(m_EnableDLL)
        {
            pluginManager.SetUseEditor(false);
            pluginManager.SetInstallFolder("./");
            pluginManager.SetAppDataFolder("../Media/");
            pluginManager.SetFlightEquationsFolder("../Data/");
            pluginManager.SetTempDataFolder("../User/Temp/");
            pluginManager.SetUserDataFolder("../User/");
        }

        if(m_EnableDLL)
        {
            weldetro.json.resolution_data resolutionData = new weldetro.json.resolution_data();
            foreach(Resolution resolution in Screen.resolutions)
            {
                weldetro.json.resolution_entry entry = new weldetro.json.resolution_entry();
                entry.label = resolution.width + " x " + resolution.height;
                entry.width = resolution.width;
                entry.height = resolution.height;
                resolutionData.resolutions.Add(entry);
            }
            resolutionData.availableFSAA.Add(new fsaa_entry("0", 0));
            resolutionData.availableFSAA.Add(new fsaa_entry("2", 2));
            resolutionData.availableFSAA.Add(new fsaa_entry("4", 4));
            resolutionData.availableFSAA.Add(new fsaa_entry("8", 8));
            string json = JsonUtility.ToJson(resolutionData);
            pluginManager.SetAvailableResolutionsJSON(json);
            if(!enableKeyboardInput)
            {
                pluginManager.SetEnableKeyboard(true);
            }
            else
            {
                pluginManager.SetEnableKeyboard(false);
            }

            if(!enableMouseInput)
            {
                pluginManager.SetEnableMouse(true);
            }
            else
            {
                pluginManager.SetEnableMouse(false);
            }

            UpdateModelCollisionMatrix();

            weldetro.json.system_settings_data data = new weldetro.json.system_settings_data();
            // Screen size
            data.screenWidth = Screen.width;
            data.screenHeight = Screen.height;
            // Render quality
            data.renderQuality = QualitySettings.names[QualitySettings.GetQualityLevel()];
            // Full screen
            data.isFullscreen = Screen.fullScreen;
            // The plugin starts in the workbench when bGotoScene is false. startScene is passed on
            // unchanged.
            data.isStartWorkbench = !bGotoScene;
            data.modelsPhysicsSetupData = m_ModelsData;
            data.startSceneId = startScene;
            {
                // Setup Wizard Data
                string key = "setup_wizard_data";
                string defaultVal = string.Empty;
                {
                    string val = PlayerPrefs.GetString(key, defaultVal);
                    if(val != defaultVal)
                    {
                        data.setupWizardData = JsonUtility.FromJson<setup_wizard_data>(val);
                    }
                }
            }
            string settingsJson = JsonUtility.ToJson(data);
            // Load is used here instead of Initialise, and m_IsInitialised is set right after, so
            // events posted from now on reach the plugin.
            pluginManager.Load(settingsJson);
            m_IsInitialised = true;

            // Set keycodes
            int numKeys = 510;
            for(int i = 0; i < numKeys; i++)
            {
                UnityEngine.KeyCode key = (UnityEngine.KeyCode)i;
                string keyName = Enum.GetName(typeof(UnityEngine.KeyCode), key);
                pluginManager.SetKeycode(keyName, i);
            }
        }

        GameObject debugText = GameObject.Find("DebugText");
        if(debugText)
        {
            DbgText text = debugText.GetComponent<DbgText>();
            text.setDbgText("Initialising");
            if(m_EnableDLL)
            {
                WeldetroVec position = pluginManager.GetModelPosition();
                text.setDbgText(position.y.ToString());
            }
        }

        if(m_EnableDLL && executionMode == ExecutionMode.EXECUTION_MODE_EXTERNAL)
        {
            pluginManager.Run();
        }
        UpdateWeldetroState();

        Util.SetGameObjectChildrenActive("Race_Panel", false);
        Util.SetGameObjectChildrenActive("NetworkUI", false);
        int multiplier = 2;
        // The rates are multiplied, not assigned. Starting from InitPlugin's value of 2, one call
        // gives 4 and a second gives 8.
        PhotonNetwork.sendRateOnSerialize *= multiplier;
        PhotonNetwork.sendRate *= multiplier;

        yield return null;
    }

    /// <summary>
    /// Synchronous version of SetupPluginCoroutine with the same order of steps, wrapped in one try
    /// block. A failure partway through leaves every later step undone; if it happens before Load,
    /// m_IsInitialised is not set.
    /// </summary>
    public void SetupPlugin(bool bGotoScene, int startScene)
    {
        try
        {
            isSceneReady = false;
            isModelReady = false;
            loadingStatusMessage = "Setting up physics";
            LoadingManager loadingMgr = LoadingManager.instance;
            if (loadingMgr)
                loadingMgr.loadingState = LoadingManager.LoadingState.Start;

            // Register native callbacks
            if(m_EnableDLL)
            {
                pluginCallbackDelegate = new PluginCallbackDelegate(PluginCallback);
                pluginManager.SetPluginCallback(Marshal.GetFunctionPointerForDelegate(pluginCallbackDelegate));

                pluginCallbackRetDelegate = new PluginCallbackRetDelegate(PluginCallbackRet);
                pluginManager.SetPluginCallbackRet(Marshal.GetFunctionPointerForDelegate(pluginCallbackRetDelegate));
            }

            if(!enableRenderWindow)
                HideWindow();

            Application.targetFrameRate = 60;
            windowSize = new Vector2(Screen.width, Screen.height);
            SetupCursor();
            CreatePlayerObject();

            // Plugin folders
            if(m_EnableDLL)
            {
                pluginManager.SetUseEditor(false);
                pluginManager.SetInstallFolder("./");
                pluginManager.SetAppDataFolder("../Media/");
                pluginManager.SetFlightEquationsFolder("../Data/");
                pluginManager.SetTempDataFolder("../User/Temp/");
                pluginManager.SetUserDataFolder("../User/");
            }

            if(m_EnableDLL)
            {
                // Available screen modes
                weldetro.json.resolution_data availableModes = new weldetro.json.resolution_data();
                foreach(Resolution mode in Screen.resolutions)
                {
                    weldetro.json.resolution_entry modeEntry = new weldetro.json.resolution_entry();
                    modeEntry.label = mode.width + " x " + mode.height;
                    modeEntry.width = mode.width;
                    modeEntry.height = mode.height;
                    availableModes.resolutions.Add(modeEntry);
                }
                // The same antialiasing sample counts, 0, 2, 4 and 8, as the other setup paths.
                foreach(int samples in new int[] { 0, 2, 4, 8 })
                {
                    availableModes.availableFSAA.Add(new fsaa_entry(samples.ToString(), samples));
                }
                pluginManager.SetAvailableResolutionsJSON(JsonUtility.ToJson(availableModes));

                // Negated in the same way as the if/else form in InitPlugin: the plugin handles
                // the keyboard or mouse only when the matching local flag is false.
                pluginManager.SetEnableKeyboard(!enableKeyboardInput);
                pluginManager.SetEnableMouse(!enableMouseInput);

                UpdateModelCollisionMatrix();

                // System settings
                weldetro.json.system_settings_data settings = new weldetro.json.system_settings_data();
                settings.screenWidth = Screen.width;
                settings.screenHeight = Screen.height;
                settings.renderQuality = QualitySettings.names[QualitySettings.GetQualityLevel()];
                settings.isFullscreen = Screen.fullScreen;
                settings.isStartWorkbench = !bGotoScene;
                settings.modelsPhysicsSetupData = m_ModelsData;
                settings.startSceneId = startScene;

                // Any non-empty wizard string is deserialised as setup_wizard_data. An empty
                // string leaves the field at its default.
                string wizardJson = PlayerPrefs.GetString("setup_wizard_data", string.Empty);
                if(wizardJson != string.Empty)
                {
                    settings.setupWizardData = JsonUtility.FromJson<setup_wizard_data>(wizardJson);
                }

                pluginManager.Load(JsonUtility.ToJson(settings));
                m_IsInitialised = true;

                // Set keycodes
                for(int keyIndex = 0; keyIndex < 510; keyIndex++)
                {
                    string keyName = Enum.GetName(typeof(UnityEngine.KeyCode), (UnityEngine.KeyCode)keyIndex);
                    pluginManager.SetKeycode(keyName, keyIndex);
                }
            }

            GameObject debugTextObject = GameObject.Find("DebugText");
            if(debugTextObject)
            {
                DbgText dbgText = debugTextObject.GetComponent<DbgText>();
                dbgText.setDbgText("Initialising");
                if(m_EnableDLL)
                {
                    dbgText.setDbgText(pluginManager.GetModelPosition().y.ToString());
                }
            }

            if(m_EnableDLL && executionMode == ExecutionMode.EXECUTION_MODE_EXTERNAL)
                pluginManager.Run();

            UpdateWeldetroState();

            Util.SetGameObjectChildrenActive("Race_Panel", false);
            Util.SetGameObjectChildrenActive("NetworkUI", false);

            // Double the network send rates
            int rateMultiplier = 2;
            // Both rates are doubled from their current values. For example, 2 becomes 4.
            int serializeRate = PhotonNetwork.sendRateOnSerialize * rateMultiplier;
            PhotonNetwork.sendRate = PhotonNetwork.sendRate * rateMultiplier;
            PhotonNetwork.sendRateOnSerialize = serializeRate;
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + "trace:" + e.StackTrace);
        }
    }

    /// <summary>
    /// Restores the saved language, and in the start menu opens the setup wizard when no wizard
    /// data has been saved. Both use the PlayerPrefs keys written elsewhere in this class.
    /// </summary>
    void SetupUI()
    {
        try
        {
            UIManager uiMgr = UIManager.instance;
            if (uiMgr)
            {
                // Get saved language code
                string languageCode = PlayerPrefs.GetString("languageCode");
                if (!string.IsNullOrEmpty(languageCode))
                {
                    uiMgr.languageTextSetter.setLanguage(languageCode);
                }

                // Setup start menu
                if (uiMgr.isStartMenu)
                {
                    string defaultVal = string.Empty;
                    string val = PlayerPrefs.GetString("setup_wizard_data", defaultVal);
                    // The wizard is shown only while "setup_wizard_data" is empty. The setup
                    // methods send that same key to the plugin.
                    if (string.IsNullOrEmpty(val))
                    {
                        var setupWizard = uiMgr.setupWizard;
                        if (setupWizard)
                            setupWizard.gameObject.SetActive(true);
                    }
                }
            }

            // Hide gyro pitch indicator
            if(pitchGaugeText)
                pitchGaugeText.gameObject.SetActive(false);
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// Connects the Photon, Unity scene and local scene events, and fills m_EventMap with one
    /// handler per plugin event name.
    /// </summary>
    void SetupEvents() {
        try {
            // Each += adds another subscription, so a second call to this method would make each
            // callback run twice. The map assignments below do not have this effect.
            PhotonNetwork.OnEventCall += this.OnEvent;

            SceneManager.sceneLoaded += this.SceneWasLoadedCallback;
            SceneManager.sceneUnloaded += this.SceneWasUnloadedCallback;

            sceneLoaded += SceneWasLoaded;
            sceneUnloaded += SceneWasUnloaded;

            // Plugin events reach their handlers through m_EventMap, keyed by the hash of the
            // event name the plugin posts (HandleEventCallback). Assigning by key keeps a second
            // call harmless.
            m_EventMap[Util.hashInt("applicationFSM")] = handleFSMEvent;
            m_EventMap[Util.hashInt("modelFSM")] = handleModelFSMEvent;
            m_EventMap[Util.hashInt("modelWorkbenchFSM")] = handleModelWorkbenchFSMEvent;
            m_EventMap[Util.hashInt("loadModel")] = HandleLoadModel;
            m_EventMap[Util.hashInt("loadModelEnd")] = HandleLoadModelEnd;
            m_EventMap[Util.hashInt("loadSceneryComplete")] = HandleLoadSceneryComplete;
            m_EventMap[Util.hashInt("modelUpdate")] = HandleModelUpdate;
            m_EventMap[Util.hashInt("modelData")] = HandleModelData;
            m_EventMap[Util.hashInt("componentUpdate")] = HandleComponentUpdate;
            m_EventMap[Util.hashInt("componentSwap")] = HandleComponentSwap;
            m_EventMap[Util.hashInt("modelWind")] = HandleModelWind;
            m_EventMap[Util.hashInt("cameraUpdate")] = HandleCameraUpdate;
            m_EventMap[Util.hashInt("setCurrentCamera")] = HandleSetCurrentCamera;
            m_EventMap[Util.hashInt("createDialog")] = HandleCreateDialog;
            m_EventMap[Util.hashInt("showDialog")] = HandleShowDialog;
            m_EventMap[Util.hashInt("showDialogs")] = HandleShowDialogs;
            m_EventMap[Util.hashInt("dialogSetVisible")] = HandleDialogSetVisible;
            m_EventMap[Util.hashInt("overrideShow")] = HandleOverrideShow;
            m_EventMap[Util.hashInt("overrideHide")] = HandleOverrideHide;
            m_EventMap[Util.hashInt("paintDialog")] = HandlePaintDialog;
            m_EventMap[Util.hashInt("resizeDialog")] = HandleResizeDialog;
            m_EventMap[Util.hashInt("updateDialogPosition")] = HandleUpdateDialogPosition;
            m_EventMap[Util.hashInt("debugTextManager")] = HandleDebugTextManager;
            m_EventMap[Util.hashInt("addSelectedObject")] = HandleAddSelectedObject;
            m_EventMap[Util.hashInt("removeSelectedObject")] = HandleRemoveSelectedObject;
            m_EventMap[Util.hashInt("clearObjectSelection")] = HandleClearObjectSelection;
            m_EventMap[Util.hashInt("settingChanged")] = HandleSettingChangedEvent;
            m_EventMap[Util.hashInt("settingsApplied")] = HandleSettingsAppliedEvent;
            m_EventMap[Util.hashInt("revertSetting")] = HandleRevertSettingEvent;
            m_EventMap[Util.hashInt("configRenderSystemDefaults")] = HandleConfigRenderSystemDefaults;
            m_EventMap[Util.hashInt("configureRenderSystem")] = HandleConfigureRenderSystem;
            m_EventMap[Util.hashInt("reload")] = HandleReload;
            m_EventMap[Util.hashInt("quit")] = HandleQuit;
            m_EventMap[Util.hashInt("connect")] = HandleConnect;
            m_EventMap[Util.hashInt("disconnect")] = HandleDisconnect;
            m_EventMap[Util.hashInt("joinSession")] = HandleJoinSession;
            m_EventMap[Util.hashInt("leaveSession")] = HandleLeaveSession;
            m_EventMap[Util.hashInt("createSession")] = HandleCreateSession;
            m_EventMap[Util.hashInt("startSession")] = HandleStartSession;
            m_EventMap[Util.hashInt("endSession")] = HandleEndSession;
            m_EventMap[Util.hashInt("refreshSessionList")] = HandleRefreshSessionList;
            m_EventMap[Util.hashInt("joinChat")] = HandleJoinChat;
            m_EventMap[Util.hashInt("leaveChat")] = HandleLeaveChat;
            m_EventMap[Util.hashInt("sendChatMessage")] = HandleSendChatMessage;
            m_EventMap[Util.hashInt("sendChatData")] = HandleSendChatData;
            m_EventMap[Util.hashInt("kickPlayer")] = HandleKickPlayer;
            m_EventMap[Util.hashInt("spectateMode")] = HandleSpectateMode;
            m_EventMap[Util.hashInt("flyMode")] = HandleFlyMode;
            m_EventMap[Util.hashInt("startRace")] = HandleStartRace;
            m_EventMap[Util.hashInt("autoStartRace")] = HandleAutoStartRace;
            // SceneryManager.instance is looked up when the event arrives, not when the handler is
            // registered.
            m_EventMap[Util.hashInt("sceneryReset")] = (name, data) => SceneryManager.instance.HandleSceneryReset(name, data);
        } catch (System.Exception e) {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// Sizes every player input array to 128 entries (128 buttons) and zeroes them.
    /// UpdateWeldetroState and the plugin rely on these arrays, so this must run before InitPlugin.
    /// </summary>
    void InitWeldetroState()
    {
        int numAxes = 128;
        int numButtons = 128;
        m_WeldetroState.playerInputState.functions = new float[numAxes];
        m_WeldetroState.playerInputState.axes = new float[numAxes];
        m_WeldetroState.playerInputState.rawAxes = new float[numAxes];
        m_WeldetroState.playerInputState.prevRawAxes = new float[numAxes];
        m_WeldetroState.playerInputState.map = new int[numAxes];
        m_WeldetroState.playerInputState.channel = new int[numAxes];
        m_WeldetroState.playerInputState.values = new int[numAxes];
        m_WeldetroState.playerInputState.buttons = new int[numButtons];
        m_WeldetroState.playerInputState.reversed = new int[numAxes];

        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.functions, 0.0f);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.axes, 0.0f);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.rawAxes, 0.0f);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.prevRawAxes, 0.0f);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.map, 0);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.channel, 0);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.values, 0);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.buttons, 0);
        FBCollectionUtil.MemSet(ref m_WeldetroState.playerInputState.reversed, 0);
    }

    /// <summary>
    /// Startup order matters here. The application manager is created first, and the input arrays
    /// and event map exist before InitPlugin can post or receive plugin events. Input controllers,
    /// the database level and enabled models, and the transmitter data load only after the plugin
    /// and UI are set up.
    /// </summary>
    void Start()
    {
        try
        {
            PluginManager pluginManager = PluginManager.instance;
            pluginManager.CreateApplicationManager();

            InitWeldetroState();

            SetupEvents();

            // The quality level index is cast straight to ERenderQuality, so the enum order has to
            // match the order of the project's quality levels.
            renderQuality = (WeldetroTypes.ERenderQuality)QualitySettings.GetQualityLevel();

            // Set these before load scene!
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // Defaults to "Player" when no name has been saved.
            playerName = PlayerPrefs.GetString("playerName", "Player");

            SetupCursor();

            if(Application.isPlaying)
            {
                // Plugin setup is skipped outside play mode. SetupUI and the later steps still
                // run.
                InitPlugin();
            }
            SetupUI();
            PreLoadResources();

            // Firstly setup player inputs
            weldetro.WeldetroInputManager inputMngr = WeldetroInputManager.instance;
            inputMngr.SetupPlayerControllers();

            // Get current level
            DatabaseManager dbmanager = DatabaseManager.instance;
            dbmanager.UpdateDatabaseLevel();
            // Get models created
            dbmanager.SetupEnabledModels();

            Transmitter transmitter = Transmitter.instance;
            transmitter.ReadDatabase();
        }
        catch(Exception e)
        {
            // Only the stack trace is logged, not the message. The steps after the failing one do
            // not run.
            Debug.LogError(e.StackTrace);
        }
    }

    void HideWindow()
    {
    }
}
}
