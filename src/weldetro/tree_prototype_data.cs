/*
 * Serializable tree prototype wrapping one prefab_data tree.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class tree_prototype_data
        {
            public prefab_data prefabData = new prefab_data();
        }
    }
}
