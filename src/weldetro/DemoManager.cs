using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Counts the time flown in the demo: flightTime (seconds) grows while the simulator is in
	/// flight. DemoHud shows it.
	/// </summary>
	public class DemoManager : MonoBehaviour
	{
		private static DemoManager _instance;

		public float flightTime;

		public static DemoManager instance
		{
			get { return _instance; }
		}

		void Awake()
		{
			_instance = this;
		}

		void Update()
		{
			ApplicationManager app = ApplicationManager.instance;
			if (app && app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				flightTime += Time.deltaTime;
		}
	}
}
