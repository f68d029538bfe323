using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Loader of the Studio sound banks, made after FMOD's StudioBankLoader and held by
	/// WeldetroSoundManager.bankLoader; its object is destroyed when the application shuts down.
	/// The FMOD stand-in has no banks, so there is nothing to load.
	/// </summary>
	public class WeldetroStudioBankLoader : MonoBehaviour
	{
	}
}
