// Stand-in for Unity's UnityEngine.Screen, Cursor, QualitySettings and SystemInfo (engine not in this repository): plain values.

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// The size starts at a fixed 1920×1080 and changes only through SetResolution; Unity
		/// reports the size of the real window.
		/// </summary>
		static int s_Width = 1920;
		static int s_Height = 1080;

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static bool fullScreen { get; set; }

		public static bool lockCursor { get; set; }

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// The new size takes effect at once; in Unity the switch happens only when the current
			// frame ends.
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;

		/// <summary>
		/// Does nothing here; Unity replaces the cursor image.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}

	public enum ShadowQuality
	{
		Disable = 0,
		HardOnly = 1,
		All = 2
	}

	public static class QualitySettings
	{
		// The project's quality levels, in the order of the code's render qualities (WeldetroTypes.ERenderQuality), named as
		// the graphics settings match them.
		static readonly string[] s_Names = { "Ultra Low", "Low", "Medium", "High", "Ultra High" };
		static int s_Level = 3;

		public static string[] names
		{
			get { return (string[])s_Names.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}

		public static int antiAliasing { get; set; }
		public static int maxQueuedFrames { get; set; } = 2;
		public static int shadowCascades { get; set; } = 4;
		public static float shadowDistance { get; set; } = 150f;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects
		{
			get { return true; }
		}

		// Nothing is rendered: there is no graphics device.
		public static Rendering.GraphicsDeviceType graphicsDeviceType
		{
			get { return Rendering.GraphicsDeviceType.Null; }
		}
	}
}
