using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace weldetro {
    public class TransmitterFunctionControl : MonoBehaviour {
        [SerializeField] int m_Id = -1;
        [SerializeField] int m_Channel;
        [SerializeField] bool m_Reverse;
        [SerializeField] TransmitterFunction m_Owner;
        [SerializeField] float m_AssignTime;
        [SerializeField] float m_MaxAssignTime = 10f;
        [SerializeField, Tooltip("Use to know if the user is assigning input.")] bool m_IsAssigning;
        [SerializeField] int m_CMap = -1;
        [SerializeField] bool m_IsAxis = true;
        [SerializeField] bool m_IsButton;
        [SerializeField] bool m_IsInitialising;

        [SerializeField] bool m_ReverseSlider;
        [SerializeField] bool m_IsToggleMode;
        [SerializeField] bool m_WasActive;
        [SerializeField] bool m_IsActive;

        [SerializeField] bool m_IsKeyActive;

        [SerializeField] int m_PrevButtons;
        [SerializeField] int m_CurrentButtons;
        [SerializeField] int m_NumButtons;

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue;

        [SerializeField] public float axisValue = new float();

        [SerializeField] public bool isOtherActive = new bool();

        public static List<string> spektrumChannelNames = new List<string>(new string[] {
            "Throttle", "Aileron", "Elevator", "Rudder", "Gyro", "Collective Pitch", "Aux2", "Aux3", "Normal", "IdleUp", "ThrottleHold"
        });

        public static List<string> spektrumChannelPlaneNames = new List<string>(new string[] {
            "Throttle", "Aileron", "Elevator", "Rudder", "Gear", "Flaps", "Aux2", "Aux3", "Normal", "IdleUp", "ThrottleHold"
        });

        public bool IsKeyActive {
            get {
                return m_IsKeyActive;
            }
            set {
                m_IsKeyActive = value;
            }
        }

        public int id {
            get {
                return m_Id;
            }
            set {
                m_Id = value;
            }
        }

        public float minValue {
            get {
                return m_MinValue;
            }
            set {
                m_MinValue = value;
            }
        }

        public float maxValue {
            get {
                return m_MaxValue;
            }
            set {
                m_MaxValue = value;
            }
        }

        public bool reverse {
            get {
                return m_Reverse;
            }
            set {
                m_Reverse = value;
            }
        }

        public bool isButton {
            get {
                return m_IsButton;
            }
            set {
                m_IsButton = value;
            }
        }

        public bool isAxis {
            get {
                return m_IsAxis;
            }
            set {
                m_IsAxis = value;
            }
        }

        public bool reverseSlider { get { return m_ReverseSlider; } set { m_ReverseSlider = value; } }

        public bool isAssigning {
            get {
                return m_IsAssigning;
            }
            set {
                if(m_IsAssigning != value) {
                    m_IsAssigning = value;
                    var _event = new PluginEvent();
                    _event.arg1 = !m_IsAssigning ? "false" : "true";
                    ApplicationManager.instance.SendPluginEvent("setAssigningInput", _event);
                }
            }
        }

        public float assignTime { get { return m_AssignTime; } set { m_AssignTime = value; } }
        public float maxAssignTime { get { return m_MaxAssignTime; } set { m_MaxAssignTime = value; } }
        public TransmitterFunction owner { get { return m_Owner; } set { m_Owner = value; } }

        public int cmap { get { return m_CMap; } set { m_CMap = value; } }
        public int channel { get { return m_Channel; } set { m_Channel = value; } }
        public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }

        public int prevButtons { get { return m_PrevButtons; } set { m_PrevButtons = value; } }
        public int currentButtons { get { return m_CurrentButtons; } set { m_CurrentButtons = value; } }
        public int numButtons { get { return m_NumButtons; } set { m_NumButtons = value; } }
        public bool isToggleMode { get { return m_IsToggleMode; } set { m_IsToggleMode = value; } }

        public bool isActive { get { return m_IsActive; } set { m_IsActive = value; } }

        private void Awake() {
        }

        public string GetModelTypeAsString() {
            string currentModelType = "heli";

            if(!owner) {
                return currentModelType;
            }

            switch(owner.modelType) {
                case (Model.ModelType.E_MODEL_TYPE_HELICOPTER):
                    currentModelType = "heli";
                    break;
                case (Model.ModelType.E_MODEL_TYPE_PLANE):
                    currentModelType = "plane";
                    break;
                case (Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR):
                    currentModelType = "drone";
                    break;
                case (Model.ModelType.E_MODEL_TYPE_CAR):
                    currentModelType = "car";
                    break;
                case (Model.ModelType.E_MODEL_TYPE_MISC):
                    currentModelType = "misc";
                    break;
                default:
                    break;
            }

            return currentModelType;
        }

        private void OnEnable() {
            Setup();
        }

        void OnBecameVisible() {
            Setup();
        }

        public void Setup() {
            isInitialising = true;

            isInitialising = false;
        }

        public int GetSpektrumChannel(string function) {
            int spektrumChannel = 0;

            string currentModelType = GetModelTypeAsString();
            if(currentModelType == "heli") {
                spektrumChannel = spektrumChannelNames.IndexOf(owner.function);
            }
            else if(currentModelType == "plane") {
                spektrumChannel = spektrumChannelPlaneNames.IndexOf(owner.function);
            }
            else {
                spektrumChannel = spektrumChannelNames.IndexOf(owner.function);
            }
            return spektrumChannel;
        }

        public void OnClickDelete() {
            try {
                owner.OnDeleteChannelControl(m_Id);
                owner.SaveCmap();
            }
            catch(Exception exception) {
                UnityEngine.Debug.LogException(exception);
            }
        }

        void UpdateAssignment() {
            try {
                ApplicationManager appManager = ApplicationManager.instance;
                WeldetroState state = appManager.weldetroState;
                WeldetroPlayerInputState playerInputState = state.playerInputState;

                assignTime += UnityEngine.Time.deltaTime;

                if(isAssigning) {
                    for(int i=0; i < playerInputState.axisCount; i++) {
                        var axis = playerInputState.rawAxes[i];
                        if(axis > 0.5f || axis < -0.5f) {
                            var inputManager = WeldetroInputManager.instance;
                            if(!!inputManager) {
                                inputManager.UpdateInputMap();
                            }
                            cmap = i;
                            isAssigning = false;
                            isAxis = true;
                            isButton = false;
                            UpdateSimChannel();
                            break;
                        }
                    }
                }

                if(isAssigning) {
                    for(int i=0; i < playerInputState.axisCount; i++) {
                        var axis = playerInputState.axes[i];
                        if(axis > 0.5f || axis < -0.5f) {
                            var inputManager = WeldetroInputManager.instance;
                            if(!!inputManager) {
                                inputManager.UpdateInputMap();
                            }
                            cmap = i;
                            isAssigning = false;
                            isAxis = true;
                            isButton = false;
                            UpdateSimChannel();
                            break;
                        }
                    }
                }

                if(isAssigning) {
                    int changes = prevButtons ^ currentButtons;
                    for(int i=0; i < numButtons; i++) {
                        if(((changes >> i) & 1) == 1) {
                            if(((currentButtons >> i) & 1) == 1) {
                                cmap = i;
                                isAssigning = false;
                                isAxis = false;
                                isButton = true;
                                UpdateSimChannel();
                                break;
                            } else {
                                cmap = i;
                                isAssigning = false;
                                isAxis = false;
                                isButton = true;
                                UpdateSimChannel();
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception exception) {
                UnityEngine.Debug.LogException(exception);
                return;
            }
            finally {
                // Handle cases where the user interrupts the assignment.
                if(cmap == -1) {
                    ApplicationManager appManager = ApplicationManager.instance;
                    appManager.SetFMode(owner.referenceHash, false, 0f);
                }
            }
        }

        public float GetAssignTimeLeft() {
            return m_MaxAssignTime - m_AssignTime;
        }

        public void UpdateFunctionControl() {
            try {
                ApplicationManager appManager = ApplicationManager.instance;
                WeldetroState state = appManager.weldetroState;
                WeldetroPlayerInputState playerInputState = state.playerInputState;
                bool isKeyDown = false;

                prevButtons = currentButtons;
                currentButtons = playerInputState.buttonValues;
                numButtons = playerInputState.numButtons;

                // Setup variables.
                int buttonSine = cmap;
                int axisSine = cmap;

                int spektrumChannel = GetSpektrumChannel(owner.function);

                float fValueMin = -0.8f;
                float fValueMax = 0.8f;

                float fractionMin = -0.8f;
                float fractionMax = 0.8f;

                // Convert min,max to our range.
                float fractionDiff = (fractionMax - fractionMin);
                float convertedMin = minValue * 2 - 1;
                float convertedMax = maxValue * 2 - 1;

                // Check if we have a valid button/axis assigned.
                if(isAxis && isButton && cmap != -1) {
                    // Get input function values.
                    if(spektrumChannel >= 0 && spektrumChannel < playerInputState.functions.Length) {
                        float getFunctionsValue = playerInputState.functions[spektrumChannel];
                        if(m_Reverse) {
                            getFunctionsValue *= -1;
                        }

                        if(reverseSlider) {
                            getFunctionsValue *= -1;
                        }

                        axisValue = getFunctionsValue;
                    }
                    else {
                        float getButtonValue = ((playerInputState.buttonValues >> buttonSine) & 1) == 1 ? 0.8f : 0.0f;
                        if(m_Reverse) {
                            getButtonValue *= -1;
                        }

                        axisValue = getButtonValue;
                    }
                    axisValue = UnityEngine.Mathf.Clamp(axisValue, -0.8f, 0.8f);
                }

                // Check if we have a valid axis assigned.
                if(isAxis && cmap != -1) {
                    if(axisSine >= 0 && axisSine < playerInputState.rawAxes.Length) {
                        float getAxisValue = playerInputState.rawAxes[axisSine];
                        if(m_Reverse) {
                            getAxisValue *= -1;
                        }

                        if(reverseSlider) {
                            getAxisValue *= -1;
                        }

                        axisValue = getAxisValue;
                    }
                    axisValue = UnityEngine.Mathf.Clamp(axisValue, -0.8f, 0.8f);
                }
                else if(isButton && cmap != -1) {
                    // Handle reversing.
                    if(m_Reverse == true && m_Reverse) {
                        float temp = fValueMin;
                        fValueMin = fValueMax;
                        fValueMax = temp;
                    }

                    // Make sure we translate button to axis to get current output value.
                    float getButtonValue = ((playerInputState.buttonValues >> buttonSine) & 1) == 1 ? fValueMax : fValueMin;

                    axisValue = getButtonValue;
                    axisValue = UnityEngine.Mathf.Clamp(axisValue, -0.8f, 0.8f);
                }
                else {
                    // Handle reversing.
                    if(m_Reverse == true && m_Reverse) {
                        float temp = fValueMin;
                        fValueMin = fValueMax;
                        fValueMax = temp;
                    }
                    axisValue = IsKeyActive ? (convertedMin + convertedMax) * 0.5f : -1000f;
                    isKeyDown = true;
                }

                if(axisValue > convertedMin && axisValue < convertedMax) {
                    // If toggle mode is set, keep final state.
                    if(!isToggleMode) {
                        isActive = true;
                    }
                    else {
                        if(!m_WasActive) {
                            isActive = !isActive;
                        }
                    }
                    m_WasActive = true;

                }
                else {
                    // If toggle mode is set, keep final state.
                    if(!isToggleMode) {
                        isActive = false;
                    }
                    m_WasActive = false;
                }

                // Only apply when assigned to Tx.
                if(owner.isTxFunction) {
                    appManager.SetFMode(owner.referenceHash, isActive, axisValue);
                }
            }
            catch(Exception exception) {
                UnityEngine.Debug.LogException(exception);
            }
        }

        void UpdateSimChannel() {
            try {
                ApplicationManager appManager = ApplicationManager.instance;

                // Get the current function value.
                string currentFunction = owner.function;
                string currentModelType = GetModelTypeAsString();
                int spektrumChannel = GetSpektrumChannel(owner.function) + 1;
                int sineChannel = cmap + 1;
                var cmapObject = new weldetro.json.CMapData();
                if(isButton) {
                    cmapObject.button = cmap;
                }
                else {
                    cmapObject.axis = cmap;
                }
                string cmapObjectString = JsonUtility.ToJson(cmapObject);

                // Update the channel mapping.
                string q = "UPDATE rx_map SET cmap='"+ cmapObjectString.Replace("'", "''") +"' WHERE value='"+ (currentFunction ?? "").Replace("'", "''") +"';";
                appManager.ExecuteQuery(q);

                SetupTx();
                owner.SaveCmap();
            }
            catch(Exception exception) {
                UnityEngine.Debug.LogException(exception);
            }
        }

        public void OnInputUnassignClick() {
            cmap = -1;
            UpdateSimChannel();
        }

        public void OnInputAssignClick() {
            if(isInitialising) { return; }

            ApplicationManager appManager = ApplicationManager.instance;

            isAssigning = true;
            assignTime = 0.0f;
        }

        public void SetupTx() {
            ApplicationManager appManager = ApplicationManager.instance;

            // Notify the game that we should start reading the Tx input.
            string currentModelType = GetModelTypeAsString();
            var _event = new PluginEvent();
            if(currentModelType == "heli") {
                _event.arg1 = "setTxDataHeli";
            }
            else if(currentModelType == "plane") {
                _event.arg1 = "setTxDataPlane";
            }
            else if(currentModelType == "drone") {
                _event.arg1 = "setTxDataDrone";
            }
            else if(currentModelType == "car") {
                _event.arg1 = "setTxDataCar";
            }
            else if(currentModelType == "misc") {
                _event.arg1 = "setTxDataMisc";
            }

            // Start new Tx process.
            appManager.SendPluginEvent("setAdapterMode", _event);
        }
    }
}
