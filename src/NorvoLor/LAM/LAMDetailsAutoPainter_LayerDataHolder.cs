using UnityEngine;

/*
 Scriptable object to hold manual painting data separated
 */

namespace NorvoLor.LAM
{
    /// <summary>
    /// Kept as a separate asset so manual painting marks persist apart from the component.
    /// </summary>
    public class LAMDetailsAutoPainter_LayerDataHolder : ScriptableObject
    {
        [HideInInspector]
        public byte[] Data;
    }

}
