/*
 * Holds references to a name Text and a value Text plus a serialized data string, each exposed
 * through a property; it only stores them and never changes the Text contents itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameTextPair : MonoBehaviour
{
	[SerializeField]
	private Text m_NameText;

	[SerializeField]
	private Text m_ValueText;

	[SerializeField]
	private string m_Data = string.Empty;


	public Text nameText
	{
		get
		{
			return m_NameText;
		}
		set
		{
			m_NameText = value;
		}
	}

	public Text valueText
	{
		get
		{
			return m_ValueText;
		}
		set
		{
			m_ValueText = value;
		}
	}

	public string data
	{
		get
		{
			return m_Data;
		}
		set
		{
			m_Data = value;
		}
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
