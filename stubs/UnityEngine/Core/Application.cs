// Stand-in for Unity's UnityEngine.Application (engine not in this repository).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		internal static bool s_QuitRequested;
		internal static bool s_QuitCancelled;
		static string s_DataPath;
		static string s_StreamingAssetsPath;
		static string s_PersistentDataPath;

		static string Here(string sub)
		{
			return Path.Combine(Directory.GetCurrentDirectory(), sub).Replace('\\', '/');
		}

		// The paths are set by the start; by default they lie under the current working directory.
		public static string dataPath
		{
			get { return s_DataPath ?? Here("Data"); }
			set { s_DataPath = value; }
		}

		public static string streamingAssetsPath
		{
			get { return s_StreamingAssetsPath ?? dataPath + "/StreamingAssets"; }
			set { s_StreamingAssetsPath = value; }
		}

		public static string persistentDataPath
		{
			get { return s_PersistentDataPath ?? Here("PersistentData"); }
			set { s_PersistentDataPath = value; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					return RuntimePlatform.WindowsPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
					return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static string version { get; set; } = "1.0";

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static string loadedLevelName
		{
			get { return SceneManagement.SceneManager.GetActiveScene().name; }
		}

		public static void LoadLevel(string name)
		{
			SceneManagement.SceneManager.LoadScene(name);
		}

		// Ends FrameLoop.Run after the current frame (OnApplicationQuit is sent first).
		public static void Quit()
		{
			s_QuitRequested = true;
		}

		// Called from OnApplicationQuit: the quit does not go through.
		public static void CancelQuit()
		{
			s_QuitCancelled = true;
		}

		public static void OpenURL(string url)
		{
		}
	}
}
