/*
 * A component that holds a model's flight setup as values editable in the inspector, and converts
 * that setup into a serializable data object from the json namespace. The string fields hold names
 * of model parts and controllers, each with a fixed default name. The floats hold ground-effect
 * and calculation-rate tuning. The Unity callbacks are empty, so the component does nothing by
 * itself at runtime. toJson copies every field one-to-one into the flightData of a fresh
 * model_physics_setup_data.
 */
using UnityEngine;
namespace weldetro
{
    using json;
    public class ModelPhysicsSetup : MonoBehaviour
    {
        public  bool                m_IsNitro;
        public  bool                m_IsFlybar;
        /// <summary>
        /// Defaults to the helicopter type. toJson stores it as its enum integer, so reordering or
        /// renumbering ModelType members changes the values written.
        /// </summary>
        public  Model.ModelType     m_ModelType                 = Model.ModelType.E_MODEL_TYPE_HELICOPTER;
        public  string              m_Model                     = "Model";
        public  string              m_RotorHead                 = "RotorHead";
        public  string              m_HeadTeeter                = "HeadTeeter";
        public  string              m_MainRotor                 = "MainRotor";
        public	string              m_TailRotor                 = "TailRotor";
        public	string              m_Flybar                    = "Flybar";
        public  string              m_Engine                    = "Engine";
        public	string              m_Swashplate                = "Swashplate";
        public  string              m_Receiver                  = "accurc";
        public  string              m_FlybarController          = "flybarctrl";
        public  string              m_PropRotor                 = "PropRotor";
        /// <summary>
        /// Both ground-effect values default to 1.2 and are passed through unchanged, with no range
        /// enforced here.
        /// </summary>
        public	float               m_GroundEffectMax	        = 1.2f;
        public	float               m_GroundEffectDecay	        = 1.2f;
        public  float               m_CalculationRateVal1       = 1.5f;
        public  float               m_CalculationRateVal2       = 1.5f;

        // UNITY FUNCTIONS

        void Start()
        {
        }

        void Update()
        {
        }

        // FUNCTIONS
        public model_physics_setup_data toJson()
        {
            // Each call builds a new object, so edits to a returned result never reach this
            // component, and later inspector changes need another call.
            model_physics_setup_data setup_data         = new model_physics_setup_data();
            setup_data.flightData.modelType               = (int)m_ModelType;
            setup_data.flightData.isNitro                 = m_IsNitro;
            setup_data.flightData.isFlybar                = m_IsFlybar;
            setup_data.flightData.model                   = m_Model;
            setup_data.flightData.rotorHead               = m_RotorHead;
            setup_data.flightData.headTeeter              = m_HeadTeeter;
            setup_data.flightData.mainRotor               = m_MainRotor;
            setup_data.flightData.tailRotor               = m_TailRotor;
            setup_data.flightData.flybar                  = m_Flybar;
            setup_data.flightData.propRotor               = m_PropRotor;
            setup_data.flightData.engine                  = m_Engine;
            setup_data.flightData.swashplate              = m_Swashplate;
            setup_data.flightData.receiver                = m_Receiver;
            setup_data.flightData.flybarController        = m_FlybarController;
            setup_data.flightData.groundEffectMax         = m_GroundEffectMax;
            setup_data.flightData.groundEffectDecay       = m_GroundEffectDecay;
            setup_data.flightData.calculationRateVal1     = m_CalculationRateVal1;
            setup_data.flightData.calculationRateVal2     = m_CalculationRateVal2;
            return setup_data;
        }
    }
}
