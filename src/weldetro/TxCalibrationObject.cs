using UnityEngine;
using UnityEngine.Events;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace weldetro {
    [Serializable]
    public class TxCalibrationObject {
        public int id;
        public int channel_number;
        public int cmap;
        public int realValue;
        public int progressValue;
        public int displayValue;
        public int output;
        public float db_offset;
        public float newOffset;
        public float db_multiplier;
        public float max_throw;
        public float min_throw;
        public float max_throw_multiplier;
        public float min_throw_multiplier;
        public bool reverse;
        public string value;
        public string txMake;
        public string stickDirectionLabel;
        public string color;
        public string emulation;
    }
}
