/*
 * Turns four click handlers into a single buttonPressed event that carries the arrow direction.
 * Each handler raises the event only when it has a subscriber.
 */
using UnityEngine;
using UnityEngine.UI;
namespace weldetro{
public class ArrowButtons:MonoBehaviour
{
	public enum ArrowButton
	{
		UP,
		DOWN,
		LEFT,
		RIGHT
	}
	[SerializeField] Button m_UpButton;
	[SerializeField] Button m_DownButton;
	[SerializeField] Button m_LeftButton;
	[SerializeField] Button m_RightButton;

	/// <summary>
	/// Raised with UP, DOWN, LEFT or RIGHT; AirFoilCurve subscribes to it for translating and
	/// scaling points.
	/// </summary>
	public event UnityEngine.Events.UnityAction<ArrowButton> buttonPressed;

	public void ClickUp()
	{
		if (buttonPressed != null)buttonPressed(ArrowButton.UP);
	}

	public void ClickDown()
	{
		if (buttonPressed != null)buttonPressed(ArrowButton.DOWN);
	}

	public void ClickLeft()
	{
		if (buttonPressed != null)buttonPressed(ArrowButton.LEFT);
	}

	public void ClickRight()
	{
		if (buttonPressed != null)buttonPressed(ArrowButton.RIGHT);
	}
}

}
