/*
 * Switches automatic quality tuning on or off from a stored setting, and applies a fixed graphics
 * preset on request. At Start the enableAutoConfig setting is written as true if it is absent,
 * then read back to activate or deactivate the AutoQuality object. SetupSettings runs all
 * AutoQuality checks, then turns vsync and the full control system off in both the settings
 * database and PlayerPrefs before vsync is applied. Both singletons are reached through their
 * static instance properties, and every failure is logged rather than thrown.
 */
using eageramoeba.DeviceRating;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro {
    public class AutoConfiguration : MonoBehaviour
    {
        /// <summary>
        /// Its game object's active state is the on/off switch for automatic quality.
        /// </summary>
        [SerializeField]
        AutoQuality m_AutoQuality = null;
        [SerializeField]
        bool m_EnableAutoConfig = true;
        [SerializeField]
        DeviceRating m_DeviceRating = null;

        static AutoConfiguration _instance;

        public static AutoConfiguration instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AutoConfiguration>();
                }

                return _instance;
            }
        }

        public bool enableAutoConfig
        {
            get { return m_EnableAutoConfig; }
            set { m_EnableAutoConfig = value; }
        }

        public AutoQuality autoQuality
        {
            get { return m_AutoQuality; }
            set { m_AutoQuality = value; }
        }

        public DeviceRating deviceRating
        {
            get { return m_DeviceRating;  }
            set { m_DeviceRating = value; }
        }

        // Use this for initialization
        void Start()
        {
            // Any failure, such as no DatabaseManager being present, is logged and leaves the
            // AutoQuality object in whatever active state the scene gave it.
            try
            {
                var databaseManager = DatabaseManager.instance;
                var settingKey = "enableAutoConfig";
                var settingDefault = true;
                // Writing the default first means the read below always finds a stored value on a
                // fresh install, so a first run starts with auto quality enabled.
                if(databaseManager.HasSetting(settingKey) == false)
                {
                    databaseManager.SetSettingAsBool(settingKey, settingDefault);
                }

                var value = databaseManager.GetSettingAsBool(settingKey, settingDefault);
                SetAutoQualityEnabled(value);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void SetAutoQualityEnabled(bool isEnabled)
        {
            try
            {
                // A missing AutoQuality reference throws here; the exception is logged and the
                // call returns.
                autoQuality.gameObject.SetActive(isEnabled);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Button]
        public void SetupSettings()
        {
            try
            {
                // Runs before the overrides below, so the vsync and control values written
                // afterwards take precedence over anything it set.
                autoQuality.runAll();
                var applicationManager = ApplicationManager.instance;
                var databaseManager = DatabaseManager.instance;

                {   
                    databaseManager.SetSettingAsBool("vsync", false);
                    databaseManager.SetSettingAsBool("fullcontrolsystem", false);

                    // The same two keys go into PlayerPrefs too, with 0 standing for false.
                    PlayerPrefs.SetInt("vsync", 0);
                    PlayerPrefs.SetInt("fullcontrolsystem", 0);

                    applicationManager.SetupVsync();
                    // Assigning this after SetupVsync leaves vSyncCount at 0 whatever SetupVsync
                    // applied.
                    QualitySettings.vSyncCount = 0;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

}
