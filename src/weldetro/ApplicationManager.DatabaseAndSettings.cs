/*
 * Provides database access, settings storage, startup and teardown for the application manager.
 * The query wrappers send SQL text to the plugin manager and log any exception instead of passing
 * it on. The settings helpers use a single-argument ExecuteQuery to read the settings table and to
 * update or insert its rows, keyed by param, with quotes escaped through EscapeSqlValue.
 * UpdateRxmapData copies missing rx_map rows from refdb, then refreshes the input manager. The
 * start coroutine sets up the native plugin before running it, and DeInitialise destroys scene
 * objects and waits for unused assets to unload.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Sirenix.OdinInspector;

namespace weldetro
{
    ///<summary>
    /// The ApplicationManager manages the entire flight sim application.
    /// It is responsible for initialising the sim, handling the setting up of models, scenery and the plugin DLL.
    ///</summary>
    public partial class ApplicationManager : PRIBETRO.FBBehaviour
    {
        /// <summary>
        /// Doubles every single quote so the value stays inside a '...' SQL literal; for example
        /// it's becomes it''s. A null value comes back as null, and string concatenation then
        /// inserts it as empty text.
        /// </summary>
        static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs a statement that returns nothing, under the fixed tag "NoResult". The Unity object
        /// check skips the call when the plugin manager is null or destroyed. Any exception from
        /// the plugin is logged and not rethrown.
        /// </summary>
        public void ExecuteQueryDML(string query)
        {
            try
            {
                if (m_PluginManager)
                {
                    m_PluginManager.ExecuteQueryDML("NoResult", query);
                }
            } catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Asynchronous version of ExecuteQueryDML that also uses the "NoResult" tag. It gives no
        /// result back to the caller.
        /// </summary>
        public void ExecuteQueryAsyncDML(string query)
        {
            try
            {
                if (m_PluginManager)
                {
                    m_PluginManager.ExecuteQueryAsyncDML("NoResult", query);
                }
            } catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Same as the overload above, except the caller chooses the tag.
        /// </summary>
        public void ExecuteQueryAsyncDML(string tag, string query)
        {
            try
            {
                if (m_PluginManager)
                {
                    m_PluginManager.ExecuteQueryAsyncDML(tag, query);
                }
            } catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs the query synchronously and passes the returned event's arg1 and arg2 to the
        /// callback. The callback is never invoked when the plugin manager is missing. Exceptions
        /// thrown by the callback are caught and logged here as well.
        /// </summary>
        public void ExecuteQuery(string tag, string query, DatabaseResultDelegate callback)
        {
            try
            {
            if (m_PluginManager)
            {
                PluginEvent pev = m_PluginManager.ExecuteQuery(tag, query);
                callback(pev.arg1, pev.arg2);
            }
            } catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Reads config_type for the configured model whose id matches the 'selected_row' value in
        /// sim_states. Each row overwrites modelComponentConfigType, so with several rows the last
        /// one wins. With no rows the field keeps its previous value.
        /// </summary>
        public void GetComponentConfigType()
        {
            try
            {
                var am = ApplicationManager.instance;
                var q = "SELECT id, name, config_type FROM configured_models WHERE id = (SELECT value FROM sim_states WHERE param = 'selected_row')";
                var rt = am.ExecuteQuery(q);
                foreach(var rr in rt.rows)
                {
                    var ct = Util.GetFieldValue(rr, "config_type");
                    am.modelComponentConfigType = ct;
                }
            } catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }
        /// <summary>
        /// Has no null check and no try block, so a missing plugin manager or a plugin exception
        /// reaches the caller.
        /// </summary>
        public void ModelComponentReload(int id)
        {
            m_PluginManager.ModelComponentReload(id);
        }
        /// <summary>
        /// Sets up command mappings from database
        /// </summary>
        public void UpdateRxmapData()
        {
            // A failure in any query jumps to the catch below. The remaining inserts and the input
            // manager refresh are then skipped for this call.
            try
            {
                // Get the RX type.
                string rxName = "Spektrum";
                string rxQry = "select * from settings where param = 'txmake'";
                // rxName keeps its literal default when settings has no 'txmake' row. With several
                // rows, the last row's value is used.
                var rt = this.ExecuteQuery(rxQry);
                foreach (var rr in rt.rows)
                {
                    rxName = Util.GetFieldValue(rr, "value");
                }
                // All three existence checks run before any insert. This means ct holds the car
                // rows as they were at the start of the call.
                string qry = "select * from rx_map where type = 'drone'";
                var dt = this.ExecuteQuery(qry);
                bool found = (dt.rows.Count > 0);
                qry = "select * from rx_map where type = 'car'";
                var ct = this.ExecuteQuery(qry);
                bool carFound = (ct.rows.Count > 0);

                qry = "select * from rx_map where type = 'misc'";
                var st = this.ExecuteQuery(qry);
                bool miscFound = (st.rows.Count > 0);
                {
                    //Insert default drone rx map
                    if (!found)
                    {
                        // Copies the reference drone rows whose emulation equals rxName. If refdb
                        // has no rows for that emulation, nothing is inserted, and the next call
                        // tries again.
                        string query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'drone' AND `emulation` = '" + EscapeSqlValue(rxName) + "'";
                        this.ExecuteQuery(query);
                    }
                    //Insert default car rx map
                    if (!carFound)
                    {
                        string query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'car' AND `emulation` = '" + EscapeSqlValue(rxName) + "'";
                        this.ExecuteQuery(query);
                    }
                    else
                    {
                        // only leave throttle and aileron channnel mapped
                        foreach(var r in ct.rows)
                        {
                            var value = Util.GetFieldValue(r, "value");
                            if(value != "Throttle" && value != "Aileron")
                            {
                                string query = "UPDATE `rx_map` SET `cmap`=-1 WHERE `value`= '" + EscapeSqlValue(value) + "' and `type` = 'car'";
                                this.ExecuteQuery(query);
                            }
                        }
                    }                    
                    //Insert default misc rx map
                    if (!miscFound)
                    {
                        // Same copy as the drone insert, for the misc type.
                        string query = "INSERT INTO rx_map (`channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`) SELECT `channel`, `value`, `type`, `cmap`, `reverse`, `emulation`, `offset`, `multiplier`, `low_multiplier`, `high_multiplier`  FROM refdb.rx_map WHERE `type` = 'misc' AND `emulation` = '" + EscapeSqlValue(rxName) + "'";
                        this.ExecuteQuery(query);
                    }
                }
                {
                    // Runs after the inserts and updates so that UpdateFunctions sees the seeded
                    // mappings.
                    var instance = WeldetroInputManager.instance;
                    instance.UpdateFunctions();
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e.ToString());
            }
        }
        /// <summary>
        /// Determine whether the setting in the database is present
        /// </summary>
        [Obsolete("HasSetting is deprecated, please use DatabaseManager.HasSetting instead.")]
        public bool HasSetting(string name)
        {
            // Returns true for one or more matching rows. There is no try block, so a query
            // exception reaches the caller.
            string qry = "select * from settings where param = '" + EscapeSqlValue(name) + "'";
            var rt = this.ExecuteQuery(qry);
            return rt.rows.Count > 0;
        }
        /// <summary>
        /// Gets a setting from database and returns it as a boolean type
        /// </summary>
        [Obsolete("GetSettingAsBool is deprecated, please use DatabaseManager.GetSettingAsBool instead.")]
        public bool GetSettingAsBool(string name, bool defaultValue = false)
        {
            try
            {
                // Only the exact strings "true" and "1" give true. Any other non-empty value, such
                // as "True" or "yes", gives false rather than defaultValue. GetSetting returns ""
                // for a missing row, which falls through to defaultValue.
                string val = GetSetting(name);
                if (!string.IsNullOrEmpty(val))
                {
                    return (val == "true" || val == "1") ? true : false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }
        /// <summary>
        /// Gets a setting from database and returns it as an integer type
        /// </summary>
        [Obsolete("GetSettingAsInt is deprecated, please use DatabaseManager.GetSettingAsInt instead.")]
        public int GetSettingAsInt(string name, int defaultValue = -1)
        {
            try
            {
                // int.Parse uses the current culture. A value such as "1.5" or "abc" throws, the
                // exception is logged, and defaultValue (-1 unless given) is returned.
                string val = GetSetting(name);
                if (!string.IsNullOrEmpty(val))
                {
                    return int.Parse(val);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }
        /// <summary>
        /// Gets a setting from database and returns it as a float type
        /// </summary>
        [Obsolete("GetSettingAsFloat is deprecated, please use DatabaseManager.GetSettingAsFloat instead.")]
        public float GetSettingAsFloat(string name, float defaultValue = 0.0f)
        {
            try
            {
                // Parses with the invariant culture, so "0.5" parses the same in every locale.
                // "0,5" throws, is logged, and yields defaultValue.
                string val = GetSetting(name);
                if (!string.IsNullOrEmpty(val))
                {
                    return float.Parse(val, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }
        /// <summary>
        /// Gets a setting from database and returns its raw string value
        /// </summary>
        [Obsolete("GetSetting is deprecated, please use DatabaseManager.GetSetting instead.")]
        public string GetSetting(string name, string defaultValue = "")
        {
            try
            {
                // If several rows match, the last row's value is returned. A row that exists with
                // an empty value returns "" instead of defaultValue. Only a missing row or a
                // failed query gives defaultValue.
                string qry = "select * from settings where param = '" + EscapeSqlValue(name) + "'";
                var rt = this.ExecuteQuery(qry);
                if (rt.rows.Count > 0)
                {
                    string val = string.Empty;
                    foreach (var r in rt.rows)
                    {
                        val = Util.GetFieldValue(r, "value");
                    }
                        return val;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return defaultValue;
        }
        /// <summary>
        /// Sets a setting in database as a boolean.
        /// </summary>
        [Obsolete("SetSettingAsBool is deprecated, please use DatabaseManager.SetSettingAsBool instead.")]
        public void SetSettingAsBool(string name, bool bValue)
        {
            // Writes "true" or "false", which GetSettingAsBool reads back as true or false.
            string val = (!bValue) ? "false" : "true";
            this.SetSetting(name, val);
        }
        /// <summary>
        /// Sets a setting in database as an integer.
        /// </summary>
        [Obsolete("SetSettingAsInt is deprecated, please use DatabaseManager.SetSettingAsInt instead.")]
        public void SetSettingAsInt(string name, float iValue)
        {
            // Formats with the current culture. A whole value such as 3 becomes "3", which
            // GetSettingAsInt can parse back.
            string val = iValue.ToString();
            this.SetSetting(name, val);
        }
        /// <summary>
        /// Sets a setting in database as a float.
        /// </summary>
        [Obsolete("SetSettingAsFloat is deprecated, please use DatabaseManager.SetSettingAsFloat instead.")]
        public void SetSettingAsFloat(string name, float fValue)
        {
            // Uses the invariant culture so that GetSettingAsFloat, which also parses invariantly,
            // reads back the same number.
            string val = fValue.ToString(CultureInfo.InvariantCulture);
            this.SetSetting(name, val);
        }
        /// <summary>
        /// Sets a setting in database.
        /// </summary>
        [Obsolete("SetSetting is deprecated, please use DatabaseManager.SetSetting instead.")]
        public void SetSetting(string name, string value)
        {
            try
            {
                // First checks whether param already exists, then updates or inserts. When several
                // rows share the name, the update changes all of them.
                string mqry = "select * from settings where param = '" + EscapeSqlValue(name) + "'";
                var rt = this.ExecuteQuery(mqry);
                bool found = (rt.rows.Count > 0);
                if (found)
                {
                    string upqry = "update settings set value='" + EscapeSqlValue(value) + "' where param = '" + EscapeSqlValue(name) + "'";
                    this.ExecuteQuery(upqry);
                }
                else
                {
                    string inqry = "insert into settings(param, value) VALUES('" + EscapeSqlValue(name) + "', '" + EscapeSqlValue(value) + "')";
                    this.ExecuteQuery(inqry);
                }
            } catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Determines whether the model spawned will have night lights.
        /// </summary>
        public bool CheckNightLights()
        {
            // Returns true when any 'visibility' attribute exists for a configured model that has
            // class 'glowrope' and the model_id stored in sim_states. The visibility value itself
            // is never inspected. Query exceptions are not caught.
            string nQry = "select value from attribs where title = 'visibility' and configured_model_id in (select configured_model_id from attribs where  title='class' and value = 'glowrope'  " +
                "and model_id = " +
                "(select value from sim_states where param = 'model_id') )";
            var rt = this.ExecuteQuery(nQry);
            if(rt.rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        public float GetModelWeight()
        {
            try
            {
                // Queries through DatabaseManager rather than this class's wrapper. It returns 0
                // when there is no controller or avatar, when the model is not a helicopter, or
                // when no non-empty FlEqModelMass attribute is found.
                var dbManager = weldetro.DatabaseManager.instance;
                var c = this.modelController;
                if (c)
                {
                    Model m = c.modelAvatar;
                    if(m)
                    {
                        if (m.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                        {
                            var query = "select * from attribs where configured_model_id = ( select value from sim_states where param = 'model_id');";
                            var qt = dbManager.ExecuteQuery(query);
                            foreach (var r in qt.rows)
                            {
                                var title = Util.GetFieldValue(r, "title");
                                var val = Util.GetFieldValue(r, "value");
                                if (title == "FlEqModelMass")
                                {
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        // Uses the invariant culture. A malformed mass throws, is
                                        // logged by the catch below, and leads to a result of 0.
                                        float weight = float.Parse(val, CultureInfo.InvariantCulture);
                                        return weight;
                                    }
                                }
                            }
                        }
                        else
                        {
                            return 0.0f;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return 0.0f;
        }
        void PreLoadResources()
        {
            // Loads a ModelSetupData asset for each entry, from the Resources path "data/Model/"
            // followed by the entry.
            foreach(var m in modelsSetupData)
            {
                var modelSetupData = Resources.Load<ModelSetupData>("data/Model/"+m);
            }
        }
        public void SetupShadowQuality()
        {
            try
            {
                var dbManager = weldetro.DatabaseManager.instance;
                // The DatabaseManager setting defaults to enabled. A PlayerPrefs key, when
                // present, overrides it: 1 enables shadows and any other integer disables them.
                bool bEnableShadows = dbManager.GetSettingAsBool("enable_shadows", true);
                
                if (PlayerPrefs.HasKey("enable_shadows"))
                {
                    bEnableShadows = (PlayerPrefs.GetInt("enable_shadows") == 1) ? true : false;
                }
                if (!bEnableShadows)
                {
                    QualitySettings.shadows = ShadowQuality.Disable;
                }
                else
                {
                    // In the three lower tiers only the flight and workbench states change
                    // anything. Any other application state leaves the current shadow settings as
                    // they were.
                    switch (renderQuality)
                    {
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM:
                            if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                            {
                                QualitySettings.shadows = ShadowQuality.HardOnly; // no soft shadows on low mid
                                QualitySettings.shadowCascades = 0; // no cascade shadows on low mid 
                            }
                            else if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                            {
                                QualitySettings.shadows = ShadowQuality.Disable;
                                QualitySettings.shadowCascades = 0; // no cascade shadows on low mid 
                            }
                            break;
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_HIGH:
                        case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH:
                            // With 3D scenery, ultra-high uses soft shadows and 4 cascades, and
                            // high uses hard shadows and 2 cascades. Without a scenery, or with a
                            // non-3D one, the shadow type still follows the tier, but cascades are
                            // set to 0.
                            if (selectedScenery &&  selectedScenery.sceneType == Scenery.ESceneType.ESCENE_TYPE_3D)
                            {
                                if (renderQuality == WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH)
                                {
                                    QualitySettings.shadows = ShadowQuality.All; //enable soft shadows on ultra-high (only)
                                    QualitySettings.shadowCascades = 4;
                                }
                                else
                                {
                                    QualitySettings.shadows = ShadowQuality.HardOnly; //don't enable soft shadows on high
                                    QualitySettings.shadowCascades = 2;
                                }
                            }
                            else
                            {
                                if (renderQuality == WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_HIGH)
                                {
                                    QualitySettings.shadows = ShadowQuality.All;
                                }
                                else
                                {
                                    QualitySettings.shadows = ShadowQuality.HardOnly;
                                }
                                QualitySettings.shadowCascades = 0;
                            }
                            break;
                        // Unlisted quality values leave QualitySettings unchanged.
                        // applyShadowSettings still runs afterwards.
                        default:
                            break;
                    }
                }
                // Called after every branch, including the disabled case, so the chosen
                // QualitySettings are applied.
                applyShadowSettings();
            } catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        void VerifyApp()
        {
            // The file is removed before the restart check. If the Steamworks API reports that the
            // app must relaunch, this instance quits.
            DeleteSteamAppID();
            if (Steamworks.SteamAPI.RestartAppIfNecessary(Steamworks.AppId_t.Invalid))
            {
                Application.Quit();
                return;
            }
        }
        void DeleteSteamAppID()
        {
            // Skipped in the editor. In a player, the app quits when the file cannot be removed,
            // whether the delete threw (and was logged) or the file still exists afterwards.
            if (Application.isEditor)
            {
                return;
            }
            if (File.Exists(m_SteamFileName))
            {
                try
                {
                    File.Delete(m_SteamFileName);
                }catch (Exception e)
                {
                    Debug.Log(e.Message);
                }
                if (File.Exists(m_SteamFileName))
                {
                    Debug.LogError("Cannot delete steam_appid.txt. Quitting...");
                    Application.Quit();
                }
            }
        }
        public void SetFMode(int id, bool val, float channelValue)
        {
            // Uses the PluginManager singleton rather than m_PluginManager. The avatar is notified
            // only after the plugin accepts the mode, and it is not notified at all when the
            // plugin manager is missing.
            var pManager = PluginManager.instance;
            if (pManager)
            {
                pManager.SetFMode(id, val, channelValue);
                var m = modelController;
                if (m)
                {
                    var model = m.modelAvatar;
                    if (model)
                        model.OnFunctionActivate(id, val);
                }
            }
        }
        public void SetupFunctionFromExistingSettings()
        {
            // Reads the 'Gyro' rows of the rxmap table. cmap may be a plain integer channel or a
            // JSON CMapData, and the JSON form's axis is preferred unless it is -1, in which case
            // its button is used.
            string qry = "select * from rxmap where value = 'Gyro'";
            var rt = this.ExecuteQuery(qry);
            foreach (var rr in rt.rows)
            {
                int gyroFnChannel = -1;
                string cmapstr = Util.GetFieldValue(rr, "cmap");
                bool isButton = false;
                if (!int.TryParse(cmapstr, out gyroFnChannel))
                {
                    try
                    {
                        weldetro.json.CMapData cmap = JsonUtility.FromJson<weldetro.json.CMapData>(cmapstr);
                        if (cmap.axis != -1)
                        {
                            gyroFnChannel = cmap.axis;
                        }
                        else {
                            gyroFnChannel = cmap.button;
                            isButton = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (gyroFnChannel != -1)
                {
                    // Builds three bands across the channel's range: 0 to 0.2, 0.4 to 0.6 and 0.8
                    // to 1.0. For an axis channel such as 3, all three get axis 3; for a button,
                    // the axis fields are not set.
                    weldetro.json.CMapData cmap0 = new weldetro.json.CMapData();
                    weldetro.json.CMapData cmap1 = new weldetro.json.CMapData();
                    weldetro.json.CMapData cmap2 = new weldetro.json.CMapData();
                    cmap0.minRange = 0.0f;
                    cmap0.maxRange = 0.2f;
                    cmap1.minRange = 0.4f;
                    cmap1.maxRange = 0.6f;
                    cmap2.minRange = 0.8f;
                    cmap2.maxRange = 1.0f;
                    if (!isButton)
                    {
                        cmap0.axis = gyroFnChannel;
                        cmap1.axis = gyroFnChannel;
                        cmap2.axis = gyroFnChannel;
                    }
                    string json0 = JsonUtility.ToJson(cmap0);
                    string json1 = JsonUtility.ToJson(cmap1);
                    string json2 = JsonUtility.ToJson(cmap2);
                }
            }
        }
        /// <summary>
        /// The Odin Button attribute shows this as an inspector button. It clears every PlayerPrefs
        /// key, including enable_shadows and setup_wizard_data, which are read elsewhere in this
        /// class.
        /// </summary>
        [Button((ButtonSizes.Medium))]
        public void DeletePlayerPrefs()
        {
            PlayerPrefs.DeleteAll();
        }
        public bool IsInWorkbench()
        {
            var mc = modelController;
            // Returns false when there is no model controller, not only when the model is in
            // another state.
            if (mc && mc.modelState == Model.ModelStates.MODEL_STATE_WORKBENCH)
            {
                return true;
            }
            return false;
        }
        public SceneSetup GetSceneSetup(int id)
        {
            // Linear search that skips null or destroyed entries. The first scene with a matching
            // id wins, and the method returns null when none matches.
            SceneryManager sManager = SceneryManager.instance;
            List<SceneSetup> sceneries = sManager.sceneries;
            foreach (var scene in sceneries)
            {
                if (!scene) continue;
                if (scene.sceneId == id)
                {
                    return scene;
                }
            }
            return null;
        }
        [Button]
        public void SetupBuild()
        {
            try
            {
                var uiManager = weldetro.UIManager.instance;
                // The build number is the current local date in ddMMyy form: six digits, day
                // first. The version text is refreshed right after.
                var currentDate = DateTime.Now.ToString("ddMMyy");
                uiManager.startMenu.buildNumber = currentDate;
                uiManager.startMenu.UpdateVersionText();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        IEnumerator start(bool bGotoScene, int startScene)
        {
            // Waits one second before any setup. All later steps share one try block, so the first
            // exception skips everything after it and is logged at the end.
            yield return new WaitForSeconds(1.0f);
            
            try
            {
                isSceneReady = false;
                isModelReady = false;
                LoadingManager loadingManager = LoadingManager.instance;
                if (loadingManager)
                {
                    loadingManager.loadingState = LoadingManager.LoadingState.Start;
                }
                loadingStatusMessage = "Setting up physics";
                if (m_EnableDLL)
                {
                    // The delegates are kept in fields because native code holds function pointers
                    // made from them. A delegate that was collected would leave the plugin calling
                    // freed code.
                    pluginCallbackDelegate = PluginCallback;
                    IntPtr intptr_delegate = Marshal.GetFunctionPointerForDelegate(pluginCallbackDelegate);
                    pluginManager.SetPluginCallback(intptr_delegate);
                    pluginCallbackRetDelegate = PluginCallbackRet;
                    IntPtr intCallbackRet_delegate = Marshal.GetFunctionPointerForDelegate(pluginCallbackRetDelegate);
                    pluginManager.SetPluginCallbackRet(intCallbackRet_delegate);
                }
                if (!enableRenderWindow)
                {
                    HideWindow();
                }
                Application.targetFrameRate = 60;
                windowSize = new UnityEngine.Vector2(Screen.width, Screen.height);
                SetupCursor();
                CreatePlayerObject();
                
                if (m_EnableDLL)
                {
                    // Folders are relative paths and are set before Load below, which receives the
                    // system settings.
                    pluginManager.SetUseEditor(false);
                    pluginManager.SetInstallFolder("./");
                    pluginManager.SetAppDataFolder("../Media/");
                    pluginManager.SetFlightEquationsFolder("../Data/");
                    pluginManager.SetTempDataFolder("../User/Temp/");
                    pluginManager.SetUserDataFolder("../User/");
                }
                if (m_EnableDLL)
                {
                    // Create resolutions
                    weldetro.json.resolution_data rd = new weldetro.json.resolution_data();
                    
                    foreach (var r in Screen.resolutions)
                    {
                        weldetro.json.resolution_entry res = new weldetro.json.resolution_entry();
                        // Each screen resolution gets a label such as "1920 x 1080" next to its
                        // width and height. The FSAA choices offered are 0, 2, 4 and 8.
                        res.label = r.width + " x " + r.height;
                        res.width = r.width;
                        res.height = r.height;
                        rd.resolutions.Add(res);
                    }
                    rd.availableFSAA.Add(new weldetro.json.fsaa_entry("0", 0));
                    rd.availableFSAA.Add(new weldetro.json.fsaa_entry("2", 2));
                    rd.availableFSAA.Add(new weldetro.json.fsaa_entry("4", 4));
                    rd.availableFSAA.Add(new weldetro.json.fsaa_entry("8", 8));

                    string resolutionsJson = JsonUtility.ToJson(rd);
                    pluginManager.SetAvailableResolutionsJSON(resolutionsJson);
                }
                if (m_EnableDLL)
                {
                    if (enableKeyboardInput)
                    {
                        pluginManager.SetEnableKeyboard(true);
                    }
                    else
                    {
                        pluginManager.SetEnableKeyboard(false);
                    }
                    if (enableMouseInput)
                    {
                        pluginManager.SetEnableMouse(true);
                    }
                    else
                    {
                        pluginManager.SetEnableMouse(false);
                    }
                    UpdateModelCollisionMatrix();

                    //setup resolution settings
                    weldetro.json.system_settings_data d = new weldetro.json.system_settings_data();
                    d.screenWidth = Screen.width;
                    d.screenHeight = Screen.height;
                    // Sends the name of the current Unity quality level, not the renderQuality
                    // field.
                    d.renderQuality = QualitySettings.names[QualitySettings.GetQualityLevel()];
                    d.isFullscreen = Screen.fullScreen;
                    // The plugin starts in the workbench whenever no scene is requested.
                    d.isStartWorkbench = !bGotoScene;
                    d.modelsPhysicsSetupData = m_ModelsData;
                    d.startSceneId = startScene;
                    string defaultValue = string.Empty;
                    string setupWizardData = PlayerPrefs.GetString("setup_wizard_data", defaultValue);
                    // Wizard data is attached only when PlayerPrefs holds a non-empty string for
                    // the key. Malformed JSON throws and aborts the remaining startup.
                    if (setupWizardData != defaultValue)
                    {
                        d.setupWizardData = JsonUtility.FromJson<weldetro.json.setup_wizard_data>(setupWizardData);
                        
                    }
                    string systemSettingsJson = JsonUtility.ToJson(d);

                    pluginManager.Load(systemSettingsJson);

                    // Set only after Load returns without throwing.
                    m_IsInitialised = true;
                    
                    // Sends every integer from 0 through Joystick8Button19 together with its
                    // KeyCode name. Integers that are not defined in the enum get a null name from
                    // Enum.GetName.
                    for (int i = 0; i < (int)KeyCode.Joystick8Button19+1; ++i)
                    {
                        KeyCode k = (KeyCode)i;
                        string kName = System.Enum.GetName(typeof(KeyCode), k);
                        pluginManager.SetKeycode(kName, i);
                    }
                }
                
                GameObject mGO = GameObject.Find("DebugText");
                if (mGO)
                {
                    DbgText dt = mGO.GetComponent<DbgText>();
                    dt.setDbgText("Initialising");
                    if (m_EnableDLL)
                    {
                        // When the plugin is enabled, the debug text ends up showing the model's
                        // current y position instead of "Initialising".
                        WeldetroVec pos = pluginManager.GetModelPosition();
                        dt.setDbgText(pos.y.ToString());
                    }
                }
                // Startup pluginManager in mode engine
                if (m_EnableDLL && executionMode == ExecutionMode.EXECUTION_MODE_EXTERNAL)
                {
                    pluginManager.Run();
                }
                UpdateWeldetroState();
                Util.SetGameObjectChildrenActive("Race_Panel", false);
                Util.SetGameObjectChildrenActive("NetworkUI", false);
                {
                    // Doubles Photon's current send rates, so a rate of 20 becomes 40. Each run of
                    // this coroutine doubles the values again.
                    int scale = 2;
                    int sendRateOnSerialize = (int)PhotonNetwork.sendRateOnSerialize * scale;
                    int sendRate = (int)PhotonNetwork.sendRate * scale;
                    PhotonNetwork.sendRate = sendRate;
                    PhotonNetwork.sendRateOnSerialize = sendRateOnSerialize;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + "trace:" + e.StackTrace);
            }
        }
        IEnumerator DeInitialise(bool bQuit)
        {
            // Does nothing when quitting. Otherwise it resets chat, friend selection and
            // multiplayer state before destroying objects.
            if (!bQuit)
            {
                var chat = FindObjectOfType<PhotonChatUI.Chat>();
                if (chat)
                {
                    chat.SetChatConnected(false);
                    chat.Reset();
                }
                
                var gofSelector = FindObjectOfType<weldetro.GameOptionsFriendsSelector>();
                if (gofSelector)
                {
                    gofSelector.Reset();
                }
                
                var connector = FindObjectOfType<MultiplayerConnector>();
                if (connector) connector.isMultiplayer = false;
                
                List<GameObject> lst = new List<GameObject>();
                var scene = SceneManager.GetActiveScene();
                scene.GetRootGameObjects(lst);
                // With a multiplayer connector present, root objects that carry a PhotonView are
                // kept. Transmitter queues are flushed before the network counterpart checks, so
                // even a kept counterpart is flushed.
                foreach (var go in lst)
                {
                    if (!go) continue;
                    var pv = go.GetComponent<PhotonView>();
                    if (connector && pv) continue;
                    var trans = go.GetComponent<Transmitter>();
                    if (trans)
                    {
                        trans.FlushQueue();
                    }
                    if (networkCounterpart && go == networkCounterpart.gameObject) continue;
                    if (networkModelCounterpart && go == networkModelCounterpart.gameObject) continue;
                    Destroy(go);
                }
                // These managers may live outside the active scene's roots, so each one is looked
                // up and destroyed separately.
                var trainingManager = FindObjectOfType<weldetro.TrainingManager>();
                if (trainingManager)
                {
                    Destroy(trainingManager.gameObject);
                }
                var inputManager = FindObjectOfType<WeldetroInputManager>();
                if (inputManager)
                {
                    Destroy(inputManager.gameObject);
                }
                var stateManager = FindObjectOfType<UIStateManager>();
                if (stateManager)
                {
                    Destroy(stateManager.gameObject);
                }
                var uiManager = FindObjectOfType<UIManager>();
                if (uiManager)
                {
                    Destroy(uiManager.gameObject);
                }
                foreach (var bundle in AssetBundle.GetAllLoadedAssetBundles())
                {
                    if (!bundle)
                        continue;
                    string bundleName = bundle.name;
                    if (bundleName.Contains("scenery") ||
                        bundleName.Contains("scene") ||
                        bundleName.Contains("tracklayout") ||
                        bundleName.Contains("audio") ||
                        bundleName.Contains("prefabs") ||
                        bundleName.Contains("models"))
                    {
                    }
                }
                
                // Yields once per fixed update until the unload finishes. The AudioListener is
                // removed only after the unload is done.
                AsyncOperation unloadAsset = Resources.UnloadUnusedAssets();

                unloadAsset.allowSceneActivation = false;
                while (!unloadAsset.isDone)
                {
                    yield return new WaitForFixedUpdate();
                }
                AudioListener aListener = FindObjectOfType<AudioListener>();
                if (aListener)
                {
                    Destroy(aListener);
                }
                
            }
        }
    }
}
