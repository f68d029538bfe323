/*
 * Serializable terrain vegetation: a list of tree prototypes and a list of tree instances, both
 * starting empty.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class terrain_data
        {
            public List<tree_prototype_data> treePrototypeData = new List<tree_prototype_data>(); 
            public List<tree_instance_data> treeInstanceData = new List<tree_instance_data>();
        }
    }
}
