using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
	/// <summary>
	/// On the "DebugText" object: ApplicationManager writes "Initialising", then the model height,
	/// into the Text beside it.
	/// </summary>
	public class DbgText : MonoBehaviour
	{
		public void setDbgText(string text)
		{
			Text label = GetComponent<Text>();
			if (label)
			{
				label.text = text;
			}
		}
	}
}
