using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	/// <summary>
	/// Empty panel behaviour: holds no state and does nothing.
	/// </summary>
	public class DevPanel : MonoBehaviour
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
