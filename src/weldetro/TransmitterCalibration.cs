/*
 * Loads every row of the rx_map table into a list of per-channel calibration records, then
 * calibrates in two phases driven by Update. The centers phase stores each mapped axis's current
 * raw reading as that channel's center. The extents phase tracks the largest and smallest readings
 * seen per axis. StartCenters must run first: it rebuilds the records, sets the stored offsets and
 * multipliers to neutral and re-sends the adapter mode. EndExtents then writes a negated-center
 * offset and scaled low/high multipliers back per row, saves the transmitter profile and re-sends
 * the adapter mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class TransmitterCalibration : MonoBehaviour
    {
        /// <summary>
        /// Both flags are serialized, so either phase can also be switched on from the inspector
        /// without calling StartCenters or StartExtents.
        /// </summary>
        [SerializeField] bool m_CalibratingCenters;
        [SerializeField] bool m_CalibratingExtents;
        /// <summary>
        /// Shared by the sampling methods and Write; each SetupChannels call replaces these records
        /// with new ones built from the database.
        /// </summary>
        [SerializeField] List<TxCalibrationObject> m_Channels = new List<TxCalibrationObject>();

        public bool calibratingCenters { get { return m_CalibratingCenters; } set { m_CalibratingCenters = value; } }
        public bool calibratingExtents { get { return m_CalibratingExtents; } set { m_CalibratingExtents = value; } }

        /// <summary>
        /// Rebuilds the list from every rx_map row, turning each row's cmap text into an index into
        /// the raw axes array.
        /// </summary>
        void SetupChannels()
        {
            DatabaseManager dbMgr = DatabaseManager.instance;

            m_Channels.Clear();

            String query = "select * from rx_map";
            json.query queryResult = dbMgr.ExecuteQuery(query);
            foreach (json.rows row in queryResult.rows)
            {
                int id              = Util.GetFieldValueAsInt(row, "id");
                int channelNumber   = Util.GetFieldValueAsInt(row, "channel");
                String cmapStr      = Util.GetFieldValue(row, "cmap");
                bool reverse        = Util.GetFieldValueAsBool(row, "reverse");

                // -1 means unmapped; the range checks in UpdateCenters and UpdateExtents skip such
                // channels.
                int cmap = -1;
                if (int.TryParse(cmapStr, out cmap) == true)
                {
                    // Good Data
                    cmap = int.Parse(cmapStr);
                }
                else
                {
                    // bad data (legacy corruption fix)
                    json.CMapData cmapData = null;
                    // A cmap that is not a plain integer is read as JSON with an axis field; an
                    // axis of -1 leaves the channel unmapped.
                    cmapData = JsonUtility.FromJson<json.CMapData>(cmapStr);
                    if (cmapData.axis != -1)
                    {
                        cmap = cmapData.axis;
                    }
                }

                TxCalibrationObject txCalibrationObject = new TxCalibrationObject();
                txCalibrationObject.id = id;
                txCalibrationObject.channel_number = channelNumber;
                txCalibrationObject.value = Util.GetFieldValue(row, "value");
                txCalibrationObject.cmap = cmap;
                txCalibrationObject.reverse = reverse;
                m_Channels.Add(txCalibrationObject);
            }
        }

        /// <summary>
        /// Loads the channels once at startup so the list is filled before any phase runs.
        /// </summary>
        void Start()
        {
            SetupChannels();
        }

        /// <summary>
        /// Only one phase is sampled per frame; if both flags are set, centers wins and extents are
        /// not tracked.
        /// </summary>
        void Update()
        {
            if (m_CalibratingCenters == true)
            {
                UpdateCenters();
            }
            else if (m_CalibratingExtents == true)
            {
                UpdateExtents();
            }
        }

        /// <summary>
        /// Order matters: fresh records are built before sampling, and the stored calibration is
        /// set to neutral values before the adapter mode is re-sent.
        /// </summary>
        public void StartCenters()
        {
            SetupChannels();
            ResetDBOffset();
            SetupTx();
            calibratingCenters = true;
        }
        /// <summary>
        /// Only stops sampling; the captured centers stay in memory and reach the database only
        /// through Write, which EndExtents calls.
        /// </summary>
        public void EndCenters() { calibratingCenters = false; }
        public void UpdateCenters()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                WeldetroState weldetroState = appMgr.weldetroState;
                WeldetroPlayerInputState inputState = weldetroState.playerInputState;

                foreach (TxCalibrationObject channel in m_Channels)
                {
                    // Guards against unmapped channels (-1) and indices past the end of the axes
                    // array.
                    if (channel.cmap >= 0 && channel.cmap < inputState.rawAxes.Length)
                    {
                        float val = inputState.rawAxes[channel.cmap];
                        // Overwritten every frame, so the saved center is the reading from the
                        // last frame before EndCenters.
                        channel.newOffset = val;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Does not clear earlier extremes, so the tracked throws start fresh only when
        /// StartCenters has rebuilt the records first.
        /// </summary>
        public void StartExtents() { calibratingExtents = true; }
        public void EndExtents()
        {
            calibratingExtents = false;
            Write();
        }
        public void UpdateExtents()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                WeldetroState weldetroState = appMgr.weldetroState;
                WeldetroPlayerInputState inputState = weldetroState.playerInputState;

                foreach (TxCalibrationObject channel in m_Channels)
                {
                    if (channel.cmap >= 0 && channel.cmap < inputState.rawAxes.Length)
                    {
                        // Readings inside ±0.01 are treated as centered and ignored, and readings
                        // outside ±10 are discarded. For example, the readings 0.005, 0.7, 0.9 and
                        // -0.6 give a max of 0.9 and a min of -0.6.
                        float val = inputState.rawAxes[channel.cmap];

                        // If off center.
                        if ((val < -0.01f || val > 0.01f))
                        {
                            // Sanity
                            if (val > -10 && val < 10)
                            {
                                if (val > channel.max_throw)
                                {
                                    channel.max_throw = val;
                                    // The multiplier fields hold the raw extreme for now; Write
                                    // turns them into scale factors.
                                    channel.max_throw_multiplier = (val);
                                }

                                if (val < channel.min_throw)
                                {
                                    channel.min_throw = val;
                                    channel.min_throw_multiplier = (val);
                                }
                            }
                        }

                        // NaN or infinite extremes are reset to 0, which Write later treats as
                        // "never moved" and replaces with 1.
                        if (PRIBETRO.FBMath.IsFinite(channel.min_throw_multiplier) == false) { channel.min_throw_multiplier = 0f; }
                        if (PRIBETRO.FBMath.IsFinite(channel.max_throw_multiplier) == false) { channel.max_throw_multiplier = 0f; }
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        void ResetDBOffset()
        {
            try
            {
                DatabaseManager dbMgr = DatabaseManager.instance;

                // Has no WHERE clause, so every rx_map row gets offset 0 and all three multipliers
                // set to 1.
                String zeroOffset = "UPDATE rx_map SET offset = '0', multiplier = '1', low_multiplier = '1', high_multiplier = '1'";
                dbMgr.ExecuteQuery(zeroOffset);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal; a null input is
        /// returned as null.
        /// </summary>
        static String EscapeSqlLiteral(String value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// For each channel whose row still exists, derives and stores the offset and side
        /// multipliers. An exception aborts the remaining channels and also skips the profile save
        /// and SetupTx.
        /// </summary>
        void Write()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                WeldetroState weldetroState = appMgr.weldetroState;
                WeldetroPlayerInputState inputState = weldetroState.playerInputState;
                DatabaseManager dbMgr = DatabaseManager.instance;

                foreach (TxCalibrationObject channel in m_Channels)
                {
                    String queryReverse = "select * from rx_map where id = '" + channel.id + "';";
                    json.query result = dbMgr.ExecuteQuery(queryReverse);
                    // Channels whose id no longer matches a row are skipped without writing
                    // anything.
                    if (result.rows.Count > 0)
                    {
                        json.rows row = result.rows[0];
                        String rowId = Util.GetFieldValue(row, "id");
                        bool reverse = Util.GetFieldValueAsBool(row, "reverse");

                        float low_multiplier = 1f;
                        float high_multiplier = 1f;

                        low_multiplier = channel.min_throw_multiplier;
                        high_multiplier = channel.max_throw_multiplier;
                        if (PRIBETRO.FBMath.IsFinite(high_multiplier) == false) { high_multiplier = 1; }
                        if (PRIBETRO.FBMath.IsFinite(low_multiplier) == false) { low_multiplier = 1; }

                        // The offset is the negated center, so adding it to a reading shifts the
                        // center to zero.
                        float offset = (-channel.newOffset);

                        // An extreme of exactly 0 means that side never moved past the dead zone,
                        // so it falls back to 1 before the division.
                        if (Equals(low_multiplier, 0f)) { low_multiplier = 1; }
                        if (Equals(high_multiplier, 0f)) { high_multiplier = 1; }

                        if (Mathf.Abs(low_multiplier) > float.Epsilon)
                        {
                            // The scale makes the offset-corrected extreme map to 0.8. For
                            // example, with a center of 0.1 and a max of 0.9, the offset is -0.1
                            // and high is 0.8/(0.9-0.1)=1.0. With a min of -0.7, low is
                            // 0.8/(-0.8)=-1.0.
                            low_multiplier = (0.8f / (low_multiplier + offset));
                        }
                        if (Mathf.Abs(high_multiplier) > float.Epsilon)
                        {
                            high_multiplier = (0.8f / (high_multiplier + offset));
                        }

                        // If an extreme equals the center, the divisor is zero and the result is
                        // infinite, so it falls back to 1.
                        if (PRIBETRO.FBMath.IsFinite(high_multiplier) == false) { high_multiplier = 1; }
                        if (PRIBETRO.FBMath.IsFinite(low_multiplier) == false) { low_multiplier = 1; }
                        // Taking the absolute value removes the negative sign that the low side's
                        // division produces, leaving both multipliers positive.
                        low_multiplier = Mathf.Abs(low_multiplier);
                        high_multiplier = Mathf.Abs(high_multiplier);

                        // The general multiplier column is set to 1 for every channel; only the
                        // low/high values carry the calibration.
                        float simple_multiplier = 1f;

                        String safeRowId = EscapeSqlLiteral(rowId);

                        // Numbers are written with the invariant culture, so their format does not
                        // depend on the device locale.
                        String multiplierStr = "UPDATE rx_map SET multiplier = '" + simple_multiplier.ToString(CultureInfo.InvariantCulture) + "', low_multiplier = '" + low_multiplier.ToString(CultureInfo.InvariantCulture) + "', high_multiplier = '" + high_multiplier.ToString(CultureInfo.InvariantCulture) + "'" + " WHERE id = '" + safeRowId + "';";
                        dbMgr.ExecuteQuery(multiplierStr);

                        String offsetStr = offset.ToString(CultureInfo.InvariantCulture);
                        // The offset is written in a second UPDATE after the multipliers, keyed by
                        // the same escaped row id.
                        String queryUpdateOffset = "UPDATE rx_map SET offset = '" + offsetStr + "'" + " WHERE id = '" + safeRowId + "';";
                        dbMgr.ExecuteQuery(queryUpdateOffset);
                    }
                }

                {
                    // Runs once after all rows are written: the profile is saved only if a
                    // Transmitter instance exists, and then the adapter mode is re-sent.
                    Transmitter tx = Transmitter.instance;
                    if (tx)
                    {
                        tx.SaveCurrentProfile();
                    }

                    SetupTx();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Falls back to "heli" when there is no model controller or avatar, or when the model type
        /// matches none of the listed cases.
        /// </summary>
        public string GetModelTypeAsString()
        {
            ApplicationManager appMgr = ApplicationManager.instance;

            string modelType = "heli";
            Model.ModelType modelTypeEnum = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
            ModelController modelController = appMgr.modelController;
            if (modelController)
            {
                if (modelController.modelAvatar)
                {
                    modelTypeEnum = modelController.modelAvatar.modelType;
                }
            }

            switch (modelTypeEnum)
            {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER: modelType = "heli"; break;
                case Model.ModelType.E_MODEL_TYPE_PLANE: modelType = "plane"; break;
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR: modelType = "drone"; break;
                case Model.ModelType.E_MODEL_TYPE_CAR: modelType = "car"; break;
                case Model.ModelType.E_MODEL_TYPE_MISC: modelType = "misc"; break;
            }

            return modelType;
        }

        /// <summary>
        /// Picks the per-model-type setTxData command and sends it as arg1 of a setAdapterMode
        /// plugin event; the five strings match the five values GetModelTypeAsString can return.
        /// </summary>
        public void SetupTx()
        {
            try
            {
                ApplicationManager appMgr = ApplicationManager.instance;
                string modelType = GetModelTypeAsString();
                PluginEvent pe = new PluginEvent();
                if (modelType == "heli") { pe.arg1 = "setTxDataHeli"; }
                else if (modelType == "plane") { pe.arg1 = "setTxDataPlane"; }
                else if (modelType == "drone") { pe.arg1 = "setTxDataDrone"; }
                else if (modelType == "car") { pe.arg1 = "setTxDataCar"; }
                else if (modelType == "misc") { pe.arg1 = "setTxDataMisc"; }
                appMgr.SendPluginEvent("setAdapterMode", pe);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
