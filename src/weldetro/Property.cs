using System;

namespace weldetro
{
	/// <summary>
	/// One name and value from a Properties bag. Properties hands out copies, so changing one
	/// does not change the bag.
	/// </summary>
	[Serializable]
	public class Property
	{
		public string name = string.Empty;
		public string value = string.Empty;

		public Property()
		{
		}

		public Property(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	}
}
