// Stand-in for Unity Standard Assets' UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter (package not in
// this repository). Without animation or physics it keeps the last move it was given.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
	public class ThirdPersonCharacter : MonoBehaviour
	{
		internal Vector3 m_Move;
		internal bool m_Crouch;
		internal bool m_Jump;

		public void Move(Vector3 move, bool crouch, bool jump)
		{
			if (move.magnitude > 1f)
				move.Normalize();
			m_Move = move;
			m_Crouch = crouch;
			m_Jump = jump;
		}
	}
}
