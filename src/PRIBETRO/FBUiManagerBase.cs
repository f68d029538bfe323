using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PRIBETRO
{
	/// <summary>
	/// Placeholder base; Start and Update are empty and add no behaviour.
	/// </summary>
	public class FBUiManagerBase : SerializedMonoBehaviour
	{
		// Use this for initialization
		void Start ()
		{
		
		}
	
		// Update is called once per frame
		void Update ()
		{
		
		}
	}
}
