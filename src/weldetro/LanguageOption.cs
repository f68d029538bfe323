namespace weldetro
{
	/// <summary>
	/// One enabled row of the languages table, as offered in the language dropdowns of the setup
	/// wizard and the regional settings.
	/// </summary>
	public class LanguageOption
	{
		/// <summary>
		/// ISO code, e.g. "en"; saved as the language setting.
		/// </summary>
		public string code = string.Empty;

		/// <summary>
		/// English name, shown as the dropdown option.
		/// </summary>
		public string language = string.Empty;

		/// <summary>
		/// Name in the language itself, shown as the dropdown caption.
		/// </summary>
		public string displayName = string.Empty;

		public bool enabled = false;
	}
}
