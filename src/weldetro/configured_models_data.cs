/*
 * Serializable records for configured models, built on a generic table shape: a query is a list of
 * rows, and each row is a list of name and value strings. configured_model_data carries ids,
 * scale, nitro and standard ints, names and resources. It also holds a single componentQuery,
 * further componentQueries, per-object attribute queries and a typed list of configured
 * components. configured_models_data wraps a list of these models in one object.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class material_data
        {
            public List<material> materials = new List<material>();
        }

        [System.Serializable]
        public class field
        {
            public string name;
            public string value;
        }

        [System.Serializable]
        public class rows
        {
            public List<field> fieldPairs = new List<field>();
        }

        [System.Serializable]
        public class query
        {
            public List<rows> rows = new List<rows>();
        }

        [System.Serializable]
        public class object_attributes
        {
            public int id;
            public int objectId;
            /// <summary>
            /// attributesQuery has no initializer, so it stays null until assigned, unlike the list
            /// fields here.
            /// </summary>
            public query attributesQuery;
        }

        [System.Serializable]
        public class configured_model_component_data
        {
            public int id;
            public int referenceId;
            public int parentReferenceId;
            public int hashName;
            public int componentType;
            public string label = string.Empty;
            public string image = string.Empty;
            public string resource = string.Empty;
            public string className = string.Empty;
            public string configType = string.Empty;
            public string objectName = string.Empty;
            /// <summary>
            /// channel defaults to -1, while the other ints default to 0.
            /// </summary>
            public int channel = -1;
        }

        [System.Serializable]
        public class configured_model_data
        {
            public int id;
            public int parentId;
            public int refComponentId;
            public int scale;
            public int nitro;
            public int standard;
            public int refModelRowId;
            /// <summary>
            /// componentQuery also starts null, while componentQueries starts as an empty list.
            /// </summary>
            public query componentQuery;
            public string configType = string.Empty;
            public string name = string.Empty;
            public string resourceName = string.Empty;
            public string modelImage = string.Empty;
            public List<query> componentQueries = new List<query>();
            public List<object_attributes> objectAttributes = new List<object_attributes>();
            public List<configured_model_component_data> configuredComponents = new List<configured_model_component_data>();
        }

        [System.Serializable]
        public class configured_models_data
        {
            public List<configured_model_data> configuredModelData = new List<configured_model_data>();
        }
    }
}
