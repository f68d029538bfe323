/*
 * Audio settings panel. On enable it loads five volume values from the settings database into
 * sliders. Slider changes mark it dirty, and it writes the values back at most once every 3 s and
 * again on disable. After each write it re-reads settings, sets the application's master volume
 * and asks the loaded model to refresh its volumes. An initialising flag keeps slider callbacks
 * raised during loading from marking the panel dirty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
	public class SystemSettingsAudio : MonoBehaviour
	{
		[SerializeField] private SettingsSlider m_MasterVolumeSlider;
		[SerializeField] private SettingsSlider m_AmbientVolumeSlider;
		[SerializeField] private SettingsSlider m_MainBladesVolumeSlider;
		[SerializeField] private SettingsSlider m_TailBladesVolumeSlider;
		[SerializeField] private SettingsSlider m_MotorVolumeSlider;
		
        /// <summary>
        /// Set by VolumeSliderChanged and cleared after a write, so unchanged values are not
        /// written again.
        /// </summary>
        private bool m_IsDirty = false;
        private float m_NextUpdateTime = 0.0f;
		/// <summary>
		/// True only while Setup runs, so any change callback raised by SetValue is ignored.
		/// </summary>
		private bool m_IsInitialising = false;
        public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }

		private void OnEnable() 
        {
            Setup();            
        }

		/// <summary>
		/// Flushes pending edits when the panel closes, so changes made since the last timed write
		/// are not lost.
		/// </summary>
		private void OnDisable() 
        {
			if (m_IsDirty)
			{
				WriteValues();
				
				UpdateVolume();
				
				m_IsDirty = false;			
			}			
		}
		
		private void Start() 
        {
			
        }
		
		private void OnDestroy() 
        {
		
        }

        private void Update() 
        {
            // The dirty flag is checked only when the 3 s timer expires, so several edits in that
            // window become one write.
            if (m_NextUpdateTime < Time.time)
            {
			if (m_IsDirty)
			{
				WriteValues();
				UpdateVolume();
					
				m_IsDirty = false;
            }
			
				m_NextUpdateTime = Time.time + 3.0f;
			}
        }
		
		private void UpdateVolume()
		{
			SettingsManager SettingsMgr = SettingsManager.instance;
			// Re-reads settings so the master volume read below is the value WriteValues just
			// stored.
			SettingsMgr.ReadSettings();
			
			DatabaseManager DBMgr = DatabaseManager.instance;
			
			float fVolume = DBMgr.GetSettingAsFloat("mastervolume", 0);

			ApplicationManager ApplicationMgr = ApplicationManager.instance;
			
			ApplicationMgr.SetVolume(fVolume);
			
			ModelController ModelCtrl = ApplicationMgr.modelController;
			if (ModelCtrl)
			{
				Model Model = ModelCtrl.modelAvatar;
				if (Model)
				{
					Model.SetupVolume();
				}
			}
		}
		
        /// <summary>
        /// Loads each assigned slider from its key, defaulting to 50. The finally block clears the
        /// flag even if a read throws.
        /// </summary>
        public void Setup()
        {
            try
            {
                isInitialising = true;

                ApplicationManager ApplicationMgr = ApplicationManager.instance;

                DatabaseManager DBMgr = DatabaseManager.instance;

                if (ApplicationMgr)
                {
                    if (m_MasterVolumeSlider)
                    {						
						float fVolume = DBMgr.GetSettingAsFloat("mastervolume", 50);						
						m_MasterVolumeSlider.SetValue(fVolume);					
					}
					
					if (m_AmbientVolumeSlider)
					{						
						float fVolume = DBMgr.GetSettingAsFloat("ambientvolume", 50);						
						m_AmbientVolumeSlider.SetValue(fVolume);					
					}

                    if (m_MainBladesVolumeSlider)
                    {						
						float fVolume = DBMgr.GetSettingAsFloat("bladevolume", 50); 						
						m_MainBladesVolumeSlider.SetValue(fVolume);					
					}

                    if (m_TailBladesVolumeSlider)
                    {						
						float fVolume = DBMgr.GetSettingAsFloat("tailbladevolume", 50);						
						m_TailBladesVolumeSlider.SetValue(fVolume);					
					}
					
					if (m_MotorVolumeSlider)
					{
						float fVolume = DBMgr.GetSettingAsFloat("motorvolume", 50);						
						m_MotorVolumeSlider.SetValue(fVolume);					
					}
                }
            }
            catch (System.Exception Ex)
            {
                Debug.LogException(Ex);
            }
            finally
            {
                isInitialising = false;
            }
        }

        /// <summary>
        /// Only marks the panel dirty; the actual write happens later in Update or OnDisable.
        /// </summary>
        public void VolumeSliderChanged()
        {
            if (isInitialising)
            {
                return;
            }
			
			m_IsDirty = true;
        }
	
        /// <summary>
        /// Stores each assigned slider under the same keys Setup reads, so values round-trip
        /// between the two.
        /// </summary>
        private void WriteValues()
        {
            ApplicationManager ApplicationMgr = ApplicationManager.instance;

            DatabaseManager DBMgr = DatabaseManager.instance;

            if (ApplicationMgr)
            {
                if (m_MasterVolumeSlider)
				{
					float fVolume = m_MasterVolumeSlider.GetValueAsFloat();

					DBMgr.SetSettingAsFloat("mastervolume", fVolume);
				}
				
				if (m_AmbientVolumeSlider)
				{
					float fVolume = m_AmbientVolumeSlider.GetValueAsFloat();

					DBMgr.SetSettingAsFloat("ambientvolume", fVolume);
				}

                if (m_MainBladesVolumeSlider)
				{
					float fVolume = m_MainBladesVolumeSlider.GetValueAsFloat();

					DBMgr.SetSettingAsFloat("bladevolume", fVolume);
				}

                if (m_TailBladesVolumeSlider)
				{
					float fVolume = m_TailBladesVolumeSlider.GetValueAsFloat();

					DBMgr.SetSettingAsFloat("tailbladevolume", fVolume);
				}
				
				if (m_MotorVolumeSlider)
				{				
					float fVolume = m_MotorVolumeSlider.GetValueAsFloat();

					DBMgr.SetSettingAsFloat("motorvolume", fVolume);
				}
            }        
        }
	}
}
