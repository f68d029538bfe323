// Stand-in for the FMOD Studio C# API (FMOD Studio not in this repository). No banks are loaded; buses keep their volume and mute.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
	[Flags]
	public enum INITFLAGS : uint
	{
		NORMAL = 0x00000000,
		LIVEUPDATE = 0x00000001,
		ALLOW_MISSING_PLUGINS = 0x00000002,
		SYNCHRONOUS_UPDATE = 0x00000004
	}

	internal class StudioState
	{
		internal FMOD.System lowLevel;
		internal bool initialized;
		internal readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
	}

	internal class BusState
	{
		internal float volume = 1f;
		internal bool mute;
	}

	public struct System
	{
		public IntPtr handle;

		public static RESULT create(out System studiosystem)
		{
			StudioState state = new StudioState();
			state.lowLevel = FMOD.System.Create();
			studiosystem.handle = Handles.Add(state);
			return RESULT.OK;
		}

		StudioState State
		{
			get { return Handles.Get<StudioState>(handle); }
		}

		public bool isValid()
		{
			return State != null;
		}

		public void clearHandle()
		{
			handle = IntPtr.Zero;
		}

		public RESULT getLowLevelSystem(out FMOD.System system)
		{
			StudioState s = State;
			system = s != null ? s.lowLevel : default(FMOD.System);
			return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		/// <summary>
		/// Here maxchannels, both flag sets and extradriverdata are ignored and only a flag is set,
		/// whereas FMOD's initialize builds the output and the channel pool from them.
		/// </summary>
		public RESULT initialize(int maxchannels, INITFLAGS studioFlags, FMOD.INITFLAGS flags, IntPtr extradriverdata)
		{
			StudioState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.initialized = true;
			return RESULT.OK;
		}

		/// <summary>One frame of playback: the low-level channels move on by the frame's time.</summary>
		public RESULT update()
		{
			StudioState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.lowLevel.Advance(UnityEngine.Time.unscaledDeltaTime);
			return RESULT.OK;
		}

		public RESULT release()
		{
			StudioState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.lowLevel.release();
			Handles.Remove(handle);
			return RESULT.OK;
		}

		/// <summary>The bus of that path ("bus:/" is the master bus), made on first use.</summary>
		public RESULT getBus(string path, out Bus bus)
		{
			StudioState s = State;
			bus = default(Bus);
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			// FMOD finds a bus only in the loaded banks and otherwise answers ERR_EVENT_NOTFOUND;
			// here every path with this prefix succeeds.
			if (string.IsNullOrEmpty(path) || !path.StartsWith("bus:/", StringComparison.Ordinal))
				return RESULT.ERR_EVENT_NOTFOUND;
			if (!s.buses.TryGetValue(path, out bus))
			{
				bus.handle = Handles.Add(new BusState());
				s.buses[path] = bus;
			}
			return RESULT.OK;
		}
	}

	public struct Bus
	{
		public IntPtr handle;

		BusState State
		{
			get { return Handles.Get<BusState>(handle); }
		}

		public RESULT setVolume(float volume)
		{
			BusState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.volume = volume;
			return RESULT.OK;
		}

		public RESULT getVolume(out float volume)
		{
			BusState s = State;
			volume = s != null ? s.volume : 0f;
			return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT setMute(bool mute)
		{
			BusState s = State;
			if (s == null)
				return RESULT.ERR_INVALID_HANDLE;
			s.mute = mute;
			return RESULT.OK;
		}
	}
}
