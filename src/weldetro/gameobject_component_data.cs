/*
 * Serializable name and type pair for one component, both starting as empty strings.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class gameobject_component_data
        {
            public string name = string.Empty;
            public string type = string.Empty;
        }
    }
}
