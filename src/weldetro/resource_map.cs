/*
 * Serializable resource table: a list of entries, each tying an int id to a resource type, name
 * and prefab string.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class resource_map_entry
        {
            public int id;
            public string resourceType = string.Empty;
            public string name = string.Empty;
            public string prefab = string.Empty;
        }

        [System.Serializable]
        public class resource_map
        {
            public List<resource_map_entry> resources = new List<resource_map_entry>();
        }
    }
}
