using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Controller of a car racer, switched on for car models (ModelController.SetupAiControl);
	/// controllable tells whether the racer may be driven.
	/// </summary>
	public class Car_Controller : MonoBehaviour
	{
		public bool controllable;
	}
}
