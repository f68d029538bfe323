/*
 * Serializable prefab entry that pairs a model type, a nitro flag and a scale with a prefab name
 * and paths for the main, LOD and AI LOD versions.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class model_prefab_data
        {
            public int modelType = 0;
            public bool isNitro = false;
            public int scale    = 0;
            public string prefabName    = string.Empty;
            public string prefabPath    = string.Empty;
            public string prefabPathLOD = string.Empty;
            public string prefabPathAiLOD = string.Empty;
        }
    }
}
