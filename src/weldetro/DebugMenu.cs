/*
 * Sends start and stop unit test plugin events, each with an empty PluginEvent, when an
 * ApplicationManager instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class DebugMenu : MonoBehaviour
	{
		public DebugMenu ()
		{
		}
		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		}

		public void StartUnitTests()
		{
			ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
				// Nothing is sent if there is no ApplicationManager instance.
				app.SendPluginEvent("startUnitTests", new PluginEvent());
			}
		}

		public void StopUnitTests()
		{
			ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
				app.SendPluginEvent("stopUnitTests", new PluginEvent());
			}
		}
	}
}
