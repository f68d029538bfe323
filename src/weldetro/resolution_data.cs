/*
 * Serializable lists of selectable screen resolutions and anti-aliasing levels, where each entry
 * pairs a label with numeric values.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class resolution_entry
        {
            public int option = 0;
            /// <summary>
            /// Defaults describe 1280 by 720, with the label matching the width and height.
            /// </summary>
            public string label = "1280 x 720";
            public int width = 1280;
            public int height = 720;
        }

        [System.Serializable]
        public class fsaa_entry
        {
            public int value = 0;
            public string label = string.Empty;

            /// <summary>
            /// Declaring the two-argument constructor removes the implicit parameterless one, so
            /// this empty constructor is what still lets an fsaa_entry be created without
            /// arguments.
            /// </summary>
            public fsaa_entry()
            {
            }

            public fsaa_entry(string label_, int value_)
            {
                label = label_;
                value = value_;
            }
        }

        [System.Serializable]
        public class resolution_data
        {
            public List<resolution_entry> resolutions = new List<resolution_entry>();
            public List<fsaa_entry> availableFSAA = new List<fsaa_entry>();
        }
    }
}
