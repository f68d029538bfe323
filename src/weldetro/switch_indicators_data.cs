/*
 * Serializable snapshot of switch and indicator states: thirteen ints (RPM stages, tx, adapter,
 * norm, idle, hold, dual rate, gear, flaps, bail and bail mode) plus battery state and voltage as
 * floats.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class switch_indicators_data
        {
            public int rpm1;
            public int rpm2;
            public int rpm3;
            public int tx;
            public int adapter;
            public int norm;
            public int idle;
            public int hold;
            public int dualRate;
            public int gearDown;
            public int flapDown;
            public int bail;
            public int bailMode;
            public float batteryState;
            public float batteryVolts;
        }
    }
}
