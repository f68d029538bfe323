using UnityEngine;

namespace weldetro {
    public class AmbientSound : MonoBehaviour
    {


        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Copies the ambient volume from SettingsManager onto the WeldetroSoundEmitter on this
        /// object; does nothing if none is attached.
        /// </summary>
        public void SetupVolume()
        {
            SettingsManager instance = SettingsManager.instance;
            WeldetroSoundEmitter weldetroSoundEmitter = this.GetComponent<WeldetroSoundEmitter>();
            if (weldetroSoundEmitter)
            {
                weldetroSoundEmitter.volume = instance.ambientVolume;
            }
        }
    }
}
