using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// A racer's name, shown on the name label (a TextMesh) of the object it sits on.
	/// </summary>
	public class RacerName : MonoBehaviour
	{
		public string playerName = string.Empty;

		public void SetText(string text)
		{
			playerName = text;
			TextMesh label = GetComponentInChildren<TextMesh>();
			if (label)
				label.text = text;
		}
	}
}
