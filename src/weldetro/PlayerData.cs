using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// The race menu's saved player data in PlayerPrefs: the currency, and unlocked vehicles and
	/// tracks (key = their name, 1 = unlocked, as MenuManager.CheckUnlockState reads them).
	/// </summary>
	public static class PlayerData
	{
		public static int currency
		{
			get { return PlayerPrefs.GetInt("Currency", 0); }
		}

		public static void DeductCurrency(int amount)
		{
			PlayerPrefs.SetInt("Currency", currency - amount);
		}

		public static void Unlock(string name)
		{
			PlayerPrefs.SetInt(name, 1);
		}

		// All saved data goes.
		public static void ClearData()
		{
			PlayerPrefs.DeleteAll();
		}
	}
}
