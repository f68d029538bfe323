using UnityEngine;
using FMODUnity;

namespace weldetro
{
	/// <summary>
	/// Plays the race menu's and the race's named sounds ("Button", "start"...): each is an FMOD
	/// event emitter on a child object named after the sound.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		private static SoundManager _instance;

		public static SoundManager instance
		{
			get { return _instance; }
		}

		void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// With restart, a sound that is playing starts again; without, it plays on.
		/// </summary>
		public void PlaySound(string soundName, bool restart)
		{
			Transform sound = transform.Find(soundName);
			StudioEventEmitter emitter = sound ? sound.GetComponent<StudioEventEmitter>() : null;
			if (emitter && (restart || !emitter.IsPlaying()))
				emitter.Play();
		}
	}
}
