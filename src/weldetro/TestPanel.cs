/*
 * Forwards the enabled state of test switches to the plugin through ApplicationManager. Each
 * switch is matched to a test name. Changing a switch sends one setTestEnabled event with "true"
 * or "false" in arg1 and the test name in arg2. StartTests sends startUnitTests and then one such
 * event per switch, and StopTests sends only stopUnitTests.
 */
using UnityEngine;
using System.Collections.Generic;

using Sirenix.OdinInspector;

namespace weldetro {
public class TestPanel : MonoBehaviour
{
	#region Private fields

	[SerializeField] 
	private GameObject m_Content;

	[SerializeField] 
	private List<SettingsSwitch> m_TestSwitches = new List<SettingsSwitch>();

	[SerializeField] 
	private List<string> m_TestNames = new List<string>();


	#endregion
	#region Private functions

	void Start () 
	{
		foreach (SettingsSwitch toggle in m_TestSwitches)
		{
			toggle.valueChanged += new UnityEngine.Events.UnityAction<int>(OnSwitchChanged);
		}
	}

	void Update () 
	{
	}

	/// <summary>
	/// val indexes both m_TestNames and m_TestSwitches, so it must be a valid position in each.
	/// StartTests does the same name lookup through each switch's eventData.
	/// </summary>
	public void OnSwitchChanged(int val)
	{
		string testName = m_TestNames[val];
		
		ApplicationManager applicationManager = ApplicationManager.instance;
		
		if (applicationManager) {
			PluginEvent pluginEvent = new PluginEvent();
			pluginEvent.arg1 = ((m_TestSwitches[val].isOn == false) ? "false" : "true");
			pluginEvent.arg2 = m_TestNames[val];
			applicationManager.SendPluginEvent ("setTestEnabled", pluginEvent);
		}
	}

	#endregion

	#region Container Buttons

	[Button]
	public void StartTests()
	{
		ApplicationManager applicationManager = ApplicationManager.instance;

		if (applicationManager) {
			PluginEvent pluginEvent = new PluginEvent();
			applicationManager.SendPluginEvent ("startUnitTests", pluginEvent);
		}

		// The start event goes out before the per-test states, so the plugin receives
		// startUnitTests followed by one setTestEnabled per switch, in list order.
		if (applicationManager) {
			foreach (SettingsSwitch toggle in m_TestSwitches)
			{
				PluginEvent pluginEvent = new PluginEvent();
				pluginEvent.arg1 = ((toggle.isOn == false) ? "false" : "true");
				pluginEvent.arg2 = m_TestNames[toggle.eventData];
				applicationManager.SendPluginEvent ("setTestEnabled", pluginEvent);
			}
		}
	}

	[Button]
	public void StopTests()
	{
		ApplicationManager applicationManager = ApplicationManager.instance;
		
		if (applicationManager) {
			PluginEvent pluginEvent = new PluginEvent();
			applicationManager.SendPluginEvent ("stopUnitTests", pluginEvent);
		}
	}

	[Button]
	public void SetupDialog()
	{
	}
	#endregion
}
}
