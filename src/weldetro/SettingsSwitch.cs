/*
 * Drives a two-state switch whose slider holds 0 for off and 1 for on, mirrored in m_IsOn, and
 * whose background image is coloured for on, off or disabled each frame. A user toggle, either by
 * dragging to ValueToggled or by clicking to ClickToggle, reads the slider back into m_IsOn. It
 * then sends the new state to ApplicationManager.HandleSetting and raises both valueChanged and
 * valueChangedEvent. SetValueAsString and GetValueAsString convert the state to and from one of
 * four text formats, remembering which format was last loaded. isInitialising makes the toggle
 * handlers ignore the slider write made in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace weldetro
{
    public class SettingsSwitch : UIElement
    {
        /// <summary>
        /// The text spellings used for on and off, e.g. "true"/"false", "1"/"0", "yes"/"no",
        /// "True"/"False".
        /// </summary>
        public enum ValueType
        {
            True_False,   // E.g. Custom_Control_Rate
            Int_01,       // E.g. Undercarriage
            Yes_No,       // E.g. Pilot_Control
            True_False_Upper // E.g. EnableRPMBug
        };

        // E.g. Custom_Control_Rate
        [SerializeField]
        private string m_SettingName = string.Empty;
        public string settingName { get { return m_SettingName; } set { m_SettingName = value; } }

        [SerializeField]
        private UnityEngine.UI.Slider m_Slider;
        [SerializeField]
        private UnityEngine.UI.Button m_Button;

        [SerializeField]
        private UnityEngine.UI.Image m_BgImage;

        // If true, on. If false, off.
        [SerializeField]
        private bool m_IsOn;
        [SerializeField]
        private bool m_IsInitialising = false;

        [SerializeField]
        private ValueType m_ValueType;

        [SerializeField]
        private UnityEngine.Color32 m_OnColour = Color.green;
        [SerializeField]
        private UnityEngine.Color32 m_OffColour = Color.grey;
        /// <summary>
        /// Color multiplication scales all four channels, so grey (0.5, 0.5, 0.5, 1) becomes
        /// (0.075, 0.075, 0.075, 0.15), which is a dark, mostly transparent colour.
        /// </summary>
        [SerializeField]
        private UnityEngine.Color32 m_DisableColour = Color.grey * 0.15f;

        [SerializeField]
        private int m_EventData = -1;
        public int eventData { get { return m_EventData; } set { m_EventData = value; } }

        [SerializeField]
        private string m_Data = string.Empty;
        public string data { get { return m_Data; } set { m_Data = value; } }

        /// <summary>
        /// Reads true only when both the slider and the button are interactable; setting it changes
        /// both.
        /// </summary>
        public bool interactable
        {
            get
            {
                return m_Slider.interactable && m_Button.interactable;
            }
            set
            {
                m_Slider.interactable = value;
                m_Button.interactable = value;
            }
        }

        public bool isOn
        {
            // Moves the slider only when the state changes, which keeps the slider at 1 for on and
            // 0 for off.
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    UpdateSlider();
                }
            }
            get
            {
                return m_IsOn;
            }
        }

        public bool isInitialising
        {
            set
            {
                m_IsInitialising = value;
            }
            get
            {
                return m_IsInitialising;
            }
        }


        public ValueType valueType
        {
            get { return m_ValueType; }
            set { m_ValueType = value; }
        }


        [SerializeField]
        public UnityEvent valueChangedEvent = new UnityEvent();
        [SerializeField]
        public UnityAction<int> valueChanged;

        [SerializeField]
        private UnityEngine.UI.Text m_Label;


        /// <summary>
        /// Does nothing when no slider is assigned, leaving m_IsOn as the only record of the state.
        /// </summary>
        void UpdateSlider()
        {
            if (m_Slider)
            {
                if (m_IsOn)
                {
                    m_Slider.value = 1.0f;
                }
                else
                {
                    m_Slider.value = 0.0f;
                }
            }
        }

        void Start()
        {
            isInitialising = true;

            UpdateSlider();

            isInitialising = false;
        }

        void Update()
        {
            if (m_BgImage)
            {
                // A disabled switch always shows m_DisableColour, whatever its on or off state.
                if (m_Slider.interactable)
                {
                    if (m_IsOn)
                    {
                        m_BgImage.color = m_OnColour;
                    }
                    else
                    {
                        m_BgImage.color = m_OffColour;
                    }
                }
                else
                {
                    m_BgImage.color = m_DisableColour;
                }
            }

        }

        public void ValueToggled()
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                // Any slider value other than exactly 1, such as 0.6 part-way through a drag,
                // counts as off.
                m_IsOn = (m_Slider.value == 1.0f);

                ApplicationManager am = ApplicationManager.instance;
                if (am)
                {
                    // bool.ToString always gives "True" or "False", whatever valueType holds;
                    // GetValueAsString is the method that uses the stored format.
                    am.HandleSetting(settingName, isOn.ToString());
                }

                if (valueChanged != null)
                {
                    valueChanged(eventData);
                }

                if (valueChangedEvent != null)
                {
                    valueChangedEvent.Invoke();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ClickToggle()
        {
            try
            {
                if (isInitialising)
                {
                    return;
                }

                // Flips between the two ends: anything other than 1 goes to 1, so a slider left at
                // 0.4 turns on.
                if (m_Slider.value == 1.0f)
                {
                    m_Slider.value = 0.0f;
                }
                else
                {
                    m_Slider.value = 1.0f;
                }

                m_IsOn = (m_Slider.value == 1.0f);

                ApplicationManager am = ApplicationManager.instance;
                if (am)
                {
                    am.HandleSetting(settingName, isOn.ToString());
                }

                if (valueChanged != null)
                {
                    valueChanged(eventData);
                }

                if (valueChangedEvent != null)
                {
                    valueChangedEvent.Invoke();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }


        /// <summary>
        /// Matching is exact and case-sensitive. "yes" sets Yes_No and turns the switch on, while
        /// "TRUE" matches no format, keeps the previous valueType and turns it off.
        /// </summary>
        public void SetValueAsString(string sValue)
        {
            if (sValue == "true" || sValue == "false")
            {
                valueType = ValueType.True_False;
            }
            else if (sValue == "yes" || sValue == "no")
            {
                valueType = ValueType.Yes_No;
            }
            else if (sValue == "1" || sValue == "0")
            {
                valueType = ValueType.Int_01;
            }
            else if (sValue == "True" || sValue == "False")
            {
                valueType = ValueType.True_False_Upper;
            }

            isOn = sValue == "true" || sValue == "True" || sValue == "yes" || sValue == "1";
        }

        public string GetValueAsString()
        {
            string ret = string.Empty;

            // Writes the state in the last detected format, so SetValueAsString("0") followed by
            // this call returns "0".
            switch (valueType)
            {
                case ValueType.True_False:
                    {
                        ret = isOn ? "true" : "false";
                        break;
                    }
                case ValueType.Int_01:
                    {
                        ret = isOn ? "1" : "0";
                        break;
                    }
                case ValueType.Yes_No:
                    {
                        ret = isOn ? "yes" : "no";
                        break;
                    }
                case ValueType.True_False_Upper:
                    {
                        ret = isOn ? "True" : "False";
                        break;
                    }
            }

            return ret;
        }

        /// <summary>
        /// m_Label must be assigned.
        /// </summary>
        public void SetLabel(string label)
        {
            m_Label.text = label;
        }
    }
}
