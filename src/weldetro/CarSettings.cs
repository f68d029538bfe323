using UnityEngine;

namespace weldetro {
	/// <summary>
	/// Empty component; its Unity callbacks have no bodies.
	/// </summary>
	public class CarSettings : MonoBehaviour {

		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
		
		}
	}
}
