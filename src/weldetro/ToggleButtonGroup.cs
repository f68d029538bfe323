/*
 * Holds a set of ToggleButtons and a mode that decides how they react. In Awake and Start, each
 * button is given this group as its owner, which ToggleButton reads to clear and recolour its
 * peers. In hide-show mode, Start sets each button's visibility from startActive and OnClick flips
 * it. Enabling the group or calling RefreshButtons recolours the activated buttons, and
 * buttonToggled is raised after every OnClick.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace weldetro{
public class ToggleButtonGroup : MonoBehaviour
{
	public enum ToggleMode
	{
		ToggleModeHideShow,
		ToggleModeHighlight,
		ToggleModeNone,
	}

	#region Private fields


	[SerializeField] 
	private ToggleButton[] m_ToggleButtons;

	[SerializeField] 
	private ToggleMode m_ToggleMode;

	#endregion


	#region Public fields

	public ToggleButton[] toggleButtons
	{
		get { return m_ToggleButtons; }
		set { m_ToggleButtons = value; }
	}

	public ToggleMode toggleMode
	{
		get { return m_ToggleMode; }
		set { m_ToggleMode = value; }
	}

	public UnityEngine.Events.UnityAction buttonToggled;


	#endregion
	#region Private functions

	void Awake()
	{
		try
		{
			foreach(ToggleButton button in m_ToggleButtons) {
				if(button) {
					button.toggleButtonGroup = this;
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	// Use this for initialization
	void Start () 
	{
		try
		{
			foreach(ToggleButton button in m_ToggleButtons) {
				if(button) {
					button.toggleButtonGroup = this;
				}
			}

			switch(m_ToggleMode) {
			case ToggleMode.ToggleModeHideShow:
				foreach(ToggleButton button in m_ToggleButtons) {
					if(button.startActive) {
						button.gameObject.SetActive(true);
					}
					else {
						button.gameObject.SetActive(false);
					}
				}
				break;
			case ToggleMode.ToggleModeHighlight:
				break;
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void OnClick()
	{
		try
		{
			switch(m_ToggleMode) {
			case ToggleMode.ToggleModeHideShow:
				foreach(ToggleButton button in m_ToggleButtons) {
					// A click hides and clears every activated button and shows every other one.
					// With one of three activated, that one disappears and the other two appear.
					if(button.isActivated) {
						button.gameObject.SetActive(false);
						button.isActivated = false;
					}
					else {
						button.gameObject.SetActive(true);
					}
				}
				break;
			case ToggleMode.ToggleModeHighlight:
				break;
			}

			if(buttonToggled != null) {
				buttonToggled();
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Returns the index of the first activated button in array order, or -1 if none is activated.
	/// </summary>
	public int GetButtonIndex()
	{
		int i = 0;

		foreach(ToggleButton btn in m_ToggleButtons) {
			if(btn.isActivated) {
				return i;
			}
			i++;
		}

		return -1;
	}

	/// <summary>
	/// There is no range check, so an index outside the array throws to the caller.
	/// </summary>
	public void SetButtonActive(int i)
	{
		m_ToggleButtons[i].SetActive();
	}

	#endregion

	[Button]
	public void RefreshButtons()
	{
		try
		{
			foreach(ToggleButton button in m_ToggleButtons) {
				if(button) {
					button.UpdateColour();
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	void OnEnable()
	{
		RefreshButtons();
	}
}
}
