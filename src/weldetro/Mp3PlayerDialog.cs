/*
 * Dialog front end for the MP3Player singleton. It loads a track from its file data and drives
 * play, pause, stop, seek and volume. Each frame it copies the playback position into the timer
 * slider and the elapsed and total times into the slider's PlayerTimer. The play and pause buttons
 * are swapped so that one of them shows. If the pause button is showing but the player has
 * stopped, Update returns the dialog to the stopped state. Every write this code makes to the
 * timer slider is wrapped in isInitialisingTimerValue, so readers of that flag can tell those
 * writes apart from a user drag.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro;

namespace weldetro
{
    public class Mp3PlayerDialog : UIDialog
    {

        [SerializeField]
        Slider m_Timer = null;

        [SerializeField]
        Slider m_Volume = null;

        [SerializeField]
        GameObject m_OptionsPanel = null;

        [SerializeField]
        Mp3PlayerList m_Mp3PlayerList = null;

        [SerializeField]
        Button m_PlayButton = null;

        [SerializeField]
        Button m_PauseButton = null;

        /// <summary>
        /// The flag is true only during the three programmatic timer-slider writes in this class.
        /// </summary>
        [SerializeField]
        bool m_IsInitialisingTimerValue = false;

        public bool isInitialisingTimerValue
        {
            get => m_IsInitialisingTimerValue;
            set => m_IsInitialisingTimerValue = value;
        }

        [SerializeField]
        json.file_data m_Info = null; // file information including file path

        public json.file_data info
        {
            get => m_Info;
            set => m_Info = value;
        }

        // load saved music file set by user in options
        public void LoadMp3()
        {
            // m_Info must be set before this is called, otherwise reading filePath throws.
            string filePath = m_Info.filePath;

            // remove backslash
            filePath = filePath.Replace("\\", "/");

            MP3Player mp3Player = MP3Player.instance;
            if (mp3Player)
            {
                mp3Player.Load(filePath);
            }
        }

        // load saved music file set by user in options
        public void LoadMp3(json.file_data info)
        {
            // just set the info and call the original to load the mp3
            this.info = info;
            // This overload stores the info through the property and then repeats the same
            // normalise-and-load steps.
            string filePath = m_Info.filePath;

            // remove backslash
            filePath = filePath.Replace("\\", "/");

            MP3Player mp3Player = MP3Player.instance;
            if (mp3Player)
            {
                mp3Player.Load(filePath);
                
            }
        }

        // Use this for initialization
        override public void Start()
        {
            base.Start();

            // The track list starts hidden.
            m_Mp3PlayerList.gameObject.SetActive(false);
        }

        // Update is called once per frame
        override public void Update()
        {
            base.Update();

            MP3Player mp3Player = MP3Player.instance;

            if (mp3Player)
            {
                SetNormalisedPlaybackTime((float)mp3Player.getNormalisedPlaybackTime());

                // Both times are divided by 1000 before display, so a value of 90500 is shown as
                // 90.5.
                SetPlaybackTime(mp3Player.getPlaybackTime() / 1000.0f);
                SetTotalTime(mp3Player.getTrackLength() / 1000.0f);

                // A track shown playing that played to its end (a repeated one plays on) is shown
                // stopped.
                if (m_PauseButton.gameObject.activeSelf && !mp3Player.isPlaying())
                {
                    OnMp3Ended();
                }

            }
        }

        // called on opening object
        void OnEnable()
        {
            // check incase a restart was called
            Mp3PlayerListData mpd = Mp3PlayerListData.instance;
            if ( mpd )
            {
                // The list data is rebuilt every time the dialog opens.
                mpd.BuildData();
            }

            // The volume slider resets to 100 on each open, which OnVolumeSlider maps to a volume
            // of 1.0.
            m_Volume.value = 100;
        }

        public void OnClickPlay()
        {
            try
            {

                ApplicationManager appManager = ApplicationManager.instance;

                MP3Player mp3Player = MP3Player.instance;

                if (mp3Player)
                {
                    // A player that is not paused gets play(). A paused player gets pause()
                    // instead, so resuming is left to the player's pause handling.
                    if (!mp3Player.paused)
                    {

                        mp3Player.play();
                    }
                    else
                    {
                        mp3Player.pause();
                    }
                }

                // The buttons swap even when no player instance exists.
                m_PlayButton.gameObject.SetActive(false);
                m_PauseButton.gameObject.SetActive(true);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        public void OnClickPause()
        {
            try
            {
                MP3Player mp3Player = MP3Player.instance;
                if (mp3Player)
                {
                    mp3Player.pause();
                }
                
                m_PlayButton.gameObject.SetActive(true);
                m_PauseButton.gameObject.SetActive(false);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        public void OnClickStop()
        {
            try
            {
                MP3Player mp3Player = MP3Player.instance;
                if (mp3Player)
                {
                    mp3Player.stop();
                }

                // Stopping also rewinds the timer slider to zero, with the flag raised around the
                // write.
                isInitialisingTimerValue = true;
                m_Timer.value = 0;
                isInitialisingTimerValue = false;

                m_PlayButton.gameObject.SetActive(true);
                m_PauseButton.gameObject.SetActive(false);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ClickLoadOptionsPanel()
        {
            try
            {
                if (m_OptionsPanel)
                {
                    // Each click flips the options panel between shown and hidden.
                    if ( m_OptionsPanel.activeSelf)
                    {
                        m_OptionsPanel.SetActive(false);
                    }
                    else
                    {
                        m_OptionsPanel.SetActive(true);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }


         public void ClickOptionsPanelClose()
        {
            if (m_OptionsPanel)
            {
                m_OptionsPanel.SetActive(false);
            }
        }


        public void OnShuttleForward()
        {
            MP3Player mp3Player = MP3Player.instance;
            if (mp3Player)
            {
                mp3Player.forward();
            }
        }

        public void OnShuttleBackward()
        {
            MP3Player mp3Player = MP3Player.instance;
            if (mp3Player)
            {
                mp3Player.rewind();
            }
        }

        public void SetMp3FilesInfo(json.s_action data)
        {
            if (m_Mp3PlayerList)
            {
                // The action data is forwarded only when the list is assigned, and the list then
                // repopulates.
                m_Mp3PlayerList.SetMp3FilesInfo(data);
            }
        }

        public void SetNormalisedPlaybackTime( float val )
        {
            isInitialisingTimerValue = true;
            m_Timer.value = val;
            isInitialisingTimerValue = false;
        }

        public void SetPlaybackTime(float val)
        {
            // The PlayerTimer is looked up on each call, which happens every frame from Update. A
            // slider without one is simply not updated.
            PlayerTimer playerTimer = m_Timer.gameObject.GetComponent<PlayerTimer>();
            if (playerTimer)
            {
                playerTimer.currentTime = val;
            }
        }

        public void SetTotalTime(float val)
        {
            PlayerTimer playerTimer = m_Timer.gameObject.GetComponent<PlayerTimer>();
            if (playerTimer)
            {
                playerTimer.totalTime = val;
            }

        }

        /// <summary>
        /// This resets the slider and buttons like OnClickStop but does not call stop on the
        /// player. It is used by Update once playback has ended on its own.
        /// </summary>
        public void OnMp3Ended()
        {
            isInitialisingTimerValue = true;
            m_Timer.value = 0;
            isInitialisingTimerValue = false;


            m_PlayButton.gameObject.SetActive(true);
            m_PauseButton.gameObject.SetActive(false);
        }

        public void OnVolumeSlider()
        {
            MP3Player mp3Player = MP3Player.instance;
            if ( mp3Player )
            {
                // The 0–100 slider maps onto the player's volume, so 75 becomes 0.75.
                mp3Player.setVolume(m_Volume.value / 100.0f);
            }
        }
    }

}
