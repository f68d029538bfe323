/*
 * Wraps a Unity UI slider, two step buttons and a text readout so that a numeric setting can be
 * edited, shown with a unit suffix and passed on to ApplicationManager. Start, and then each
 * Update, look up any missing Slider, SliderButtonLeft and SliderButtonRight children by name.
 * Each Update then copies minValue and maxValue onto the slider and rewrites the ValueTxt readout.
 * OnSliderChanged notifies valueChanged listeners, then stores or forwards the value depending on
 * whether settingType is empty. Start and SetupMinMax raise isInitialising while they rewrite the
 * slider, so OnSliderChanged ignores those changes.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace weldetro
{
    /// <summary>
    /// Start and Update also run in the editor, so child lookup, range setup and readout text
    /// refresh while the object is being edited.
    /// </summary>
    [ExecuteInEditMode]
    public class SettingsSlider : UIElement
    {
        /// <summary>
        /// Chooses the unit text that Update appends, after a space, to the readout; None appends
        /// nothing.
        /// </summary>
        public enum Suffix
        {
            None,
            Degrees,
            MilesPerHour,
            MBar,
            DegreesCentigrade,
            Percentage,
            DegreesPerSecond,
            Seconds,
            MilliMeters,
            Grams
        };

        // Setting name. E.g. FuelMixture.
        [SerializeField]
        private string m_SettingName = string.Empty;
        public string settingName { get { return m_SettingName; } set { m_SettingName = value; } }

        // E.g. Aircraft.
        [SerializeField]
        private string m_SettingType = string.Empty;
        /// <summary>
        /// When empty, OnSliderChanged saves the value as a system setting; otherwise it sends a
        /// plugin event carrying this type and the setting name.
        /// </summary>
        public string settingType { get { return m_SettingType; } set { m_SettingType = value; } }

        [SerializeField]
        private UnityEngine.UI.Button m_SliderButtonLeft;
        public UnityEngine.UI.Button sliderButtonLeft { get { return m_SliderButtonLeft; } set { m_SliderButtonLeft = value; } }

        [SerializeField]
        private UnityEngine.UI.Button m_SliderButtonRight;
        public UnityEngine.UI.Button sliderButtonRight { get { return m_SliderButtonRight; } set { m_SliderButtonRight = value; } }

        [SerializeField]
        private UnityEngine.UI.Slider m_Slider;
        public UnityEngine.UI.Slider slider { get { return m_Slider; } set { m_Slider = value; } }

        [SerializeField]
        private string m_LabelText = string.Empty;
        public string labelText { get { return m_LabelText; } set { m_LabelText = value; } }

        [SerializeField]
        private Suffix m_Suffix;
        public Suffix suffix { get { return m_Suffix; } set { m_Suffix = value; } }

        [SerializeField]
        private string m_Data = string.Empty;
        public string data { get { return m_Data; } set { m_Data = value; } }

        /// <summary>
        /// Passed unchanged to valueChanged listeners so they can tell which control fired; -1 is
        /// the default.
        /// </summary>
        [SerializeField]
        private int m_EventData = -1;
        public int eventData { get { return m_EventData; } set { m_EventData = value; } }

        [SerializeField]
        private bool m_Enable = true;
        public bool enable
        {
            get { return m_Enable; }
            // Only acts on a real change; it writes all three references, so the slider and both
            // buttons must already be assigned.
            set
            {
                if (m_Enable != value)
                {
                    m_Enable = value;
                    m_Slider.interactable = m_Enable;
                    m_SliderButtonLeft.interactable = m_Enable;
                    m_SliderButtonRight.interactable = m_Enable;
                }
            }
        }

        /// <summary>
        /// While true, OnSliderChanged returns at once; Start and SetupMinMax set it around their
        /// own writes to the slider.
        /// </summary>
        [SerializeField]
        private bool m_IsInitialising = false;
        public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }

        [SerializeField]
        private float m_MinValue = 0.0f;
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; } }

        [SerializeField]
        private float m_MaxValue = 100.0f;
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }

        /// <summary>
        /// Steps applied by RightButtonClick and LeftButtonClick respectively.
        /// </summary>
        [SerializeField]
        private float m_IncreamentValue = 1.0f;
        [SerializeField]
        private float m_DecreamentValue = 1.0f;

        /// <summary>
        /// When true the readout shows m_NumDecimals decimal places; when false it shows the value
        /// truncated to an int.
        /// </summary>
        [SerializeField]
        private bool m_ShowFloatText = false;

        [SerializeField]
        private int m_NumDecimals = 3;

        void Start()
        {
            isInitialising = true;

            // Only the slider is looked up here; the buttons are looked up later in Update.
            if (!slider)
            {
                GameObject slider1 = Util.FindChildByName(gameObject, "Slider");
                if (slider1)
                {
                    slider = slider1.GetComponent<UnityEngine.UI.Slider>();
                }
            }

            if (slider)
            {
                slider.minValue = minValue;
                slider.maxValue = maxValue;
                // Brings an out-of-range value stored on the slider inside the configured range
                // before the first readout.
                slider.value = Mathf.Clamp(slider.value, minValue, maxValue);
            }

            isInitialising = false;
        }

        /// <summary>
        /// Copies the configured range onto the slider and clamps its value, restoring the caller's
        /// isInitialising state afterwards so nested use does not clear a guard set by Start.
        /// </summary>
        void SetupMinMax()
        {
            if (slider)
            {
                // Also runs when the value sits exactly on a bound, e.g. min 0, max 100, value
                // 100: the range is reapplied even though nothing is out of range.
                if (slider.minValue != minValue || slider.maxValue != maxValue || slider.value <= minValue || slider.value >= maxValue)
                {
                    bool bInit = isInitialising;
                    isInitialising = true;
                    slider.minValue = minValue;
                    slider.maxValue = maxValue;
                    slider.value = Mathf.Clamp(slider.value, minValue, maxValue);
                    isInitialising = bInit;
                }
            }
        }

        /// <summary>
        /// Runs every frame: it repeats the child lookups for any missing reference, so objects
        /// created or renamed later are still picked up.
        /// </summary>
        void Update()
        {
            if (!sliderButtonLeft)
            {
                GameObject sliderButtonLeft1 = Util.FindChildByName(gameObject, "SliderButtonLeft");
                if (sliderButtonLeft1)
                {
                    sliderButtonLeft = sliderButtonLeft1.GetComponent<UnityEngine.UI.Button>();
                }
            }

            if (!sliderButtonRight)
            {
                GameObject sliderButtonRight1 = Util.FindChildByName(gameObject, "SliderButtonRight");
                if (sliderButtonRight1)
                {
                    sliderButtonRight = sliderButtonRight1.GetComponent<UnityEngine.UI.Button>();
                }
            }

            if (!slider)
            {
                GameObject slider1 = Util.FindChildByName(gameObject, "Slider");
                if (slider1)
                {
                    slider = slider1.GetComponent<UnityEngine.UI.Slider>();
                }
            }

            // Keeps the slider in step with minValue and maxValue if another script changes them
            // after Start.
            SetupMinMax();

            GameObject valueTxt = Util.FindChildByName(gameObject, "ValueTxt");
            if (valueTxt)
            {
                Text t = valueTxt.GetComponent<Text>();
                if (t)
                {
                    // Format "N" plus the count uses the current culture, e.g. 3 decimals turns
                    // 1234.5 into "1,234.500" under an English culture.
                    if (m_ShowFloatText)
                    {
                        t.text = slider.value.ToString("N" + m_NumDecimals);
                    }
                    else
                    {
                        // The cast truncates toward zero, e.g. 12.9 shows as "12" and -0.5 as "0".
                        t.text = ((int)slider.value).ToString();
                    }

                    switch (suffix)
                    {
                        case Suffix.None:
                            {
                                break;
                            }
                        case Suffix.Degrees:
                            {
                                t.text += " degrees";
                                break;
                            }
                        case Suffix.MilesPerHour:
                            {
                                t.text += " mph";
                                break;
                            }
                        case Suffix.MBar:
                            {
                                t.text += " mbar";
                                break;
                            }
                        case Suffix.DegreesCentigrade:
                            {
                                t.text += " C";
                                break;
                            }
                        case Suffix.Percentage:
                            {
                                t.text += " %";
                                break;
                            }
                        case Suffix.DegreesPerSecond:
                            {
                                t.text += " deg /s";
                                break;
                            }
                        case Suffix.Seconds:
                            {
                                t.text += " s";
                                break;
                            }
                        case Suffix.MilliMeters:
                            {
                                t.text += " mm";
                                break;
                            }
                        case Suffix.Grams:
                            {
                                t.text += " g";
                                break;
                            }
                    }
                }
            }
        }

        public void LeftButtonClick()
        {
            if (slider)
            {
                // Unity's Slider clamps the assigned value to its range, e.g. value 0.5 with step
                // 1 and min 0 becomes 0.
                slider.value = slider.value - m_DecreamentValue;
            }
        }

        public void RightButtonClick()
        {
            if (slider)
            {
                slider.value = slider.value + m_IncreamentValue;
            }
        }

        /// <summary>
        /// Raised first in OnSliderChanged, with eventData, before any setting is stored.
        /// </summary>
        [SerializeField]
        public event UnityAction<int> valueChanged;

        /// <summary>
        /// Runs only for changes made outside initialisation.
        /// </summary>
        public void OnSliderChanged()
        {
            if (isInitialising)
            {
                return;
            }

            if (valueChanged != null)
            {
                valueChanged(eventData);
            }

            ApplicationManager am = ApplicationManager.instance;

            // With no settingType, the value is stored as a system setting using invariant
            // formatting, e.g. "0.5". HandleSetting then receives current-culture text, which
            // under a comma-decimal culture is "0,5".
            if (settingType == string.Empty)
            {
                if (am)
                {
                    am.SetSystemSetting(m_SettingName, slider.value.ToString(CultureInfo.InvariantCulture));
                }
                if (am)
                {
                    am.HandleSetting(m_SettingName, slider.value.ToString());
                }
            }
            else
            {
                if (am)
                {
                    am.HandleSetting(m_SettingName, slider.value.ToString());
                }

                // The plugin event carries the setting type, the setting name and the
                // current-culture value text as arg1, arg2 and arg3.
                PluginEvent ev = new PluginEvent();
                ev.arg1 = settingType;
                ev.arg2 = settingName;
                ev.arg3 = slider.value.ToString();

                if (am)
                {
                    am.SendPluginEvent("onSliderChanged", ev);
                }
            }
        }

        /// <summary>
        /// Parse failures are logged, not thrown. The slider then keeps its previous value.
        /// The text is read with the invariant culture.
        /// </summary>
        public void SetValue(string val)
        {
            try
            {
                // Applies the range first, so Unity's clamp on assignment uses minValue and
                // maxValue rather than whatever the slider held before.
                SetupMinMax();
                float fval = float.Parse(val, CultureInfo.InvariantCulture);
                slider.value = fval;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        /// <summary>
        /// Unlike SetupMinMax, this assignment is not wrapped in isInitialising; the value is
        /// clamped to the range that was just applied.
        /// </summary>
        public void SetValue(float val)
        {
            SetupMinMax();
            slider.value = val;
        }

        /// <summary>
        /// Truncates toward zero, the same way as the integer readout in Update.
        /// </summary>
        public int GetValueAsInt()
        {
            return (int)slider.value;
        }

        public float GetValueAsFloat()
        {
            return slider.value;
        }
    }
}
