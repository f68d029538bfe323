/*
 * Serializable model setup: identity, type and name, canopy and body shell flags, and a list of
 * component configurations. Each configuration pairs a string id with the name, path and resource
 * path of its setup.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class model_component_setup_data
        {
            public string setupName         = string.Empty;
            public string setupPath         = string.Empty;
            public string setupResourcePath = string.Empty;
        }

        [System.Serializable]
        public class model_component_config_data
        {
            public string id = string.Empty;
            public model_component_setup_data componentSetupData = new model_component_setup_data();
        }

        [System.Serializable]
        public class model_setup_data
        {
            /// <summary>
            /// tags has no initializer and stays null until assigned.
            /// </summary>
            public string[] tags;
            public bool isNitro     = false;
            public int referenceId  = 0;
            public int modelConfigId = 0;
            /// <summary>
            /// modelType defaults to 11 and modelName to "Model".
            /// </summary>
            public int modelType    = 11;
            public string modelName = "Model";
            public bool hasCanopy = true;
            public bool hasBodyShell = true;
            public string resourceName  = string.Empty;
            public string imageName     = string.Empty;
            public List<model_component_config_data> componentConfigData = new List<model_component_config_data>();
        }
    }
} // end of namespace
