using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Friends selector of the online game options. ApplicationManager resets it with the chat when
	/// the session is left for the menu.
	/// </summary>
	public class GameOptionsFriendsSelector : MonoBehaviour
	{
		/// <summary>
		/// Nothing is selected through it in this code, so there is nothing to clear.
		/// </summary>
		public void Reset()
		{
		}
	}
}
