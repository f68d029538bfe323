/*
 * Binds three sliders to the stored training target size, distance and speed settings. On enable,
 * Setup loads each float, defaulting to 0.5, and shows it times 100, so a stored 0.35 shows as 35.
 * While loading, isInitialising is raised so the slider handlers do not write back. On disable,
 * all three values are saved divided by 100, so 35 is saved as 0.35. The current training game is
 * then told to refresh its settings. The handlers can also be wired to the sliders' change events,
 * so they save on each change.
 */
using UnityEngine;
using System;

namespace weldetro
{
    public class TrainingSettings : MonoBehaviour
    {
        [SerializeField]
        private SettingsSlider m_TargetSizeSlider;

        [SerializeField]
        private SettingsSlider m_TargetDistanceSlider;

        [SerializeField]
        private SettingsSlider m_TargetSpeedSlider;

        /// <summary>
        /// True only while Setup is filling the sliders; the three slider handlers return early
        /// while it is set.
        /// </summary>
        private bool m_IsInitialising;

        public bool isInitialising
        {
            get
            {
                return m_IsInitialising;
            }
            set
            {
                m_IsInitialising = value;
            }
        }

        private void Start()
        {

        }

        private void Update()
        {

        }

        private void OnBecameVisible()
        {
         
        }

        private void OnEnable()
        {
            Setup();
        }

        private void OnDisable()
        {
            // All three settings are written before UpdateSettings is called on the game.
            OnTargetSizeSlider();
            OnTargetDistanceSlider();
            OnTargetSpeedSlider();

            TrainingManager trainingManager = TrainingManager.instance;
            if (trainingManager)
            {
                TrainingGame trainingGame = trainingManager.trainingGame;
                if (trainingGame)
                {
                    trainingGame.UpdateSettings();
                }
            }
        }

        private void Setup()
        {
            try
            {
                // The guard is raised before any SetValue call, so values loaded from storage are
                // not saved back straight away.
                isInitialising = true;

                DatabaseManager databaseManager = DatabaseManager.instance;
                m_TargetSizeSlider.SetValue(databaseManager.GetSettingAsFloat("training_target_size", 0.5f) * 100);
                m_TargetDistanceSlider.SetValue(databaseManager.GetSettingAsFloat("training_target_distance", 0.5f) * 100);
                m_TargetSpeedSlider.SetValue(databaseManager.GetSettingAsFloat("training_target_speed", 0.5f) * 100);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Clearing the flag in finally matters: if a read throws, the flag would otherwise
                // stay true and every later slider change would be dropped.
                isInitialising = false;
            }
        }

        public void OnTargetSizeSlider()
        {
            // Returns without saving while Setup is loading values.
            if (isInitialising)
                return;

            // Slider units are percent; dividing by 100 stores the 0 to 1 range that Setup reads
            // back.
            float setting = m_TargetSizeSlider.GetValueAsFloat() / 100f;
            DatabaseManager databaseManager = DatabaseManager.instance;
            databaseManager.SetSettingAsFloat("training_target_size", setting);
        }

        public void OnTargetDistanceSlider()
        {
            if (isInitialising)
                return;

            float setting = m_TargetDistanceSlider.GetValueAsFloat() / 100f;
            DatabaseManager databaseManager = DatabaseManager.instance;
            databaseManager.SetSettingAsFloat("training_target_distance", setting);
        }

        public void OnTargetSpeedSlider()
        {
            if (isInitialising)
                return;

            float setting = m_TargetSpeedSlider.GetValueAsFloat() / 100f;
            DatabaseManager databaseManager = DatabaseManager.instance;
            databaseManager.SetSettingAsFloat("training_target_speed", setting);
        }
    }
}
