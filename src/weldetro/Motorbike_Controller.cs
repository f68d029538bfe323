using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Controller of a motorbike racer; controllable tells whether the racer may be driven.
	/// </summary>
	public class Motorbike_Controller : MonoBehaviour
	{
		public bool controllable;
	}
}
