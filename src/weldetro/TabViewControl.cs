/*
 * Copies the current page of a MaterialUI TabView into currentPanelIndex once per frame. Because
 * the setter only acts on a change, panelActivated fires once per page change with the new index.
 */
using UnityEngine;
using UnityEngine.Events;
using MaterialUI;

namespace weldetro {
public class TabViewControl : MonoBehaviour
{
	#region Private fields

	[SerializeField] 
	private MaterialUI.TabView m_TabView;

	/// <summary>
	/// Starting at -1 makes the first Update raise panelActivated for any page index other than -1.
	/// </summary>
	[SerializeField]
	private int m_CurrentPanelIndex = -1;

	#endregion
	#region Public fields

	public UnityAction<int> panelActivated;							// fires when panel is activated

	public int currentPanelIndex
	{
		get { return m_CurrentPanelIndex; }
		set 
		{
			if (m_CurrentPanelIndex != value) {
				m_CurrentPanelIndex = value;

				if (panelActivated != null) {
					panelActivated (value);
				}
			}
		}
	}

	#endregion
	#region Private functions

	void Start () 
	{
	}

	void Update () 
	{
		currentPanelIndex = m_TabView.currentPage;
	}

	#endregion
}
}
