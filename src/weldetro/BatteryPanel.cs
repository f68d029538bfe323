/*
 * Shows a battery level as percentage text and as a bar whose width scales from the full width
 * captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;
namespace weldetro{
public class BatteryPanel:MonoBehaviour
{
	public Text m_Text;
	public Image m_BatteryImage;
	public float m_BatteryImageWidth;
	public RectTransform m_BatteryImageTransform;
	public Color m_BatteryColorNormal = Color.green;
	public Color m_BatteryColorLow = Color.red;
	private void Start()
	{
		if(m_BatteryImage)
		{
			// The full bar width is read once here; SetBatteryPower scales from it, so a call
			// before Start uses width 0.
			m_BatteryImageTransform = m_BatteryImage.GetComponent<RectTransform>();
			if(m_BatteryImageTransform)
			{
				Vector2 sz = m_BatteryImageTransform.sizeDelta;
				m_BatteryImageWidth = sz.x;
			}
		}
	}

	private void Update()
	{
		
	}

	/// <summary>
	/// Expects a fraction from 0 to 1. At 0.45 the text reads "45%" and the bar is 45% of its full
	/// width. Below 0.1 the bar turns the low color, otherwise the normal color.
	/// </summary>
	public void SetBatteryPower( float percentage )
	{
		if(m_Text)
		{
			m_Text.text = (((int)(percentage*100)).ToString()) + "%";
		}

		if(m_BatteryImageTransform)
		{
			float newW = m_BatteryImageWidth * percentage;
			Vector2 sz = m_BatteryImageTransform.sizeDelta;
			sz.x = newW;
			m_BatteryImageTransform.sizeDelta = sz;
			if( percentage<0.1f)
			{
				m_BatteryImage.color = m_BatteryColorLow;
			}else
			{	
				m_BatteryImage.color = m_BatteryColorNormal;
			}
		}

	}
	
}

}
