// Stand-in for Unity's UnityEngine audio listener, animation, wind and text-mesh components (engine not in this repository).

namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		// Master volume (0..1); there is no sound output here.
		public static float volume { get; set; } = 1f;
	}

	// Plays no clips; keeps its playback speed.
	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
	}

	public sealed class Animation : Behaviour
	{
		internal bool m_Playing;

		// No clips to play; the animation counts as started.
		public bool Play()
		{
			m_Playing = true;
			return true;
		}
	}

	public enum WindZoneMode
	{
		Directional = 0,
		Spherical = 1
	}

	public class WindZone : Component
	{
		public WindZoneMode mode { get; set; } = WindZoneMode.Directional;
		public float radius { get; set; } = 20f;
		public float windMain { get; set; } = 1f;
		public float windTurbulence { get; set; } = 1f;
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
	}
}
