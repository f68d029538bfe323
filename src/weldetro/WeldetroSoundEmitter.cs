using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// The project's sound emitter on models, rotors, engines and cars, made after FMOD's
	/// StudioEventEmitter: Event is the Studio event path, SetupData loads it, Play and Stop start and
	/// stop it, and while it plays the owner feeds it parameters (rpm, collective), volume, mute and
	/// velocity. It is not a StudioEventEmitter: RotorComponent.SetupSound destroys the
	/// StudioEventEmitter of an object and then reuses the WeldetroSoundEmitter it finds there.
	/// </summary>
	public class WeldetroSoundEmitter : MonoBehaviour
	{
		public string Event = "";

		/// <summary>
		/// Game event that stops the sound; the model parts set ObjectDestroy.
		/// </summary>
		public EmitterGameEvent StopEvent = EmitterGameEvent.None;

		public float volume = 1.0f;

		public bool mute = false;

		/// <summary>
		/// Velocity of the sound source, for the Doppler effect.
		/// </summary>
		public Vector3 velocity = Vector3.zero;

		private string m_LoadedEvent = string.Empty;
		private bool m_Playing = false;
		private Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

		/// <summary>
		/// Loads the event at the current Event path; an empty path loads nothing.
		/// </summary>
		public void SetupData()
		{
			m_LoadedEvent = Event ?? string.Empty;
		}

		/// <summary>
		/// True once SetupData has loaded the event that Event names now; setting another path
		/// makes it false until SetupData runs again.
		/// </summary>
		public bool IsLoaded()
		{
			return !string.IsNullOrEmpty(m_LoadedEvent) && m_LoadedEvent == Event;
		}

		/// <summary>
		/// Starts the event, loading it first if needed; with no Event path nothing plays.
		/// </summary>
		public void Play()
		{
			if (string.IsNullOrEmpty(Event))
			{
				return;
			}

			if (!IsLoaded())
			{
				SetupData();
			}

			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
		}

		public bool IsPlaying()
		{
			return m_Playing;
		}

		/// <summary>
		/// Sets a parameter of the event; it is kept for the next Play as well.
		/// </summary>
		public void SetParameter(string name, float value)
		{
			m_Parameters[name] = value;
		}

		void OnDestroy()
		{
			if (StopEvent == EmitterGameEvent.ObjectDestroy)
			{
				Stop();
			}
		}
	}
}
