// The boot scene's part for online, settings, language, quality, cameras, music, stats (jobs 36-45).
using UnityEngine;
using weldetro;

public static partial class Boot
{
	static void SettingsScene()
	{
	}
}
