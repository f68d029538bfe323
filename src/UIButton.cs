/*
 * Turns holding a UI element into an input value that ramps between 0 and 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public float inputValue;
	public bool buttonPressed = false;
   	public float inputSensitivity = 1.5f;

	public void OnPointerDown(PointerEventData eventData)
    {
        buttonPressed = true;
    }
 
    public void OnPointerUp(PointerEventData eventData)
    {
        buttonPressed = false;
    }

	void Update()
	{
		// At sensitivity 1.5, a full ramp from 0 to 1 takes about two thirds of a second.
		if (buttonPressed) inputValue += Time.deltaTime * inputSensitivity;
		else inputValue -= Time.deltaTime * inputSensitivity;
		
		inputValue = Mathf.Clamp(inputValue, 0, 1);
	}
}
