/*
 * Keeps the user's transmitter profiles (device settings plus a list of channel-to-function
 * mappings) in a JSON file in the documents folder, and mirrors the selected profile into the
 * settings database and its rx_map table. At startup Start calls LoadUserTx, which reads the file
 * or builds a default from refdb rows. SelectProfile then runs LoadTxProfile, which rewrites
 * rx_map when needed, and OnRxMapUpdate, which pushes the settings into the app and input manager.
 * ReadDatabase then collects and sets up the TransmitterFunction children and raises
 * transmitterRead. Saving runs the other way: settings and rx_map are read back into the selected
 * profile and the file is rewritten. All of these share m_TransmitterProfiles, whose
 * SelectedProfile index decides which profile currentProfile returns.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Sirenix.OdinInspector;
using weldetro.json;
using System.Linq;

namespace weldetro
{
   /// <summary>
   /// Scene singleton: Awake registers the instance, and the instance property finds it by search
   /// if that has not happened yet.
   /// </summary>
   public class Transmitter : MonoBehaviour
	{
        /// <summary>
        /// Prefab that SetupFunctions instantiates once per function name; it must carry a
        /// TransmitterFunction component for the name to be set.
        /// </summary>
        [SerializeField]
        private GameObject m_TransmitterFunctionPrefab;
        /// <summary>
        /// Parent whose children ReadDatabase scans for TransmitterFunction components and
        /// SetupFunctions destroys and rebuilds.
        /// </summary>
        [SerializeField]
        private GameObject m_TransmitterFunctionsObject;
        /// <summary>
        /// In-memory profile set; LoadTxProfiles replaces it wholesale, and its SelectedProfile
        /// index picks currentProfile.
        /// </summary>
        [SerializeField]
        private TransmitterProfiles m_TransmitterProfiles = new TransmitterProfiles();
        [SerializeField]
        private TransmitterCalibration m_TransmitterCalibration;
        /// <summary>
        /// Filled by ReadDatabase from the children of m_TransmitterFunctionsObject, refreshed by
        /// Update and searched by GetTransmitterFunction.
        /// </summary>
        [SerializeField]
        private List<TransmitterFunction> m_ChannelAssignItems = new List<TransmitterFunction>();
        /// <summary>
        /// GetMapData uses the model type cast to int as the list index and the function name as
        /// the key; a missing index or key gives a new CMapData.
        /// </summary>
        [SerializeField]
        private List<Dictionary<string, CMapData>> m_TransmitterMapData = new List<Dictionary<string, CMapData>>();

        /// <summary>
        /// Game time after which Update next refreshes the functions; it starts at 0, so the first
        /// Update always refreshes.
        /// </summary>
        [SerializeField]
        private float m_NextFunctionUpdateTime;
        

        /// <summary>
        /// Raised at the end of ReadDatabase, once every collected function has had Setup called.
        /// </summary>
        public static event UnityAction transmitterRead;
        public static event UnityAction transmitterMapUpdate;

        private static Transmitter _instance;
        /// <summary>
        /// Uses Unity's overloaded bool test, so a destroyed instance counts as missing and
        /// triggers a new FindObjectOfType search.
        /// </summary>
        public static Transmitter instance
        {
            get
            {
                if(!_instance)
                {
                    _instance = UnityEngine.Object.FindObjectOfType<Transmitter>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// When true, Update samples the player input into m_functionChannels every frame.
        /// </summary>
        [SerializeField]
        private bool m_EnableDebug = false;
        /// <summary>
        /// Debug snapshot with one input value per name in spektrumChannelNames, in that order, for
        /// viewing in the inspector.
        /// </summary>
        [SerializeField]
        private List<Single> m_functionChannels = new List<float>();
        /// <summary>
        /// Model type passed to GetSpektrumChannel in the debug sampling, which decides between the
        /// heli and plane name lists.
        /// </summary>
        [SerializeField]
        private Model.ModelType m_DebugModelType = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
        public bool enableDebug
        {
            get { return m_EnableDebug; }
            set { m_EnableDebug = value; }
        }

        /// <summary>
        /// Subscribing here means every scene load reruns ReadDatabase through LevelWasLoaded.
        /// </summary>
        private void Awake()
        {
            try
            {
                _instance = this;
                ApplicationManager.sceneLoaded += LevelWasLoaded;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
		/// <summary>
		/// Unsubscribes so a later scene load does not call LevelWasLoaded on a destroyed
		/// component.
		/// </summary>
		void OnDestroy()
        {
            try
            {
                ApplicationManager.sceneLoaded -= LevelWasLoaded;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Forced selection makes LoadTxProfile rewrite rx_map and the settings even when the
        /// stored profile guid already matches.
        /// </summary>
        public void LoadUserTx()
        {
            try
            {
                m_TransmitterProfiles = LoadTxProfiles();
                SelectProfile(m_TransmitterProfiles.selectedProfile, true);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        // Use this for initialization
        void Start()
        {
            LoadUserTx();
        }

        /// <summary>
        /// Returns the selected profile, or a new default when the list is empty or the index is at
        /// or past the end. For example, with 2 profiles and SelectedProfile 2 a default is built.
        /// The default is not added to the list, so edits to it are lost, and each call builds it
        /// again and writes its settings to the database.
        /// </summary>
        public TransmitterProfile currentProfile
        {
            get {
                if(m_TransmitterProfiles.Profiles.Count == 0)
                {
                    Debug.Log("Creating default profile.");
                    return CreateDefaultProfile();
                }
                int idx = m_TransmitterProfiles.SelectedProfile;
                if(idx < m_TransmitterProfiles.Profiles.Count)
                {
                    return m_TransmitterProfiles.Profiles[idx];
                }
                Debug.Log("Creating default profile.");
                return CreateDefaultProfile();
            }
        }
        public TransmitterCalibration transmitterCalibration
        {
            get { return m_TransmitterCalibration; }
            set { m_TransmitterCalibration = value; }
        }
        public TransmitterProfiles transmitterProfiles
        {
            get { return m_TransmitterProfiles; }
            set { m_TransmitterProfiles = value; }
        }

        /// <summary>
        /// Returns the first channel of the current profile whose value equals the function name,
        /// or null when none matches.
        /// </summary>
        public TransmitterChannel GetTransmitterChannelByModelType(Model.ModelType modelType, string function)
        {
            foreach (TransmitterChannel c in currentProfile.functions)
            {
                if (c.value == function)
                {
                    return c;
                }
            }
            return null;
        }
        /// <summary>
        /// Linear search for the first collected function whose name matches; null when none
        /// matches or the list has not been filled by ReadDatabase.
        /// </summary>
        public TransmitterFunction GetTransmitterFunction(string name)
        {
            try
            {
                foreach (TransmitterFunction function in m_ChannelAssignItems)
                {
                    if (function.function == name)
                    {
                        return function;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }
        /// <summary>
        /// Any failure, such as an index past the list end, is logged and a new CMapData is
        /// returned, so callers never get null.
        /// </summary>
        public CMapData GetMapData(Model.ModelType modelType, string function)
        {
            try
            {
                CMapData map = null;
                if (m_TransmitterMapData[(int)modelType].TryGetValue(function, out map))
                {
                    return map;
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            return new CMapData();
        }

        // Update is called once per frame
        public void Update()
        {
            if(enableDebug)
            {
                try
                {
                    ApplicationManager appman = ApplicationManager.instance;
                    WeldetroState ss = appman.weldetroState;
                    WeldetroPlayerInputState inputState = ss.playerInputState;

                    // Cleared every frame so the list holds exactly one value per channel name
                    // rather than growing.
                    m_functionChannels.Clear();
                    foreach (var channelName in spektrumChannelNames)
                    {
                        // The channel index is the position of the name in the heli or plane list,
                        // and it is used directly as an index into the input function array.
                        int channel = GetSpektrumChannel(channelName, m_DebugModelType);
                        m_functionChannels.Add(inputState.functions[channel]);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            // Refreshes the functions at most about 15 times a second. For example, a refresh at
            // Time.time 10.0 sets the next one for 10.0667. The next time is measured from the
            // current frame, so missed intervals are not made up.
            if(m_NextFunctionUpdateTime < Time.time)
            {
                foreach (TransmitterFunction function in m_ChannelAssignItems)
                {
                    function.UpdateFunction();
                }
                m_NextFunctionUpdateTime = Time.time + (1 / 15f);
            }
        }

        /// <summary>
        /// Copies the current profile's device settings into the database, the app's input mode and
        /// the raw-input flag. It then sends a setAdapterMode plugin event and finally rebuilds the
        /// player controllers, after all the settings are stored.
        /// </summary>
        public void OnRxMapUpdate()
        {
            try
            {
                ApplicationManager appMan = ApplicationManager.instance;
                WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;

                DatabaseManager db = DatabaseManager.instance;
                TransmitterProfile profile = currentProfile;
                db.SetSetting("txmake", profile.preset);
                db.SetSetting("adapter_mode", profile.adapterMode);
                db.SetSetting("selectedJoystick", profile.deviceName);
                db.SetSetting("selectedJoystickIdx", profile.deviceIndex.ToString());
                db.SetSettingAsInt("cyclicDeadband", profile.cyclicDeadband);
                db.SetSettingAsInt("gyroDeadband", profile.gyroDeadband);
                appMan.inputMode = profile.adapterMode;
                // Raw input is both persisted and applied to the input manager at once, so the
                // stored setting and the live mode agree.
                bool txRawInput = profile.rawInput;
                db.SetSettingAsBool("rawinput", txRawInput);
                weldetroInputManager.SetRawInput(txRawInput);

                // The event name is setAdapterMode and arg1 carries setTxData.
                PluginEvent playerEvent = new PluginEvent();
                playerEvent.arg1 = "setTxData";
                appMan.SendPluginEvent("setAdapterMode", playerEvent);

                weldetroInputManager.SetupPlayerControllers();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        public void SetupFromProfile()
        {
        }
        /// <summary>
        /// Only replaces the in-memory profiles. It does not select a profile or touch the
        /// database, and the result can be null if loading fails.
        /// </summary>
        public void LoadAll()
        {
            try
            {
                this.transmitterProfiles = LoadTxProfiles();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Reads TransmitterProfiles.accutx and returns its profiles when the file parses and has
        /// at least one profile. Each profile gets makeValid and a new guid when it has none; these
        /// changes are kept only in memory until the next save. In every other case it returns a
        /// single default profile named "Default".
        /// </summary>
        public TransmitterProfiles LoadTxProfiles()
        {
            string profilesFileContents = "";
            try
            {
                try
                {
                    ApplicationManager appman = ApplicationManager.instance;
                    // SaveTxProfiles builds the same file name and folder rule, and both must
                    // match for a save to be read back.
                    string profileFilename = "TransmitterProfiles.accutx";
                    string mydocuments = appman.pathData.mydocumentsPath;

                    if (string.IsNullOrEmpty(mydocuments))
                    {
                        // Fallback folder relative to the working directory, used when the app
                        // reports no documents path.
                        mydocuments = "../Docs/";
                    }
                    string path = mydocuments + "/" + profileFilename;
                    if (File.Exists(path))
                    {
                        profilesFileContents = File.ReadAllText(path);
                        if (!string.IsNullOrEmpty(profilesFileContents))
                        {
                            TransmitterProfiles txProfiles = null;
                            try
                            {
                                txProfiles = JsonUtility.FromJson<TransmitterProfiles>(profilesFileContents);
                            }
                            catch(Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                            if (txProfiles == null)
                            {
                                txProfiles = JsonUtility.FromJson<TransmitterProfiles>(profilesFileContents);
                            }

                            foreach (var tx in txProfiles.Profiles)
                            {
                                tx.makeValid();
                                if (string.IsNullOrEmpty(tx.guid))
                                {
                                    System.Guid uuid = System.Guid.NewGuid();
                                    tx.guid = uuid.ToString();
                                }
                            }
                            // A file holding an empty profile list falls through to the default
                            // data below.
                            if (txProfiles != null && txProfiles.Profiles.Count > 0)
                            {
                                return txProfiles;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Cannot log transmitter file.");
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                // Reached when the file is missing, empty, unparsable or has no profiles.
                Debug.LogError("Creating default transmitter data.");
                var data = CreateDefaultData();
                if (data != null && data.Profiles.Count > 0)
                {
                    data.Profiles[0].name = "Default";
                }
                return data;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }
        /// <summary>
        /// Wraps one default profile in a new collection; returns null if building it throws.
        /// </summary>
        TransmitterProfiles CreateDefaultData()
        {
            try
            {
                TransmitterProfiles txProfiles = new TransmitterProfiles();
                var profile = CreateDefaultProfile();
                txProfiles.Profiles.Add(profile);

                return txProfiles;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }

		/// <summary>
		/// Reads the device settings back from the database into the current profile and writes all
		/// profiles to the file. Missing settings fall back to -1 for the joystick index and 15 for
		/// both deadbands.
		/// </summary>
		public void SaveDeviceSettings()
		{
            try
            {
                ApplicationManager appman = ApplicationManager.instance;
                
                DatabaseManager db = DatabaseManager.instance;
                TransmitterProfile profile = currentProfile;
                    
                profile.preset = db.GetSetting("txmake", string.Empty);
                profile.adapterMode = db.GetSetting("adapter_mode", string.Empty);
                profile.deviceName = db.GetSetting("selectedJoystick", string.Empty);
                profile.deviceIndex = db.GetSettingAsInt("selectedJoystickIdx", -1);

                profile.cyclicDeadband = db.GetSettingAsInt("cyclicDeadband", 15);
                profile.gyroDeadband = db.GetSettingAsInt("gyroDeadband", 15);
     
                SaveAll();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Builds a profile from the stored settings and from every row of the live rx_map table,
        /// which WriteToDatabase keeps in step with the loaded profile. SaveCurrentProfile uses it
        /// to capture edits made through the database.
        /// </summary>
        public TransmitterProfile CreateCurrentProfile()
        {
            try
            {
                ApplicationManager appman = ApplicationManager.instance;
                DatabaseManager db = DatabaseManager.instance;

                TransmitterProfile profile = new TransmitterProfile();
                profile.name = "My Transmitter";
                profile.preset = db.GetSetting("txmake", string.Empty);
                profile.adapterMode = db.GetSetting("adapter_mode", string.Empty);
                profile.deviceName = db.GetSetting("selectedJoystick", string.Empty);
                profile.deviceIndex = db.GetSettingAsInt("selectedJoystickIdx", -1);
                profile.rawInput = db.GetSettingAsBool("rawinput", false);
                profile.cyclicDeadband = db.GetSettingAsInt("cyclicDeadband", 15);
                profile.gyroDeadband = db.GetSettingAsInt("gyroDeadband", 15);

                string sql = "select * from rx_map";
                query dataQuery = db.ExecuteQuery(sql);
                foreach (rows row in dataQuery.rows)
                {
                    TransmitterChannel ch = new TransmitterChannel();
                    // Each rx_map row becomes one channel; the cmap column goes to Map, and the
                    // numeric and bool columns are parsed by the Util helpers.
                    ch.id = Util.GetFieldValueAsInt(row, "id");
                    ch.channel = Util.GetFieldValueAsInt(row, "channel");
                    ch.value = Util.GetFieldValue(row, "value");
                    ch.type = Util.GetFieldValue(row, "type");
                    ch.Map = Util.GetFieldValue(row, "cmap");
                    ch.reverse = Util.GetFieldValueAsBool(row, "reverse");
                    ch.Emulation = Util.GetFieldValue(row, "emulation");
                    ch.offset = Util.GetFieldValueAsFloat(row, "offset");
                    ch.multiplier = Util.GetFieldValueAsFloat(row, "multiplier");
                    ch.low_multiplier = Util.GetFieldValueAsFloat(row, "low_multiplier");
                    ch.high_multiplier = Util.GetFieldValueAsFloat(row, "high_multiplier");
                    profile.functions.Add(ch);
                }

                return profile;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }
 /// <summary>
 /// Like CreateCurrentProfile, but the channels come from the reference table refdb.rx_map,
 /// filtered by the stored txmake preset. The raw-input and deadband settings are reset to false
 /// and 15 both in the profile and in the database.
 /// </summary>
 public TransmitterProfile CreateDefaultProfile()
        {
            try
            {
                ApplicationManager appman = ApplicationManager.instance;
                DatabaseManager db = DatabaseManager.instance;

                TransmitterProfile profile = new TransmitterProfile();
                profile.name = "My Transmitter";
                profile.preset = db.GetSetting("txmake", string.Empty);
                profile.adapterMode = db.GetSetting("adapter_mode", string.Empty);
                profile.deviceName = db.GetSetting("selectedJoystick", string.Empty);
                profile.deviceIndex = db.GetSettingAsInt("selectedJoystickIdx", -1);
                profile.rawInput = false;
                profile.cyclicDeadband = 15;
                profile.gyroDeadband = 15;

                // Quotes in the preset are doubled so it stays inside the SQL literal; for
                // example, a preset Tx'A becomes emulation='Tx''A'.
                string sql = "select * from refdb.rx_map where emulation='" + EscapeSqlString(profile.preset) + "'";
                query dataQuery = appman.ExecuteQuery(sql);
                foreach (rows row in dataQuery.rows)
                {
                    TransmitterChannel ch = new TransmitterChannel();
                    ch.id = Util.GetFieldValueAsInt(row, "id");
                    ch.channel = Util.GetFieldValueAsInt(row, "channel");
                    ch.value = Util.GetFieldValue(row, "value");
                    ch.type = Util.GetFieldValue(row, "type");
                    ch.Map = Util.GetFieldValue(row, "cmap");
                    ch.reverse = Util.GetFieldValueAsBool(row, "reverse");
                    ch.Emulation = Util.GetFieldValue(row, "emulation");
                    ch.offset = Util.GetFieldValueAsFloat(row, "offset");
                    ch.multiplier = Util.GetFieldValueAsFloat(row, "multiplier");
                    ch.low_multiplier = Util.GetFieldValueAsFloat(row, "low_multiplier");
                    ch.high_multiplier = Util.GetFieldValueAsFloat(row, "high_multiplier");
                    profile.functions.Add(ch);
                }
                // These database writes happen on every default build, including every
                // currentProfile read that finds no usable profile.
                db.SetSettingAsBool("rawinput", false);
                db.SetSettingAsInt("cyclicDeadband", 15.0f);
                db.SetSettingAsInt("gyroDeadband", 15.0f);
                

                return profile;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Doubles each single quote for use inside a quoted SQL literal, so a'b becomes a''b; null
        /// stays null, which the string concatenations insert as empty text.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reloads the file and loads the selected profile without forcing, so rx_map is rewritten
        /// only when the stored guid differs. Unlike SelectProfile it does not rerun ReadDatabase,
        /// only the input manager's function update.
        /// </summary>
        public void LoadCurrentProfile()
        {
            try
            {
				Transmitter tx = Transmitter.instance;
                transmitterProfiles = LoadTxProfiles();
                TransmitterProfiles txProfiles = transmitterProfiles;
                
                if(txProfiles != null)
                {
                    // An out-of-range selection skips the profile load but still updates the input
                    // functions.
                    if (txProfiles.SelectedProfile >= 0 && txProfiles.SelectedProfile < txProfiles.Profiles.Count)
                    {
                        TransmitterProfile profile = txProfiles.Profiles[txProfiles.SelectedProfile];
                        tx.LoadTxProfile(profile, false);
                    }
                }
                
                WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;
                if(weldetroInputManager)
                {
                    weldetroInputManager.UpdateFunctions();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Position in this list is the channel index: Throttle 0, Aileron 1, Elevator 2, Rudder 3,
        /// up to ThrottleHold 10.
        /// </summary>
        public static List<string> spektrumChannelNames = new List<string>()
        {
            "Throttle","Aileron","Elevator","Rudder","Gyro","Collective Pitch","Aux2","Aux3","Normal","IdleUp","ThrottleHold"
        };

		/// <summary>
		/// Plane names share the heli positions except at 4 and 5, where Gear and Flaps take the
		/// places of Gyro and Collective Pitch.
		/// </summary>
		public static List<string> spektrumChannelPlaneNames = new List<string>()
		{
			"Throttle","Aileron","Elevator","Rudder","Gear","Flaps","Aux2","Aux3","Normal","IdleUp","ThrottleHold"
		};
        /// <summary>
        /// Writes an empty collection to the file but leaves the in-memory profiles alone; the next
        /// LoadTxProfiles then finds no profiles and builds the default.
        /// </summary>
        public void DeleteAll()
        {
            SaveTxProfiles(new TransmitterProfiles());
        }
        public void SaveAll()
        {
            SaveTxProfiles(transmitterProfiles);
        }
        /// <summary>
        /// Called before the transmitter is destroyed. Its database and profile writes are made at
        /// once, so nothing is waiting to be written.
        /// </summary>
        public void FlushQueue()
        {
        }
		/// <summary>
		/// Replaces the selected profile with one rebuilt from the database, keeping the old name.
		/// When the index is out of range nothing is replaced, but the file is still rewritten.
		/// </summary>
		public void SaveCurrentProfile()
		{
            try
            {
                if(transmitterProfiles == null)
                {
                    transmitterProfiles = LoadTxProfiles();
                }
                TransmitterProfiles txProfiles = transmitterProfiles;
                TransmitterProfile currentProfile = CreateCurrentProfile();
                if (txProfiles.SelectedProfile >= 0 && txProfiles.SelectedProfile < txProfiles.Profiles.Count)
                {
                    TransmitterProfile profile = txProfiles.Profiles[txProfiles.SelectedProfile];
                    currentProfile.name = profile.name;
                    txProfiles.Profiles[txProfiles.SelectedProfile] = currentProfile;
                    TransmitterProfile txProfile = txProfiles.Profiles[txProfiles.SelectedProfile];
                }
                SaveTxProfiles(txProfiles);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Gives every profile makeValid and a guid, then overwrites the file with indented JSON
        /// using the same folder rule as LoadTxProfiles.
        /// </summary>
        public void SaveTxProfiles(TransmitterProfiles txProfiles)
        {
            try
            {
                foreach (TransmitterProfile tx in txProfiles.Profiles)
                {
                    tx.makeValid();
                    if (string.IsNullOrEmpty(tx.guid))
                    {
                        System.Guid uuid = System.Guid.NewGuid();
                        tx.guid = uuid.ToString();
                    }
                }
                ApplicationManager appman = ApplicationManager.instance;
                string jsonData = JsonUtility.ToJson(txProfiles, true);
                string profileFilename = "TransmitterProfiles.accutx";
                string mydocuments = appman.pathData.mydocumentsPath;

                if (string.IsNullOrEmpty(mydocuments))
                {
                    mydocuments = "../Docs/";
                }
                string path = mydocuments + "/" + profileFilename;
                File.WriteAllText(path, jsonData);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        public void WriteDatabase()
        {
        }
        public void WriteDatabaseAsync()
        {
        }
        /// <summary>
        /// Loads profiles from the file if none are in memory, then rebuilds the function list from
        /// the children of m_TransmitterFunctionsObject. It calls Setup on each function and then
        /// raises transmitterRead.
        /// </summary>
        public void ReadDatabase()
        {
            try
            {
                ApplicationManager appMan = ApplicationManager.instance;

                TransmitterProfiles txProfiles = this.transmitterProfiles;
                if (txProfiles == null || txProfiles.Profiles.Count == 0)
                {
                    LoadAll();
                }
                TransmitterProfile currentProfile = this.currentProfile;

                // Cleared first so a repeated call, for example after each scene load, does not
                // leave duplicates or destroyed components.
                m_ChannelAssignItems.Clear();

                List<GameObject> allChildren = Util.GetAllChildren(m_TransmitterFunctionsObject);

                foreach(GameObject go in allChildren)
                {
                    TransmitterFunction func = go.GetComponent<TransmitterFunction>();
                    if(func)
                    {
                        m_ChannelAssignItems.Add(func);
                    }
                }
                foreach (TransmitterFunction function in m_ChannelAssignItems)
                {
                    function.Setup();
                }

                // Null when nothing is subscribed, and invoking a null event would throw.
                if (transmitterRead != null)
                {
                    transmitterRead();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Odin Inspector draws this as an editor button that runs ReadDatabase by hand.
        /// </summary>
        [Button(ButtonSizes.Medium)]
        void OnReadDatabase()
        {
            ReadDatabase();
        }

        /// <summary>
        /// Editor button that rebuilds the function objects: it destroys the existing children,
        /// then instantiates the prefab once for each of the 16 names and sets each one's function
        /// and reference to that name.
        /// </summary>
        [Button(ButtonSizes.Medium)]
        void SetupFunctions()
        {
            List<string> functionNames = new List<string>();
            functionNames.Add("RPM1");
            functionNames.Add("RPM2");
            functionNames.Add("RPM3");
            functionNames.Add("Normal");
            functionNames.Add("IdleUp");
            functionNames.Add("ThrottleHold");
            functionNames.Add("GroundLight");
            functionNames.Add("BailOut");
            functionNames.Add("Gear");
            functionNames.Add("Flaps");
            functionNames.Add("DualRates");
            functionNames.Add("Weapons");
            functionNames.Add("Acro");
            functionNames.Add("Horizon");
            functionNames.Add("Angle");
            functionNames.Add("Arm");

            List<string> displayNames = new List<string>();
            displayNames.Add("RPM 1");
            displayNames.Add("RPM 2");
            displayNames.Add("RPM 3");
            displayNames.Add("Normal");
            displayNames.Add("Idle Up");
            displayNames.Add("Throttle Hold");
            displayNames.Add("Ground Light");
            displayNames.Add("Bail Out");
            displayNames.Add("Gear");
            displayNames.Add("Flaps");
            displayNames.Add("Dual Rates");
            displayNames.Add("Weapons");
            displayNames.Add("Acro");
            displayNames.Add("Horizon");
            displayNames.Add("Angle");
            displayNames.Add("Arm");


            int functionIndex = 0;
            // Destroying first keeps a rebuild from stacking a second set of function objects
            // under the parent.
            Util.DestroyAllChildren(m_TransmitterFunctionsObject);
            for (int i = 0;i < functionNames.Count; i++)
            {
                var functionTx = GameObject.Instantiate(m_TransmitterFunctionPrefab);
                TransmitterFunction txf = functionTx.GetComponent<TransmitterFunction>();
                if(txf)
                {
                    txf.function = functionNames[functionIndex];
                    txf.reference = functionNames[functionIndex];
                }
                // Passing false keeps the prefab's local layout under the parent instead of
                // keeping its world position.
                functionTx.transform.SetParent(m_TransmitterFunctionsObject.transform, false);
                functionIndex++;
            }
        }

        /// <summary>
        /// Replaces the rx_map table with the profile's channels: it drops and recreates the table,
        /// then inserts one row per channel in a single batch. After that it stores the device
        /// settings and the profile guid that LoadTxProfile compares against.
        /// </summary>
        void WriteToDatabase(TransmitterProfile profile, bool bAsync = true)
        {
            try
            {
                ApplicationManager appMan = ApplicationManager.instance;
                DatabaseManager db = DatabaseManager.instance;

                string sql = "DROP TABLE `rx_map`;";
                appMan.ExecuteQuery(sql);

                // The reverse flag is kept as the text true or false, and it is written that way
                // in the inserts below.
                string r1 = "CREATE TABLE 'rx_map' ('id' INTEGER PRIMARY KEY NOT NULL , 'channel' INTEGER DEFAULT (null) ,'value' TEXT, 'type' TEXT, 'cmap' INTEGER, 'reverse' TEXT, 'emulation' TEXT, 'offset' FLOAT DEFAULT 0.0, 'multiplier' FLOAT DEFAULT 1.0, 'low_multiplier' FLOAT DEFAULT 1, 'high_multiplier' FLOAT DEFAULT 1)";
                appMan.ExecuteQuery(r1);
                string sqlBatch = string.Empty;
                foreach (TransmitterChannel channel in profile.functions)
                {
                    string bReverse = channel.reverse == false ? "false" : "true";
                    // Invariant culture keeps decimals as 0.5 rather than 0,5 under locales that
                    // use a comma, so SQL reads them as numbers.
                    var sql1 = "INSERT INTO `rx_map`(`id`,`channel`,`value`,`type`,`cmap`,`reverse`,`emulation`,`offset`,`multiplier`,`low_multiplier`,`high_multiplier` ) VALUES('" + channel.id + "', '" + channel.channel + "', '" + EscapeSqlString(channel.value) + "', '" + EscapeSqlString(channel.type) + "', '" + EscapeSqlString(channel.Map) + "', '" + bReverse + "', '" + EscapeSqlString(channel.Emulation) + "' , '" + channel.offset.ToString(CultureInfo.InvariantCulture) + "' , '" + channel.multiplier.ToString(CultureInfo.InvariantCulture) + "' , '" + channel.low_multiplier.ToString(CultureInfo.InvariantCulture) + "' , '" + channel.high_multiplier.ToString(CultureInfo.InvariantCulture) + "');";
                    sqlBatch += sql1;
                }


                db.ExecuteQueryDML(sqlBatch);
                db.SetSetting("txmake", profile.preset);
                db.SetSetting("adapter_mode", profile.adapterMode);
                db.SetSetting("selectedJoystick", profile.deviceName);
                // Storing the guid lets a later unforced LoadTxProfile for the same profile skip
                // this rewrite.
                db.SetSetting("selectedTxProfile", profile.guid);
                db.SetSettingAsInt("cyclicDeadband", profile.cyclicDeadband);
                db.SetSettingAsInt("gyroDeadband", profile.gyroDeadband);
                db.SetSettingAsBool("rawinput", profile.rawInput);

            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Ignores profiles with no channels, including the OnRxMapUpdate step. Otherwise it
        /// rewrites rx_map only when forced or when the stored guid differs, and it pushes the
        /// settings through OnRxMapUpdate in both cases.
        /// </summary>
        public void LoadTxProfile(TransmitterProfile profile, bool forceUpdate)
        {
            try
            {
                if(profile.functions.Count > 0)
                {
                    ApplicationManager appMan = ApplicationManager.instance;
                    DatabaseManager db = DatabaseManager.instance;
                    string selectedProfileGUID = db.GetSetting("selectedTxProfile", string.Empty);
                    if (selectedProfileGUID != profile.guid || forceUpdate == true)
                    {
                        profile.makeValid();
                        WriteToDatabase(profile, true);
                        OnRxMapUpdate();
                    }
                    else
                    {
                        OnRxMapUpdate();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Renames only when the id is in range, but saves the file in both cases.
        /// </summary>
        public void SetProfileName(int id, string name)
        {
            try
            {
                if (id >= 0 && id < m_TransmitterProfiles.Profiles.Count)
                {
                    TransmitterProfile profile = m_TransmitterProfiles.Profiles[id];
                    profile.name = name;
                }
                SaveTxProfiles(m_TransmitterProfiles);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Only appends to memory; the caller must save and select the profile if either is wanted.
        /// </summary>
        public void AddProfile(TransmitterProfile profile)
        {
            try
            {
                m_TransmitterProfiles.Profiles.Add(profile);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void DeleteProfile(int id)
        {
            try
            {
                // At least one profile is always kept. Selection goes back to 0, which is loaded,
                // so it stays in range after the removal. An out-of-range id throws and is logged.
                if (m_TransmitterProfiles != null && m_TransmitterProfiles.Profiles.Count > 1)
                {
                    TransmitterProfile profile = m_TransmitterProfiles.Profiles[id];
                    m_TransmitterProfiles.Profiles.Remove(profile);
                    SelectProfile(0, true);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Only moves the index; nothing is loaded until SelectProfile or LoadCurrentProfile runs.
        /// </summary>
        public void SelectFirstProfile()
        {
            try
            {
                m_TransmitterProfiles.SelectedProfile = 0;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Only moves the index; an empty list sets it to -1.
        /// </summary>
        public void SelectLastProfile()
        {
            try
            {
                m_TransmitterProfiles.SelectedProfile = m_TransmitterProfiles.Profiles.Count - 1;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Does nothing when the same index is chosen without force. Otherwise LoadTxProfile writes
        /// rx_map and the settings first, so ReadDatabase and the device setup run against the new
        /// profile.
        /// </summary>
        public void SelectProfile(int id, bool forceUpdate)
        {
            try
            {
                if (forceUpdate == true ||m_TransmitterProfiles.SelectedProfile != id)
                {
                    m_TransmitterProfiles.SelectedProfile = id;
                    LoadTxProfile(currentProfile, forceUpdate);
                    ReadDatabase();
                    WeldetroInputManager weldetroInputManager = WeldetroInputManager.instance;
                    weldetroInputManager.SetupSelectedDevice();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Every channel whose value matches gets both the raw JSON string and its parsed CMapData;
        /// a parse failure is logged and leaves later matches unchanged.
        /// </summary>
        void SetMapData(TransmitterProfile profile, string function, string mapData)
        {
            try
            {
                foreach (TransmitterChannel data in profile.functions)
                {
                    if (data.value == function)
                    {
                        data.Map = mapData;
                        data.mapData = JsonUtility.FromJson<CMapData>(mapData);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        /// <summary>
        /// Turns each Gyro channel's mapping into three range maps for RPM1, RPM2 and RPM3, then
        /// writes the database and the file. Map "3" parses as an int, so all three maps get axis
        /// 3. JSON with axis -1 and button 5 gives button 5, and the maps keep CMapData's own axis.
        /// Map "-1" parses to -1 and is skipped.
        /// </summary>
        public void UpdateProfile(TransmitterProfile profile)
        {
            try
            {
                foreach (TransmitterChannel data in profile.functions)
                {
                    if (data.value == "Gyro")
                    {

                        int lowerButton = -1;
                        string channelData = data.Map;
                        bool bIsButton = false;
                        if (!int.TryParse(channelData, out lowerButton))
                        {
                            lowerButton = -1;
                            try
                            {
                                var info = JsonUtility.FromJson<CMapData>(channelData);
                                if (info.axis != -1)
                                {
                                    lowerButton = info.axis;
                                }
                                else
                                {
                                    lowerButton = info.button;
                                    bIsButton = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                        }

                        if (lowerButton != -1)
                        {
                            CMapData min = new CMapData();
                            CMapData mid = new CMapData();
                            CMapData max = new CMapData();
                            // The three bands split the 0 to 1 input into low, middle and high
                            // positions with dead gaps between them: 0 to 0.2, 0.4 to 0.6 and 0.8
                            // to 1.0.
                            min.minRange = 0.0f;
                            min.maxRange = 0.2f;

                            mid.minRange = 0.4f;
                            mid.maxRange = 0.6f;

                            max.minRange = 0.8f;
                            max.maxRange = 1.0f;
                            if (!bIsButton)
                            {
                                min.axis = lowerButton;
                                mid.axis = lowerButton;
                                max.axis = lowerButton;
                            }
                            string minJson = JsonUtility.ToJson(min);
                            string midJson = JsonUtility.ToJson(mid);
                            string maxJson = JsonUtility.ToJson(max);
                            SetMapData(profile, "RPM1", minJson);
                            SetMapData(profile, "RPM2", midJson);
                            SetMapData(profile, "RPM3", maxJson);
                            WriteToDatabase(profile, false);
                            // The value -1 makes a later call skip this channel, because it parses
                            // as an int equal to -1.
                            data.Map = "-1";
                            SaveAll();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        public void SetupFunctionFromExistingSettings()
		{
        }
        /// <summary>
        /// Rebuilds the function list on every scene load, through the subscription made in Awake.
        /// </summary>
        void LevelWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                ReadDatabase();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Gives the position of the name in the plane list for planes and in the heli list for
        /// every other type; an unknown name gives -1. For example, Gear is -1 for a heli and 4 for
        /// a plane.
        /// </summary>
        public int GetSpektrumChannel(string function, Model.ModelType type)
        {
            int channel = 0;
            string modelType = GetModelTypeAsString(type);
            if(modelType == "heli")
            {
                channel = spektrumChannelNames.IndexOf(function);
            }
            else if(modelType == "plane")
            {
                channel = spektrumChannelPlaneNames.IndexOf(function);
            }
            else
            {
                channel = spektrumChannelNames.IndexOf(function);
            }
            return channel;
        }

        public bool GetButtonValue(string name)
        {
            return false;
        }

        /// <summary>
        /// Matches by substring in this order: Throttle gives input 0, Pitch 2, Roll 1 and Yaw 3.
        /// For example, "Collective Pitch" reads index 2, and a name containing both Throttle and
        /// Pitch reads index 0. No match, or a failure such as a null name, gives 0.
        /// </summary>
        public float GetChannelValue(string name)
        {
            try
            {
                ApplicationManager appMan = ApplicationManager.instance;

                if (name.Contains("Throttle"))
                {
                    return appMan.weldetroState.playerInputState.functions[0];
                }
                else if (name.Contains("Pitch"))
                {
                    return appMan.weldetroState.playerInputState.functions[2];
                }
                else if (name.Contains("Roll"))
                {
                    return appMan.weldetroState.playerInputState.functions[1];
                }
                else if (name.Contains("Yaw"))
                {
                    return appMan.weldetroState.playerInputState.functions[3];
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            return 0.0f;
        }

        /// <summary>
        /// Maps each listed model type to its short name; any other value, and any failure, gives
        /// "heli".
        /// </summary>
        public string GetModelTypeAsString(Model.ModelType type)
        {
            try
            {
                string modelTypeString = "heli";
                switch (type)
                {
                    case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                        modelTypeString = "heli";
                        break;
                    case Model.ModelType.E_MODEL_TYPE_PLANE:
                        modelTypeString = "plane";
                        break;
                    case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                        modelTypeString = "drone";
                        break;
                    case Model.ModelType.E_MODEL_TYPE_CAR:
                        modelTypeString = "car";
                        break;
                    case Model.ModelType.E_MODEL_TYPE_MISC:
                        modelTypeString = "misc";
                        break;
                    default:
                        break;
                }
                return modelTypeString;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return "heli";
        }       
    }

}
