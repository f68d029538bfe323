/*
 * Bridges Rewired joystick input to the engine plugin: it picks the controller saved in settings,
 * polls it in UpdateWeldetroInputState, and passes the merged axes and buttons to PluginManager
 * together with camera and audio listener data. Start subscribes to Rewired's connect and
 * disconnect events and applies the raw-input setting. Every connect or disconnect clears the
 * player's controllers and the cached joystick list, and the next once-per-second device check in
 * UpdateWeldetroInputState reassigns the device and refills the cache. The count and value getters
 * read back stored input state from ApplicationManager. UpdateFunctions seeds default rx_map rows
 * for switch functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using Rewired;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class WeldetroInputManager : MonoBehaviour
    {

        #region private members 	

        /// <summary>
        /// Joysticks read by UpdateWeldetroInputState. The list is refilled from the player's
        /// assigned joysticks only while it is empty, so clearing it is how other methods force a
        /// refresh.
        /// </summary>
        [SerializeField]
        private List<Joystick> m_Joysticks = new List<Joystick>();

        #endregion
        #region events

        /// <summary>
        /// The three StateChangedEventArgs events are raised by the matching Rewired handlers
        /// below, after the controllers have been cleared. They are static, so listeners need no
        /// reference to the instance.
        /// </summary>
        public static event Action<StateChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<StateChangedEventArgs> ControllerConnectedEvent;
        public static event Action InitializedEvent;
        public static event Action PreShutDownEvent;
        public static event Action<StateChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action ShutDownEvent;

        #endregion

        #region public members

        [Header("Input")]
        [SerializeField]
        public int playerInputId = 0;
        [SerializeField]
        public Player playerInput = null;
        [SerializeField]
        private Player.ControllerHelper m_Controllers;
        [SerializeField]
        private string[] names;
        /// <summary>
        /// Time.time after which the next device check in UpdateWeldetroInputState may run;
        /// starting at 0 makes the first call check at once.
        /// </summary>
        private float m_NextDeviceUpdateTime = 0.0f;
        public Player.ControllerHelper controllers { get { return m_Controllers; } set { m_Controllers = value; } }
        public List<Joystick> joysticks { get { return m_Joysticks; } set { m_Joysticks = value; } }
        /// <summary>
        /// Map category used for every controller map lookup and creation in this class; these
        /// methods read it but never assign it.
        /// </summary>
        int currentMapCategoryId = 0;
        string currentTxMode = "heli";

        private static WeldetroInputManager _instance;
        public static WeldetroInputManager instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as missing, so a
                // replacement is searched for again; the result is still null when no instance
                // exists.
                if (!_instance)
                {
                    _instance = FindObjectOfType<WeldetroInputManager>();
                }
                return _instance;
            }
        }

        #endregion

       

        #region events

        private void Start()
        {
            // These subscriptions are removed in OnDestroy; without that, Rewired's static events
            // would keep calling into a destroyed component.
            ReInput.ControllerConnectedEvent += JoystickConnected;
            ReInput.ControllerPreDisconnectEvent += JoystickPreDisconnect;
            ReInput.ControllerDisconnectedEvent += JoystickDisconnected;

            DatabaseManager databaseManager = DatabaseManager.instance;

            // On macOS, and on Windows when the input source actually changes, SetRawInput also
            // runs SetupSelectedDevice. Otherwise device selection waits for the timed check in
            // UpdateWeldetroInputState.
            bool rawInput = databaseManager.GetSettingAsBool("rawinput", false);
            SetRawInput(rawInput);
        }

        private void OnDestroy()
        {
            ReInput.ControllerConnectedEvent -= JoystickConnected;
            ReInput.ControllerPreDisconnectEvent -= JoystickPreDisconnect;
            ReInput.ControllerDisconnectedEvent -= JoystickDisconnected;
        }

        /// <summary>
        /// Builds one function entry for each InputAssignItem found in the loaded scenes, copying
        /// its function, channel map, button index and reverse flag; with no such items the
        /// function list is empty.
        /// </summary>
        private json.joystick_map_data GetInputMapData()
        {
            json.joystick_map_data jsonObject = new json.joystick_map_data();

            ApplicationManager applicationManager = ApplicationManager.instance;
            WeldetroState weldetroState = applicationManager.weldetroState;
            WeldetroPlayerInputState weldetroPlayerInputState = weldetroState.playerInputState;

            var inputAssignList = FindObjectsOfType<InputAssignItem>();

            if (jsonObject != null)
            {
                jsonObject.functions.Clear();
                foreach (var item in inputAssignList)
                {
                    json.joystick_function_data newFunction = new json.joystick_function_data();
                    newFunction.function = item.function;
                    newFunction.channel = item.cmap;
                    newFunction.button = item.buttonIndex;
                    newFunction.reverse = item.reversed;

                    jsonObject.functions.Add(newFunction);
                }
            }

            return jsonObject;
        }

        public void UpdateInputMap()
        {

        }

        private void calibrateCenters()
        {
            resetDBOffset();
        }

        private void resetDBOffset()
        {

        }

        private void tempResetToZero()
        {

        }

        private void calculateNewOffsets()
        {
            int num_livecontrol_inputs = 8;
            int numActivated = 0;

            
            for (int i = 0; i < num_livecontrol_inputs; i++)
            {
            }
        }

        /// <summary>
        /// Maps a stick function name to its direction, for example "Collective Pitch" to
        /// "vertical" and "Rudder" to "horizontal". Any other name, matched case-sensitively, gives
        /// "none".
        /// </summary>
        private string getStickDirectionLabel(string input)
        {
            string stickDirectionLabel = "none";
            switch (input)
            {
                case "Throttle": stickDirectionLabel = "vertical"; break;
                case "Aileron": stickDirectionLabel = "horizontal"; break;
                case "Elevator": stickDirectionLabel = "vertical"; break;
                case "Rudder": stickDirectionLabel = "horizontal"; break;
                case "Collective Pitch": stickDirectionLabel = "vertical"; break;
            }
            return stickDirectionLabel;
        }

        private void getRxMap()
        {
        }

        /// <summary>
        /// Empties the cached joystick list and unassigns every controller from the player, so the
        /// next timed device check in UpdateWeldetroInputState reselects the device.
        /// </summary>
        private void ClearAllControllers()
        {
            joysticks.Clear();

            // Looked up lazily, as elsewhere in this class, because playerInput is set to null
            // when the input source changes.
            if (playerInput == null)
            {
                playerInput = ReInput.players.GetPlayer(playerInputId);
            }

            if (playerInput != null)
            {
                playerInput.controllers.ClearAllControllers();
            }
        }


        /// <summary>
        /// Runs on Rewired's connect event. It notifies the plugin with an empty payload, drops all
        /// assignments so the saved device is picked again within a second, then raises
        /// ControllerConnectedEvent. An exception is logged and skips the remaining steps instead
        /// of propagating into Rewired's dispatch.
        /// </summary>
        private void JoystickConnected(ControllerStatusChangedEventArgs args)
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                PluginEvent pluginEvent = new PluginEvent();
                applicationManager.SendPluginEvent("joystickConnected", pluginEvent);

                ClearAllControllers();

                // The null check keeps an event with no subscribers from being invoked, which
                // would throw.
                if (ControllerConnectedEvent != null)
                {
                    StateChangedEventArgs eventArgs = new StateChangedEventArgs(args.name, args.controllerId, args.controllerType);
                    ControllerConnectedEvent(eventArgs);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }
#pragma warning restore 414

        // This function is called when a controller is disconnected
        // We will use this an opportunity to clear the Player's assigned elements
#pragma warning disable 414
        private void JoystickPreDisconnect(ControllerStatusChangedEventArgs args)
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                PluginEvent pluginEvent = new PluginEvent();
                applicationManager.SendPluginEvent("joystickPreDisconnect", pluginEvent);

                ClearAllControllers();

                if (ControllerPreDisconnectEvent != null)
                {
                    StateChangedEventArgs eventArgs = new StateChangedEventArgs(args.name, args.controllerId, args.controllerType);
                    ControllerPreDisconnectEvent(eventArgs);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Follows the same sequence as the connect handler, with its own plugin event name and
        /// event. Clearing here also removes the departed joystick from the cached list.
        /// </summary>
        private void JoystickDisconnected(ControllerStatusChangedEventArgs args)
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                PluginEvent pluginEvent = new PluginEvent();
                applicationManager.SendPluginEvent("joystickDisconnected", pluginEvent);

                ClearAllControllers();

                if (ControllerDisconnectedEvent != null)
                {
                    StateChangedEventArgs eventArgs = new StateChangedEventArgs(args.name, args.controllerId, args.controllerType);
                    ControllerDisconnectedEvent(eventArgs);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Makes sure rx_map has one misc row per switch function for the transmitter make stored
        /// in the txmake setting. Only missing rows are inserted; existing rows are left unchanged.
        /// </summary>
        public void UpdateFunctions()
        {
            List<string> functions = new List<string>();

            functions.Add("RPM1");
            functions.Add("RPM2");
            functions.Add("RPM3");

            functions.Add("Off");
            functions.Add("Normal");
            functions.Add("IdleUp");
            functions.Add("ThrottleHold");
            functions.Add("GroundLight");
            functions.Add("BailOut");

            functions.Add("Gear");
            functions.Add("Flaps");
            functions.Add("DualRates");
            functions.Add("Weapons");
            functions.Add("Acro");
            functions.Add("Horizon");
            functions.Add("Angle");
            functions.Add("Arm");

            ApplicationManager applicationManager = ApplicationManager.instance;

            string txMake = applicationManager.GetSetting("txmake", string.Empty);
            // Doubling single quotes keeps the setting value inside its quoted SQL literal; a null
            // setting becomes an empty string.
            string safeTxMake = (txMake ?? string.Empty).Replace("'", "''");
            // Channels follow list position starting at 12: RPM1 gets 12, Off gets 15, and Arm,
            // the seventeenth entry, gets 28.
            int channel = 12;

            foreach (var item in functions)
            {
                var query = "select * from rx_map " +
                    "where emulation = '" + safeTxMake + "' and type='misc' " +
                    "and value='" + item + "'";

                var jsonQuery = PluginManager.ExecuteQueryEditorRefDB(query);

                if (jsonQuery.rows.Count == 0)
                {
                    // The new row stores the channel, the function name, type misc, a mapping JSON
                    // with axis and button set to -1, and the transmitter make; the remaining
                    // values are fixed literals.
                    var InsertQuery = "INSERT INTO `rx_map` VALUES(NULL, '" + channel + "', '" + item + "', 'misc', '{\"axis\":-1,\"button\":-1,\"position\":0}', 'false', '" + safeTxMake + "', 0.0, 1.0, 1.0, 1.0);";
                    var output = PluginManager.ExecuteQueryEditorRefDB(InsertQuery);
                }

                // Incremented even when the row already exists, so each function's channel depends
                // only on its position in the list, not on which rows were missing.
                channel++;
            }
        }

        /// <summary>
        /// Retrieves the first ControllerMap of a certain type.
        /// </summary>
        /// <returns>The controller map.</returns>
        /// <param name="type">Type.</param>
        public ControllerMap GetControllerMap(ControllerType type)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            Player player = playerInput;
            if (player == null)
            {
                return null;
            }

            Joystick joystick = null;
            // Only the first joystick assigned to the player is considered.
            if (player.controllers.joystickCount > 0)
            {
                joystick = player.controllers.Joysticks[0];
            }

            // Keyboard and mouse maps are looked up with controller id 0.
            int controllerId = 0;
            switch (type)
            {
                case ControllerType.Keyboard:
                    {
                        break;
                    }
                case ControllerType.Mouse:
                    {
                        break;
                    }
                case ControllerType.Joystick:
                    {
                        if (player.controllers.joystickCount > 0)
                        {
                            controllerId = joystick.id;
                        }
                        else
                        {
                            return null;
                        }
                        break;
                    }
                default:
                    {
                        // Any controller type other than keyboard, mouse or joystick throws
                        // instead of returning null.
                        throw new NotImplementedException();
                    }
            }

            // GetControllerMapOrCreateNew treats a null result here as "no map yet".
            return player.controllers.maps.GetFirstMapInCategory(type, controllerId, currentMapCategoryId);
        }

        public ControllerMap GetControllerMapOrCreateNew(ControllerType controllerType, int controllerId, int layoutId)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            Player player = playerInput;
            if (player == null)
            {
                return null;
            }

            // The existing map is found by type alone, so for joysticks it belongs to the first
            // assigned joystick. A new map is created for the controllerId and layoutId passed in.
            ControllerMap newControllerMapOrSelected = GetControllerMap(controllerType);

            if (newControllerMapOrSelected == null)
            {
                player.controllers.maps.AddEmptyMap(controllerType, controllerId, currentMapCategoryId, layoutId);
                // The new map is fetched back with the same type, controller id, category and
                // layout it was added under.
                newControllerMapOrSelected = player.controllers.maps.GetMap(controllerType, controllerId, currentMapCategoryId, layoutId);
            }

            return newControllerMapOrSelected;
        }

        /// <summary>
        /// Only Windows and macOS are handled; on any other platform nothing changes.
        /// </summary>
        public void SetRawInput(bool bRawInput)
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Do not allow Rewired to use XInput if using native Windows Standalone
                if (bRawInput)
                {
                    // The source is switched only when it differs, because a switch clears
                    // playerInput and the cached joysticks and reselects the device. Calling again
                    // with the same flag does nothing.
                    if (ReInput.configuration.windowsStandalonePrimaryInputSource != Rewired.Platforms.WindowsStandalonePrimaryInputSource.RawInput)
                    {
                        ReInput.configuration.windowsStandalonePrimaryInputSource =
                            Rewired.Platforms.WindowsStandalonePrimaryInputSource.RawInput;
                        playerInput = null;
                        joysticks.Clear();
                        SetupSelectedDevice();
                    }
                }
                else
                {
                    if (ReInput.configuration.windowsStandalonePrimaryInputSource != Rewired.Platforms.WindowsStandalonePrimaryInputSource.DirectInput)
                    {
                        ReInput.configuration.windowsStandalonePrimaryInputSource =
                            Rewired.Platforms.WindowsStandalonePrimaryInputSource.DirectInput;
                        playerInput = null;
                        joysticks.Clear();
                        SetupSelectedDevice();
                    }
                }
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                // On macOS the flag is ignored and the device is always reselected.
                playerInput = null;
                joysticks.Clear();
                SetupSelectedDevice();
            }
        }

        /// <summary>
        /// Shown as an inspector button. SetRawInput also runs it, as does UpdateWeldetroInputState
        /// whenever the player has no joystick.
        /// </summary>
        [ButtonAttribute]
        public void SetupSelectedDevice()
        {
            try
            {
                // setup only the controllers
                ApplicationManager applicationManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;

                if (playerInput == null)
                {
                    playerInput = ReInput.players.GetPlayer(playerInputId);
                }

                ReInput.ControllerHelper controllerHelper = ReInput.controllers;

                // A saved hardware identifier takes precedence; when it is empty, the saved
                // joystick name is used instead.
                int selectedJoystickIdx = databaseManager.GetSettingAsInt("selectedJoystickIdx", -1);
                string selectedJoystickName = databaseManager.GetSetting("selectedJoystick", string.Empty);
                string selectControllerId = databaseManager.GetSetting("selectControllerId", string.Empty);

                // Assignments are cleared for every player first, so after this method only
                // playerInput holds the chosen joystick. The players are copied into a list before
                // the loop.
                var allPlayers = new System.Collections.Generic.List<Player>(ReInput.players.AllPlayers);
                foreach (Player player in allPlayers)
                {
                    player.controllers.ClearAllControllers();
                }

                if (string.IsNullOrEmpty(selectControllerId))
                {
                    bool bFoundController = false;
                    int joystickCount = 0;

                    if (bFoundController == false)
                    {
                        // Fall back old behavior
                        foreach (Joystick joystick in ReInput.controllers.Joysticks)
                        {
                            if (joystick != null)
                            {
                                // Name matching assigns every joystick with the saved name, so two
                                // identical sticks are both assigned and their values are later
                                // merged.
                                if (joystick.name == selectedJoystickName)
                                {
                                    playerInput.controllers.AddController(joystick, true);
                                    bFoundController = true;
                                }
                                ++joystickCount;
                            }
                        }
                    }
                }
                else
                {
                    // use new selection method based on hardware id
                    int joystickCount = 0;
                    foreach (Joystick joystick in ReInput.controllers.Joysticks)
                    {
                        // Hardware id matching stops at the first match. If nothing matches, the
                        // player has no joystick and the timed check in UpdateWeldetroInputState
                        // calls this method again.
                        if (joystick.hardwareIdentifier == selectControllerId)
                        {
                            selectedJoystickIdx = joystickCount;
                            playerInput.controllers.AddController(joystick, true);
                            break;
                        }
                        ++joystickCount;
                    }
                }

                foreach (Joystick joystick in playerInput.controllers.Joysticks)
                {
                    CalibrationMap calibrationMap = joystick.calibrationMap;
                    foreach (AxisCalibration axisCalibration in calibrationMap.Axes)
                    {
                        float deadZone = axisCalibration.deadZone;
                        // Gives every axis of the assigned joysticks a near-zero dead zone so
                        // small stick movements are not cut off. ResetInput and
                        // UpdateWeldetroInputState apply the same value.
                        axisCalibration.deadZone = 0.0000001f;
                    }
                }

                // Cleared so the next timed device check in UpdateWeldetroInputState refills it
                // from the player's newly assigned joysticks.
                joysticks.Clear();

            }
            catch(Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Applies the saved raw-input flag and then selects the device again. The device is
        /// therefore reselected even when SetRawInput changed nothing, and twice when it did.
        /// </summary>
        [ButtonAttribute]
        public void SetupPlayerControllers()
        {
            try {
                // setup only the controllers
                ApplicationManager applicationManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;

                bool rawInput = databaseManager.GetSettingAsBool("rawinput", false);

                SetRawInput(rawInput);
                SetupSelectedDevice();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Resets Rewired, then applies the near-zero dead zone to every connected joystick, not
        /// only to those assigned to the player.
        /// </summary>
        [ButtonAttribute]
        public void ResetInput()
        {
            try
            {
                ReInput.Reset();

                foreach (Joystick joystick in ReInput.controllers.Joysticks)
                {
                    CalibrationMap calibrationMap = joystick.calibrationMap;
                    foreach (AxisCalibration axisCalibration in calibrationMap.Axes)
                    {
                        float deadZone = axisCalibration.deadZone;
                        axisCalibration.deadZone = 0.0000001f;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Fills inputState for one frame and hands it to PluginManager. Nothing is written or sent
        /// until Rewired reports ready. On any exception the shared input state is reinitialised
        /// and that frame is not sent.
        /// </summary>
        public void UpdateWeldetroInputState(ref WeldetroInputState inputState)
        {
            try
            {
                if (!ReInput.isReady)
                {
                    return;
                }

                ApplicationManager applicationManager = ApplicationManager.instance;
                DatabaseManager databaseManager = DatabaseManager.instance;

                // A null or empty axes array triggers ApplicationManager.InitInputState before any
                // axis is written.
                if (inputState.playerInputState.axes == null ||
                    inputState.playerInputState.axes.Length == 0)
                {
                    applicationManager.InitInputState();
                }

                CameraManager cameraManager = CameraManager.instance;
                if (cameraManager)
                {
                    Camera currentCamera = cameraManager.currentCamera;
                    if (currentCamera)
                    {
                        // Camera field of view, position and rotation are copied only when a
                        // current camera exists; otherwise the earlier values stay in inputState.
                        inputState.cameraData.yFOV = currentCamera.fieldOfView;
                        inputState.cameraTransform.position = Util.MakeWeldetroVec(currentCamera.transform.position);
                        inputState.cameraTransform.orientation = Util.MakeWeldetroVec(currentCamera.transform.rotation);
                    }

                    WeldetroAudioListener currentAudioListener = cameraManager.audioListener;
                    if (currentAudioListener)
                    {
                        inputState.audioListenerState.up = Util.MakeWeldetroVec(currentAudioListener.up);
                        inputState.audioListenerState.forward = Util.MakeWeldetroVec(currentAudioListener.forward);
                        inputState.audioListenerState.position = Util.MakeWeldetroVec(currentAudioListener.position);
                        inputState.audioListenerState.orientation = Util.MakeWeldetroVec(currentAudioListener.orientation);
                        inputState.audioListenerState.veloclity = Util.MakeWeldetroVec(currentAudioListener.velocity);
                    }
                }

                if (playerInput == null)
                {
                    playerInput = ReInput.players.GetPlayer(playerInputId);
                }

                // Device checks run at most once per second: a check at Time.time 10.2 blocks the
                // next until after 11.2. A player with no joystick triggers reselection, and an
                // empty cache is refilled from the player's joysticks.
                if (m_NextDeviceUpdateTime < Time.time)
                {
                    if (playerInput.controllers.joystickCount == 0)
                    {
                        SetupSelectedDevice();
                    }

                    if (joysticks.Count == 0 && playerInput.controllers.joystickCount > 0)
                    {
                        joysticks.AddRange(playerInput.controllers.Joysticks);
                    }

                    m_NextDeviceUpdateTime = Time.time + 1.0f;
                }

                if (applicationManager.inputMode == null ||
                    applicationManager.inputMode == string.Empty)
                {
                    applicationManager.inputMode = databaseManager.GetSetting("adapter_mode",
                        string.Empty);
                }

                // Joystick values are read only when the input mode hash is not -1. With -1, the
                // first eight axes are zeroed and no buttons are reported.
                if (applicationManager.inputModeHash != -1)
                {
                    if (playerInput != null && playerInput.controllers.joystickCount > 0)
                    {
                        // A button index is 1 if it is pressed on any cached joystick that has
                        // that many buttons, else 0. Each entry is reset first so a released
                        // button does not stay set.
                        for (int i = 0; i < inputState.playerInputState.buttons.Length; i++)
                        {
                            inputState.playerInputState.buttons[i] = 0;
                            foreach (Joystick joystick in joysticks)
                            {
                                if (i < joystick.buttonCount)
                                {
                                    int val = inputState.playerInputState.buttons[i];
                                    int b = joystick.GetButton(i) ? 1 : 0;

                                    if (b == 1)
                                    {
                                        inputState.playerInputState.buttons[i] = 1;
                                    }
                                }
                            }
                        }

                        foreach (Joystick joystick in joysticks)
                        {
                            // numButtons ends up as the button count of the last cached joystick.
                            inputState.playerInputState.numButtons = joystick.buttonCount;
                        }

                        {
                            int maxAxisCount = 0;

                            for (int i = 0; i < inputState.playerInputState.axes.Length; i++)
                            {
                                float value = 0;

                                // Values at the same axis index are summed across cached
                                // joysticks: 0.4 on one and -0.1 on another give 0.3. A joystick
                                // with fewer axes adds nothing at higher indices, and axes and
                                // rawAxes receive the same value.
                                foreach (Joystick joystick in joysticks)
                                {
                                    if (i < joystick.axisCount)
                                    {
                                        value += joystick.Axes[i].value;
                                    }

                                    maxAxisCount = Math.Max(maxAxisCount, joystick.axisCount);
                                }

                                inputState.playerInputState.axes[i] = value;
                                inputState.playerInputState.rawAxes[i] = value;
                            }

                            // axisCount is the largest axis count among the cached joysticks,
                            // which can be smaller than the axes array; with no cached joysticks
                            // it is 0.
                            inputState.playerInputState.axisCount = maxAxisCount;
                        }
                    }
                }
                else
                {
                    // This branch writes indices 0 to 7, so axes and rawAxes must hold at least
                    // eight entries.
                    for (int i = 0; i < 8; i++)
                    {
                        float value = 0;
                        inputState.playerInputState.axes[i] = value;
                        inputState.playerInputState.rawAxes[i] = value;
                    }

                    inputState.playerInputState.numButtons = 0;
                    inputState.playerInputState.axisCount = 8;
                }

                // The near-zero dead zone is applied again on every call, so it also covers
                // joysticks assigned since the last selection.
                foreach (Joystick joystick in playerInput.controllers.Joysticks)
                {
                    CalibrationMap calibrationMap = joystick.calibrationMap;
                    foreach (AxisCalibration axisCalibration in calibrationMap.Axes)
                    {
                        float deadZone = axisCalibration.deadZone;
                        axisCalibration.deadZone = 0.0000001f;
                    }
                }

                {
                    PluginManager pluginManager = PluginManager.instance;
                    // Sent even when no joystick is assigned, so the plugin still receives the
                    // camera and listener data.
                    pluginManager.SetWeldetroInputState(ref inputState);
                }


            }
            catch (Exception ex)
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                applicationManager.InitInputState();

                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Lists connected joystick names, with a fixed placeholder entry first when
        /// switchIndicatorsData.adapter equals 3. Distinct collapses identical names, so two sticks
        /// of the same model appear once. Any exception yields an empty list.
        /// </summary>
        public List<string> GetJoystickNames()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                List<string> stringList = new List<string>();
                WeldetroSwitchIndicatorsData switchIndicatorsData = applicationManager.weldetroState.switchIndicatorsData;

                // Show a dummy dongle instead for the purpose of simulation
                if (switchIndicatorsData.adapter == 3)
                {
                    stringList.Add("AccuRC Dongle");
                }

                foreach (Joystick joystick in ReInput.controllers.Joysticks)
                {
                    if (joystick != null)
                    {
                        stringList.Add(joystick.name);
                    }
                }

                return stringList.Distinct().ToList();
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            return new List<string>();
        }

        /// <summary>
        /// Builds the same list as GetJoystickNames, in the same order.
        /// </summary>
        public List<string> GetJoystickNamesById()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                List<string> stringList = new List<string>();
                WeldetroSwitchIndicatorsData switchIndicatorsData = applicationManager.weldetroState.switchIndicatorsData;

                // Show a dummy dongle instead for the purpose of simulation
                if (switchIndicatorsData.adapter == 3)
                {
                    stringList.Add("AccuRC Dongle");
                }

                foreach (Joystick joystick in ReInput.controllers.Joysticks)
                {
                    if (joystick != null)
                    {
                        stringList.Add(joystick.name);
                    }
                }

                return stringList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns 8 only when the input mode hash is -1 and adapter equals 3. Every other case,
        /// including a hash of -1 with another adapter value, returns the stored axisCount.
        /// </summary>
        public int GetNumAxes()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            if (applicationManager.inputModeHash == -1)
            {
                WeldetroSwitchIndicatorsData switchIndicatorsData = applicationManager.weldetroState.switchIndicatorsData;

                // Show a dummy dongle instead for the purpose of simulation
                if (switchIndicatorsData.adapter == 3)
                {
                    return 8;
                }
            }

            {
                WeldetroInputState inputState = applicationManager.inputState;
                return inputState.playerInputState.axisCount;
            }
        }

        /// <summary>
        /// Returns 0 when the input mode hash is -1 and adapter equals 3; otherwise the stored
        /// numButtons.
        /// </summary>
        public int GetNumButtons()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            if (applicationManager.inputModeHash == -1)
            {
                WeldetroSwitchIndicatorsData switchIndicatorsData = applicationManager.weldetroState.switchIndicatorsData;

                // Show a dummy dongle instead for the purpose of simulation
                if (switchIndicatorsData.adapter == 3)
                {
                    return 0;
                }
            }

            {
                WeldetroInputState inputState = applicationManager.inputState;
                return inputState.playerInputState.numButtons;
            }
        }

        /// <summary>
        /// Reads from two stores: rawAxes of ApplicationManager.inputState when the mode hash is
        /// not -1, otherwise axes of weldetroState.playerInputState. val is not range-checked, so
        /// it must be a valid index into the chosen array.
        /// </summary>
        public float GetAxisValue(int val)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            if (applicationManager.inputModeHash != -1)
            {
                WeldetroInputState inputState = applicationManager.inputState;
                return inputState.playerInputState.rawAxes[val];
            }
            else
            {
                WeldetroState weldetroState = applicationManager.weldetroState;
                WeldetroPlayerInputState inputState = weldetroState.playerInputState;
                return inputState.axes[val];
            }
        }

        /// <summary>
        /// A button counts as pressed only when its stored value is exactly 1; val must be a valid
        /// index.
        /// </summary>
        public bool GetButtonValue(int val)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;
            WeldetroInputState inputState = applicationManager.inputState;
            return inputState.playerInputState.buttons[val] == 1;
        }

        public class ChannelObject
        {
            private int id;
            private int channel_number;
            private int cmap;
            private string color = "#4D8325";
            private int realValue;
            private int progressValue;
            private int displayValue;
            private int output;
            private float db_offset;
            private float db_multiplier;
            private bool reverse;
            private float max_throw = 0f;
            private float min_throw = 0f;
            private float max_throw_multiplier = 1f;
            private float min_throw_multiplier = 1f;
            private string txMake = string.Empty;
            private string stickDirectionLabel = string.Empty;
            /// <summary>
            /// Zeroes the three value fields and sets color, throws and multipliers to the same
            /// values their initialisers already hold. The other fields come from the arguments.
            /// Being private, it can be called only from inside ChannelObject.
            /// </summary>
            private ChannelObject(int id, int channel_number, int cmap, int output, float db_offset, float db_multiplier, bool reverse, string txMake, string stickDirectionLabel)
            {
                this.id = id;
                this.channel_number = channel_number;
                this.cmap = cmap;
                this.realValue = 0;
                this.progressValue = 0;
                this.displayValue = 0;
                this.output = output;
                this.color = "#4D8325";
                this.db_offset = db_offset;
                this.db_multiplier = db_multiplier;
                this.reverse = reverse;
                this.max_throw = 0f;
                this.min_throw = 0f;
                this.max_throw_multiplier = 1.0f;
                this.min_throw_multiplier = 1.0f;
                this.txMake = txMake;
                this.stickDirectionLabel = stickDirectionLabel;
            }
        }
        #endregion

    }
}
