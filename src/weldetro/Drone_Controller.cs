using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Controller of a multi-rotor racer, switched on for multi-rotor models
	/// (ModelController.SetupAiControl).
	/// </summary>
	public class Drone_Controller : MonoBehaviour
	{
	}
}
