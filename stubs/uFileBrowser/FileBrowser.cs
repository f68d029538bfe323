// Stand-in for the uFileBrowser package's browser component (uFileBrowser.FileBrowser); its file list UI is not in this repository.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace uFileBrowser
{
	public class FileBrowser : MonoBehaviour
	{
		// Raised with the chosen path when the user submits.
		public Action<string> m_OnSubmit;

		// Whether only a path that exists may be submitted (open dialogs) or a new name too (save dialogs).
		public bool onlySubmitExistPath;

		// The folder shown, ending with a separator, and the file name typed or picked in it.
		public string AddressPath { get; set; } = string.Empty;
		public string FileName { get; set; } = string.Empty;

		// Extensions the list shows (all files when empty), with their icons.
		private readonly Dictionary<string, Sprite> m_SupportFileFormats = new Dictionary<string, Sprite>();

		public void ClearSupportFileFormat()
		{
			m_SupportFileFormats.Clear();
		}

		public void AddSupportFileFormat(string extension, Sprite icon)
		{
			m_SupportFileFormats[extension] = icon;
		}

		// Shows a folder, or the folder of a file with that file picked.
		public void Goto(string path)
		{
			path = path.Replace('\\', '/');
			if (File.Exists(path))
			{
				FileName = Path.GetFileName(path);
				path = Path.GetDirectoryName(path).Replace('\\', '/');
			}
			AddressPath = path.EndsWith("/") ? path : path + "/";
		}
	}
}
