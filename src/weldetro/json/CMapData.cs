using System.Collections.Generic;

namespace weldetro
{
    /// <summary>
    /// One input control of a transmitter function: an axis or a button (-1 when not that kind),
    /// the part of the input range it uses, and whether it is reversed or toggles.
    /// </summary>
    [System.Serializable]
    public class ChannelAssignControlData
    {
        public int axis = -1;
        public int button = -1;
        public float minRange = 0.0f;
        public float maxRange = 1.0f;
        public bool isReversed = false;
        public bool isToggleMode = false;
    }

    namespace json
    {
        /// <summary>
        /// Control mapping of a transmitter function, stored as JSON in the "cmap" column: the
        /// primary control in the top-level fields and any further controls in controlData.
        /// </summary>
        [System.Serializable]
        public class CMapData : ChannelAssignControlData
        {
            public List<ChannelAssignControlData> controlData = new List<ChannelAssignControlData>();
        }
    }
}
