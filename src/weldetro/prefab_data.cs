/*
 * Serializable prefab tree: each node has a name, collider and component lists, and child
 * prefab_data nodes, with all lists starting empty.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class prefab_data
        {
            public string name = string.Empty;
            public List<collider_data> colliders = new List<collider_data>();
            public List<gameobject_component_data> components = new List<gameobject_component_data>();
            public List<prefab_data> children = new List<prefab_data>();
        }
    }
}
