/*
 * Makes a button one member of a ToggleButtonGroup and shows it in highlightColour while it is
 * activated. SetActive, which is also the click handler, runs Select only when the button is not
 * yet activated. Select clears every member's activated flag and, in highlight mode, every
 * member's highlight. SetActive then sets this button's flag and recolours it. Without a group,
 * Select touches nothing but this button's colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro{
public class ToggleButton : MonoBehaviour
{
	#region Private fields

	[SerializeField] 
	private bool m_StartActive;

	[SerializeField] 
	private bool m_isActivated;

	[SerializeField] 
	private ToggleButtonGroup m_ToggleButtonGroup;

	[SerializeField] 
	private Color32 m_HighlightColour = new Color32 ( 182, 124, 0, 255);
	
	[SerializeField] 
	private Color32 m_NormalColour = new Color32 ( 77, 131, 37, 255);

	#endregion
	#region Public fields
	
	public Color32 highlightColour
	{
		get { return m_HighlightColour; }
		set { m_HighlightColour = value; }
	}

	public Color32 normalColour
	{
		get { return m_NormalColour; }
		set { m_NormalColour = value; }
	}

	public bool startActive
	{
		get { return m_StartActive; }
		set { m_StartActive = value; }
	}

	public bool isActivated
	{
		get { return m_isActivated; }
		set { m_isActivated = value; }
	}

	public ToggleButtonGroup toggleButtonGroup
	{
		get { return m_ToggleButtonGroup; }
		set { m_ToggleButtonGroup = value; }
	}

	#endregion
	#region Private functions

	void Awake()
	{
	}
	
	// Use this for initialization
	void Start () 
	{
	
	}

	public void SetActive()
	{
		try
		{
			if(m_isActivated == false) {
				Select();
				// The flag is set after Select because Select's DeactivateAll clears it on every
				// member, this one included.
				m_isActivated = true;
			}
			
			// A group in ToggleModeNone leaves colours unchanged, while a button with no group is
			// always recoloured.
			if(m_ToggleButtonGroup) {
				if(m_ToggleButtonGroup.toggleMode != ToggleButtonGroup.ToggleMode.ToggleModeNone) {
					UpdateColour();
				}
			}
			else{
				UpdateColour();
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	public void OnClick()
	{
		SetActive();
	}

	private void DeactivateAll()
	{
		try
		{
			if(m_ToggleButtonGroup) {
				foreach(ToggleButton button in m_ToggleButtonGroup.toggleButtons) {
					if(button) {
						button.isActivated = false;
					}
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void UnhighlightAll()
	{
		try
		{
			if(m_ToggleButtonGroup) {
				switch(m_ToggleButtonGroup.toggleMode) {
				case ToggleButtonGroup.ToggleMode.ToggleModeHighlight:
					foreach(ToggleButton button in m_ToggleButtonGroup.toggleButtons) {
						if(button) {
							// The colour is changed on a copy of the ColorBlock and assigned back,
							// since colors is a struct property. This button's normalColour is
							// applied to every member.
							Button buttonComponent = button.GetComponent<Button>();
							
							if(buttonComponent) {
								ColorBlock colorBlock = buttonComponent.colors;
								colorBlock.normalColor = normalColour;
								buttonComponent.colors = colorBlock;
							}
						}
					}
					break;
				default:
					break;
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	public void UpdateColour()
	{
		try
		{
			// Only an activated button is recoloured; clearing the highlight on the others is left
			// to UnhighlightAll.
			if(isActivated) {
				Button buttonComponent = GetComponent<Button>();
				
				if(buttonComponent) {
					ColorBlock colorBlock = buttonComponent.colors;
					colorBlock.normalColor = highlightColour;
					buttonComponent.colors = colorBlock;
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void Select()
	{	
		try
		{
			UnhighlightAll();
			DeactivateAll();
			UpdateColour();
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Clears the flags of the whole group, and in highlight mode its colours, not just this
	/// button's. TabControl calls this on each button before activating the first.
	/// </summary>
	public void Deselect()
	{
		try
		{
			UnhighlightAll();
			DeactivateAll();
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	#endregion
}
}
