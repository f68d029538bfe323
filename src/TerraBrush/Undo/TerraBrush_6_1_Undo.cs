/*
 * Wraps splatmap color data, one Color32 array per splatmap, in serializable classes. Implicit
 * conversions let code pass plain arrays in and out.
 */
namespace TerraBrush.Undo
{
    using UnityEngine;

    [System.Serializable]
    class SplatmapArray {
        Splatmap[] data;
        /// <summary>
        /// These conversions pass the same array reference, so changes made through the wrapper
        /// show in the array.
        /// </summary>
        public static implicit operator Splatmap[] (SplatmapArray arr) { return arr.data; }
        public static implicit operator SplatmapArray (Splatmap[] arr) { SplatmapArray a = new SplatmapArray(); a.data = arr; return a; }
    }

    [System.Serializable]
    class Splatmap {
        public Color32[] data;
        public Color32 this[int i] { get { return data[i]; } set { data[i] = value; } }
        public static implicit operator Splatmap(Color32[] colors) { Splatmap a = new Splatmap(); a.data = colors; return a; }
        public static implicit operator Color32[] (Splatmap splat) { return splat.data; }
    }
}
