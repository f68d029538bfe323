/*
 * Holds one row of the info list. SetupFromProperties fills it through the three setters, which
 * write into the serialized Text and Image references, so those references must be assigned on the
 * prefab before use.
 */
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	/// <summary>
	/// A MonoBehaviour which represents a single component info item.
	/// </summary>
	public class ComponentInfoItem : MonoBehaviour 
	{
		
		[SerializeField]
		private Text m_TitleText;
		[SerializeField]
		private Text m_ValueText;
		[SerializeField]
		private Image m_BgPanel;


		// Properties
		public Text titleText
		{
			get { return m_TitleText; }
			set { m_TitleText = value; }
		}

		public Text valueText 
		{ 
			get { return m_ValueText; }
			set { m_ValueText = value; }
		}

		public Image bgPanel
		{
			get { return m_BgPanel; }
			set { m_BgPanel = value; }
		}

		// Methods
		public void SetTitleText(string val)
		{
			m_TitleText.text = val;
		}
		
		public void SetValueText(string val)
		{
			m_ValueText.text = val;
		}
		
		public void SetPanelColor(Color val)
		{
			m_BgPanel.color = val;
		}
	}
}
