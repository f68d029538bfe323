using UnityEngine;

namespace PRIBETRO
{
	/// <summary>
	/// Simple script to move a ball
	/// </summary>
	public class FBMovableBall : MonoBehaviour {
		[SerializeField]
		private Rigidbody m_Body;
		[SerializeField]
		private float m_MoveSpeed = 1;

		// Use this for initialization
		void Start () {

		}

		// Update is called once per frame
		void Update () {
			Vector3 dir = Vector3.zero;
			// The else-if gives Up priority over Down and Left over Right. A diagonal has length
			// sqrt(2), so it pushes about 41% harder.
			if (Input.GetKey(KeyCode.UpArrow)) {
				dir.z += 1;
			}
			else if (Input.GetKey(KeyCode.DownArrow)) {
				dir.z -= 1;
			}
			if (Input.GetKey(KeyCode.LeftArrow)) {
				dir.x -= 1;
			}
			else if (Input.GetKey(KeyCode.RightArrow)) {
				dir.x += 1;
			}
			// m_Body must be assigned in the inspector.
			m_Body.AddForce(dir * m_MoveSpeed);
		}
	}
}
