/*
 * Whenever it starts or is re-enabled, resets the linked TabButtonsUI to its first tab. Every
 * button is deselected, then button 0 is marked to start active and activated, and panel 0 is
 * shown. A missing or empty button or panel array throws, and the catch logs it.
 */
using UnityEngine;
using System;

namespace weldetro {
public class TabControl : MonoBehaviour
{
	#region Private fields

	[SerializeField] 
	private TabButtonsUI m_TabButtonsUI;
	
	#endregion
	#region Public fields

	public TabButtonsUI tabButtonsUI
	{
		get { return m_TabButtonsUI; }
		set { m_TabButtonsUI = value; }
	}
	
	#endregion
	#region Private functions

	void OnEnable()
	{

		try
		{
			foreach (ToggleButton button in tabButtonsUI.buttons)
			{
				button.Deselect();
			}
			
			
			tabButtonsUI.buttons[0].startActive = true;
			tabButtonsUI.buttons[0].SetActive();
			tabButtonsUI.panels[0].SetActive(true);
		}
		catch(Exception e)
		{
			Debug.LogException (e);
		}
	}

	void Start () 
	{
		try
		{
			foreach (ToggleButton button in tabButtonsUI.buttons)
			{
				button.Deselect();
			}


			tabButtonsUI.buttons[0].startActive = true;
			tabButtonsUI.buttons[0].SetActive();
			tabButtonsUI.panels[0].SetActive(true);
		}
		catch(Exception e)
		{
			Debug.LogException (e);
		}
	}

	void Update () 
	{
	
	}

	#endregion
}
}
