// Stand-in for FMOD's Unity integration components (FMODUnity; not in this repository). No banks are loaded, nothing is heard.
using UnityEngine;

namespace FMODUnity
{
	public enum EmitterGameEvent
	{
		None,
		ObjectStart,
		ObjectDestroy,
		TriggerEnter,
		TriggerExit,
		TriggerEnter2D,
		TriggerExit2D,
		CollisionEnter,
		CollisionExit,
		CollisionEnter2D,
		CollisionExit2D,
		ObjectEnable,
		ObjectDisable
	}

	/// <summary>Plays the Studio event at the path Event; it starts and stops on the game events chosen.</summary>
	public class StudioEventEmitter : MonoBehaviour
	{
		public string Event = "";
		public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
		public EmitterGameEvent StopEvent = EmitterGameEvent.None;

		bool playing;

		public void Play()
		{
			if (!string.IsNullOrEmpty(Event))
				playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		public bool IsPlaying()
		{
			return playing;
		}

		void Start()
		{
			HandleGameEvent(EmitterGameEvent.ObjectStart);
		}

		void OnEnable()
		{
			HandleGameEvent(EmitterGameEvent.ObjectEnable);
		}

		void OnDisable()
		{
			HandleGameEvent(EmitterGameEvent.ObjectDisable);
		}

		void OnDestroy()
		{
			HandleGameEvent(EmitterGameEvent.ObjectDestroy);
		}

		void HandleGameEvent(EmitterGameEvent gameEvent)
		{
			if (PlayEvent == gameEvent)
				Play();
			if (StopEvent == gameEvent)
				Stop();
		}
	}

	/// <summary>Loads Studio banks; there are none here.</summary>
	public class StudioBankLoader : MonoBehaviour
	{
	}
}
