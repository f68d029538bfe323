/*
 * Serializable settings records. path_data holds four directory strings. system_settings_data
 * gathers screen size and mode flags, resolution lists, render quality, start options, per-model
 * physics setups and setup wizard choices. The wizard stores each choice both as a plain string
 * and as an option with value, text and enabled flag.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class path_data
        {
            public string installationPath  = string.Empty;
            public string mydocumentsPath   = string.Empty;
            public string appdataPath       = string.Empty;
            public string flightDataPath    = string.Empty;
        }

        [System.Serializable]
        public class model_physics_setup_data
        {
            public string                       name = string.Empty;
            public model_physics_setup_flight_data flightData = new model_physics_setup_flight_data();
        }

        [System.Serializable]
        public class models_physics_setup_data
        {
            /// <summary>
            /// data has no initializer, so it stays null until assigned. This includes the
            /// models_physics_setup_data that system_settings_data creates.
            /// </summary>
            public model_physics_setup_data[] data;
        }

        [System.Serializable]
        public class option
        {
            public string value = string.Empty;
            public string text = string.Empty;
            /// <summary>
            /// enabled defaults to true, unlike the other flags in this file.
            /// </summary>
            public bool enabled = true;
        }

        [System.Serializable]
        public class setup_wizard_data
        {
            public string language = string.Empty;
            public string languageCode = string.Empty;
            public string flybarlessSetting = string.Empty;
            public string txMake = string.Empty;
            public string txMode = string.Empty;
            public string adapter = string.Empty;
            public option txMakeOption = new option();
            public option txModeOption = new option();
            public option adapterOption = new option();
        }

        [System.Serializable]
        public class system_settings_data
        {
            public int screenWidth;
            public int screenHeight;
            public bool isFullscreen   = false;
            public bool isRaceMode     = false;
            public resolution_data resolutionData = new resolution_data();

            public string renderQuality = string.Empty;
            public bool isStartWorkbench = true;
            /// <summary>
            /// startSceneId starts at -1, and isStartWorkbench starts true.
            /// </summary>
            public int startSceneId = -1;
            public models_physics_setup_data modelsPhysicsSetupData = new models_physics_setup_data();
            // setup wizards
            public setup_wizard_data setupWizardData = new setup_wizard_data();
        }

    }
} // end of namespace
