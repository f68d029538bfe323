// The boot scene's part for scenery, weather, scene editor, training, race, replay (jobs 29-35).
using UnityEngine;
using weldetro;

public static partial class Boot
{
	static void SceneryScene()
	{
	}
}
