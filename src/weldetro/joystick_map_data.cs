/*
 * Serializable joystick map: a list of function entries, each tying a function name and a model
 * type string to a channel, a button and a reverse flag.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class joystick_function_data
        {
            public int id;
            public int channel;
            public int button;
            public bool reverse;
            public string modelType = string.Empty;
            public string function = string.Empty;
        }

        [System.Serializable]
        public class joystick_map_data
        {
            public List<joystick_function_data> functions = new List<joystick_function_data>();
        }
    }
}
