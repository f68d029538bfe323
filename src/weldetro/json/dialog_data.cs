using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// A dialog as the plugin describes it: name and page path, anchor, relative position and
        /// pixel size, stacking order, absolute pixel position and size, and visibility (1 shown,
        /// 0 hidden).
        /// </summary>
        [System.Serializable]
        public class dialog_data
        {
            public string name = string.Empty;
            public string path = string.Empty;
            public string anchor_position = string.Empty;
            public float position_x;
            public float position_y;
            public int px_width;
            public int px_height;
            public int zorder;
            public int position_abs_x;
            public int position_abs_y;
            public int width_abs;
            public int height_abs;
            public int visible;
        }

        /// <summary>
        /// Several plugin events sent as one "events" message.
        /// </summary>
        [System.Serializable]
        public class plugin_events
        {
            public List<plugin_event> events = new List<plugin_event>();
        }

        /// <summary>
        /// Screen set-up: resolution in x (width) and y (height), and full screen.
        /// </summary>
        [System.Serializable]
        public class render_system_config
        {
            public vec4 resolution = new vec4();
            public bool fullscreen = false;
        }
    }
}
