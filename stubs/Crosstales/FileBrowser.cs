// Stand-in for Crosstales File Browser's native dialogs (Crosstales.FB.FileBrowser).
namespace Crosstales.FB
{
	public static class FileBrowser
	{
		// Opens the system's folder dialog; there is none here, so it answers as a cancelled dialog does: empty.
		public static string OpenSingleFolder(string title, string directory)
		{
			return string.Empty;
		}
	}
}
