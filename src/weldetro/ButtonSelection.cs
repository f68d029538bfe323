/*
 * Holds a Button array and three click handlers, all with empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;
namespace weldetro{
public class ButtonSelection:MonoBehaviour
{
	public Button[] m_Buttons;

	private void Start()
	{
		
	}

	private void Update()
	{
		
	}

	public void ClickButton1()
	{
		
	}

	public void ClickButton2()
	{
		
	}

	public void ClickButton3()
	{
		
	}
}
}
