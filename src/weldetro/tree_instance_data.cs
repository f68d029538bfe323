/*
 * Serializable placement of one tree: position, orientation, scale and colors as vec4 values, plus
 * height and width scales, a rotation and an int prototypeIndex.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class tree_instance_data
        {
            public vec4 position = new vec4();
            public float heightScale;
            public vec4 orientation = new vec4();
            public float rotation;
            public vec4 scale = new vec4();
            public float widthScale;
            public vec4 color = new vec4();
            public vec4 lightmapColor = new vec4();
            public int prototypeIndex;
        }
    }
}
