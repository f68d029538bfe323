// Stand-in for Unity's UnityEngine.PlayerPrefs (engine not in this repository): kept in a JSON file under
// Application.persistentDataPath, written by Save() (and when the application quits).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store s_Store;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Store Data
		{
			get
			{
				if (s_Store == null)
				{
					string path = FilePath;
					s_Store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null;
					if (s_Store == null)
						s_Store = new Store();
				}
				return s_Store;
			}
		}

		static void Remove(string key)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Data.ints[key] = value;
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Data.floats[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Data.strings[key] = value ?? "";
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int v;
			return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			s_Store = new Store();
		}

		public static void Save()
		{
			if (s_Store == null)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
		}

		// Forgets what was not saved (FrameLoop.Reset); the file is read again on next use.
		internal static void Reset()
		{
			s_Store = null;
		}
	}
}
