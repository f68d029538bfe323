// Stand-in for the FMOD low-level C# API (FMOD sound engine not in this repository). It keeps the state it is given and outputs no sound; playing channels run through their sound as the Studio system is updated.
using System;
using System.Collections.Generic;
using System.IO;

namespace FMOD
{
	public enum RESULT
	{
		OK = 0,
		ERR_FILE_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_TAGNOTFOUND,
		ERR_EVENT_NOTFOUND
	}

	public static class Error
	{
		public static string String(RESULT errcode)
		{
			switch (errcode)
			{
				case RESULT.OK: return "No errors.";
				case RESULT.ERR_FILE_NOTFOUND: return "File not found.";
				case RESULT.ERR_INVALID_HANDLE: return "An invalid object handle was used.";
				case RESULT.ERR_INVALID_PARAM: return "An invalid parameter was passed to this function.";
				case RESULT.ERR_TAGNOTFOUND: return "The specified tag could not be found or there are no tags.";
				case RESULT.ERR_EVENT_NOTFOUND: return "The requested event, parameter, bus or vca could not be found.";
				default: return "Unknown error.";
			}
		}
	}

	[Flags]
	public enum MODE : uint
	{
		DEFAULT = 0x00000000,
		LOOP_OFF = 0x00000001,
		LOOP_NORMAL = 0x00000002,
		LOOP_BIDI = 0x00000004,
		_2D = 0x00000008,
		_3D = 0x00000010,
		CREATESTREAM = 0x00000080,
		CREATESAMPLE = 0x00000100
	}

	public enum TIMEUNIT : uint
	{
		MS = 0x00000001,
		PCM = 0x00000002,
		PCMBYTES = 0x00000004,
		RAWBYTES = 0x00000008
	}

	[Flags]
	public enum INITFLAGS : uint
	{
		NORMAL = 0x00000000
	}

	public enum TAGTYPE
	{
		UNKNOWN = 0,
		ID3V1,
		ID3V2,
		VORBISCOMMENT,
		SHOUTCAST,
		ICECAST,
		ASF,
		MIDI,
		PLAYLIST,
		FMOD,
		USER
	}

	public enum TAGDATATYPE
	{
		BINARY = 0,
		INT,
		FLOAT,
		STRING,
		STRING_UTF16,
		STRING_UTF16BE,
		STRING_UTF8
	}

	public enum CHANNELCONTROL_DSP_INDEX
	{
		HEAD = -1,
		FADER = -2,
		TAIL = -3
	}

	public struct StringWrapper
	{
		readonly string value;

		internal StringWrapper(string value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value ?? "";
		}
	}

	public struct TAG
	{
		public TAGTYPE type;
		public TAGDATATYPE datatype;
		public StringWrapper name;
		public IntPtr data;
		public uint datalen;
	}

	/// <summary>The objects behind the handles.</summary>
	internal static class Handles
	{
		static readonly Dictionary<IntPtr, object> s_Objects = new Dictionary<IntPtr, object>();
		static long s_Next;

		internal static IntPtr Add(object o)
		{
			IntPtr handle = new IntPtr(++s_Next);
			s_Objects[handle] = o;
			return handle;
		}

		internal static T Get<T>(IntPtr handle) where T : class
		{
			object o;
			s_Objects.TryGetValue(handle, out o);
			return o as T;
		}

		internal static void Remove(IntPtr handle)
		{
			s_Objects.Remove(handle);
		}
	}

	internal class SystemState
	{
		internal ChannelGroup master;
		internal readonly List<IntPtr> channels = new List<IntPtr>();
	}

	internal class SoundState
	{
		internal string path;
		internal MODE mode;
		internal uint lengthMs;
		internal List<SoundTag> tags;
	}

	internal class ChannelState
	{
		internal IntPtr sound;
		internal bool paused;
		internal float volume = 1f;
		internal MODE mode;
		internal int loopCount;
		internal uint positionMs;
	}

	internal class ChannelGroupState
	{
		internal DSP head;
	}

	internal class DSPState
	{
		internal bool meteringInput;
		internal bool meteringOutput;
	}

	public struct System
	{
		public IntPtr handle;

		internal static System Create()
		{
			SystemState state = new SystemState();
			ChannelGroupState group = new ChannelGroupState();
			group.head.handle = Handles.Add(new DSPState());
			state.master.handle = Handles.Add(group);
			System s;
			s.handle = Handles.Add(state);
			return s;
		}

