using UnityEngine;
using UnityEngine.Events;

namespace weldetro
{
	/// <summary>
	/// Start dialog that offers to go online; onClickConnect is what its connect button runs.
	/// </summary>
	public class WelcomeDialog : MonoBehaviour
	{
		public UnityAction onClickConnect;
	}
}
