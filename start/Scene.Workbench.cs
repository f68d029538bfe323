// The boot scene's part for the workbench's dialogs (jobs 21-28).
using UnityEngine;
using weldetro;

public static partial class Boot
{
	static void WorkbenchScene()
	{
	}
}