		public RESULT getMasterChannelGroup(out ChannelGroup channelgroup)
		{
			SystemState state = Handles.Get<SystemState>(handle);
			channelgroup = state != null ? state.master : default(ChannelGroup);
			return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		/// <summary>Opens the file; a missing file gives ERR_FILE_NOTFOUND.</summary>
		public RESULT createSound(string name, MODE mode, out Sound sound)
		{
			sound = default(Sound);
			if (Handles.Get<SystemState>(handle) == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (string.IsNullOrEmpty(name) || !File.Exists(name))
				return RESULT.ERR_FILE_NOTFOUND;
			byte[] bytes = File.ReadAllBytes(name);
			SoundState state = new SoundState();
			state.path = name;
			state.mode = mode;
			state.lengthMs = SoundFile.LengthMs(bytes);
			state.tags = SoundFile.ReadId3v2(bytes);
			sound.handle = Handles.Add(state);
			return RESULT.OK;
		}

		public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
		{
			channel = default(Channel);
			SoundState s = Handles.Get<SoundState>(sound.handle);
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			ChannelState state = new ChannelState();
			state.sound = sound.handle;
			state.paused = paused;
			state.mode = s.mode;
			channel.handle = Handles.Add(state);
			Handles.Get<SystemState>(handle)?.channels.Add(channel.handle);
			return RESULT.OK;
		}

		/// <summary>Unpaused channels move on by the time passed; at the end of its sound a channel loops or, not looping, stops.</summary>
		internal void Advance(float seconds)
		{
			// Channels move only when this runs, not in real time as in FMOD. The loop count
			// stored by setLoopCount is never read, so a LOOP_NORMAL channel loops without end,
			// where FMOD stops it after that many loops. LOOP_BIDI ends the channel here instead
			// of playing back and forth.
			SystemState state = Handles.Get<SystemState>(handle);
			if (state == null)
				return;
			foreach (IntPtr c in state.channels.ToArray())
			{
				ChannelState ch = Handles.Get<ChannelState>(c);
				if (ch == null)
				{
					state.channels.Remove(c);
					continue;
				}
				if (ch.paused)
					continue;
				ch.positionMs += (uint)Math.Round(seconds * 1000f);
				SoundState sound = Handles.Get<SoundState>(ch.sound);
				if (sound == null || sound.lengthMs == 0 || ch.positionMs < sound.lengthMs)
					continue;
				if ((ch.mode & MODE.LOOP_NORMAL) != 0)
					ch.positionMs %= sound.lengthMs;
				else
				{
					Handles.Remove(c);
					state.channels.Remove(c);
				}
			}
		}

		public RESULT release()
		{
			// Only the system handle is removed here; its sounds and channels keep working,
			// whereas FMOD frees everything the system created.
			Handles.Remove(handle);
			return RESULT.OK;
		}
	}

	public struct Sound
	{
		public IntPtr handle;

		public RESULT release()
		{
			SoundState s = Handles.Get<SoundState>(handle);
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			SoundFile.Free(s.tags);
			Handles.Remove(handle);
			return RESULT.OK;
		}

		public void clearHandle()
		{
			handle = IntPtr.Zero;
		}

		/// <summary>The length read from the file (WAV, MP3); 0 where it cannot be read without decoding.</summary>
		public RESULT getLength(out uint length, TIMEUNIT lengthtype)
		{
			SoundState s = Handles.Get<SoundState>(handle);
			length = 0;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			// Only MS is accepted here; FMOD also answers in PCM, PCMBYTES and RAWBYTES.
			if (lengthtype != TIMEUNIT.MS)
				return RESULT.ERR_INVALID_PARAM;
			length = s.lengthMs;
			return RESULT.OK;
		}

		/// <summary>The index-th tag of that name (any name when name is empty); only ID3v2 tags are read.</summary>
		public RESULT getTag(string name, int index, out TAG tag)
		{
			SoundState s = Handles.Get<SoundState>(handle);
			tag = default(TAG);
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			foreach (SoundTag t in s.tags)
			{
				if (!string.IsNullOrEmpty(name) && t.name != name)
					continue;
				if (index-- > 0)
					continue;
				tag.type = TAGTYPE.ID3V2;
				tag.datatype = t.datatype;
				tag.name = new StringWrapper(t.name);
				tag.data = t.data;
				tag.datalen = t.datalen;
				return RESULT.OK;
			}
			return RESULT.ERR_TAGNOTFOUND;
		}
	}

	public struct Channel
	{
		public IntPtr handle;

		ChannelState State
		{
			get { return Handles.Get<ChannelState>(handle); }
		}

		/// <summary>A stopped channel is gone: its handle is no longer valid.</summary>
		public RESULT stop()
		{
			if (State == null)
				return RESULT.ERR_INVALID_HANDLE;
			Handles.Remove(handle);
			return RESULT.OK;
		}

		/// <summary>True while the channel is there, paused or not; one that played its sound to the end, not looping, is gone.</summary>
		public RESULT isPlaying(out bool isplaying)
		{
			isplaying = State != null;
			return isplaying ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT setPaused(bool paused)
		{
			ChannelState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.paused = paused;
			return RESULT.OK;
		}

		public RESULT setVolume(float volume)
		{
			ChannelState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.volume = volume;
			return RESULT.OK;
		}

		public RESULT setMode(MODE mode)
		{
			ChannelState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.mode = mode;
			return RESULT.OK;
		}

		public RESULT setLoopCount(int loopcount)
		{
			ChannelState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.loopCount = loopcount;
			return RESULT.OK;
		}

		public RESULT setPosition(uint position, TIMEUNIT postype)
		{
			ChannelState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			// FMOD also takes PCM and PCMBYTES positions; here anything but MS gives
			// ERR_INVALID_PARAM, in getPosition as well.
			if (postype != TIMEUNIT.MS)
				return RESULT.ERR_INVALID_PARAM;
			s.positionMs = position;
			return RESULT.OK;
		}

		public RESULT getPosition(out uint position, TIMEUNIT postype)
		{
			ChannelState s = State;
			position = s != null ? s.positionMs : 0;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			return postype == TIMEUNIT.MS ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}
	}

	public struct ChannelGroup
	{
		public IntPtr handle;

		public RESULT getDSP(int index, out DSP dsp)
		{
			ChannelGroupState s = Handles.Get<ChannelGroupState>(handle);
			dsp = default(DSP);
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			// Only the head DSP exists here; FMOD also accepts FADER, TAIL and indices from 0 up.
			if (index != (int)CHANNELCONTROL_DSP_INDEX.HEAD)
				return RESULT.ERR_INVALID_PARAM;
			dsp = s.head;
			return RESULT.OK;
		}
	}

	public struct DSP
	{
		public IntPtr handle;

		public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled)
		{
			DSPState s = Handles.Get<DSPState>(handle);
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.meteringInput = inputEnabled;
			s.meteringOutput = outputEnabled;
			return RESULT.OK;
		}
	}
}
