// Stand-in for Photon's ExitGames.Client.Photon.Hashtable and DebugLevel (Photon client library not in this repository).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's property table: reading a missing key gives null instead of throwing.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}
	}

	public enum DebugLevel : byte
	{
		OFF = 0,
		ERROR = 1,
		WARNING = 2,
		INFO = 3,
		ALL = 5
	}
}
