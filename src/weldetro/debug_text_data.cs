/*
 * Serializable on-screen text item with an id, an x and y position, the text, an event name and a
 * visibility flag.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class debug_text_data
        {
            public int id;
            public float x;
            public float y;
            public string text;
            public string eventName;
            public bool visible;
        }
    }
}
