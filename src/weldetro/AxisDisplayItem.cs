/*
 * One row of an input monitor. Each frame it polls WeldetroInputManager for its axis and/or button
 * index and mirrors the value into a slider and a text label, and an index of -1 switches that
 * part off.
 */
using UnityEngine;
using UnityEngine.UI;
namespace weldetro{
public class AxisDisplayItem:MonoBehaviour
{
	[SerializeField] Text m_LabelText;
	[SerializeField] Slider m_Slider;
	[SerializeField] Text m_SliderText;
	[SerializeField] private int m_AxisIndex = -1;
	[SerializeField] private int m_ButtonIndex = -1;

	public Text labelText{ get{ return m_LabelText;} set{m_LabelText = value;}}
	public Slider slider{ get{ return m_Slider;} set{m_Slider = value;}}
	public Text sliderText{ get {return m_SliderText;} set{m_SliderText = value;}}
	public int axisIndex{ get{return m_AxisIndex;} set{m_AxisIndex=value;}}
	public int buttonIndex{ get{return m_ButtonIndex;} set{m_ButtonIndex=value;}}

	private void Start()
	{
		
	}

	private void Update()
	{
		WeldetroInputManager im = WeldetroInputManager.instance;
		if(im)
		{
			if(axisIndex>=0)
			{
				float value = im.GetAxisValue(axisIndex);
				// The axis value is shown times 100 and truncated, so 0.756 displays as "75".
				sliderText.text = ((int)(value*100)).ToString();
				slider.value = value;
			}

			// A button is shown as -100 or 100; if both indices are set, this runs second and
			// overwrites the axis display.
			if(buttonIndex>=0)
			{				
				bool value = im.GetButtonValue(buttonIndex);
				sliderText.text = (value==false?-100:100).ToString();
				slider.value = value==false?-100:100;
			}
		}
	}
}

}
