using System;
using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Owner of the FMOD Studio system, made after FMOD's RuntimeManager: the one in the scene, or
	/// one made on first use, answers Instance; GetBus finds a bus by path ("bus:/" is the master
	/// bus) and MuteAllEvents mutes the master bus.
	/// </summary>
	public class WeldetroRuntimeManager : MonoBehaviour
	{
		private static WeldetroRuntimeManager _instance = null;

		private FMOD.Studio.System m_StudioSystem;

		public static WeldetroRuntimeManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = GameObject.FindObjectOfType<WeldetroRuntimeManager>();
				}

				if (_instance == null)
				{
					GameObject go = new GameObject("WeldetroRuntimeManager");
					_instance = go.AddComponent<WeldetroRuntimeManager>();
					DontDestroyOnLoad(go);
				}

				return _instance;
			}
		}

		/// <summary>
		/// Created and initialised on first use.
		/// </summary>
		private FMOD.Studio.System studioSystem
		{
			get
			{
				if (!m_StudioSystem.isValid())
				{
					FMOD.Studio.System system;
					MP3Player.CheckResult(FMOD.Studio.System.create(out system));
					MP3Player.CheckResult(system.initialize(256, FMOD.Studio.INITFLAGS.NORMAL, FMOD.INITFLAGS.NORMAL, IntPtr.Zero));
					m_StudioSystem = system;
				}

				return m_StudioSystem;
			}
		}

		void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
		}

		void OnDestroy()
		{
			if (m_StudioSystem.isValid())
			{
				m_StudioSystem.release();
				m_StudioSystem.clearHandle();
			}

			if (_instance == this)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// The bus at that path; an unknown path gives an invalid bus, and the error is logged.
		/// </summary>
		public static FMOD.Studio.Bus GetBus(string path)
		{
			FMOD.Studio.Bus bus;
			MP3Player.CheckResult(Instance.studioSystem.getBus(path, out bus));
			return bus;
		}

		/// <summary>
		/// Mutes or unmutes every event through the master bus.
		/// </summary>
		public static void MuteAllEvents(bool muted)
		{
			GetBus("bus:/").setMute(muted);
		}
	}
}
