// Stand-in for LapinerTools' Steam Workshop browser (package not in this repository). Without Steam the workshop lists nothing.
using System;
using UnityEngine;

namespace LapinerTools.Steam.Data
{
	public class WorkshopItem
	{
		public string Name = "";
		public string InstalledLocalFolder = "";
	}

	public class WorkshopItemEventArgs : EventArgs
	{
		public WorkshopItem Item;

		public WorkshopItemEventArgs(WorkshopItem item)
		{
			Item = item;
		}
	}

	/// <summary>The browser panel of Steam Workshop items; with no Steam it holds no items, so its buttons never fire.</summary>
	public class SteamWorkshopBrowser : MonoBehaviour
	{
		public event Action<WorkshopItemEventArgs> OnPlayButtonClick;
	}
}
