/*
 * Drives an on-screen transmitter, each frame setting two stick widgets and two switch widgets
 * from the player input state held by ApplicationManager. With no function constraint, it walks 32
 * input slots. For each slot it takes either the function value, negated when that slot is flagged
 * as reversed, or the raw axis. Slots 0 to 3 go to stick axes in a pattern chosen by the stick
 * mode, 1 to 4, and the switches are then set from function slots. With a constraint, one value
 * from simChannelValue is shown on its stick or on the switches, and the other stick axes are
 * centred. UpdateTransformations is a separate way to place the sticks from the orientations of an
 * actor's components.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class Transmitter2d : MonoBehaviour
    {
        /// <summary>
        /// The order Throttle to Aux3 matches the default m_FunctionNames list. None selects the
        /// unconstrained 32-slot path in Update; any other value selects the single-function path.
        /// </summary>
        public enum EFunctions
        {    
            Throttle,
            Aileron,
            Elevator,
            Rudder,
            Gyro,
            Collective,
            Gear,
            Flaps,
            Aux2,
            Aux3,
            None
        };

        /// <summary>
        /// Each of the heli, plane and drone lists has eleven labels ending in Normal, IdleUp and
        /// ThrottleHold; the misc list holds only those last three.
        /// </summary>
        public static List<string> m_HeliFunctionNames = new List<string>
        {
            "Throttle",
            "Aileron",
            "Elevator",
            "Rudder",
            "Gyro",
            "Collective Pitch",
            "Aux2",
            "Aux3",
            "Normal",
            "IdleUp",
            "ThrottleHold"
        };

        public static List<string> m_PlaneFunctionNames = new List<string>
        {
            "Throttle",
            "Aileron",
            "Elevator",
            "Rudder",
            "Gear",
            "Flaps",
            "Aux2",
            "Aux3",
            "Normal",
            "IdleUp",
            "ThrottleHold"
        };

        public static List<string> m_DroneFunctionNames = new List<string>
        {
            "Throttle",
            "Aileron",
            "Elevator",
            "Rudder",
            "Gyro",
            "Collective Pitch",
            "Aux2",
            "Aux3",
            "Normal",
            "IdleUp",
            "ThrottleHold"
        };

        public static List<string> m_MiscFunctionNames = new List<string>
        {
            "Normal",
            "IdleUp",
            "ThrottleHold"
        };

        [SerializeField]
        [InlineEditor(InlineEditorModes.FullEditor)]
        private TransmitterStick m_LeftStick;

        [SerializeField]
        [InlineEditor(InlineEditorModes.FullEditor)]
        private TransmitterStick m_RightStick;

        [SerializeField]
        [InlineEditor(InlineEditorModes.FullEditor)]
        private TransmitterSwitch m_LeftSwitch;

        [SerializeField]
        [InlineEditor(InlineEditorModes.FullEditor)]
        private TransmitterSwitch m_RightSwitch;

        [SerializeField]
        private bool m_FunctionReverse;

        [SerializeField]
        private bool m_UseRawChannel;

        [SerializeField]
        private bool m_UseStateForPositions;

        [SerializeField]
        private bool m_ShowSwitches;

        /// <summary>
        /// In constrained mode, this object's GetDerivedValue() result is the value shown on the
        /// sticks or switches.
        /// </summary>
        [SerializeField]
        private weldetro.json.channel_object m_SimChannelValue;

        [SerializeField]
        private List<string> m_FunctionNames = new List<string> { "Throttle", "Aileron", "Elevator", "Rudder", "Gyro", "Collective Pitch", "Gear", "Flaps", "Aux2", "Aux3" };

        [SerializeField]
        private string m_ActorName = "VisualTransmitter";

        /// <summary>
        /// The hash is computed from the literal in its initialiser. Changing m_ActorName alone
        /// does not change the actor that UpdateTransformations looks up.
        /// </summary>
        [SerializeField]
        private int m_ActorHash = Util.hashInt("VisualTransmitter");

        /// <summary>
        /// Left at None, Update mirrors the full input state; any other value switches to the
        /// single-function display.
        /// </summary>
        [SerializeField]
        private EFunctions m_FunctionConstraint = EFunctions.None;

        [SerializeField]
        private UnityEngine.Vector3 m_FunctionMultiplier = Vector3.one;

        /// <summary>
        /// The constrained path draws only when this index is at least 0 and below
        /// pis.channel.Length, so the default of -1 keeps that path idle until it is set.
        /// </summary>
        [SerializeField]
        private int m_FunctionIndex   = -1;

        /// <summary>
        /// Selects one of four stick layouts in Update. Values other than 1 to 4 match no case and
        /// leave the sticks unmoved in the unconstrained path.
        /// </summary>
        [SerializeField]
        private int m_Mode            = 2;

        /// <summary>
        /// True reads pis.functions with the per-slot reverse flag applied; false reads pis.axes
        /// with no reversal.
        /// </summary>
        [SerializeField]
        private bool m_UseFunctionValues = true;

        [SerializeField]
        private List<string> m_TxModes = new List<string> { "heli", "plane", "drone", "misc" };

        /// <summary>
        /// Multiplies the orientation-derived offset in UpdateTransformations; with 2, a z
        /// component of 0.3 becomes a stick position of 0.6.
        /// </summary>
        [SerializeField]
        private float m_PositionScale = 2f;

        public bool useFunctionValues
        {
            get
            {
                return m_UseFunctionValues;
            }
            set
            {
                m_UseFunctionValues = value;
            }
        }

        public weldetro.json.channel_object simChannelValue
        {
            get
            {
                return m_SimChannelValue;
            }
            set
            {
                m_SimChannelValue = value;
            }
        }

        public EFunctions functionConstraint
        {
            get
            {
                return m_FunctionConstraint;
            }
            set
            {
                m_FunctionConstraint = value;
            }
        }

        public int mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }

        public Vector3 functionMultiplier
        {
            get
            {
                return m_FunctionMultiplier;
            }
            set
            {
                m_FunctionMultiplier = value;
            }
        }

        public int functionIndex
        {
            get
            {
                return m_FunctionIndex;
            }
            set
            {
                m_FunctionIndex = value;
            }
        }

        public List<string> functionNames
        {
            get
            {
                return m_FunctionNames;
            }
            set
            {
                m_FunctionNames = value;
            }
        }

        public bool functionReverse
        {
            get
            {
                return m_FunctionReverse;
            }
            set
            {
                m_FunctionReverse = value;
            }
        }

        public bool useStateForPositions
        {
            get
            {
                return m_UseStateForPositions;
            }
            set
            {
                m_UseStateForPositions = value;
            }
        }

        public TransmitterStick leftStick
        {
            get
            {
                return m_LeftStick;
            }
            set
            {
                m_LeftStick = value;
            }
        }

        public TransmitterStick rightStick
        {
            get
            {
                return m_RightStick;
            }
            set
            {
                m_RightStick = value;
            }
        }

        public TransmitterSwitch leftSwitch
        {
            get
            {
                return m_LeftSwitch;
            }
            set
            {
                m_LeftSwitch = value;
            }
        }

        public TransmitterSwitch rightSwitch
        {
            get
            {
                return m_RightSwitch;
            }
            set
            {
                m_RightSwitch = value;
            }
        }

        /// <summary>
        /// The inspector's m_ShowSwitches is applied once here; later changes must go through
        /// SetSwitchesVisible.
        /// </summary>
        private void Start()
        {
            SetSwitchesVisible(m_ShowSwitches);
        }

        private void Update()
        {
            // Without an ApplicationManager the widgets keep their last positions.
            ApplicationManager appManager = ApplicationManager.instance;
            if (appManager)
            {
                WeldetroState appState = appManager.weldetroState;
                WeldetroPlayerInputState pis = appState.playerInputState;               

                if (functionConstraint == EFunctions.None)
                {
                    // Only slots 0 to 3 reach a stick case; slots 4 to 31 fall to default in every
                    // mode and move nothing.
                    for (int ii = 0; ii < 32; ii++)
                    {
                        // Each slot has its own try, so an array that is too short or a missing
                        // stick logs once for that slot and the loop goes on to the next.
                        try
                        {
                            float value = 0f;
                            int nTxChannel = pis.map[ii];
                            if (nTxChannel < 0)
                            {
                                nTxChannel = ii;
                            }

                            int channel = ii;
                            if (useFunctionValues)
                            {
                                if (channel < 0)
                                    continue;
                                if (channel > pis.channel.Length)
                                    continue;
                                value = pis.functions[channel];
                                int reverse = pis.reversed[channel];  
                                // Only a reverse flag of exactly 1 flips the sign; any other value
                                // leaves it as read.
                                if (reverse == 1)
                                {
                                    value = -value;
                                }
                            }
                            else
                            {
                                value = pis.axes[channel];
                            }

                            // Mode picks which stick each of slots 0 to 3 drives. Mode 1: 0 right
                            // Y, 1 right X, 2 left Y, 3 left X. Mode 2: 0 left Y, 1 right X, 2
                            // right Y, 3 left X. Mode 3: 0 right Y, 1 left X, 2 left Y, 3 right X.
                            // Mode 4: 0 left Y, 1 left X, 2 right Y, 3 right X.
                            switch (mode)
                            {
                                case 1:
                                    {
                                        switch (channel)
                                        {
                                            default:
                                                break;
                                            case 0:
                                                rightStick.SetStickPositionY(value);
                                                break;
                                            case 1:
                                                // Slots 1 and 3 are negated again after the reverse
                                                // step. For example, in mode 2, functions[1] = 0.4
                                                // with reversed[1] = 1 becomes -0.4 and then 0.4 on
                                                // the right stick's X. The same slot without the
                                                // flag shows -0.4.
                                                value = -value;
                                                rightStick.SetStickPositionX(value);
                                                break;
                                            case 2:
                                                leftStick.SetStickPositionY(value);
                                                break;
                                            case 3:
                                                value = -value;
                                                leftStick.SetStickPositionX(value);
                                                break;
                                        }
                                    }
                                    break;

                                case 2:
                                    {
                                        switch (channel)
                                        {
                                            default:
                                                break;
                                            case 0:
                                                leftStick.SetStickPositionY(value);
                                                break;
                                            case 1:
                                                value = -value;
                                                rightStick.SetStickPositionX(value);
                                                break;
                                            case 2:
                                                rightStick.SetStickPositionY(value);
                                                break;
                                            case 3:
                                                value = -value;
                                                leftStick.SetStickPositionX(value);
                                                break;
                                        }

                                    }
                                    break;

                                case 3:
                                    {
                                        switch (channel)
                                        {
                                            default:
                                                break;
                                            case 0:
                                                rightStick.SetStickPositionY(value);
                                                break;
                                            case 1:
                                                value = -value;
                                                leftStick.SetStickPositionX(value);
                                                break;
                                            case 2:
                                                leftStick.SetStickPositionY(value);
                                                break;
                                            case 3:
                                                value = -value;
                                                rightStick.SetStickPositionX(value);
                                                break;

                                        }
                                    }
                                    break;

                                case 4:
                                    {
                                        switch (channel)
                                        {
                                            default:
                                                break;
                                            case 0:
                                                leftStick.SetStickPositionY(value);
                                                break;
                                            case 1:
                                                value = -value;
                                                leftStick.SetStickPositionX(value);
                                                break;
                                            case 2:
                                                rightStick.SetStickPositionY(value);
                                                break;
                                            case 3:
                                                value = -value;
                                                rightStick.SetStickPositionX(value);
                                                break;
                                        }

                                    }
                                    break;

                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    // Switches are refreshed once, after all 32 slots, and only in the
                    // unconstrained path.
                    UpdateSwitches();
                }
                else
                { 
                    if(functionIndex >= 0 && functionIndex < pis.channel.Length)
                    {
                        // The value comes from simChannelValue, not from the input state;
                        // functionIndex only gates whether anything is drawn.
                        float value = simChannelValue.GetDerivedValue();
                        
                        // Aileron and Rudder are negated, matching the sign flip that slots 1 and
                        // 3 get in the unconstrained path.
                        switch(functionConstraint)
                        {
                            case EFunctions.Aileron:
                            case EFunctions.Rudder:
                            value = -value;
                            break;
                        }


                        // Each stick case sets every stick axis, putting the chosen function's
                        // value on its one axis and 0 on the rest. Collective has no case, so it
                        // falls to default, as do None and any other unlisted value, and nothing
                        // moves.
                        switch (functionConstraint)
                        {
                            default:
                                break;
                            case EFunctions.Throttle:
                                leftStick.SetStickPositionY(value);
                                leftStick.SetStickPositionX(0);

                                rightStick.SetStickPositionX(0);
                                rightStick.SetStickPositionY(0);
                                break;
                            case EFunctions.Aileron:
                                leftStick.SetStickPositionX(0);
                                leftStick.SetStickPositionY(0);

                                rightStick.SetStickPositionX(value);
                                rightStick.SetStickPositionY(0);
                                break;
                            case EFunctions.Elevator:
                                leftStick.SetStickPositionX(0);
                                leftStick.SetStickPositionY(0);

                                rightStick.SetStickPositionX(0);
                                rightStick.SetStickPositionY(value);
                                break;
                            case EFunctions.Rudder:
                                leftStick.SetStickPositionY(0);
                                leftStick.SetStickPositionX(value);

                                rightStick.SetStickPositionX(0);
                                rightStick.SetStickPositionY(0);
                                break;
                            case EFunctions.Gyro:                                
                            case EFunctions.Gear:
                            case EFunctions.Flaps:
                            case EFunctions.Aux2:
                            case EFunctions.Aux3:
                                leftStick.SetStickPositionX(0);
                                leftStick.SetStickPositionY(0);

                                rightStick.SetStickPositionX(0);
                                rightStick.SetStickPositionY(0);

                                // Both switches get the same value, and all stick axes are
                                // centred, so only the switches show the function.
                                leftSwitch.SetPosition(value);
                                rightSwitch.SetPosition(value);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the left stick call throws, the exception is logged and the right stick is not
        /// updated.
        /// </summary>
        public void SetStickArrowVisible(bool bVisible)
        {
            try
            {
                m_LeftStick.SetArrowsVisible(bVisible);
                m_RightStick.SetArrowsVisible(bVisible);
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SetSwitchesVisible(bool bVisible)
        {
            try
            {
                leftSwitch.SetVisible(bVisible);
                rightSwitch.SetVisible(bVisible);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Reads fixed function slots and sets each switch from them. The left switch shows gear
        /// (slot 5) if its magnitude is over 0.01, else flaps (slot 4). Otherwise it shows
        /// whichever of gyro (9), collective (8) and aux3 (10) has the strictly largest magnitude.
        /// The right switch uses only gear (6) and flaps (7).
        /// </summary>
        private void UpdateSwitches()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            WeldetroState appState = appManager.weldetroState;
            WeldetroPlayerInputState inputState = appState.playerInputState;
            if (leftSwitch)
            {
                float gyro      = inputState.functions[9];
                float collective = inputState.functions[8];                
                float aux3      = inputState.functions[10];

                float flaps     = inputState.functions[4];
                float gear      = inputState.functions[5];

                // The 0.01 threshold treats tiny values as off, so noise near zero does not take
                // over the switch.
                if (Mathf.Abs(gear) > 0.01f)
                {
                    leftSwitch.SetPosition(gear);
                }
                else if (Mathf.Abs(flaps) > 0.01f)
                {
                    leftSwitch.SetPosition(flaps);
                }
                else if(Mathf.Abs(gyro) > Mathf.Abs(collective) && Mathf.Abs(gyro) > Mathf.Abs(aux3))
                {
                    leftSwitch.SetPosition(gyro);
                }
                else if (Mathf.Abs(collective) > Mathf.Abs(gyro) && Mathf.Abs(collective) > Mathf.Abs(aux3))
                {
                    leftSwitch.SetPosition(collective);
                }
                else
                {
                    leftSwitch.SetPosition(aux3);
                }
            }

            if(rightSwitch)
            {
                float gyro      = inputState.functions[9];
                float collective = inputState.functions[8];
                float flaps     = inputState.functions[7];
                float gear      = inputState.functions[6];

                // When both gear and flaps are within ±0.01, neither branch runs and the right
                // switch keeps its previous position.
                if (Mathf.Abs(gear) > 0.01f)
                {
                    rightSwitch.SetPosition(gear);
                }
                else if (Mathf.Abs(flaps) > 0.01f)
                {
                    rightSwitch.SetPosition(flaps);
                }
            }
        }

        /// <summary>
        /// Looks up the actor hashed by m_ActorHash and uses its components 0 to 3 to set left Y,
        /// left X, right Y and right X in that order. Other component indexes are ignored. The
        /// switches are then refreshed from the input state.
        /// </summary>
        private void UpdateTransformations()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if (appManager)
            { 
                WeldetroActorData adata = appManager.GetActorData(m_ActorHash);
                for (int cc = 0; cc < adata.numComponents; cc++)
                {
                    WeldetroComponentData cdata = adata.componentData[cc];
                    switch (cc)
                    {
                        default:
                        break;
                        case 0:
                        {
                                // The quaternion is rebuilt from the stored orientation as (-x,
                                // -z, y, w). A unit vector is rotated by it, and only the z
                                // component of the result is used.
                                Quaternion rot = new Quaternion(-cdata.localTransform.orientation.x, -cdata.localTransform.orientation.z, (cdata.localTransform.orientation.y), (cdata.localTransform.orientation.w));
                                Vector3 dir = rot * Vector3.up;
                                // For an identity orientation (0, 0, 0, 1), the rotated up vector
                                // is (0, 1, 0), its z is 0, and the stick Y is set to 0. The minus
                                // sign flips the sign of the Y axis only, so component 1 below
                                // uses z unnegated.
                                leftStick.SetStickPositionY(-dir.z * m_PositionScale);
                        }
                        break;
                        case 1:
                        {
                                Quaternion rot = new Quaternion(-cdata.localTransform.orientation.x, -cdata.localTransform.orientation.z, (cdata.localTransform.orientation.y), (cdata.localTransform.orientation.w));
                                Vector3 dir = rot * Vector3.right; 
                                leftStick.SetStickPositionX(dir.z * m_PositionScale);
                        }
                        break;
                        case 2:
                        {
                                Quaternion rot = new Quaternion(-cdata.localTransform.orientation.x, -cdata.localTransform.orientation.z, (cdata.localTransform.orientation.y), (cdata.localTransform.orientation.w));
                                Vector3 dir = rot * Vector3.up;
                                rightStick.SetStickPositionY(-dir.z * m_PositionScale);
                        }
                        break;
                        case 3:
                        {
                                Quaternion rot = new Quaternion(-cdata.localTransform.orientation.x, -cdata.localTransform.orientation.z, (cdata.localTransform.orientation.y), (cdata.localTransform.orientation.w));
                                Vector3 dir = rot * Vector3.right;
                                rightStick.SetStickPositionX(dir.z * m_PositionScale);
                        }
                        break;
                    }
                }

                UpdateSwitches();
            }
        }
    }
}
