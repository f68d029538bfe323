using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// A whole model: its name, database id, prefab and components.
        /// </summary>
        [System.Serializable]
        public class model_data
        {
            public string name = string.Empty;
            public int modelId = 0;
            public string prefab = string.Empty;
            public List<component_data> components = new List<component_data>();
        }

        /// <summary>
        /// Flight set-up of a model: its type (the Model.ModelType value), the names of its parts
        /// and the ground-effect and calculation-rate values.
        /// </summary>
        [System.Serializable]
        public class model_physics_setup_flight_data
        {
            public int modelType = 0;
            public bool isNitro = false;
            public bool isFlybar = false;
            public string model = string.Empty;
            public string rotorHead = string.Empty;
            public string headTeeter = string.Empty;
            public string mainRotor = string.Empty;
            public string tailRotor = string.Empty;
            public string flybar = string.Empty;
            public string propRotor = string.Empty;
            public string engine = string.Empty;
            public string swashplate = string.Empty;
            public string receiver = string.Empty;
            public string flybarController = string.Empty;
            public float groundEffectMax;
            public float groundEffectDecay;
            public float calculationRateVal1;
            public float calculationRateVal2;
        }

        /// <summary>
        /// Original shaders of a model's hue objects, kept in its "hue_data" attribute.
        /// </summary>
        [System.Serializable]
        public class hue_data
        {
            public List<hue_object> hueObjectData = new List<hue_object>();
        }

        /// <summary>
        /// Renderers of the GameObject named objectName.
        /// </summary>
        [System.Serializable]
        public class hue_object
        {
            public string objectName = string.Empty;
            public List<hue_renderer> hueRenderers = new List<hue_renderer>();
        }

        [System.Serializable]
        public class hue_renderer
        {
            public List<hue_material> hueMaterials = new List<hue_material>();
        }

        /// <summary>
        /// A material by name and the name of its shader.
        /// </summary>
        [System.Serializable]
        public class hue_material
        {
            public string name = string.Empty;
            public string shaderName = string.Empty;
        }

        /// <summary>
        /// Element of material_data.materials. Nothing in the code reads its contents.
        /// </summary>
        [System.Serializable]
        public class material
        {
        }

        /// <summary>
        /// Wind the plugin sets on the directional wind zones.
        /// </summary>
        [System.Serializable]
        public class model_wind
        {
            public float speed;
            public float turbulence;
        }
    }
}
