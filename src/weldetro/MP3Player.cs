/*
 * Plays one audio file at a time through an FMOD Studio system that this component creates in
 * Start, ticks every frame in Update and releases in OnDestroy. Load releases the previous sound
 * and creates a new one from a file path on the low-level system. play then starts it on the
 * master channel group, replacing any earlier channel and applying the stored volume and repeat
 * mode. The transport and position methods act on that current channel and do nothing while it has
 * no handle. The tag readers pull track and title text from the loaded sound, and read ID3v2 files
 * by different tag names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;

namespace weldetro {
    public class MP3Player : MonoBehaviour
    {
        /// <summary>
        /// Serializable list of folder paths in the shape JsonUtility reads;
        /// Mp3PlayerListData.Start uses it to read paths saved under the "mp3player_data" pref.
        /// </summary>
        [System.Serializable]
        public class Mp3PlayerData
        {
            public List<string> paths = new List<string>();
        }

        /// <summary>
        /// Created in CreateSystem; its isValid check gates the per-frame update in Update and the
        /// release in DestroySystem.
        /// </summary>
        [SerializeField] private FMOD.Studio.System m_system;
        /// <summary>
        /// Low-level system taken from m_system in CreateSystem; Load creates sounds on it, so Load
        /// only works after CreateSystem has run.
        /// </summary>
        [SerializeField] private FMOD.System lowlevel;
        /// <summary>
        /// Currently loaded sound; a zero handle means nothing is loaded, and play, pause, stop,
        /// restart and setVolume then return early.
        /// </summary>
        [SerializeField] private FMOD.Sound m_sound;
        /// <summary>
        /// Channel from the latest play call; each play stops and replaces it.
        /// </summary>
        [SerializeField] private FMOD.Channel m_channel;
        /// <summary>
        /// When this and m_modelCrashing are both set, Update restarts the track.
        /// </summary>
        [SerializeField] private bool m_crashRestart = false;
        [SerializeField] private bool m_beepDelay = false;
        [SerializeField] private bool m_repeat = false;
        [SerializeField] private bool m_paused = false;
        [SerializeField] private bool m_modelCrashing = false;
        [SerializeField] private bool m_playing = false;
        /// <summary>
        /// Kept here so play can apply it to each new channel, even when it was set before anything
        /// played.
        /// </summary>
        [SerializeField] private float m_volume = 1f;
        [SerializeField] private float m_delayTime = 1f;
        /// <summary>
        /// Cached results that getTrackLength and getPlaybackTime return while the sound or channel
        /// handle is zero.
        /// </summary>
        [SerializeField] private int m_trackLength = 0;
        [SerializeField] private int m_trackPosition = 0;
        [SerializeField] private int m_SelectedMp3 = -1;
        [SerializeField] private int m_SelectedPath = -1;
        /// <summary>
        /// Holds the last title that getIdTag found.
        /// </summary>
        [SerializeField] private string m_idTag = string.Empty;
        private static MP3Player _instance = null;
        public FMOD.Studio.System system { get { return m_system; } set { m_system = value; } }
        public bool paused { get { return m_paused; } set { m_paused = value; } }
        public int selectedMp3 { get { return m_SelectedMp3; } set { m_SelectedMp3 = value; } }
        public int selectedPath { get { return m_SelectedPath; } set { m_SelectedPath = value; } }

        /// <summary>
        /// Awake normally sets this; before that, the first call searches the scene, and it returns
        /// null if no MP3Player exists.
        /// </summary>
        public static MP3Player instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<MP3Player>();
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Logs any non-OK result and returns without throwing, so CreateSystem carries on past a
        /// failed step.
        /// </summary>
        public static void CheckResult(FMOD.RESULT result)
        {
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError(string.Format("FMOD Studio: Encounterd Error: {0} {1}", result, FMOD.Error.String(result)));
            }
        }
        
        // Use this for initialization
        void Awake()
        {
            // Set in Awake, so other components can reach the player through instance from their
            // own Start.
            _instance = this;
        }

        // Use this for initialization
        void Start()
        {
            CreateSystem();
        }

        void OnDestroy()
        {
            DestroySystem();
        }

        private void updateTimeDisplay() {
        }

        public void skip() {
        }

        public bool getBeepDelay() {
            return m_beepDelay;
        }

        public void setBeepDelay(bool val) {
            m_beepDelay = val;
        }

        public bool getRepeat() {
            return m_repeat;
        }

        /// <summary>
        /// Stores the flag and applies the matching loop mode to the live channel; play applies it
        /// again to each new channel.
        /// </summary>
        public void setRepeat(bool val) {
            m_repeat = val;

            if (m_channel.handle != IntPtr.Zero)
            {
                if (m_repeat)
                {
                    m_channel.setMode(FMOD.MODE.LOOP_NORMAL);
                }
                else
                {
                    m_channel.setMode(FMOD.MODE.LOOP_OFF);
                }
            }
        }
        
        /// <summary>
        /// Only acts when a channel already exists; a sound that is loaded but was never played is
        /// not started here. play stops the old channel and starts a new one from the beginning.
        /// </summary>
        public void restart()
        {
            if (m_sound.handle == IntPtr.Zero)
                return;

            if (m_channel.handle != IntPtr.Zero)
            {
                FMOD.RESULT result = m_channel.setPosition(0, FMOD.TIMEUNIT.MS);
                ERRCHECK(result);
                m_paused = false;
                m_playing = false;
                play();
            }
        }

        /// <summary>
        /// Steps back 5000 ms, clamped at 0 because position is unsigned. For example, 12000 ms
        /// gives 7000 ms and 3200 ms gives 0.
        /// </summary>
        public void rewind()
        {
            if (m_channel.handle != IntPtr.Zero)
            {
                uint position = (uint)getPlaybackTime();
                int length = getTrackLength();
                if (position <= 5000)
                {
                    position = 0;
                }
                else
                {
                    position -= 5000;
                }
                m_channel.setPosition(position, FMOD.TIMEUNIT.MS);
            }
        }

        /// <summary>
        /// Steps forward 5000 ms, clamped to the track length. For example, with a length of 180000
        /// ms, 178000 ms gives 180000 ms.
        /// </summary>
        public void forward()
        {
            if (m_channel.handle != IntPtr.Zero)
            {
                uint position = (uint)getPlaybackTime();
                int length = getTrackLength();
                if ((position + 5000) > length)
                {
                    position = (uint)length;
                }
                else
                {
                    position += 5000;
                }
                m_channel.setPosition(position, FMOD.TIMEUNIT.MS);
            }
        }

        /// <summary>
        /// Toggles pause: the first call pauses, the next one resumes, and m_paused follows the
        /// channel.
        /// </summary>
        public void pause()
        {
            if (m_sound.handle == IntPtr.Zero)
                return;

            if (m_channel.handle != IntPtr.Zero)
            {
                if (m_paused)
                {
                    FMOD.RESULT result = m_channel.setPaused(false);
                    ERRCHECK(result);
                    m_paused = false;
                }
                else
                {
                    FMOD.RESULT result = m_channel.setPaused(true);
                    ERRCHECK(result);
                    m_paused = true;
                }

                // Applies the loop mode again after each toggle; with repeat on, a loop count of
                // -1 makes FMOD loop without end.
                if (m_repeat)
                {
                    m_channel.setMode(FMOD.MODE.LOOP_NORMAL);
                    m_channel.setLoopCount(-1);
                }
                else
                {
                    m_channel.setMode(FMOD.MODE.LOOP_OFF);
                }
            }
        }

        /// <summary>
        /// Leaves the channel paused at 0 ms instead of stopping it, so the handle stays valid; the
        /// next play still starts a new channel.
        /// </summary>
        public void stop()
        {
            if (m_sound.handle == IntPtr.Zero)
                return;

            if (m_channel.handle != IntPtr.Zero)
            {
                FMOD.RESULT result = m_channel.setPaused(true);
                ERRCHECK(result);
                result = m_channel.setPosition(0, FMOD.TIMEUNIT.MS);
                ERRCHECK(result);
                m_paused = false;
                m_playing = false;
            }
        }
        
        // Update is called once per frame
        void Update()
        {
            FMOD.Studio.System system;
            // Ticks the Studio system once per frame. Because it was initialized with
            // SYNCHRONOUS_UPDATE, its work runs inside these update calls.
            bool bResult = m_system.isValid();
            if (bResult)
            {
                system = this.system;
                system.update();
            }

            // Restarts once, then clears m_modelCrashing so the restart does not repeat on every
            // later frame.
            if (m_modelCrashing == true && m_crashRestart == true)
            {
                restart();
                setModelCrashing(false);
            }

            if (m_playing == true) {
                updateTimeDisplay();
            }
        }
        
        /// <summary>
        /// Creates and initializes the Studio system with 256 as the maximum channel count, keeps
        /// its low-level system in lowlevel, and turns output metering on (input off) for the head
        /// DSP of the master channel group. Failures are only logged through CheckResult. m_system
        /// is assigned last.
        /// </summary>
        public void CreateSystem()
        {
            FMOD.Studio.System system = new FMOD.Studio.System();
            CheckResult(FMOD.Studio.System.create(out system));
            CheckResult(system.getLowLevelSystem(out lowlevel));
            CheckResult(system.initialize(256, FMOD.Studio.INITFLAGS.ALLOW_MISSING_PLUGINS | FMOD.Studio.INITFLAGS.SYNCHRONOUS_UPDATE, FMOD.INITFLAGS.NORMAL, IntPtr.Zero));
            FMOD.ChannelGroup masterGroup;
            CheckResult(lowlevel.getMasterChannelGroup(out masterGroup));
            FMOD.DSP unityDsp;
            CheckResult(masterGroup.getDSP((int)FMOD.CHANNELCONTROL_DSP_INDEX.HEAD, out unityDsp));
            CheckResult(unityDsp.setMeteringEnabled(false, true));
            this.system = system;
        }

        /// <summary>
        /// Clears the handle after release, so isValid then returns false and a second call does
        /// nothing.
        /// </summary>
        public void DestroySystem()
        {
            bool bResult = m_system.isValid();
            if (bResult)
            {
                Debug.Log("FMOD Studio: Destroying editor system instance");
                m_system.release();
                m_system.clearHandle();
            }
        }
        
        public void ERRCHECK(FMOD.RESULT result)
        {
        }
        
        /// <summary>
        /// Stops any existing channel first, so only one track sounds at a time. It then plays
        /// m_sound unpaused on the master channel group and applies m_volume and the repeat loop
        /// mode to the new channel.
        /// </summary>
        public void play()
        {
            if (m_sound.handle == IntPtr.Zero)
                return;

            if (m_channel.handle != IntPtr.Zero)
            {
                FMOD.RESULT result = m_channel.stop();
                ERRCHECK(result);
            }

            FMOD.Channel channel = new FMOD.Channel();
            FMOD.System system = new FMOD.System();
            m_system.getLowLevelSystem(out system);
            FMOD.ChannelGroup cGroup = new FMOD.ChannelGroup();
            system.getMasterChannelGroup(out cGroup);
            FMOD.RESULT result2 = system.playSound(m_sound, cGroup, false, out channel);
            ERRCHECK(result2);
            m_channel = channel;
            m_channel.setPaused(false);
            result2 = m_channel.setVolume(m_volume);
            ERRCHECK(result2);
            m_paused = false;
            m_playing = true;

            if (m_channel.handle != IntPtr.Zero)
            {
                if (m_repeat)
                {
                    m_channel.setMode(FMOD.MODE.LOOP_NORMAL);
                }
                else
                {
                    m_channel.setMode(FMOD.MODE.LOOP_OFF);
                }
            }
        }

        /// <summary>
        /// Calls Unload first, which stops the current channel and releases the previous sound. It
        /// only creates the sound and does not start playback, and its result is not checked.
        /// </summary>
        public void Load(string path) {
		Unload();

        FMOD.MODE modes = FMOD.MODE.DEFAULT;
        lowlevel.createSound(path, modes, out m_sound);

        FMOD.ChannelGroup cGroup;
        lowlevel.getMasterChannelGroup(out cGroup);
        }

        /// <summary>
        /// Clears the sound handle after release, so later checks for a zero handle treat the
        /// player as having nothing loaded.
        /// </summary>
        public void Unload() {
            bool is_valid = m_channel.handle != IntPtr.Zero;
		    if (is_valid)
		    {
			    FMOD.RESULT result = m_channel.stop();
		    }

		    is_valid = m_sound.handle != IntPtr.Zero;
		    if (is_valid)
		    {
			    FMOD.RESULT result = m_sound.release();
			    m_sound.clearHandle();
		    }
        }

        public bool getModelCrashing(){
            return m_modelCrashing;
        }

        public void setModelCrashing(bool val) {
            m_modelCrashing = val;
        }

        /// <summary>
        /// Stores the value even when no sound is loaded, so the next play applies it.
        /// </summary>
        public void setVolume(float val) {
            m_volume = val;

            if (m_sound.handle == IntPtr.Zero)
                return;

            if (m_channel.handle != IntPtr.Zero)
            {
                FMOD.RESULT result = m_channel.setVolume(m_volume);
                ERRCHECK(result);
            }
        }

        /// <summary>
        /// Position divided by length, both in ms. For example, 45000 / 180000 gives 0.25. The
        /// division is done in float and widened to double.
        /// </summary>
        public double getNormalisedPlaybackTime()
        {
            return (((float)getPlaybackTime() / (float)getTrackLength()));
        }

        /// <summary>
        /// Reads the channel position in ms and caches it; with no channel it returns the last
        /// cached value, which starts at 0.
        /// </summary>
        public int getPlaybackTime() {
            if (m_channel.handle != IntPtr.Zero)
            {
                uint val = 0;
                m_channel.getPosition(out val, FMOD.TIMEUNIT.MS);
                m_trackPosition = (int)val;
            }
            return m_trackPosition;
        }

        /// <summary>
        /// True while the track is played or paused; false once it played to its end without
        /// repeating, or with nothing played.
        /// </summary>
        public bool isPlaying()
        {
            bool playing = false;
            if (m_channel.handle != IntPtr.Zero)
            {
                m_channel.isPlaying(out playing);
            }
            return playing;
        }

        /// <summary>
        /// Takes a position in milliseconds and casts it to uint, so it expects a value that is not
        /// negative.
        /// </summary>
        public void setPlaybackTime(int val) {
            if (m_channel.handle != IntPtr.Zero)
            {
                FMOD.RESULT result = m_channel.setPosition((uint)val, FMOD.TIMEUNIT.MS);
                ERRCHECK(result);
            }
        }

        /// <summary>
        /// Length in ms from the sound, cached so that the last value is still returned after the
        /// sound handle is cleared.
        /// </summary>
        public int getTrackLength()
        {
            if (m_sound.handle != IntPtr.Zero)
            {
                uint val = 0;
                m_sound.getLength(out val, FMOD.TIMEUNIT.MS);
                m_trackLength = (int)val;
            }
            return m_trackLength;
        }

        /// <summary>
        /// Builds "track title" from the tags, for example "3 Intro"; with no sound loaded it
        /// returns "0 ". The type of the first tag picks the branch: ID3v2 reads TRACK and TIT2,
        /// anything else reads TRACK and TITLE. Title is also stored in m_idTag.
        /// </summary>
        public string getIdTag()
        {
            int track = 0;
            string title = string.Empty;
            FMOD.TAG tag = new FMOD.TAG();
            if (m_sound.handle != IntPtr.Zero)
            {
                m_sound.getTag(title, 0, out tag);
                m_idTag = string.Empty;
                if (tag.type == FMOD.TAGTYPE.ID3V2)
                {
                    m_sound.getTag("TRACK", 0, out tag);
                    switch (tag.datatype)
                    {
                        case FMOD.TAGDATATYPE.INT:
                            {
                                track = tag.data.ToInt32();
                            }
                            break;
                        case FMOD.TAGDATATYPE.STRING:
                            {
                                IntPtr myPtr = tag.data;
                                string trackStr = Marshal.PtrToStringAnsi(myPtr);
                                // A track tag may hold the total after a slash ("3/12"); the number is before it.
                                track = int.Parse(trackStr.Split('/')[0]);
                            }
                            break;
                    }
                    m_sound.getTag("TIT2", 0, out tag);
                    // Starts with the tag's name text and replaces it with the tag data only when
                    // the data is a string.
                    title = tag.name.ToString();
                    switch (tag.datatype)
                    {
                        case FMOD.TAGDATATYPE.STRING:
                            {
                                IntPtr myPtr = tag.data;
                                title = Marshal.PtrToStringAnsi(myPtr);
                            }
                            break;
                    }
                    m_idTag = title;
                }
                else
                {
                    m_sound.getTag("TRACK", 0, out tag);
                    switch (tag.datatype)
                    {
                        case FMOD.TAGDATATYPE.INT:
                            {
                                track = tag.data.ToInt32();
                            }
                            break;
                        case FMOD.TAGDATATYPE.STRING:
                            {
                                IntPtr myPtr = tag.data;
                                string trackStr = Marshal.PtrToStringAnsi(myPtr);
                                track = int.Parse(trackStr.Split('/')[0]);
                            }
                            break;
                    }
                    // A TITLE tag whose data is not a string leaves the title empty.
                    m_sound.getTag("TITLE", 0, out tag);
                    switch (tag.datatype)
                    {
                        case FMOD.TAGDATATYPE.INT:
                            break;
                        case FMOD.TAGDATATYPE.STRING:
                            {
                                IntPtr myPtr = tag.data;
                                title = Marshal.PtrToStringAnsi(myPtr);
                            }
                            break;
                    }
                    m_idTag = title;
                }
            }
            return track + " " + title;
        }

        /// <summary>
        /// Returns the string data of the named tag, or an empty string when no sound is loaded or
        /// the data is not a string. BuildData stores this raw text, so a track value such as
        /// "3/12" is kept whole.
        /// </summary>
        public string getTagValue(string tagName)
        {
            string title = string.Empty;
            FMOD.TAG tag = new FMOD.TAG();
            if (m_sound.handle != IntPtr.Zero)
            {
                // The first tag's type tells ID3v2 files apart, as in getIdTag.
                m_sound.getTag(string.Empty, 0, out tag);
                if (tag.type == FMOD.TAGTYPE.ID3V2)
                {
                    // ID3v2 keeps the title under TIT2, so the generic name "TITLE" is mapped to
                    // it.
                    if (tagName == "TITLE") {
                        tagName = "TIT2";
                    }
                    m_sound.getTag(tagName, 0, out tag);
                    switch (tag.datatype)
                    {
                        case FMOD.TAGDATATYPE.STRING:
                            {
                                IntPtr myPtr = tag.data;
                                title = Marshal.PtrToStringAnsi(myPtr);
                            }
                            break;
                    }
                }
                else
                {
                    m_sound.getTag(tagName, 0, out tag);
                    switch (tag.datatype)
                    {
                        case FMOD.TAGDATATYPE.INT:
                            break;
                        case FMOD.TAGDATATYPE.STRING:
                            {
                                IntPtr myPtr = tag.data;
                                title = Marshal.PtrToStringAnsi(myPtr);
                            }
                            break;
                    }
                }
            }
            return title;
        }
    }
}
