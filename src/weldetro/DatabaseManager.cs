/*
 * Defines serializable transmitter settings and a scene-wide DatabaseManager: channels are grouped
 * into profiles, and profiles into a list with a selected entry. DatabaseManager turns reads and
 * writes of model attributes, simulator state, settings and resource lookups into SQL text.
 * Queries go to PluginManager through this class's own ExecuteQuery family, to
 * ApplicationManager.instance, or, outside play mode, to PluginManager.ExecuteQueryEditorRefDB;
 * results come back as JSON parsed into weldetro.json.query. Many writes are upserts: a select
 * whose row count chooses between an update and an insert. UpdateDatabaseLevel compares a level
 * stored in sim_states with a target and, when behind, writes default settings, backfills
 * virtual_tx and attribs rows, and records the new level last. Start subscribes to
 * ApplicationManager.modelReady so each ready model has its user and reference versions compared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRIBETRO;
using UnityEngine;
using weldetro.json;

namespace weldetro
{
    /// <summary>
    /// One channel's mapping settings; JsonUtility serializes the public fields, not the
    /// properties, so the fields are what gets stored and loaded.
    /// </summary>
    [System.Serializable]
    public class TransmitterChannel
    {
        /// <summary>
        /// Both start at -1; nothing in this class reads or changes them except CopySettings.
        /// </summary>
        public int    id = -1;
        public int    channel = -1;

        public string value   = string.Empty;
        public string type    = string.Empty;
        /// <summary>
        /// Holds either plain integer text for an axis or a JSON CMapData, and starts as "-1",
        /// which parses as an integer. Only the Map setter refreshes mapData from it, so assigning
        /// cmap directly leaves mapData as it was.
        /// </summary>
        public string cmap    = "-1";
        public bool   reverse = false;
        public string emulation  = string.Empty;
        public float  offset      = 0.0f;
        public float  multiplier  = 1.0f;
        public float  low_multiplier  = 1.0f;
        public float  high_multiplier = 1.0f;

        /// <summary>
        /// Derived from cmap by the Map setter; it starts as a fresh instance so the integer branch
        /// of that setter has an object whose axis it can set.
        /// </summary>
        public json.CMapData mapData = new json.CMapData();

        public TransmitterChannel() { }

        /// <summary>
        /// Resets each float field that FBMath.IsFinite rejects to 1.0f, offset included; values it
        /// accepts are left as they are.
        /// </summary>
        public void makeValid()
        {
            if (!FBMath.IsFinite(offset))
            {
                offset = 1.0f;
            }
            if (!FBMath.IsFinite(multiplier))
            {
                multiplier = 1.0f;
            }
            if (!FBMath.IsFinite(low_multiplier))
            {
                low_multiplier = 1.0f;
            }
            if (!FBMath.IsFinite(high_multiplier))
            {
                high_multiplier = 1.0f;
            }
        }
        /// <summary>
        /// The setter only assigns when the text differs and has no other side effect, so the
        /// property behaves like the plain field.
        /// </summary>
        public string Emulation
        {
            get
            {
                return emulation;
            }
            set
            {
                if (emulation != value)
                {
                    emulation = value;
                }
            }
        }
        /// <summary>
        /// The setter stores the raw text first, then rebuilds mapData: integer text such as "-1"
        /// or "3" only sets axis on the existing mapData and keeps its other fields, while any
        /// other text replaces mapData with a JSON deserialization. If deserialization throws, the
        /// exception is logged and cmap keeps the new text while mapData keeps its old content.
        /// </summary>
        public string Map
        {
            get
            {
                return cmap;
            }
            set
            {
                cmap = value;
                try
                {
                    int result = -1;
                    if (int.TryParse(cmap, out result) == false)
                    {
                        mapData = JsonUtility.FromJson<json.CMapData>(cmap);
                    }
                    else
                    {
                        mapData.axis = result;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        /// <summary>
        /// Assigns every field one by one and bypasses the Map setter, so mapData is taken from
        /// other as it is instead of being parsed again from cmap.
        /// </summary>
        public void CopySettings(TransmitterChannel other)
        {
            this.id = other.id;
            this.channel = other.channel;
            this.value = other.value;
            this.type = other.type;
            this.cmap = other.cmap;
            this.reverse = other.reverse;
            this.emulation = other.emulation;
            this.offset = other.offset;
            this.multiplier = other.multiplier;
            this.low_multiplier = other.low_multiplier;
            this.high_multiplier = other.high_multiplier;
            this.mapData = other.mapData;
        }
    }

    /// <summary>
    /// A named transmitter configuration: device identity, two deadbands, a raw-input flag and its
    /// list of channels.
    /// </summary>
    [System.Serializable]
    public class TransmitterProfile
    {
        public int id;
        public int deviceIndex;

        public string guid          = string.Empty;
        public string name          = "My Transmitter";
        public string preset        = string.Empty;
        public string adapterMode   = string.Empty;
        public string deviceName    = string.Empty;

        public int cyclicDeadband = 15;
        public int gyroDeadband = 15;

        public bool rawInput = true;

        public List<TransmitterChannel> functions = new List<TransmitterChannel>();

        public TransmitterProfile() {}

        /// <summary>
        /// Copies field by field; functions is a List and is assigned by reference, so afterwards
        /// both profiles hold the same list and adding or removing a channel through one shows in
        /// the other.
        /// </summary>
        public void CopySettings(TransmitterProfile other)
        {
            this.id = other.id;
            this.guid = other.guid;
            this.name = other.name;
            this.preset = other.preset;
            this.adapterMode = other.adapterMode;
            this.deviceName = other.deviceName;
            this.deviceIndex = other.deviceIndex;
            this.cyclicDeadband = other.cyclicDeadband;
            this.gyroDeadband = other.gyroDeadband;
            this.rawInput = other.rawInput;
            this.functions = other.functions;
        }

        /// <summary>
        /// Runs makeValid on each non-null channel. Any exception, including the one a null
        /// functions list raises in foreach, is logged and not rethrown, so channels after the
        /// failing point stay unvalidated.
        /// </summary>
        public void makeValid()
        {
            try
            {
                foreach (var func in functions)
                {
                    if (func != null)
                    {
                        func.makeValid();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Top-level container of profiles; the two properties only expose the serialized fields.
    /// </summary>
    [System.Serializable]
    public class TransmitterProfiles
    {
        public int selectedProfile;
        public List<TransmitterProfile> profiles = new List<TransmitterProfile>();

        public TransmitterProfiles() { }

        public int SelectedProfile
        {
            get { return selectedProfile; }
            set { selectedProfile = value; }
        }
        public List<TransmitterProfile> Profiles
        {
            get { return profiles; }
            set { profiles = value; }
        }
    }

/// <summary>
/// Scene-wide access point for database work. Every query is built as concatenated SQL text, with
/// user-supplied strings passed through EscapeSql where the code does so.
/// </summary>
public class DatabaseManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake and again by Start, so the most recently awakened instance wins; the getter
        /// searches the scene only while it is still null.
        /// </summary>
        static DatabaseManager _instance;
        /// <summary>
        /// Returns null when no DatabaseManager exists in the loaded scenes, so callers reached
        /// before Awake or without one in the scene get null.
        /// </summary>
        public static DatabaseManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DatabaseManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal: O'Neil becomes
        /// O''Neil. Null stays null, and concatenating null into the query yields empty text, so
        /// the literal becomes ''.
        /// </summary>
        static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Subscribes here and unsubscribes in OnDestroy, so OnModelReady is not left attached to
        /// the static event after this object is destroyed.
        /// </summary>
        void Start()
        {
            _instance = this;
            weldetro.ApplicationManager.modelReady += OnModelReady;
        }

        void OnDestroy()
        {
            weldetro.ApplicationManager.modelReady -= OnModelReady;
        }

        /// <summary>
        /// Fire-and-forget query tagged "NoResult". It does nothing when PluginManager.instance is
        /// missing, since the Unity object test is false, and logs any exception instead of
        /// throwing.
        /// </summary>
        public void ExecuteQueryAsync(string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    pluginManager.ExecuteQueryAsync("NoResult", query);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Same as the one-argument form, but the caller's tag is handed to PluginManager unchanged
        /// instead of "NoResult".
        /// </summary>
        public void ExecuteQueryAsync(string tag, string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    pluginManager.ExecuteQueryAsync(tag, query);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Synchronous query: the plugin returns an event whose arg2 carries the result as JSON,
        /// which is parsed into weldetro.json.query. When there is no plugin manager, arg2 is
        /// empty, or something throws, a freshly constructed query is returned instead of null; the
        /// methods below read rows from it directly.
        /// </summary>
        public weldetro.json.query ExecuteQuery(string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    var pluginEvent = pluginManager.ExecuteQuery("NoResult", query);

                    if (!string.IsNullOrEmpty(pluginEvent.arg2))
                        return JsonUtility.FromJson<weldetro.json.query>(pluginEvent.arg2);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            return new weldetro.json.query();
        }

        /// <summary>
        /// Same flow as ExecuteQuery but sent through the plugin's reference-database entry point,
        /// with the same fallback to a new empty query.
        /// </summary>
        public weldetro.json.query ExecuteQueryRefDB(string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    var pluginEvent = pluginManager.ExecuteQueryRefDB("NoResult", query);

                    if (!string.IsNullOrEmpty(pluginEvent.arg2))
                        return JsonUtility.FromJson<weldetro.json.query>(pluginEvent.arg2);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            return new weldetro.json.query();
        }

        /// <summary>
        /// Synchronous DML call; no result is parsed or returned, and failures are only logged.
        /// </summary>
        public void ExecuteQueryDML(string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    pluginManager.ExecuteQueryDML("NoResult", query);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Asynchronous DML with the fixed "NoResult" tag; returns before the statement has
        /// necessarily run.
        /// </summary>
        public void ExecuteQueryAsyncDML(string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    pluginManager.ExecuteQueryAsyncDML("NoResult", query);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Asynchronous DML with a caller-chosen tag passed straight to PluginManager.
        /// </summary>
        public void ExecuteQueryAsyncDML(string tag, string query)
        {
            try
            {
                var pluginManager = PluginManager.instance;
                if (pluginManager)
                {
                    pluginManager.ExecuteQueryAsyncDML(tag, query);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        #region REFDB UPDATES

        /// <summary>
        /// Upserts one virtual_tx row for a model and parameter. The value comes from a five-entry
        /// table chosen by substring: names containing "thr" use 100, 82, 73, 82, 100 and names
        /// containing "pit" use 0, 25, 50, 75, 100, indexed by pointIdx. For example
        /// "thrPointRpm12" with index 2 stores 73. A name matching neither leaves the list empty,
        /// so indexing it throws ArgumentOutOfRangeException.
        /// </summary>
        void UpdateVtxParams(int modelId, string paramName, int pointIdx)
        {
            var app = weldetro.ApplicationManager.instance;
            List<int> rpmOffsets = new List<int>();
            if (paramName.Contains("thr"))
            {
                rpmOffsets.Add(100);
                rpmOffsets.Add(82);
                rpmOffsets.Add(73);
                rpmOffsets.Add(82);
                rpmOffsets.Add(100);
            }
            else if (paramName.Contains("pit"))
            {
                rpmOffsets.Add(0);
                rpmOffsets.Add(25);
                rpmOffsets.Add(50);
                rpmOffsets.Add(75);
                rpmOffsets.Add(100);
            }

            // The select only decides between insert and update; the lookup key is the model_id
            // and param pair.
            var vtxQuery = "select * from virtual_tx where model_id = '" + modelId + "' and param = '" + paramName + "'";
            var vtxRes = app.ExecuteQuery(vtxQuery);
            if (vtxRes.rows.Count == 0)
            {
                int value = rpmOffsets[pointIdx];
                var vtxIns = "INSERT INTO `virtual_tx`(`id`,`model_id`,`param`,`value`) VALUES(NULL, '" + modelId + "', '" + paramName + "', '" + value + "');";
                app.ExecuteQuery(vtxIns);
            }
            else
            {
                int value = rpmOffsets[pointIdx];
                var vtxIns = "UPDATE `virtual_tx` SET `value`= '" + value + "' WHERE `model_id`= '" + modelId + "' AND `param`= '" + paramName + "'";
                app.ExecuteQuery(vtxIns);
            }
        }

        /// <summary>
        /// For every configured_models row with parent_id 217, writes six parameter families of
        /// five points each, 30 virtual_tx rows per model. A parameter name is the family prefix
        /// followed by the index, so "thrPointRpm1" with index 0 becomes "thrPointRpm10", and the
        /// same index picks the table value in UpdateVtxParams.
        /// </summary>
        void UpdateVtxData()
        {
            var app = weldetro.ApplicationManager.instance;
            var query = "select * from configured_models where parent_id = '217';";
            var result = app.ExecuteQuery(query);
            foreach (var row in result.rows)
            {
                int modelId = row.GetFieldValueAsInt("id");
                for (int index = 0; index < 5; ++index)
                {
                    var paramName = "thrPointRpm1" + index;
                    UpdateVtxParams(modelId, paramName, index);
                }
                for (int index = 0; index < 5; ++index)
                {
                    var paramName = "thrPointRpm2" + index;
                    UpdateVtxParams(modelId, paramName, index);
                }
                for (int index = 0; index < 5; ++index)
                {
                    var paramName = "thrPointRpm3" + index;
                    UpdateVtxParams(modelId, paramName, index);
                }
                for (int index = 0; index < 5; ++index)
                {
                    var paramName = "pitPointRpm1" + index;
                    UpdateVtxParams(modelId, paramName, index);
                }
                for (int index = 0; index < 5; ++index)
                {
                    var paramName = "pitPointRpm2" + index;
                    UpdateVtxParams(modelId, paramName, index);
                }
                for (int index = 0; index < 5; ++index)
                {
                    var paramName = "pitPointRpm3" + index;
                    UpdateVtxParams(modelId, paramName, index);
                }
            }
        }

        /// <summary>
        /// For every configured_models row with parent_id 217, finds its WBesc and WBgovernor
        /// components and gives each an escdata attrib when it has none. The stored JSON ESCData
        /// holds three speeds at 50%, 75% and 100% of the component's FlEqGovReqHeadRPM, or of 2000
        /// when that attrib is missing; with 2000 they are 1000, 1500 and 2000.
        /// </summary>
        void UpdateEscData()
        {
            var app = weldetro.ApplicationManager.instance;
            var query = "select * from configured_models where parent_id = '217';";
            var result = app.ExecuteQuery(query);
            foreach (var row in result.rows)
            {
                int modelId = row.GetFieldValueAsInt("id");
                string componentQuery = "";
                componentQuery += "SELECT cm.id, cm.config_type, cm.ref_model_row_id, cm.scenenode, cm.ref_component_id, a.title, a.value, cm.channel, a.model_id, ";
                // main_image is the image of the model being processed, repeated on every returned
                // row.
                componentQuery += "           (SELECT model_image FROM configured_models WHERE id = '" + modelId + "') as main_image, ";
                // model_type is the name of the model's grandparent, reached through two parent_id
                // hops.
                componentQuery += " (SELECT name FROM configured_models WHERE id = ";
                componentQuery += "                   (SELECT parent_id FROM configured_models WHERE id = ";
                componentQuery += "                           (SELECT parent_id FROM configured_models WHERE id = ";
                componentQuery += "                               '" + modelId + "'))) as model_type ";
                componentQuery += "FROM configured_models cm JOIN attribs a ON a.configured_model_id = cm.id ";

                // Components are the configured_models rows whose lft lies between the model's own
                // lft and rght, so the model row itself is included when it matches the other
                // filters.
                componentQuery += "WHERE (cm.lft BETWEEN (select lft from configured_models where id = ";
                componentQuery += "                  '" + modelId + "') AND ";
                componentQuery += "(select rght from configured_models where id = '" + modelId + "') ) ";

                componentQuery += "AND cm.ref_component_id NOT null AND cm.ref_component_id != '' ";

                // The join with attribs keeps only rows whose attrib title is one of the four
                // listed, is applied, and belongs to this model.
                componentQuery += "AND a.title IN ('Image','Label','class','FlEqPinionGearTeeth') AND a.model_id = '" + modelId + "'";
                componentQuery += "AND a.applied = 'true' ORDER BY cm.id ASC";
                var componentResult = app.ExecuteQuery(componentQuery);
                // The join yields one row per matching attrib, so the same component can appear
                // several times; the escdata check below is repeated for each of those rows.
                foreach (var componentRow in componentResult.rows)
                {
                    int componentId = componentRow.GetFieldValueAsInt("id");
                    string componentUuid = componentRow.GetFieldValue("ref_component_id");
                    string config_type = componentRow.GetFieldValue("config_type");
                    string model_id = componentRow.GetFieldValue("model_id");
                    string ref_model_row_id = componentRow.GetFieldValue("ref_model_row_id");
                    if (config_type == "WBesc" || config_type == "WBgovernor")
                    {
                        float head_rpm = 2000;
                        bool found = false;
                        // All attribs of the component are read to learn two things: whether an
                        // escdata row already exists and what head speed is set.
                        var attCheckQuery = "select * from attribs where configured_model_id = " + componentId;
                        var attCheckResult = app.ExecuteQuery(attCheckQuery);
                        foreach (var attCheckRow in attCheckResult.rows)
                        {
                            string title = attCheckRow.GetFieldValue("title");
                            string val = attCheckRow.GetFieldValue("value");
                            if (title == "escdata")
                            {
                                found = true;
                            }
                            if(title == "FlEqGovReqHeadRPM")
                            {
                                // Parsed with the invariant culture, so "1800.5" means 1800.5 in
                                // any locale. A non-numeric value throws, and the exception leaves
                                // this method and is caught in UpdateDatabaseLevel, skipping the
                                // rest of the migration including the level write.
                                head_rpm = float.Parse(val, CultureInfo.InvariantCulture);
                            }
                        }
                        if (!found)
                        {
                            ESCData data = new ESCData();
                            data.rpm1 = head_rpm * 0.5f;
                            data.rpm2 = head_rpm * 0.75f;
                            data.rpm3 = head_rpm * 1.00f;
                            var escDataJson = JsonUtility.ToJson(data);
                            var attInsert = "INSERT INTO `attribs`(`id`,`title`,`value`,`ref_component_id`,`model_id`,`configured_model_id`,`applied`) VALUES(NULL, 'escdata', '" + EscapeSql(escDataJson) + "', '" + EscapeSql(componentUuid) + "', '" + EscapeSql(model_id) + "', '" + componentId + "', 'true');";
                            app.ExecuteQuery(attInsert);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings stored data up to level 19. With no dblevel row the level counts as 16; with
        /// several rows the last one read wins. Any stored level below 19 runs every step below.
        /// The new level is written last, so if an earlier step throws, the level stays unchanged
        /// and the whole sequence runs again on the next call.
        /// </summary>
        public void UpdateDatabaseLevel()
        {
            try
            {
                var app = weldetro.ApplicationManager.instance;
                var expectedLevel = 19;
                int curLevel = 16;
                var query = "select * from sim_states where param='dblevel'";
                var result = app.ExecuteQuery(query);
                foreach (var row in result.rows)
                {
                    curLevel = row.GetFieldValueAsInt("value");
                }
                if (curLevel < expectedLevel)
                {
                    // Only on a first run is the blade slap frequency set to 100 and a
                    // setDefaultModel event sent with the two fixed arguments; the steps after
                    // this block run whatever the setting is.
                    var firstRun = app.GetSettingAsBool("firstrun", false);
                    if (firstRun)
                    {
                        int bladeSlapFreq = 100;
                        app.SetSetting("bladeslapfrequency", bladeSlapFreq.ToString());
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = "3912";
                        pluginEvent.arg2 = "LOGO 700";
                        app.SendPluginEvent("setDefaultModel", pluginEvent);
                    }
                    float airPressureMultiplier = 1.0f;
                    // ToString uses the current culture, but 1.0f, 0.0f and 40.0f are whole
                    // numbers and become "1", "0" and "40" without any decimal separator.
                    app.SetSetting("airPressureMultiplier", airPressureMultiplier.ToString());
                    float airPressureOffset = 0.0f;
                    app.SetSetting("airPressureOffset", airPressureOffset.ToString());
                    float temperatureOffset = 40.0f;
                    app.SetSetting("temperatureOffset", temperatureOffset.ToString());

                    // Both backfills run before the level is recorded, so a failure inside them is
                    // retried on the next call.
                    UpdateVtxData();
                    UpdateEscData();

                    // Whether the earlier select returned rows decides between update and insert,
                    // so no second dblevel row is added when one already exists.
                    var query2 = result.rows.Count > 0
                        ? "update `sim_states` set `value` = '" + expectedLevel + "' where `param` = 'dblevel'"
                        : "INSERT INTO sim_states(param, value) VALUES('dblevel', '" + expectedLevel + "');";
                    app.ExecuteQuery(query2);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        #endregion

        /// <summary>
        /// The Odin button lets this be run from the inspector. For each entry name in
        /// app.modelsSetupData it loads data/Model/&lt;name&gt; from Resources, looks up
        /// refdb.configured_models by referenceId, and sets isEnabled from crud: 0 gives false and
        /// any other value, such as 2, gives true. Assets that fail to load or have no matching row
        /// keep their current flag.
        /// </summary>
        [Sirenix.OdinInspector.Button(Sirenix.OdinInspector.ButtonSizes.Medium)]
        public void SetupEnabledModels()
        {
            var app = weldetro.ApplicationManager.instance;
            if (app)
            {
                var tbl = app.modelsSetupData;
                foreach (var entry in tbl)
                {
                    var setupData = Resources.Load<weldetro.ModelSetupData>("data/Model/" + entry);
                    if (setupData)
                    {
                        var query = "select * from refdb.configured_models where id = '" + setupData.referenceId + "';";
                        var result = app.ExecuteQuery(query);
                        foreach (var row in result.rows)
                        {
                            var crud = row.GetFieldValueAsInt("crud");
                            setupData.isEnabled = (crud == 0) ? false : true;
                        }
                    }
                }
            }
            else
            {
                var tbl = app.modelsSetupData;
                foreach (var entry in tbl)
                {
                    var setupData = Resources.Load<weldetro.ModelSetupData>("data/Model/" + entry);
                    if (setupData)
                    {
                        var query = "select * from refdb.configured_models where id = '" + setupData.referenceId + "';";
                        var result = app.ExecuteQuery(query);
                        foreach (var row in result.rows)
                        {
                            var crud = row.GetFieldValueAsInt("crud");
                            setupData.isEnabled = (crud == 0) ? false : true;
                        }
                    }
                }
            }
        }

        #region ATTRIBUTE FUNCTIONS

        /// <summary>
        /// A missing attribute gives an empty string, which int.Parse rejects with a
        /// FormatException; that exception is logged and defaultValue returned, so absent and
        /// malformed values both log.
        /// </summary>
        public int GetModelSettingAsInt(int modelId, string name, int defaultValue = 0)
        {
            try
            {
                string value = GetModelSetting(modelId, name);
                return int.Parse(value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }

        /// <summary>
        /// Parsed with the invariant culture, so "2.5" reads as 2.5 in any locale; empty or
        /// malformed text logs and returns defaultValue.
        /// </summary>
        public float GetModelSettingAsFloat(int modelId, string name, float defaultValue = 0.0f)
        {
            try
            {
                string value = GetModelSetting(modelId, name);
                return float.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the value of the first attribs row matching the title and configured_model_id,
        /// or an empty string when none match. The query goes through this class's ExecuteQuery, so
        /// a failed query also yields an empty string.
        /// </summary>
        public string GetModelSetting(int modelId, string name)
        {
            var query = "select * from attribs where title = '" + EscapeSql(name) + "' and configured_model_id = '" + modelId +
                        "'";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                return row.GetFieldValue("value");
            }
            return string.Empty;
        }

        /// <summary>
        /// Upserts an attribute for the model in app.modelConfigId. A new row uses that id for both
        /// model_id and configured_model_id, '0' for ref_component_id and 'true' for applied.
        /// </summary>
        public static void SetModelAttribute(string name, string value)
        {
            var app = weldetro.ApplicationManager.instance;
            var existsQuery = "SELECT * FROM attribs WHERE configured_model_id = '" + app.modelConfigId +
                              "' AND title = '" + EscapeSql(name) + "'";
            if (app.ExecuteQuery(existsQuery).rows.Count > 0)
            {
                var update = "UPDATE attribs SET value = '" + EscapeSql(value) + "' WHERE configured_model_id = '" +
                             app.modelConfigId + "' and title = '" + EscapeSql(name) + "'";
                app.ExecuteQuery(update);
            }
            else
            {
                var insert =
                    "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES ('" +
                    EscapeSql(name) + "', '" + EscapeSql(value) + "', '" + 0 + "', '" + app.modelConfigId + "', '" + app.modelConfigId + "', 'true')";
                app.ExecuteQuery(insert);
            }
        }

        /// <summary>
        /// Upsert keyed on configured_model_id, run through PluginManager.ExecuteQueryEditorRefDB
        /// directly; unlike the wrapper at the end of this class, exceptions are not caught here
        /// and reach the caller.
        /// </summary>
        public static void SetModelAttributeRefDB(int modelId, string name, string value)
        {
            var app = weldetro.ApplicationManager.instance;
            var existsQuery = "SELECT * FROM attribs WHERE configured_model_id = '" + modelId +
                              "' AND title = '" + EscapeSql(name) + "'";
            if (weldetro.PluginManager.ExecuteQueryEditorRefDB(existsQuery).rows.Count > 0)
            {
                var update = "UPDATE attribs SET value = '" + EscapeSql(value) + "' WHERE configured_model_id = '" +
                             modelId + "' and title = '" + EscapeSql(name) + "'";
                weldetro.PluginManager.ExecuteQueryEditorRefDB(update);
            }
            else
            {
                var insert =
                    "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES ('" +
                    EscapeSql(name) + "', '" + EscapeSql(value) + "', '" + 0 + "', '" + modelId + "', '" + modelId + "', 'true')";
                weldetro.PluginManager.ExecuteQueryEditorRefDB(insert);
            }
        }

        /// <summary>
        /// The existence check and the update match on model_id, not configured_model_id, so the
        /// update changes every row with that model_id and title whatever its config id; configId
        /// is used only when a new row is inserted.
        /// </summary>
        public static void SetModelAttributeRefDB(int modelId, int configId, string name, string value)
        {
            var app = weldetro.ApplicationManager.instance;
            var existsQuery = "SELECT * FROM attribs WHERE model_id = '" + modelId +
                              "' AND title = '" + EscapeSql(name) + "'";
            if (weldetro.PluginManager.ExecuteQueryEditorRefDB(existsQuery).rows.Count > 0)
            {
                var update = "UPDATE attribs SET value = '" + EscapeSql(value) + "' WHERE model_id = '" +
                             modelId + "' and title = '" + EscapeSql(name) + "'";
                weldetro.PluginManager.ExecuteQueryEditorRefDB(update);
            }
            else
            {
                var insert =
                    "INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES ('" +
                    EscapeSql(name) + "', '" + EscapeSql(value) + "', '" + 0 + "', '" + modelId + "', '" + configId + "', 'true')";
                weldetro.PluginManager.ExecuteQueryEditorRefDB(insert);
            }
        }

        /// <summary>
        /// Returns the first non-empty value among the current model's rows with this title; rows
        /// holding an empty value are skipped, and an empty string is returned when none is left.
        /// </summary>
        public static string GetModelAttribute(string name)
        {
            var app = weldetro.ApplicationManager.instance;
            var query = "SELECT * FROM attribs WHERE configured_model_id = '" + app.modelConfigId +
                        "' AND title = '" + EscapeSql(name) + "'";
            var result = app.ExecuteQuery(query);
            foreach (var row in result.rows)
            {
                var fieldName = row.GetFieldValue("title");
                var fieldValue = row.GetFieldValue("value");
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    return fieldValue;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The same refdb.attribs text, keyed on configured_model_id, goes through
        /// ApplicationManager in play mode and through the editor reference entry point otherwise;
        /// the first non-empty value wins.
        /// </summary>
        public static string GetModelAttributeRefDB(int modelId, string name)
        {
            var app = weldetro.ApplicationManager.instance;
            var query = "SELECT * FROM refdb.attribs WHERE configured_model_id = '" + modelId +
                        "' AND title = '" + EscapeSql(name) + "'";
            weldetro.json.query res = null;
            if (Application.isPlaying)
            {
                res = app.ExecuteQuery(query);
            }
            else
            {
                res = PluginManager.ExecuteQueryEditorRefDB(query);
            }
            foreach (var row in res.rows)
            {
                var fieldName = row.GetFieldValue("title");
                var fieldValue = row.GetFieldValue("value");
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    return fieldValue;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the raw result keyed on model_id. Play mode names refdb.attribs through
        /// ApplicationManager, while edit mode names plain attribs on the editor reference
        /// connection; GetQueryValue can pull a value out of it.
        /// </summary>
        public static weldetro.json.query GetModelAttributeRefDBAsQuery(int modelId, string name)
        {
            var app = weldetro.ApplicationManager.instance;
            query res = null;
            if (Application.isPlaying)
            {
                var query = "SELECT * FROM refdb.attribs WHERE model_id = '" + modelId +
                        "' AND title = '" + EscapeSql(name) + "'";
                res = app.ExecuteQuery(query);
            }
            else
            {
                var query = "SELECT * FROM attribs WHERE model_id = '" + modelId +
                    "' AND title = '" + EscapeSql(name) + "'";
                res = PluginManager.ExecuteQueryEditorRefDB(query);
            }
            return res;
        }

        /// <summary>
        /// Matches model_id against app.modelConfigId with the same SQL in both modes; only the
        /// connection differs: ApplicationManager while playing, the editor reference entry point
        /// otherwise.
        /// </summary>
        public static bool HasModelAttribute(string name)
        {
            var app = weldetro.ApplicationManager.instance;
            if (Application.isPlaying)
            {
                var query = "SELECT * FROM attribs WHERE model_id = '" + app.modelConfigId +
                        "' AND title = '" + EscapeSql(name) + "'";
                var result = app.ExecuteQuery(query);
                return result.rows.Count > 0;
            }
            else
            {
                var query = "SELECT * FROM attribs WHERE model_id = '" + app.modelConfigId +
                    "' AND title = '" + EscapeSql(name) + "'";
                var result = PluginManager.ExecuteQueryEditorRefDB(query);
                return result.rows.Count > 0;
            }
        }

        /// <summary>
        /// Same check as above with the id given by the caller instead of the one held by
        /// ApplicationManager.
        /// </summary>
        public static bool HasModelAttribute(int modelConfigId, string name)
        {
            var app = weldetro.ApplicationManager.instance;
            if (Application.isPlaying)
            {
                var query = "SELECT * FROM attribs WHERE model_id = '" + modelConfigId +
                        "' AND title = '" + EscapeSql(name) + "'";
                var result = app.ExecuteQuery(query);
                return result.rows.Count > 0;
            }
            else
            {
                var query = "SELECT * FROM attribs WHERE model_id = '" + modelConfigId +
                    "' AND title = '" + EscapeSql(name) + "'";
                var result = PluginManager.ExecuteQueryEditorRefDB(query);
                return result.rows.Count > 0;
            }
        }

        /// <summary>
        /// Returns the first non-empty "value" column; for rows holding "" and then "5" it returns
        /// "5", and an empty string when every row is empty or none exist.
        /// </summary>
        public static string GetQueryValue(weldetro.json.query q)
        {
            foreach (var row in q.rows)
            {
                var fieldValue = row.GetFieldValue("value");
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    return fieldValue;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same scan over a caller-named column.
        /// </summary>
        public static string GetQueryValue(weldetro.json.query q, string fieldName)
        {
            foreach (var row in q.rows)
            {
                var fieldValue = row.GetFieldValue(fieldName);
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    return fieldValue;
                }
            }
            return string.Empty;
        }

        #endregion

        #region STATE VALUES

        /// <summary>
        /// True when at least one sim_states row has this param, whatever its value.
        /// </summary>
        public bool HasStateValue(string name)
        {
            var query = "select * from sim_states where param = '" + EscapeSql(name) + "';";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upsert of a sim_states row, costing two round trips: the existence check and then the
        /// update or insert.
        /// </summary>
        public void SetStateValue(string name, string value)
        {
            if (HasStateValue(name))
            {
                string query = "update sim_states set value = '" + EscapeSql(value) + "' where param = '" + EscapeSql(name) + "';";
                ExecuteQuery(query);
            }
            else
            {
                string insertRow = "INSERT INTO sim_states(param, value) VALUES('" + EscapeSql(name) + "', '" + EscapeSql(value) + "');";
                ExecuteQuery(insertRow);
            }
        }

        /// <summary>
        /// Reads the first matching row only; an empty string means the row is missing or its value
        /// is empty.
        /// </summary>
        public string GetStateValue(string name)
        {
            var query = "select * from sim_states where param = '" + EscapeSql(name) + "';";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                return row.GetFieldValue("value");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when no row exists, so a stored 0 and a missing entry look the same to
        /// callers.
        /// </summary>
        public int GetStateValueAsInt(string name)
        {
            var query = "select * from sim_states where param = '" + EscapeSql(name) + "';";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                return row.GetFieldValueAsInt("value");
            }
            return 0;
        }

        /// <summary>
        /// Exact-name lookup in refdb.resourcemap returning the prefab column of the first row, or
        /// an empty string.
        /// </summary>
        public string GetResource(string name)
        {
            var query = "select * from refdb.resourcemap where name = '" + EscapeSql(name) + "';";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                return row.GetFieldValue("prefab");
            }
            return string.Empty;
        }

        /// <summary>
        /// Set the current scene id this will allow you to dynamicaly change scenes.
        /// </summary>
        public void SetCurrentSceneId(int iSceneId)
        {
            try
            {
                // Accepts 1 through 9999 only. It uses a plain UPDATE rather than SetStateValue,
                // so it changes an existing scenery_id row and never adds one.
                if (iSceneId > 0 && iSceneId < 10000)
                {
                    var update = "update sim_states set value = " + iSceneId + " where param = 'scenery_id';";
                    ExecuteQuery(update);
                }
                else
                {
                    Debug.LogError("Scene id not valid.");
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Returns the current scene id. If no scene is setup a default scene will be returned.
        /// </summary>
        public int GetCurrentSceneId()
        {
            try
            {
                // A missing row reads as 0, which fails the range check. Any out-of-range value,
                // such as 0 or 12000, logs an error, is overwritten with 17 through
                // SetCurrentSceneId, and 17 is returned.
                int iSceneId = GetStateValueAsInt("scenery_id");
                if (iSceneId > 0 && iSceneId < 10000)
                {
                    return iSceneId;
                }
                else
                {
                    int iDefaultSceneId = 17;
                    Debug.LogError("Using default scene.");
                    SetCurrentSceneId(iDefaultSceneId);
                    return iDefaultSceneId;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            // Reached only after an exception was logged; returns the same default without writing
            // it back.
            return 17;
        }

        /// <summary>
        /// Reads the model_id state, giving 0 when it is unset.
        /// </summary>
        public int GetCurrentModelId()
        {
            return GetStateValueAsInt("model_id");
        }

        public string GetCurrentModelResource()
        {
            int modelConfigId = GetStateValueAsInt("model_id");
            return GetModelResource(modelConfigId);
        }

        /// <summary>
        /// Reads resource_name from configured_models and strips the directory and extension, so
        /// "models/Heli.fbx" becomes "Heli". It then looks for a model entry in refdb.resourcemap
        /// whose name contains that text, ignoring case, and returns its prefab. With no match it
        /// logs and returns the stripped name itself. If the model row is missing, the name is
        /// empty and '%%' matches any model entry.
        /// </summary>
        public string GetModelResource(int modelConfigId)
        {
            string modelName = string.Empty;
            int modelId = modelConfigId;
            var modelQuery = "select * from configured_models where id = " + modelId;
            var modelResult = ExecuteQuery(modelQuery);
            if (modelResult.rows.Count > 0)
            {
                modelName = modelResult.rows[0].GetFieldValue("resource_name");
            }

            modelName = System.IO.Path.GetFileNameWithoutExtension(modelName);

            // Only quotes are escaped, so % or _ in the name still act as LIKE wildcards.
            var query = "select distinct prefab from refdb.resourcemap where lower(name) like lower('%" + EscapeSql(modelName) + "%') and resourcetype = 'model'";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                return row.GetFieldValue("prefab");
            }
            Debug.Log("No resource map entry found. Resource: " + modelName);
            return modelName;
        }

        /// <summary>
        /// Same lookup against refdb.configured_models, but an empty string is returned instead of
        /// the name when no resource entry matches, and nothing is logged.
        /// </summary>
        public string GetReferenceModelResource(int modelConfigId)
        {
            string modelName = string.Empty;
            int modelId = modelConfigId;
            var modelQuery = "select * from refdb.configured_models where id = " + modelId;
            var modelResult = ExecuteQuery(modelQuery);
            if (modelResult.rows.Count > 0)
            {
                modelName = modelResult.rows[0].GetFieldValue("resource_name");
            }

            modelName = System.IO.Path.GetFileNameWithoutExtension(modelName);

            var query = "select distinct prefab from refdb.resourcemap where lower(name) like lower('%" + EscapeSql(modelName) + "%') and resourcetype = 'model'";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                return row.GetFieldValue("prefab");
            }
            return string.Empty;
        }

        /// <summary>
        /// Chains three lookups: scene id, with its default fallback and write-back, then the
        /// scenery name in refdb.scenery, then the prefab via GetResource. An empty string comes
        /// back if either table lacks a row.
        /// </summary>
        public string GetCurrentSceneName()
        {
            var sceneId = GetCurrentSceneId();

            var query = "select * from refdb.scenery where id = '" + sceneId + "'";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                var sceneName = row.GetFieldValue("name");
                return GetResource(sceneName); ;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same chain for a caller-given id, with no range check and no default.
        /// </summary>
        public string GetSceneNameFromId(int id)
        {
            var query = "select * from refdb.scenery where id = '" + id + "'";
            var result = ExecuteQuery(query);
            if (result.rows.Count > 0)
            {
                var row = result.rows[0];
                var sceneName = row.GetFieldValue("name");
                return GetResource(sceneName); ;
            }
            return string.Empty;
        }

        #endregion

        #region SETTINGS

        /// <summary>
        /// True when any settings row has this param, even one holding an empty value.
        /// </summary>
        public bool HasSetting(string name)
        {
            var query = "select * from settings where param = '" + EscapeSql(name) + "'";
            var result = ExecuteQuery(query);
            return result.rows.Count > 0;
        }

        /// <summary>
        /// Only exact, case-sensitive "true", "1" or "yes" count as true, so "True" or "false" both
        /// give false; an empty or missing value returns defaultValue.
        /// </summary>
        public bool GetSettingAsBool(string name, bool defaultValue = false)
        {
            try
            {
                var value = GetSetting(name);
                if (!string.IsNullOrEmpty(value))
                {
                    return (value == "true" || value == "1" || value == "yes");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }

        /// <summary>
        /// Text that Int32.TryParse rejects returns defaultValue without logging, unlike
        /// GetModelSettingAsInt.
        /// </summary>
        public int GetSettingAsInt(string name, int defaultValue = -1)
        {
            try
            {
                var value = GetSetting(name);
                if (!string.IsNullOrEmpty(value))
                {
                    int result = 0;
                    if (Int32.TryParse(value, out result) == true)
                    {
                        return result;
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }

        /// <summary>
        /// "0.5" gives 0.5; empty, missing or unparsable text gives defaultValue.
        /// </summary>
        public float GetSettingAsFloat(string name, float defaultValue = 0.0f)
        {
            try
            {
                var value = GetSetting(name);
                if (!string.IsNullOrEmpty(value))
                {
                    float result = 0.0f;
                    // Parsing uses the invariant culture, the same one ToString uses in
                    // SetSettingAsFloat.
                    if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) == true)
                    {
                        return result;
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }

        /// <summary>
        /// When several rows share the param, the loop keeps overwriting value, so the last row's
        /// value is returned. An existing row with an empty value returns that empty string, not
        /// defaultValue; only a missing row or an exception gives defaultValue.
        /// </summary>
        public string GetSetting(string name, string defaultValue = "")
        {
            try
            {
                var query = "select * from settings where param = '" + EscapeSql(name) + "'";
                var result = ExecuteQuery(query);
                if (result != null && result.rows.Count > 0)
                {
                    var value = string.Empty;
                    foreach (var row in result.rows)
                    {
                        value = row.GetFieldValue("value");
                    }
                    return value;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }

        /// <summary>
        /// Stores "true" or "false", both of which GetSettingAsBool reads back correctly.
        /// </summary>
        public void SetSettingAsBool(string name, bool bValue)
        {
            string value = (bValue == false) ? "false" : "true";
            SetSetting(name, value);
        }

        /// <summary>
        /// Takes a float and formats it with the current culture. Whole values such as 3 become
        /// "3", which GetSettingAsInt reads back; a fractional value keeps its fraction in the
        /// text, Int32.TryParse then fails, and GetSettingAsInt returns its default.
        /// </summary>
        public void SetSettingAsInt(string name, float iValue)
        {
            string value = iValue.ToString();
            SetSetting(name, value);
        }

        /// <summary>
        /// Invariant formatting gives "0.25" for 0.25 in any locale, matching the parse in
        /// GetSettingAsFloat.
        /// </summary>
        public void SetSettingAsFloat(string name, float fValue)
        {
            string value = fValue.ToString(CultureInfo.InvariantCulture);
            SetSetting(name, value);
        }

        /// <summary>
        /// Upserts a settings row: the select decides between update and insert, and any failure is
        /// only logged.
        /// </summary>
        public void SetSetting(string name, string value)
        {
            try
            {
                var query = "select * from settings where param = '" + EscapeSql(name) + "'";
                var result = ExecuteQuery(query);
                bool hasRow = result.rows.Count > 0;
                if (hasRow)
                {
                    var updateQuery = "update settings set value='" + EscapeSql(value) + "' where param = '" + EscapeSql(name) + "'";
                    ExecuteQuery(updateQuery);
                }
                else
                {
                    var insertQuery = "insert into settings(param, value) VALUES('" + EscapeSql(name) + "', '" + EscapeSql(value) + "')";
                    ExecuteQuery(insertQuery);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion

        /// <summary>
        /// Reads the model avatar's model_version attribute as JSON and returns its modelVersion.
        /// It returns -1 when there is no model controller or the attribute is empty, or when
        /// anything throws, which includes a null parse result being dereferenced.
        /// </summary>
        private int GetUserModelVersion()
        {
            try
            {
                var app = weldetro.ApplicationManager.instance;
                var ctrl = weldetro.ApplicationManager.instance.modelController;
                if (ctrl)
                {
                    var strVersion = ctrl.modelAvatar.GetAttribute("model_version");
                    if (!string.IsNullOrEmpty(strVersion))
                    {
                        var version = JsonUtility.FromJson<model_version_data>(strVersion);
                        return version.modelVersion;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return -1;
        }

        /// <summary>
        /// Reads the reference attribute the same way and null-checks the parsed object, but has no
        /// try block, so an exception here reaches OnModelReady's caller.
        /// </summary>
        private int GetRefDbModelVersion()
        {
            var app = weldetro.ApplicationManager.instance;
            var ctrl = weldetro.ApplicationManager.instance.modelController;
            if (ctrl)
            {
                var strVersion = ctrl.modelAvatar.GetReferenceAttribute("model_version");
                if (!string.IsNullOrEmpty(strVersion))
                {
                    var version = JsonUtility.FromJson<model_version_data>(strVersion);
                    if (version != null)
                    {
                        return version.modelVersion;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Does nothing when either version is unknown (-1). Otherwise, when the user's setup is
        /// older, for example user 2 against reference 3, it shows the message with 10 as the
        /// second argument; equal or newer user versions show nothing.
        /// </summary>
        private void OnModelReady(int val)
        {
            var userVersion = GetUserModelVersion();
            int refDbVersion = GetRefDbModelVersion();
            if (userVersion == -1 || refDbVersion == -1)
            {
                return;
            }
            else if (userVersion < refDbVersion)
            {
                var uiMgr = UIManager.instance;
                if (uiMgr)
                {
                    uiMgr.ShowInformation("This model setup has been updated. Please select a new one from the model hanger and delete the old one.", 10);
                }
            }

        }

        /// <summary>
        /// Static wrapper around the editor reference query that logs any exception and returns a
        /// new empty query instead of throwing.
        /// </summary>
        public static query ExecuteQueryEditorRefDB(string queryStr)
        {
            try
            {
                return weldetro.PluginManager.ExecuteQueryEditorRefDB(queryStr);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            return new query();
        }
    }
}
