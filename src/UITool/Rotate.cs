using UnityEngine;

namespace UITool
{
	public class Rotate : MonoBehaviour {
	
		public float speedRot;

		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
			// Spins about local Y at speedRot degrees per second, independent of frame rate.
			transform.Rotate(new Vector3(0 , speedRot * Time.deltaTime , 0));
		}
	}	
}
