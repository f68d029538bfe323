/*
 * Every frame, in edit mode too, publishes the object's forward direction scaled by WindStrength,
 * plus flutter strength and speed, as global shader values.
 */
using UnityEngine;

namespace NorvoLor.LAM
{
    [ExecuteInEditMode]
    public class LAMWind : MonoBehaviour
    {

        public float WindStrength = 1;

        public float WaveStrength = 1;

        public float WaveFrequency = 0.5f;
       
        void Update()
        {
            Shader.SetGlobalVector("_WindStrength", transform.forward * WindStrength);
            Shader.SetGlobalFloat("_WindFlutterStrength", WaveStrength);
            Shader.SetGlobalFloat("_WindFlutterSpeed", WaveFrequency);
        }
    }
}
