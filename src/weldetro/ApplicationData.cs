/*
 * Declares a serializable ScriptableObject subclass that holds no data of its own.
 */
using UnityEngine;

namespace weldetro
{
	[System.Serializable]
	public class ApplicationData : ScriptableObject
	{
		
	}
}
