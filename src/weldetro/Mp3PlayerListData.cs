/*
 * Keeps a list of music folders and one entry (track, title, file path) per matching file, saved
 * as JSON in PlayerPrefs under "mp3player_list_data". Start clears the lists, then either takes
 * folder paths from the "mp3player_data" pref, or loads the saved list and rebuilds it when it has
 * no entries. BuildData scans each folder recursively and reads tags by loading each file into
 * MP3Player. AddPath and RemovePath change the folders, then rebuild and save over later frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class Mp3PlayerListData : MonoBehaviour
    {
		[System.Serializable]
		public class Mp3Data
		{
			public string track = string.Empty;
			public string title = string.Empty;
			public string filePath = string.Empty;
		}

		[System.Serializable]
		public class Mp3ListData
		{
			public List<Mp3Data> data = new List<Mp3Data>();
			public List<string> paths = new List<string>();
		}

		/// <summary>
		/// Invoked after every scan, even when some folders failed.
		/// </summary>
		public static System.Action buildDataComplete;
		[SerializeField] private Mp3ListData m_Mp3ListData = new Mp3ListData();
		[SerializeField] private bool m_IsDirty = true;
		private static Mp3PlayerListData _instance = null;
		public static Mp3PlayerListData instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = GameObject.FindObjectOfType<Mp3PlayerListData>();
				}
				return _instance;
			}
		}

		public Mp3ListData mp3ListData { get { return m_Mp3ListData; } set { m_Mp3ListData = value; } }
		public List<Mp3Data> data { get { return m_Mp3ListData.data; } set { m_Mp3ListData.data = value; } } 
		public List<string> paths { get { return m_Mp3ListData.paths; } set { m_Mp3ListData.paths = value; } } 
		public bool isDirty { get { return m_IsDirty; } set { m_IsDirty = value; } }
		// Use this for initialization
		IEnumerator Start()
        {
			ClearData();
			yield return null;

			// No saved list yet: build one from the paths under the "mp3player_data" pref and save
			// it under the new key, so the next start takes the load branch.
			if (!PlayerPrefs.HasKey("mp3player_list_data"))
			{
				string readValue = PlayerPrefs.GetString("mp3player_data", string.Empty);
				if (!String.IsNullOrEmpty(readValue))
				{
					MP3Player.Mp3PlayerData mp3playerData = JsonUtility.FromJson<MP3Player.Mp3PlayerData>(readValue);
					if (mp3playerData != null)
					{
						m_Mp3ListData.paths = mp3playerData.paths;
					}

					yield return null;

					BuildData();

					yield return null;

					WriteData();
					isDirty = false;
				}
			}
			else
			{
				LoadData();

				yield return null;

				// A saved list with no entries is rebuilt from its loaded paths.
				if (mp3ListData.data.Count == 0)
				{
					BuildData();

					yield return null;

					WriteData();
				}
			}

			yield return null;
		}

		[Button]
		public void LoadData()
		{
			string readValue = PlayerPrefs.GetString("mp3player_list_data", string.Empty);

			m_Mp3ListData = JsonUtility.FromJson<Mp3ListData>(readValue);
		}

		[Button]
		public void BuildData()
		{
			try
			{
				m_Mp3ListData.data.Clear();
				int i = 0;
				MP3Player player = MP3Player.instance;
				foreach(string path in paths)
				{
					try 
					{
						// Each folder has its own try, so a missing or unreadable folder is logged
						// and the remaining folders are still scanned.
						string[] directories = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
						foreach (string d in directories)
						{
							if (String.IsNullOrEmpty(d))
								continue;

							Mp3Data data = new Mp3Data();
							string f = d.Replace( "\\", "/" );
							string extension = Path.GetExtension(f);
							// Matches by case-sensitive substring, so ".mp3", ".ogg" and ".mp4"
							// all pass, but ".MP3" does not.
							if (extension.Contains("mp3") || extension.Contains("ogg") || extension.Contains("mp"))  {
								// Loads each file into the shared player and unloads it again,
								// which releases any sound the player held before; this needs
								// MP3Player's CreateSystem to have run.
								player.Load(f);
								data.track = player.getTagValue("TRACK");
								data.title = player.getTagValue("TITLE");
								data.filePath = f;
								m_Mp3ListData.data.Add(data);
								player.Unload();
							}
							i++;
						}
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}

				if (buildDataComplete != null) {
					buildDataComplete();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		[Button]
		public void WriteData()
		{
			string writeValue = JsonUtility.ToJson(m_Mp3ListData);

			PlayerPrefs.SetString("mp3player_list_data", writeValue);
		}

		[Button]
		public void ClearData()
		{
			m_Mp3ListData.data.Clear();
			m_Mp3ListData.paths.Clear();
		}

		public IEnumerator BuildDataCoroutine()
		{
			yield return null;

			BuildData();

			yield return null;

			WriteData();
		}

		public void AddPath(string path)
		{
			UIManager uiManager = UIManager.instance;
			uiManager.ShowInformation("Building Mp3 data.", 5f);
			m_Mp3ListData.paths.Add(path);
			// The coroutine waits a frame, scans, then saves on the frame after.
			StartCoroutine(BuildDataCoroutine());
		}

		public void RemovePath(string path)
		{
			UIManager uiManager = UIManager.instance;
			uiManager.ShowInformation("Building Mp3 data.", 5f);
			m_Mp3ListData.paths.Remove(path);
			StartCoroutine(BuildDataCoroutine());
		}

		public void RemovePath(int idx)
		{
			UIManager uiManager = UIManager.instance;
			uiManager.ShowInformation("Building Mp3 data.", 5f);
			m_Mp3ListData.paths.RemoveAt(idx);
			StartCoroutine(BuildDataCoroutine());
		}
	}
}
