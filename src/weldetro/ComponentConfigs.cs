/*
 * Four editor panels derive from ComponentConfigPanel; each loads settings for the selected
 * component from the attribs table and shows or saves them. Each Setup reads rows that are applied
 * and match the current model_id, usually filtered by ApplicationManager.selectedComponentRowId.
 * It sets isInitialising while it fills the controls, so change handlers can tell programmatic
 * updates from user edits. The canopy panel asks the plugin for a texture directory listing and
 * builds its list only when SetFileInfo later receives that listing as JSON. The dampener panel
 * saves as soon as a button is clicked, while the ESC panel marks itself dirty and saves
 * everything in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro.json;
using System.Globalization;

namespace weldetro
{
    /// <summary>
    /// Shows a scrollable list of custom canopy textures when the selected component has the
    /// customcanopy attribute applied.
    /// </summary>
    public class ComponentConfigCanopy : ComponentConfigPanel
    {
        [SerializeField]
        GameObject m_ScrollContent;
        [SerializeField]
        GameObject m_CustomPanel;
        [SerializeField]
        GameObject m_CanopyItemPrefab;
        /// <summary>
        /// Holds the parsed plugin reply; Populate iterates m_Data.custom.directorylisting.files,
        /// so it must be set before Populate runs.
        /// </summary>
        [SerializeField]
        s_action m_Data;
        public s_action data
        {
            get { return m_Data; }
            set { m_Data = value;  }
        }
        /// <summary>
        /// Decides whether the custom panel is visible and, for a custom canopy, requests the
        /// texture folder listing; the list itself is built later.
        /// </summary>
        public override void Setup()
        {
            isInitialising = true;

            ApplicationManager ap = ApplicationManager.instance;
            if (ap)
            {
                int id = ap.selectedComponentRowId;
                // The id is concatenated straight into the SQL text. Each subselect yields one
                // value, so the outer query gives a single row with isCustomCanopy and texturename
                // columns.
                query q = ap.ExecuteQuery("SELECT (SELECT value FROM attribs WHERE title = 'customcanopy' AND applied = 'true' AND configured_model_id = '" + id + "' AND model_id = (select value from sim_states where param = 'model_id')) as isCustomCanopy, (SELECT value FROM attribs WHERE title = 'texturename' AND applied = 'true' AND configured_model_id = '" + id + "' AND model_id = (select value from sim_states where param = 'model_id')) as texturename");
                bool isCustom = false;
                // If several rows came back, the last row's value would win; any value other than
                // the exact string "true" counts as not custom.
                foreach (rows row in q.rows)
                {
                    isCustom = Util.GetFieldValue(row, "isCustomCanopy") == "true";
                }

                //retrieving the custom canopy sprites takes some time, so we cannot use Populate() here.
                //we can only call it after file info has been returned from the plugin.
                if (isCustom)
                {
                    PluginEvent evt = new PluginEvent();
                    string path = ap.pathData.mydocumentsPath;
                    // Backslashes become forward slashes so the folder sent to the plugin uses one
                    // separator style, e.g. C:\Docs becomes C:/Docs/Textures/.
                    path = path.Replace("\\", "/");
                    evt.arg1 = path + "/Textures/";
                    // arg2 travels with the getDirectoryListing request, next to the folder path
                    // in arg1.
                    evt.arg2 = "getCanopyTextures";
                    ap.SendPluginEvent("getDirectoryListing", evt);

                    m_CustomPanel.SetActive(true);
                }
                else
                {
                    m_CustomPanel.SetActive(false);
                }
            }

            isInitialising = false;
        }

        /// <summary>
        /// Rebuilds the list from scratch: it clears the scroll content, creates one prefab
        /// instance per non-null file, then sizes the content to fit.
        /// </summary>
        public void Populate()
        {
            if (!m_CanopyItemPrefab)
            {
                return;
            }

            // Stays zero when the prefab has no RectTransform, and the content height then depends
            // only on the fixed 50 spacing.
            Vector2 itemSize = Vector2.zero;
            RectTransform rectTransform1 = m_CanopyItemPrefab.GetComponent<RectTransform>();
            if (rectTransform1)
            {
                itemSize = rectTransform1.sizeDelta;
            }

            // Removes the items of any earlier listing so repeated calls do not stack duplicates.
            Util.DestroyAllChildren(m_ScrollContent);

            int i = 0;
            foreach (file_data file in m_Data.custom.directorylisting.files)
            {
                if (file == null)
                {
                    continue;
                }

                GameObject newObj = Object.Instantiate(m_CanopyItemPrefab);
                if (newObj)
                {
                    newObj.transform.SetParent(m_ScrollContent.transform, false);
                    CustomCanopyItem item = newObj.GetComponent<CustomCanopyItem>();
                    if (item)
                    {
                        item.Setup(file);
                    }
                }
                // Counts every non-null file, even when instantiation or the CustomCanopyItem
                // lookup failed.
                i++;
            }

            if (m_ScrollContent)
            {
                RectTransform rectTransform = m_ScrollContent.GetComponent<RectTransform>();
                if (rectTransform)
                {
                    Vector2 size = rectTransform.sizeDelta;
                    // One extra row is reserved beyond the item count: for 3 files with item
                    // height 100, the height is (3 + 1) * (100 + 50) = 600.
                    size.y = ((i + 1) * (itemSize.y + 50));
                    rectTransform.sizeDelta = size;
                }
            }
        }
        /// <summary>
        /// Entry point for the listing reply: it replaces data with the JSON parsed into s_action,
        /// then rebuilds the list from it.
        /// </summary>
        public void SetFileInfo(string strData)
        {
            data = JsonUtility.FromJson<s_action>(strData);
            this.Populate();
        }
    }
    /// <summary>
    /// Three-way choice of dampener stiffness, stored in the selected component's attribute named
    /// selected.
    /// </summary>
    public class ComponentConfigDampeners : ComponentConfigPanel
    {
        public ToggleButtonGroup m_ToggleButtonGroup;
        public override void Setup()
        {
            isInitialising = true;

            ApplicationManager ap = ApplicationManager.instance;
            int id = ap.selectedComponentRowId;
            // Reads the stored choice; with no row, strVal stays empty.
            query q = ap.ExecuteQuery("SELECT value as selected FROM attribs WHERE title = 'selected' AND applied = 'true' AND configured_model_id = '" + id + "' AND model_id = (select value from sim_states where param = 'model_id')");
            string strVal = string.Empty;
            foreach (rows row in q.rows)
            {
                strVal = Util.GetFieldValue(row, "selected");
            }
            // Maps Hard, Medium and Soft to button indices 0, 1 and 2; an empty or unknown value
            // leaves the group as it already is.
            switch (strVal)
            {
                case "Hard":
                    m_ToggleButtonGroup.SetButtonActive(0);
                    break;
                case "Medium":
                    m_ToggleButtonGroup.SetButtonActive(1);
                    break;
                case "Soft":
                    m_ToggleButtonGroup.SetButtonActive(2);
                    break;
            }
            isInitialising = false;
        }
        /// <summary>
        /// Each click handler passes the attribute name selected, its label and sync "true" to the
        /// base panel's updateAttribs at once, with no dirty flag.
        /// </summary>
        public void ClickHard()
        {
            string sync = "true";
            string attr = "selected";
            string hard = "Hard";

            updateAttribs(attr, hard, sync);
        }
        public void ClickMedium()
        {
            string sync = "true";
            string attr = "selected";
            string medium = "Medium";

            updateAttribs(attr, medium, sync);
        }
        public void ClickSoft()
        {
            string sync = "true";
            string attr = "selected";
            string soft = "Soft";

            updateAttribs(attr, soft, sync);
        }
    }
    /// <summary>
    /// Edits governor mode, start mode, head speed and the three-slider escdata record of the
    /// selected ESC, and writes them back only when the panel is disabled after a user change.
    /// </summary>
    public class ComponentConfigESC : ComponentConfigPanel
    {
        /// <summary>
        /// Holds the values Setup reads from the model and the figures derived from them;
        /// FlEqGovReqHeadRPM keeps 1500 when no stored value is found.
        /// </summary>
        public class EscInfo
        {
            public float FlEqGovMode;
            public float FlEqGovReqHeadRPM = 1500.0f;
            public float FlEqESCSlowRampTC = 2.0f;
            public bool FlEqESCBraking;
            public float FlEqMainGearTeeth;
            public float FlEqPinionGearTeeth;
            public float EngineMaxRPM;
            public float FlightVoltage;
            public float KV;
            public float maxRPM;
            public float overheadThreshold;
            public float gearing;
            public float maxRPMSlider;
        }
        [SerializeField]
        SettingsSwitch m_NormalSwitch;
        [SerializeField]
        Dropdown m_GovernorModeDropdown;
        [SerializeField]
        Dropdown m_StartModeDropdown;
        [SerializeField]
        SettingsSlider m_GovernorRpmSlider;
        [SerializeField]
        SettingsSlider m_GovernorRpmSlider0;
        [SerializeField]
        SettingsSlider m_GovernorRpmSlider1;
        [SerializeField]
        SettingsSlider m_GovernorRpmSlider2;
        [SerializeField]
        GameObject m_RpmPanel;
        [SerializeField]
        GameObject m_NormalPanel;

        /// <summary>
        /// Set only by the change handlers, outside initialisation; OnDisable saves and then clears
        /// it.
        /// </summary>
        [SerializeField]
        bool m_IsDirty;
        [SerializeField]
        EscInfo esc = new EscInfo();

        public override void OnEnable()
        {
            base.OnEnable();
        }
        /// <summary>
        /// Each save step has its own try/catch, so an exception in one step is logged and the
        /// later steps still run.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            if (m_IsDirty)
            {
                try
                {
                    ApplicationManager ap = ApplicationManager.instance;
                    // The dropdown index itself is stored, and Setup assigns it back as the
                    // dropdown value.
                    string val = m_GovernorModeDropdown.value.ToString();
                    string sync = "true";
                    string attr = "FlEqGovMode";
                    updateAttribs(attr, val, sync);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                try
                {
                    ApplicationManager ap = ApplicationManager.instance;
                    int mode = m_StartModeDropdown.value;
                    string val = "6";
                    // Dropdown index 0 is stored as 6 and index 1 as 2; any other index keeps the
                    // default 6. Setup maps these back the same way.
                    switch (mode)
                    {
                        case 0:
                            val = "6";
                            break;
                        case 1:
                            val = "2";
                            break;
                    }
                    string sync = "true";
                    string attr = "FlEqESCSlowRampTC";
                    updateAttribs(attr, val, sync);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                try
                {
                    ApplicationManager ap = ApplicationManager.instance;
                    float headSpeed = m_GovernorRpmSlider.GetValueAsFloat();
                    // Invariant culture keeps a dot as decimal separator whatever the system
                    // locale, matching the invariant float.Parse in Setup.
                    string val = headSpeed.ToString(CultureInfo.InvariantCulture);
                    string sync = "true";
                    string attr = "FlEqGovReqHeadRPM";
                    updateAttribs(attr, val, sync);
                    ESCData data = new ESCData();
                    data.rpm1 = m_GovernorRpmSlider0.GetValueAsFloat();
                    data.rpm2 = m_GovernorRpmSlider1.GetValueAsFloat();
                    data.rpm3 = m_GovernorRpmSlider2.GetValueAsFloat();
                    // This escdata is serialised from a fresh ESCData holding only the three rpm
                    // slider values.
                    string escdata = JsonUtility.ToJson(data);

                    updateAttribs("escdata", escdata, sync);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                try
                {
                    ApplicationManager ap = ApplicationManager.instance;
                    int id = ap.selectedComponentRowId;
                    string configId = id.ToString();

                    ESCData data = null;

                    // Reads escdata as stored for this component, then takes its mode from the
                    // normal switch before writing it again.
                    query q = ap.ExecuteQuery("SELECT (SELECT value FROM attribs WHERE title = 'FlEqGovMode' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGovMode,(SELECT value FROM attribs WHERE title = 'FlEqGovReqHeadRPM' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGovReqHeadRPM,(SELECT value FROM attribs WHERE title = 'FlEqESCSlowRampTC' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqESCSlowRampTC,(SELECT value FROM attribs WHERE title = 'FlEqESCBraking' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqESCBraking,(SELECT value FROM attribs WHERE title = 'escdata' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as escdata");
                    if (q != null)
                    {
                        foreach (rows row in q.rows)
                        {
                            string strVal = Util.GetFieldValue(row, "escdata");
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                data = JsonUtility.FromJson<ESCData>(strVal);
                            }
                        }
                    }
                    // The switch state drives both which panel shows and the mode written: on
                    // gives mode 1, off gives mode 0.
                    if (m_NormalSwitch.isOn)
                    {
                        m_NormalPanel.SetActive(true);
                        m_RpmPanel.SetActive(false);

                        data.mode = 1;
                    }
                    else
                    {
                        m_NormalPanel.SetActive(false);
                        m_RpmPanel.SetActive(true);

                        data.mode = 0;
                    }
                    // The switch state is also kept as the normalMode setting, which Setup reads
                    // to restore the switch.
                    ap.SetSetting("normalMode", m_NormalSwitch.isOn ? "true" : "false");
                    string sync = "true";
                    string escdata = JsonUtility.ToJson(data);
                    updateAttribs("escdata", escdata, sync);
                    PluginEvent evt = new PluginEvent();
                    // The plugin receives the mode as its decimal text, "1" or "0".
                    evt.arg1 = data.mode.ToString();
                    ap.SendPluginEvent("setEscMode", evt);

                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                // Cleared even if a step above threw, so the same edit is not saved again on the
                // next disable.
                m_IsDirty = false;
            }
        }
        /// <summary>
        /// Fills the controls from the component's stored attribs, then works out figures from
        /// model-wide attribs and sets slider ranges from model settings.
        /// </summary>
        public override void Setup()
        {
            try
            {
                // Handlers ignore the programmatic dropdown, slider and switch changes below while
                // this is set. If an exception skips the reset at the end, the catch clears it.
                isInitialising = true;

                ApplicationManager ap = ApplicationManager.instance;
                DatabaseManager mgr = DatabaseManager.instance;

                ESCData data = null;
                int id = ap.selectedComponentRowId;
                string configId = id.ToString();

                // Same five-value query OnDisable uses; a single row is expected.
                query q = ap.ExecuteQuery("SELECT (SELECT value FROM attribs WHERE title = 'FlEqGovMode' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGovMode,(SELECT value FROM attribs WHERE title = 'FlEqGovReqHeadRPM' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqGovReqHeadRPM,(SELECT value FROM attribs WHERE title = 'FlEqESCSlowRampTC' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqESCSlowRampTC,(SELECT value FROM attribs WHERE title = 'FlEqESCBraking' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqESCBraking,(SELECT value FROM attribs WHERE title = 'escdata' AND applied = 'true' AND configured_model_id = '" + configId + "' AND model_id = (select value from sim_states where param = 'model_id')) as escdata");
                if (q != null)
                {
                    foreach (rows row in q.rows)
                    {
                        string strVal = Util.GetFieldValue(row, "FlEqGovMode");
                        if (!string.IsNullOrEmpty(strVal))
                        {
                            // int.Parse throws on non-integer text; the outer catch then logs,
                            // clears isInitialising, and skips the rest of Setup.
                            m_GovernorModeDropdown.value = int.Parse(strVal);
                        }
                        strVal = Util.GetFieldValue(row, "FlEqESCSlowRampTC");
                        if (!string.IsNullOrEmpty(strVal))
                        {
                            int timeconstant = int.Parse(strVal);
                            // Only 6 and 2 select a start mode; any other stored number leaves the
                            // dropdown unchanged.
                            if (timeconstant == 6)
                            {
                                m_StartModeDropdown.value = 0;
                            }
                            else if (timeconstant == 2)
                            {
                                m_StartModeDropdown.value = 1;
                            }
                        }
                        strVal = Util.GetFieldValue(row, "FlEqGovReqHeadRPM");
                        if (!string.IsNullOrEmpty(strVal))
                        {
                            float headSpeed = float.Parse(strVal, CultureInfo.InvariantCulture);
                            m_GovernorRpmSlider.SetValue(headSpeed);
                            esc.FlEqGovReqHeadRPM = headSpeed;
                        }
                        strVal = Util.GetFieldValue(row, "escdata");
                        if (!string.IsNullOrEmpty(strVal))
                        {
                            data = JsonUtility.FromJson<ESCData>(strVal);
                        }
                        if (data != null)
                        {
                            // Any nonzero mode turns the switch on; the normalMode setting read
                            // further down sets the switch again.
                            m_NormalSwitch.isOn = (data.mode == 0 ? false : true);
                            m_GovernorRpmSlider0.SetValue(data.rpm1);
                            m_GovernorRpmSlider1.SetValue(data.rpm2);
                            m_GovernorRpmSlider2.SetValue(data.rpm3);
                        }
                    }
                }
                // These values are read across the whole model, not per component; FlightVoltage
                // is the sum of every applied FlightVoltage attribute.
                q = ap.ExecuteQuery("SELECT (SELECT value FROM attribs WHERE title = 'FlEqMainGearTeeth' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqMainGearTeeth,(SELECT value FROM attribs WHERE title = 'FlEqPinionGearTeeth' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlEqPinionGearTeeth,(SELECT value FROM attribs WHERE title = 'EngineMaxRPM' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as EngineMaxRPM, (SELECT sum(value) FROM attribs WHERE title = 'FlightVoltage' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as FlightVoltage, (SELECT value FROM attribs WHERE title = 'KV' AND applied = 'true' AND model_id = (select value from sim_states where param = 'model_id')) as KV");
                if (q != null)
                {
                    foreach (rows row in q.rows)
                    {
                        esc.FlEqMainGearTeeth = Util.GetFieldValueAsInt(row, "FlEqMainGearTeeth");
                        esc.FlEqPinionGearTeeth = Util.GetFieldValueAsInt(row, "FlEqPinionGearTeeth");
                        esc.EngineMaxRPM = Util.GetFieldValueAsInt(row, "EngineMaxRPM");
                        esc.FlightVoltage = Util.GetFieldValueAsFloat(row, "FlightVoltage");
                        esc.KV = Util.GetFieldValueAsFloat(row, "KV");
                    }
                }
                // Example: 22.2 V and KV 1000 give maxRPM 22200 and overheadThreshold 22.2 / 3.7 *
                // 3.3 * 1000 = 19800.
                esc.maxRPM = esc.FlightVoltage * esc.KV;
                esc.overheadThreshold = (esc.FlightVoltage / 3.7f * 3.3f) * esc.KV;
                // Keeps maxRPM at least 1 when voltage or KV is missing or zero.
                if (esc.maxRPM < 1.0f)
                {
                    esc.maxRPM = 1.0f;
                }
                // All operands are floats, so this is not integer division; 120 main teeth over 12
                // pinion teeth give 10, making overheadThreshold 1980 and maxRPMSlider 2220 in the
                // example. A zero pinion count gives infinity or NaN, with no exception.
                esc.gearing = esc.FlEqMainGearTeeth / esc.FlEqPinionGearTeeth;
                esc.overheadThreshold = esc.overheadThreshold / esc.gearing;
                esc.maxRPMSlider = esc.maxRPM / esc.gearing;

                // Raises the limit to the stored head speed, e.g. 2500 instead of 2220, so the
                // stored value stays within range.
                if (esc.maxRPMSlider < esc.FlEqGovReqHeadRPM)
                {
                    esc.maxRPMSlider = esc.FlEqGovReqHeadRPM;
                }

                // Slider limits come from model settings and fall back to 0 when a setting is
                // absent.
                float min = mgr.GetModelSettingAsFloat(ap.modelConfigId, "FlEqGovMinHeadRPM", 0.0f);
                float max = mgr.GetModelSettingAsFloat(ap.modelConfigId, "FlEqGovMaxHeadRPM", 0.0f);
                m_GovernorRpmSlider.minValue = min;
                m_GovernorRpmSlider.maxValue = max;
                // The three rpm sliders get limits only when an escdata record was found.
                if (data != null)
                {
                    m_GovernorRpmSlider0.minValue = min;
                    m_GovernorRpmSlider1.minValue = min;
                    m_GovernorRpmSlider2.minValue = min;
                    m_GovernorRpmSlider0.maxValue = max;
                    m_GovernorRpmSlider1.maxValue = max;
                    m_GovernorRpmSlider2.maxValue = max;
                }

                bool normalMode = ap.GetSettingAsBool("normalMode", false);

                m_NormalSwitch.isOn = normalMode;
                ModelController controller = ap.modelController;
                // Panels are switched only for helicopter models; for other types the normal panel
                // is hidden and the rpm panel is left untouched.
                if (controller.modelAvatar.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
                {
                    if (m_NormalSwitch.isOn)
                    {
                        m_NormalPanel.SetActive(true);
                        m_RpmPanel.SetActive(false);
                    }
                    else
                    {
                        m_NormalPanel.SetActive(false);
                        m_RpmPanel.SetActive(true);
                    }
                }
                else
                {
                    m_NormalPanel.SetActive(false);
                }
                isInitialising = false;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                isInitialising = false;
            }
        }
        /// <summary>
        /// All four handlers ignore calls during Setup and only mark the panel dirty; the actual
        /// save happens in OnDisable.
        /// </summary>
        public void OnGovernorModeChanged(int val)
        {
            if (isInitialising) { return; }

            m_IsDirty = true;
        }
        public void OnStartModeChanged(int val)
        {
            if (isInitialising) { return; }

            m_IsDirty = true;
        }
        public void OnGovernorRpmChanged()
        {
            if (isInitialising) { return; }

            m_IsDirty = true;
        }
        public void OnNormalSwitchChanged()
        {
            if (isInitialising) { return; }

            m_IsDirty = true;
        }
    }

    /// <summary>
    /// Declares no members beyond empty Start and Update, so its behaviour comes from
    /// ComponentConfigPanel.
    /// </summary>
    public class ComponentConfigFixedWingGyro : ComponentConfigPanel
    {
        void Start()
        {
            
        }

        void Update()
        {
        }
    }
}
