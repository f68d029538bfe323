/*
 * Binds one transmitter function to a joystick axis or button and shows its live state. Each
 * Update reads the shared player input state, refreshes the axis and button tracking objects, and,
 * while an assignment is running, looks for a clear axis motion or button press before the time
 * limit. A chosen mapping is kept in cmap with isAxis/isButton, written as JSON to the rx_map
 * table, saved through the owning item and followed by an adapter-mode plugin event. The same
 * frame turns the mapped input into a value clamped to ±0.8, drives the sliders and panel
 * highlight, and reports the function state through SetFMode.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using System;
using weldetro.json;

namespace weldetro
{
    public class ChannelAssignControl : MonoBehaviour
    {
        [SerializeField]
        private channel_object m_DetectedChannel;

        [SerializeField]
        private int m_Channel;

        [SerializeField]
        private Image m_BgPanel;

        [SerializeField]
        private Dropdown m_DropDown;

        [SerializeField]
        private RangeSlider m_MinMaxSlider;

        [SerializeField]
        private SettingsSwitch m_Reverse;

        [SerializeField]
        private SettingsSwitch m_ToggleMode;

        /// <summary>
        /// Owning list item; most handlers read its isInitialising, function and model type with no
        /// null check, so it must be set before they run.
        /// </summary>
        [SerializeField]
        private ChannelAssignItem m_Owner;

        [SerializeField]
        private Slider m_PositionSlider;

        [SerializeField]
        private Button m_InputButton;

        [SerializeField]
        private Text m_DebugText;

        [SerializeField]
        private Text m_InputText;

        /// <summary>
        /// Time.time when the current assignment started; GetAssignTimeLeft measures from it.
        /// </summary>
        [SerializeField]
        private float m_AssignTime;

        /// <summary>
        /// Starts as 32 null slots; InitChannels must fill them before anything calls Reset or
        /// Update on an entry.
        /// </summary>
        [SerializeField]
        private List<channel_object> m_AxisObjects = new List<channel_object>(new channel_object[32]);

        [SerializeField]
        private List<channel_object> m_ButtonObjects = new List<channel_object>(new channel_object[32]);

        /// <summary>
        /// Index in the merged axis-then-button list of the last detected channel, -1 before any
        /// detection.
        /// </summary>
        [SerializeField]
        private int m_ChannelIndex = -1;

        [SerializeField]
        private int m_ButtonIndex = -1;

        /// <summary>
        /// Assigned input, -1 for none; an index into rawAxes when isAxis, otherwise a bit position
        /// in the buttonValues mask.
        /// </summary>
        [SerializeField]
        private int m_CMap;

        [SerializeField]
        private int m_Id = -1;

        /// <summary>
        /// Seconds an assignment may run before UpdateAssignment ends it.
        /// </summary>
        [SerializeField]
        private float m_MaxAssignTime = 10.0f;

        [SerializeField]
        private bool m_IsAxis = true;

        [SerializeField]
        [Tooltip("Use to know if the user is assigning input.")]
        private bool m_IsAssigning;

        [SerializeField]
        private bool m_IsButton;

        /// <summary>
        /// Set while this control rebuilds its own UI, so the click and dropdown handlers return
        /// early instead of treating the changes as user input.
        /// </summary>
        [SerializeField]
        private bool m_IsInitialising;

        [SerializeField]
        private bool m_ReverseSlider;

        [SerializeField]
        private bool m_IsToggleMode;

        /// <summary>
        /// Whether axisValue was inside the slider window on the previous frame; toggle mode flips
        /// isActive only on the frame it enters.
        /// </summary>
        [SerializeField]
        private bool m_WasActive;

        [SerializeField]
        private bool m_IsActive;

        /// <summary>
        /// Button bitmasks copied from the input state at the start of each Update; bit n is button
        /// n.
        /// </summary>
        [SerializeField]
        private int m_PrevButtons;

        [SerializeField]
        private int m_CurrentButtons;

        [SerializeField]
        private int m_NumButtons;

        [SerializeField]
        [ColorPalette("PanelHighlight")]
        private Color m_HighlightColour = new Color32(182, 124, 0, 255);

        [SerializeField]
        [ColorPalette("PanelHighlight")]
        private Color m_NormalColour = new Color32(77, 131, 37, 255);

        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue;

        /// <summary>
        /// Mapped value shown on the sliders, clamped to -0.8..0.8 in Update.
        /// </summary>
        [SerializeField]
        public float axisValue;

        [SerializeField]
        public bool isOtherActive;

        /// <summary>
        /// Position in these lists is the channel number GetSpektrumChannel returns and the index
        /// into playerInputState.functions; the plane list differs only at positions 4 and 5.
        /// </summary>
        public static List<string> spektrumChannelNames = new List<string> { "Throttle", "Aileron", "Elevator", "Rudder", "Gyro", "Collective Pitch", "Aux2", "Aux3", "Normal", "IdleUp", "ThrottleHold" };
        public static List<string> spektrumChannelPlaneNames = new List<string> { "Throttle", "Aileron", "Elevator", "Rudder", "Gear", "Flaps", "Aux2", "Aux3", "Normal", "IdleUp", "ThrottleHold" };

        public int id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public channel_object detectedChannel
        {
            get { return m_DetectedChannel; }
            set { m_DetectedChannel = value; }
        }

        public int channelIndex
        {
            get { return m_ChannelIndex; }
            set { m_ChannelIndex = value; }
        }

        public int buttonIndex
        {
            get { return m_ButtonIndex; }
            set { m_ButtonIndex = value; }
        }

        public RangeSlider minMaxSlider
        {
            get { return m_MinMaxSlider; }
            set { m_MinMaxSlider = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }

        public SettingsSwitch reverse
        {
            get { return m_Reverse; }
            set { m_Reverse = value; }
        }

        public bool isButton
        {
            get { return m_IsButton; }
            set { m_IsButton = value; }
        }

        public bool isAxis
        {
            get { return m_IsAxis; }
            set { m_IsAxis = value; }
        }

        public bool reverseSlider
        {
            get { return m_ReverseSlider; }
            set { m_ReverseSlider = value; }
        }

        public bool isAssigning
        {
            get
            {
                return m_IsAssigning;
            }

            set
            {
                // Acts only on a real change, so writing the same value again sends no plugin
                // event. The event carries "true" or "false" as text; the input button then shows
                // the normal colour while assigning and the highlight colour otherwise.
                if(m_IsAssigning != value)
                {
                    m_IsAssigning = value;

                    PluginEvent evt = new PluginEvent();
                    evt.arg1 = m_IsAssigning == false ? "false" : "true";
                    ApplicationManager.instance.SendPluginEvent("setAssigningInput", evt);

                    if (value)
                    {
                        if (m_InputButton)
                        {
                            ColorBlock cb = m_InputButton.colors;
                            cb.normalColor = normalColour;
                            m_InputButton.colors = cb;
                        }
                    }
                    else
                    {
                        if (m_InputButton)
                        {
                            ColorBlock cb = m_InputButton.colors;
                            cb.normalColor = highlightColour;
                            m_InputButton.colors = cb;
                        }
                    }
                }
            }
        }

        public Slider positionSlider
        {
            get { return m_PositionSlider; }
            set { m_PositionSlider = value; }
        }

        public float assignTime
        {
            set { m_AssignTime = value; }
        }

        public float maxAssignTime
        {
            get { return m_MaxAssignTime; }
            set { m_MaxAssignTime = value; }
        }

        public ChannelAssignItem owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        public int cmap
        {
            get { return m_CMap; }
            set { m_CMap = value; }
        }

        public int channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        public Color32 highlightColour
        {
            get { return m_HighlightColour; }
            set { m_HighlightColour = value; }
        }

        public Color32 normalColour
        {
            get { return m_NormalColour; }
            set { m_NormalColour = value; }
        }

        public int prevButtons
        {
            get { return m_PrevButtons; }
            set { m_PrevButtons = value; }
        }

        public int currentButtons
        {
            get { return m_CurrentButtons; }
            set { m_CurrentButtons = value; }
        }

        public int numButtons
        {
            get { return m_NumButtons; }
            set { m_NumButtons = value; }
        }

        public bool isToggleMode
        {
            get { return m_IsToggleMode; }
            set
            {
                m_IsToggleMode = value;
                // Also moves the switch, which must be assigned; OnClickToggleMode writes
                // m_IsToggleMode instead, taking the value from the switch.
                m_ToggleMode.isOn = value;
            }
        }

        public bool isActive
        {
            get { return m_IsActive; }
            set { m_IsActive = value; }
        }

        public SettingsSwitch toggleMode
        {
            get { return m_ToggleMode; }
            set { m_ToggleMode = value; }
        }

        void Start()
        {
        }

        /// <summary>
        /// Order matters: InitChannels first replaces every slot with a new object, so the Reset
        /// loops below never meet the null entries the lists start with. The toggle switch is
        /// cleared while isInitialising is set, so OnClickToggleMode returns early if it fires.
        /// </summary>
        void SetupChannels()
        {
            isInitialising = true;
            toggleMode.isOn = false;

            InitChannels();

            for (int a = 0; a < m_AxisObjects.Count; a++)
            {
                channel_object obj = m_AxisObjects[a];
                obj.Reset();
            }

            for (int a = 0; a < m_ButtonObjects.Count; a++)
            {
                channel_object obj = m_ButtonObjects[a];
                obj.Reset();
            }

            isInitialising = false;
        }

        /// <summary>
        /// Feeds each axis object its raw value for this frame and widens its recorded min and max
        /// throw.
        /// </summary>
        void UpdateAxisObjects()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                WeldetroState weldetroState = app.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                // If rawAxes is shorter than the tracking list the index throws and the catch logs
                // it, skipping the later slots; at most 128 slots are visited.
                for (int a = 0; a < m_AxisObjects.Count && a < 128; a++)
                {
                    channel_object obj = m_AxisObjects[a];

                    obj.cmap = a;

                    float prevRawAxisValue = playerInputState.prevRawAxes[a];
                    float rawAxisValue = playerInputState.rawAxes[a];

                    obj.SetChannelValue(rawAxisValue);
                    obj.Update();

                    // e.g. a raw value of 0.9 above a stored max_throw of 0.7 raises both
                    // max_throw and its multiplier to 0.9.
                    if (rawAxisValue > obj.max_throw)
                    {
                        obj.max_throw = rawAxisValue;
                        obj.max_throw_multiplier = rawAxisValue;
                    }
                    if (rawAxisValue < obj.min_throw)
                    {
                        obj.min_throw = rawAxisValue;
                        obj.min_throw_multiplier = rawAxisValue;
                    }

                    // A non-finite multiplier falls back to 1.0.
                    if (!PRIBETRO.FBMath.IsFinite(obj.min_throw_multiplier))
                        obj.min_throw_multiplier = 1.0f;

                    if (!PRIBETRO.FBMath.IsFinite(obj.max_throw_multiplier))
                        obj.max_throw_multiplier = 1.0f;
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Marks each slot as a button and feeds it the live mask and its own bit.
        /// </summary>
        void UpdateButtonObjects()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                WeldetroState weldetroState = app.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                for (int a = 0; a < m_ButtonObjects.Count && a < 128; a++)
                {
                    channel_object obj = m_ButtonObjects[a];

                    obj.isButton = true;
                    obj.cmap = a;

                    bool prevButtonValue = ((playerInputState.prevButtonValues >> a) & 1) == 1;
                    bool nextButtonValue = ((playerInputState.buttonValues >> a) & 1) == 1;

                    // Each button object keeps the whole mask; XOR marks every bit that flipped
                    // since the last frame, e.g. previous 0b0101 and current 0b0110 give
                    // changedButtons 0b0011.
                    obj.prevButtonValues = obj.buttonValues;
                    obj.buttonValues = playerInputState.buttonValues;
                    obj.changedButtons = obj.prevButtonValues ^ obj.buttonValues;

                    // Bit a alone drives the value: pressed gives 1, released -1.
                    obj.SetChannelValue((nextButtonValue == true) ? 1.0f : -1.0f);
                    obj.Update();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Scans axis objects then button objects, skipping any not changed since init. An axis
        /// qualifies when its accumulated delta exceeds 0.2, its value exceeds 0.1 in magnitude and
        /// its time since input lies strictly between 0.2 and 0.6 seconds. Buttons qualify on a
        /// changed bit that is now set. A later match in the scan overwrites an earlier one.
        /// </summary>
        void UpdateDetectedChannel()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                WeldetroState weldetroState = app.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                // These start values let the first qualifying axis pass both running comparisons.
                float prevMinTimeSinceInput = float.MaxValue;
                float prevMaxTotalDelta = float.MinValue;

                List<channel_object> merged = new List<channel_object>();
                merged.AddRange(m_AxisObjects);
                merged.AddRange(m_ButtonObjects);

                for (int a = 0; a < merged.Count; a++)
                {
                    channel_object obj = merged[a];

                    if(!obj.hasChangedSinceInit)
                    {
                        continue;
                    }

                    if(!obj.isButton)
                    {
                        float ad = Mathf.Abs(obj.channel_value - obj.prev_channel_value);

                        // A later axis must also have a smaller time since input and a larger
                        // magnitude than the one already chosen, e.g. 0.5 at 0.3 s is taken, 0.7
                        // at 0.25 s replaces it, but 0.9 at 0.4 s does not.
                        if (Mathf.Abs(obj.totalDelta) > 0.2f && Mathf.Abs(obj.channel_value) > 0.1f && obj.timeSinceInput > 0.2f && obj.timeSinceInput < 0.6f && obj.timeSinceInput < prevMinTimeSinceInput && Mathf.Abs(obj.channel_value) > prevMaxTotalDelta)
                        {
                            prevMaxTotalDelta = Mathf.Abs(obj.channel_value);
                            prevMinTimeSinceInput = obj.timeSinceInput;

                            detectedChannel = obj;
                            channelIndex = a;
                        }
                    }
                    else
                    {
                        // Tests bit a, the position in the merged list, of the changed mask and of
                        // the live mask, so only a press edge, not a release, selects the object.
                        if (((obj.changedButtons >> a) & 1) == 1)
                        {
                            if (((playerInputState.buttonValues >> a) & 1) == 1)
                            {
                                //button pressed
                                detectedChannel = obj;
                                channelIndex = a;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Maps the owner's model type to the key used by GetSpektrumChannel and SetupTx; with no
        /// owner or an unlisted type it stays "heli".
        /// </summary>
        public string GetModelTypeAsString()
        {
            string txModel = "heli";

            if (!owner)
                return txModel;

            switch (owner.modelType)
            {
                case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                    {
                        txModel = "heli";
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_PLANE:
                    {
                        txModel = "plane";
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                    {
                        txModel = "drone";
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_CAR:
                    {
                        txModel = "car";
                    }
                    break;
                case Model.ModelType.E_MODEL_TYPE_MISC:
                    {
                        txModel = "misc";
                    }
                    break;
            }

            return txModel;
        }

        void OnEnable()
        {
            SetupChannels();
        }

        void OnBecameVisible()
        {

        }

        /// <summary>
        /// Rebuilds the options as None, Auto Detect, then one entry per axis and per button, so
        /// axis n sits at index n+2 and button n at n+2+numAxes. Counts are capped at 32 and a
        /// reported 0 falls back to 12; OnDropDown applies the same axis rule to decode the index.
        /// </summary>
        void SetupDropDown()
        {
            WeldetroInputManager inputManager = WeldetroInputManager.instance;

            int numAxes = inputManager.GetNumAxes();
            if (numAxes > 32)
                numAxes = 32;

            if (numAxes == 0)
                numAxes = 12;

            int numButtons = inputManager.GetNumButtons();
            if (numButtons > 32)
                numButtons = 32;

            if (numButtons == 0)
                numButtons = 12;

            if (m_DropDown)
            {
                m_DropDown.options.Clear();
                int val = 0;

                m_DropDown.options.Add(new Dropdown.OptionData("None"));
                m_DropDown.options.Add(new Dropdown.OptionData("Auto Detect"));

                // e.g. axis cmap 3 selects index 5; with cmap -1 the selection stays 0, None.
                if (channel != -1 && cmap != -1)
                {
                    val = cmap+2;
                }

                // Runs after the axis check and overrides it; with 8 axes a button selects its
                // cmap after Util.Wrap(cmap, 0, 32) plus 10.
                if (isButton && cmap != -1)
                {
                    int wrappedCmap = Util.Wrap(cmap, 0, 32);
                    val = wrappedCmap + 2 + numAxes;
                }

                for (int a = 0; a < numAxes; a++)
                {
                    string lbl = "Axis " + (a + 1);

                    Dropdown.OptionData od = new Dropdown.OptionData(lbl);
                    m_DropDown.options.Add(od);
                }

                for (int a = 0; a < numButtons; a++)
                {
                    string lbl = "Button " + (a + 1);

                    Dropdown.OptionData od = new Dropdown.OptionData(lbl);
                    m_DropDown.options.Add(od);
                }

                // Setting value can raise the dropdown's change event; callers set isInitialising
                // around this so OnDropDown, when wired to it, returns early.
                m_DropDown.value = val;
                m_DropDown.RefreshShownValue();
            }
        }

        /// <summary>
        /// Public entry that rebuilds the dropdown with the handlers muted.
        /// </summary>
        public void Setup()
        {
            isInitialising = true;
            SetupDropDown();
            isInitialising = false;
        }

        /// <summary>
        /// Returns the zero-based position of owner.function in the list for the model type, or -1
        /// if absent; only plane uses the plane list, e.g. "Flaps" gives 5 for a plane and -1 for a
        /// heli. It reads owner.function rather than the function argument, so owner must be set.
        /// </summary>
        public int GetSpektrumChannel(string function)
        {
            int spektrumChannel = -1;
            string txModel = GetModelTypeAsString();

            if (txModel == "heli")
            {
                if (spektrumChannelNames.Contains(owner.function))
                {
                    spektrumChannel = spektrumChannelNames.IndexOf(owner.function);
                }
            }
            else if (txModel == "plane")
            {
                if (spektrumChannelPlaneNames.Contains(owner.function))
                {
                    spektrumChannel = spektrumChannelPlaneNames.IndexOf(owner.function);
                }
            }
            else
            {
                if (spektrumChannelNames.Contains(owner.function))
                {
                    spektrumChannel = spektrumChannelNames.IndexOf(owner.function);
                }
            }

            return spektrumChannel;
        }

        /// <summary>
        /// Ignored during initialisation; otherwise the owner removes the control by m_Id and saves
        /// its map, and the transmitter profile is saved when one exists. Exceptions are logged,
        /// not thrown.
        /// </summary>
        public void OnClickDelete()
        {
            try
            {
                if (owner.isInitialising)
                    return;

                if (isInitialising)
                    return;

                owner.OnDeleteChannelControl(m_Id);
                owner.SaveCmap();

                Transmitter tm = Transmitter.instance;
                if (tm)
                {
                    tm.SaveCurrentProfile();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs only while assigning, after UpdateDetectedChannel. It ends the assignment on
        /// timeout, shows a countdown in the last five seconds, and commits a detection: an axis at
        /// once, a button only on a frame where its bit both changed and is down.
        /// </summary>
        void UpdateAssignment()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                WeldetroState weldetroState = app.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                UIManager um = UIManager.instance;

                float timeLeft = GetAssignTimeLeft();

                if (timeLeft <= 0.0f)
                {
                    um.HideMessageBox();
                    isAssigning = false;
                    return;
                }

                if(timeLeft < 5.0f)
                {
                    // The seconds are truncated, e.g. 4.7 shows "Timeout: 4".
                    um.ShowMessageBox("Timeout: " + (int)timeLeft, 1.0f);
                }

                if (detectedChannel != null)
                {
                    if (!detectedChannel.isButton)
                    {
                        WeldetroInputManager inputManager = WeldetroInputManager.instance;

                        if (inputManager)
                        {
                            inputManager.UpdateInputMap();
                        }
                        um.HideMessageBox();
                        // cmap must be set before UpdateSimChannel, which writes it to rx_map; the
                        // dropdown is rebuilt afterwards under isInitialising so its new selection
                        // is not handled as a fresh choice.
                        cmap = detectedChannel.cmap;
                        isAssigning = false;

                        isAxis = true;
                        isButton = false;

                        UpdateSimChannel();

                        isInitialising = true;
                        SetupDropDown();
                        isInitialising = false;
                    }
                    else
                    {
                        // Uses the detected object's cmap as the bit; if the press is no longer on
                        // its changed edge, nothing is committed this frame and the check repeats
                        // next frame while assigning.
                        if (((detectedChannel.changedButtons >> detectedChannel.cmap) & 1) == 1)
                        {
                            if (((playerInputState.buttonValues >> detectedChannel.cmap) & 1) == 1)
                            {
                                um.HideMessageBox();
                                cmap = detectedChannel.cmap;
                                isAssigning = false;

                                isAxis = false;
                                isButton = true;

                                UpdateSimChannel();

                                isInitialising = true;
                                SetupDropDown();
                                isInitialising = false;
                                return;
                            }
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
        /// Seconds remaining, e.g. started at 100 s with a 10 s limit, at Time.time 103.5 it
        /// returns 6.5; negative once expired.
        /// </summary>
        public float GetAssignTimeLeft()
        {
            float newtime = m_AssignTime + m_MaxAssignTime;
            return newtime - Time.time;
        }

        /// <summary>
        /// Left alone during assignment so the prompt set when it started stays visible. Axes are
        /// shown one-based and buttons as the raw cmap, so cmap 0 reads "Channel 1" for an axis but
        /// "Button 0" for a button.
        /// </summary>
        void UpdateButtonText()
        {
            int muxChan = cmap;

            if(!isAssigning)
            {
                if (m_InputText)
                {
                    if (muxChan >= 0)
                    {
                        if (isAxis)
                        {
                            m_InputText.text = "Channel " + (muxChan + 1).ToString();
                        }
                        else if (isButton)
                        {
                            m_InputText.text = "Button " + (muxChan).ToString();
                        }
                        else
                        {
                            m_InputText.text = "Channel " + (muxChan + 1).ToString();
                        }
                    }
                    else
                    {
                        m_InputText.text = "Not Assigned";
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame order: snapshot button masks, refresh tracking objects, run detection and
        /// assignment while assigning, update the label, then map the assigned input to axisValue.
        /// With cmap -1 it stops after setting the normal colour, so SetFMode is not called for an
        /// unassigned control.
        /// </summary>
        void Update()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;
                WeldetroState weldetroState = app.weldetroState;
                WeldetroPlayerInputState playerInputState = weldetroState.playerInputState;

                prevButtons = currentButtons;
                currentButtons = playerInputState.buttonValues;
                numButtons = playerInputState.numButtons;

                UpdateAxisObjects();
                UpdateButtonObjects();

                if (isAssigning)
                {
                    UpdateDetectedChannel();
                    UpdateAssignment();
                }

                UpdateButtonText();

                if(cmap == -1)
                {
                    m_BgPanel.color = m_NormalColour;
                    return;
                }

                // Local copy of cmap used as the axis index or button bit below; it shadows the
                // channel property.
                int channel = cmap;

                int spektrumChannel = GetSpektrumChannel(owner.function);

                float low = -0.8f;
                float high = 0.8f;

                if (cmap != -1)
                {
                    // When both flags are set, the value comes from the function array by Spektrum
                    // channel, or from the button bit at 0.8; the isAxis block below then also
                    // runs and replaces it whenever cmap indexes rawAxes.
                    if(isAxis && isButton)
                    {
                        if (spektrumChannel >= 0 && spektrumChannel < playerInputState.functions.Length)
                        {
                            float v = playerInputState.functions[spektrumChannel];

                            // The reverse switch and reverseSlider each negate, so both on cancel
                            // out.
                            if(m_Reverse.isOn)
                                v *= -1.0f;
                            if (m_ReverseSlider)
                                v *= -1.0f;

                            axisValue = v;
                        }
                        else
                        {
                            float v = (((playerInputState.buttonValues >> channel) & 1) == 1) ? 1.0f * 0.8f : 0.0f;

                            if (m_Reverse.isOn)
                                v *= -1.0f;

                            axisValue = v;
                        }
                    }

                    if(isAxis)
                    {
                        if(channel >= 0 && channel < playerInputState.rawAxes.Length)
                        {
                            float v = playerInputState.rawAxes[channel];

                            if (m_Reverse.isOn)
                                v *= -1.0f;

                            if (m_ReverseSlider)
                                v *= -1.0f;

                            axisValue = v;
                        }
                    }
                    else if(isButton)
                    {
                        // Pressed reads as low and released as high, -0.8 and 0.8, swapped when
                        // reverse is on.
                        if(m_Reverse)
                        {
                            if(m_Reverse.isOn)
                            {
                                float temp = low;
                                low = high;
                                high = temp;
                            }
                        }

                        float v = (((playerInputState.buttonValues >> channel) & 1) == 1) ? low : high;
                        axisValue = v;
                    }
                }

                // Limits every path to -0.8..0.8, e.g. a raw axis of 1.0 becomes 0.8.
                axisValue = Mathf.Clamp(axisValue, -0.8f, 0.8f);

                if (m_DebugText)
                {
                    m_DebugText.text = axisValue.ToString();
                }

                float min = minMaxSlider.minValue;
                float max = minMaxSlider.maxValue;

                float baseLow = -0.8f;
                float baseHigh = 0.8f;
                float baseRange = baseHigh - baseLow;

                // Maps the range slider values by x*2-1 to compare with axisValue, e.g. 0.25
                // becomes -0.5 and 0.75 becomes 0.5.
                min = (min * 2.0f) - 1.0f;
                max = (max * 2.0f) - 1.0f;

                if (cmap != -1)
                {
                    if (m_PositionSlider)
                    {
                        m_PositionSlider.value = axisValue;
                    }

                    if (owner.positionText)
                    {
                        // Scales to about ±100: 0.8 shows 100, and -0.3 gives -37.5, truncated to
                        // -37.
                        owner.positionText.text = ((int)(axisValue * 125)).ToString();
                    }

                    // Only strictly inside the window counts. Without toggle mode the control is
                    // active just while inside; in toggle mode isActive flips once on each entry,
                    // using m_WasActive as the previous frame's state, and leaving keeps it.
                    if (axisValue > min && axisValue < max)
                    {
                        if(!isToggleMode)
                        {
                            m_BgPanel.color = m_HighlightColour;
                            if (owner.isTxFunction)
                            {
                                app.SetFMode(owner.referenceHash, true, axisValue);
                            }
                            isActive = true;
                        }
                        else
                        {
                            if (m_WasActive == false)
                            {
                                if (isActive)
                                {
                                    m_BgPanel.color = m_NormalColour;
                                    isActive = false;
                                }
                                else
                                {
                                    m_BgPanel.color = m_HighlightColour;
                                    isActive = true;
                                }
                            }
                        }

                        m_WasActive = true;
                    }
                    else
                    {
                        // The panel goes back to the normal colour on leaving even when toggle
                        // mode keeps isActive true.
                        m_BgPanel.color = m_NormalColour;

                        if (!isToggleMode)
                        {
                            isActive = false;
                        }
                        
                        m_WasActive = false;
                    }
                }

                // Reports the current state and value on every assigned frame, after any call made
                // above.
                if (owner.isTxFunction)
                {
                    app.SetFMode(owner.referenceHash, isActive, axisValue);
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Writes the mapping as JSON into rx_map for the owner's function, saves the owner's map,
        /// then pushes adapter mode.
        /// </summary>
        void UpdateSimChannel()
        {
            try
            {
                ApplicationManager app = ApplicationManager.instance;

                string function = owner.function;
                string txModel = GetModelTypeAsString();
                int spektrumChannel = GetSpektrumChannel(owner.function) + 1;

                int actualChannel = cmap + 1;

                CMapData mapData = new CMapData();

                // Only one of axis and button carries cmap, the other is -1; with cmap -1 both end
                // up -1, which is how unassigning is stored.
                if (isButton)
                {
                    mapData.axis = -1;
                    mapData.button = cmap;
                }
                else
                {
                    mapData.axis = cmap;
                    mapData.button = -1;
                }

                string jsonStr = JsonUtility.ToJson(mapData);
                // Both the JSON and the function name pass through EscapeSqlLiteral before going
                // inside the single quotes.
                string query = "UPDATE rx_map SET cmap='" + EscapeSqlLiteral(jsonStr) + "' WHERE value='" + EscapeSqlLiteral(function) + "';";
                app.ExecuteQuery(query);

                owner.SaveCmap();
                SetupTx();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Doubles each single quote, e.g. it's becomes it''s; null gives an empty string.
        /// </summary>
        static string EscapeSqlLiteral(string value)
        {
            if (value == null)
                return string.Empty;

            return value.Replace("'", "''");
        }

        /// <summary>
        /// Clears the mapping without touching isAxis or isButton, so a later OnNextChannel starts
        /// from -1 in the same mode.
        /// </summary>
        public void OnInputUnassignClick()
        {
            if (owner.isInitialising)
                return;

            if (isInitialising)
                return;

            cmap = -1;
            UpdateSimChannel();
            Transmitter tm = Transmitter.instance;
            if(tm)
            {
                tm.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Opens an assignment window: the setter sends the plugin event, assignTime anchors the
        /// timeout, and clearing detectedChannel keeps an earlier detection from being committed.
        /// The prompt follows isAxis, yet detection accepts either kind. The profile is saved now,
        /// before any input is chosen.
        /// </summary>
        public void OnInputAssignClick()
        {
            if (owner.isInitialising)
                return;

            if (isInitialising)
                return;

            ApplicationManager app = ApplicationManager.instance;

            isAssigning = true;
            assignTime = Time.time;
            detectedChannel = null;

            if(isAxis)
            {
                if(m_InputText)
                    m_InputText.text = "Move axis to assign";
            }
            else
            {
                if (m_InputText)
                    m_InputText.text = "Press button to assign";
            }

            Transmitter rx = Transmitter.instance;
            if(rx)
            {
                rx.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// GetModelTypeAsString only returns these five keys, so arg1 is always set before the
        /// setAdapterMode event goes out.
        /// </summary>
        public void SetupTx()
        {
            ApplicationManager app = ApplicationManager.instance;

            string txModel = GetModelTypeAsString();

            PluginEvent evt = new PluginEvent();

            if (txModel == "heli")
            {
                evt.arg1 = "setTxDataHeli";
            }
            else if (txModel == "plane")
            {
                evt.arg1 = "setTxDataPlane";
            }
            else if (txModel == "drone")
            {
                evt.arg1 = "setTxDataDrone";
            }
            else if (txModel == "car")
            {
                evt.arg1 = "setTxDataCar";
            }
            else if (txModel == "misc")
            {
                evt.arg1 = "setTxDataMisc";
            }

            app.SendPluginEvent("setAdapterMode", evt);
        }

        /// <summary>
        /// Copies the switch state into the field, then saves the owner's map and the profile.
        /// </summary>
        public void OnClickToggleMode()
        {
            if (owner.isInitialising)
                return;

            if (isInitialising)
                return;

            m_IsToggleMode = m_ToggleMode.isOn;
            
            owner.SaveCmap();

            Transmitter tm = Transmitter.instance;
            if(tm)
            {
                tm.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Decodes the index laid out by SetupDropDown, read from m_DropDown.value rather than the
        /// argument. With 8 axes, index 5 assigns axis 3 and index 12 assigns button 2; 0 clears
        /// the mapping as an axis; 1 starts auto-detect like OnInputAssignClick but with an
        /// on-screen hint and no label prompt.
        /// </summary>
        public void OnDropDown(int val)
        {
            try
            {
                if (owner.isInitialising)
                    return;

                if (isInitialising)
                    return;

                WeldetroInputManager inputManager = WeldetroInputManager.instance;

                int numAxes = inputManager.GetNumAxes();
                if (numAxes > 32)
                    numAxes = 32;

                if (numAxes == 0)
                    numAxes = 12;

                int newVal = m_DropDown.value;

                if (newVal >= 2)
                {
                    if (newVal < numAxes+2)
                    {
                        cmap = newVal - 2;
                        isAxis = true;
                        isButton = false;
                        UpdateSimChannel();

                        Transmitter tm = Transmitter.instance;
                        if(tm)
                        {
                            tm.SaveCurrentProfile();
                        }
                    }
                    else
                    {
                        cmap = newVal - 2 - numAxes;
                        isAxis = false;
                        isButton = true;
                        UpdateSimChannel();

                        Transmitter tm = Transmitter.instance;
                        if (tm)
                        {
                            tm.SaveCurrentProfile();
                        }
                    }
                }
                else if (newVal == 0)
                {
                    cmap = -1;

                    isAxis = true;
                    isButton = false;
                    UpdateSimChannel();

                    Transmitter tm = Transmitter.instance;
                    if (tm)
                    {
                        tm.SaveCurrentProfile();
                    }
                }
                else if (newVal == 1)
                {
                    //Auto-detect channel 

                    ApplicationManager app = ApplicationManager.instance;
                    UIManager um = UIManager.instance;

                    isAssigning = true;
                    assignTime = Time.time;
                    detectedChannel = null;

                    um.ShowInformation("Move axis or press button to assign", 3.0f);

                    Transmitter tm = Transmitter.instance;
                    if (tm)
                    {
                        tm.SaveCurrentProfile();
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Steps cmap down through 7..-1; going below -1 wraps to 7 and switches between axis and
        /// button, e.g. an axis at -1 becomes button 7.
        /// </summary>
        public void OnPrevChannel()
        {
            if (owner.isInitialising)
                return;

            if (isInitialising)
                return;

            cmap = cmap - 1;

            if (cmap < -1)
            {
                cmap = 7;

                isAxis = !isAxis;
                // isButton follows the flipped isAxis, so exactly one is set afterwards.
                isButton = !isAxis;
            }

            UpdateSimChannel();

            Transmitter tm = Transmitter.instance;
            if (tm)
            {
                tm.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Steps cmap up through -1..7; going past 7 wraps to -1 and switches mode, e.g. axis 7
        /// becomes unassigned in button mode.
        /// </summary>
        public void OnNextChannel()
        {
            if (owner.isInitialising)
                return;

            if (isInitialising)
                return;

            cmap = cmap + 1;

            if (cmap > 7)
            {
                cmap = -1;

                isAxis = !isAxis;
                isButton = !isAxis;
            }

            UpdateSimChannel();

            Transmitter tm = Transmitter.instance;
            if(tm)
            {
                tm.SaveCurrentProfile();
            }
        }

        /// <summary>
        /// Replaces every slot with a fresh object whose input_time starts at float.MaxValue;
        /// button objects are flagged isButton, which UpdateDetectedChannel uses to choose its
        /// test.
        /// </summary>
        void InitChannels()
        {
            try
            {
                for (int a = 0; a < m_AxisObjects.Count; a++)
                {
                    channel_object c = new channel_object();
                    m_AxisObjects[a] = c;
                    c.input_time = float.MaxValue;
                }

                for (int a = 0; a < m_ButtonObjects.Count; a++)
                {
                    channel_object c = new channel_object();
                    c.isButton = true;
                    c.input_time = float.MaxValue;
                    m_ButtonObjects[a] = c;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
