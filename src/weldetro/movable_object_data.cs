/*
 * Serializable scene description in which scene_node_data forms a tree through its children list.
 * Each node holds visibility flags, local and world transforms, and movable_object_data entries
 * with min, max, extent and center vectors. object_select_data names a selected object by id, type
 * and name.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class object_select_data 
        {
            public int selectedId;
            public string objectType = string.Empty;
            public string objectName = string.Empty;
        }

        [System.Serializable]
        public class movable_object_data
        {
            public string name = string.Empty;
            public string type = string.Empty;
            public vec4 minExtent = new vec4();
            public vec4 maxExtent = new vec4();
            public vec4 extent = new vec4();
            public vec4 center = new vec4();
        }

        [System.Serializable]
        public class scene_node_data
        {
            public int hashId;
            public string name = string.Empty;
            public bool isVisible;
            public bool isComponentVisible;
            public bool isInHierarchy;
            public string componentType = string.Empty;
            public transform_data localTransform = new transform_data();
            public transform_data worldTransform = new transform_data();
            /// <summary>
            /// Child and object lists are created empty, so a new leaf node holds empty lists
            /// rather than null.
            /// </summary>
            public List<scene_node_data> children = new List<scene_node_data>();
            public List<movable_object_data> objects = new List<movable_object_data>();
        }
    }
}
