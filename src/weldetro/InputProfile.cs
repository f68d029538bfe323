/*
 * Serializable asset that stores input mappings as four lists of InputFunction entries: one list
 * each for helicopter, plane, drone and car. The lists are private but marked SerializeField, so
 * Unity saves them with the asset and shows them in the inspector, while other code cannot reach
 * them directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using weldetro;

namespace weldetro
{
    /// <summary>
    /// Input Profile that will show in the inspector is saved only inside the object.
    /// </summary>
    [Serializable]
    public class InputProfile : ScriptableObject
    {
        public void WriteDatabase() 
        {
        }

        public void ReadDatabase() 
        {
        }

        /// <summary>
        /// Each entry is plain serialized data; the three multipliers start at 1 and tx starts as
        /// "Generic", while the other numbers default to 0 and reverse to false.
        /// </summary>
        [Serializable]
        public class InputFunction
        {
            public string function = string.Empty;
            public string type = string.Empty;
            public string emulation = string.Empty;
            public float multiplier = 1.0f;
            public string tx = "Generic";

            public int id;
            public int channel;
            public int cmap;
            public bool reverse;
            public float low_multiplier = 1.0f;
            public float high_multiplier = 1.0f;
            public float offset;
        }

        [SerializeField]
        List<InputFunction> m_HeliInputFunctions = new List<InputFunction>();

        [SerializeField]
        List<InputFunction> m_PlaneInputFunctions = new List<InputFunction>();

        [SerializeField]
        List<InputFunction> m_DroneInputFunctions = new List<InputFunction>();

        [SerializeField]
        List<InputFunction> m_CarInputFunctions = new List<InputFunction>();
    }
}
