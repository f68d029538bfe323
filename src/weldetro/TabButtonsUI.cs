/*
 * Polls an array of toggle buttons every frame and pairs button i with panel i. When that pair's
 * state changes, it raises panelActivated or panelDeactivated with index i. With m_HidePanels set,
 * the panel's own active state records the change: an activated button shows its panel and an
 * inactive one hides it. Otherwise the panels are left as they are, and m_ActivePanel holds the
 * last index reported as activated. Nothing at all happens while the two arrays differ in length.
 */
using UnityEngine;
using UnityEngine.Events;

namespace weldetro {
	
public class TabButtonsUI : MonoBehaviour
{
	#region Private fields

	[SerializeField] 
	private ToggleButton[] m_Buttons;

	[SerializeField] 
	private GameObject[] m_Panels;

	[SerializeField] 
	private bool m_HidePanels = true;

	/// <summary>
	/// Starting at -1 means the first activated button with a panel always raises panelActivated
	/// when panels are not hidden, because no index i equals -1.
	/// </summary>
	[SerializeField]
	private int m_ActivePanel = -1;
	
	#endregion

	#region Events

	[SerializeField]
	public event UnityAction<int> panelActivated;

	[SerializeField]
	public event UnityAction<int> panelDeactivated;

	#endregion
	#region Public fields
	
	public ToggleButton[] buttons
	{
		get { return m_Buttons; }
		set { m_Buttons = value; }
	}
	
	public GameObject[] panels
	{
		get { return m_Panels; }
		set { m_Panels = value; }
	}
	
	#endregion

	#region Private functions

	void Start () 
	{
	}

	void Update () 
	{
		if (m_Buttons.Length == panels.Length) {
			for (int i = 0; i < m_Buttons.Length; i++) {

				ToggleButton button = m_Buttons[i];

				if(button) {
					// is active
					if(button.isActivated) {
						GameObject panel = panels[i];

						if(panel) {
							if(m_HidePanels) {
								if(panel.activeInHierarchy == false) {
									panel.SetActive(true);
									if(panelActivated != null) {
										panelActivated(i);
									}
								}
							}
							else{
								if(m_ActivePanel != i) {
									if(panelActivated != null) {
										panelActivated(i);
									}
									m_ActivePanel = i;
								}
							}
						}
					}
					// not active
					else {
						GameObject panel = panels[i];
						
						if(panel) {
							if(m_HidePanels) {
								if(panel.activeInHierarchy) {
									panel.SetActive(false);
									if(panelDeactivated != null) {
										panelDeactivated(i);
									}
								}
							}
							else {
								if(m_ActivePanel == i) {
									if(panelDeactivated != null) {
										panelDeactivated(i);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	#endregion
}
}
