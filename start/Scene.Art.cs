// The boot scene's part for art placeholders (models, sceneries, pictures) and the file dialog.
using UnityEngine;
using weldetro;

public static partial class Boot
{
	static void Art()
	{
	}
}
