/*
 * Rebuilds a list of AxisDisplayItem rows each time the panel is enabled. It clears the content,
 * then instantiates one prefab per axis and/or per button, setting each row's label and its axis
 * or button index. isAxis defaults to true, and isButtons to false.
 */
using UnityEngine;

namespace weldetro{
public class AxisDisplayPanel:MonoBehaviour
{
	[SerializeField] bool m_IsButtons;
	[SerializeField] bool m_IsAxis = true;
	[SerializeField] GameObject m_PanelContent;
	[SerializeField] weldetro.AxisDisplayItem m_AxisDisplayItemPrefab;

	public bool isButtons{ get{return m_IsButtons;} set{m_IsButtons = value;}}
	public bool isAxis{get{ return m_IsAxis;} set{m_IsAxis=value;}}

	private void OnEnable()
	{
		Util.DestroyAllChildren(m_PanelContent);
		weldetro.WeldetroInputManager im = weldetro.WeldetroInputManager.instance;
		if(isAxis)
		{
			int numAxis = im.GetNumAxes();
			// The count is capped at 32, and a reported 0 is replaced by 12, so at least 12 rows
			// appear.
			if(numAxis > 32)numAxis = 32;
			if(numAxis == 0)numAxis=12;
			
			for(int i = 0 ; i < numAxis; i++)
			{
				string axisName = "Axis " + (i+1);
				
				GameObject axisItem = GameObject.Instantiate( m_AxisDisplayItemPrefab.gameObject );
				axisItem.transform.SetParent(m_PanelContent.transform, false);
				weldetro.AxisDisplayItem adi = axisItem.GetComponent<weldetro.AxisDisplayItem>();
				adi.labelText.text = axisName;
				adi.axisIndex = i;
				
			}
		}

		if(isButtons)
		{
			// The number of button rows also comes from GetNumAxes, with the same cap of 32 and
			// fallback of 12.
			int numAxis = im.GetNumAxes();
			if(numAxis > 32)numAxis = 32;
			if(numAxis == 0)numAxis=12;
			
			for(int i = 0 ; i < numAxis; i++)
			{
				string axisName = "Button " + (i+1);
				
				GameObject axisItem = GameObject.Instantiate( m_AxisDisplayItemPrefab.gameObject );
				axisItem.transform.SetParent(m_PanelContent.transform, false);
				weldetro.AxisDisplayItem adi = axisItem.GetComponent<weldetro.AxisDisplayItem>();
				adi.labelText.text = axisName;
				adi.buttonIndex = i;
				
			}
		}
	}

	private void Update()
	{
		
	}
}

}
