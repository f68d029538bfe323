using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a label with an input field; both properties read empty and ignore writes when their
/// component is unassigned.
/// </summary>
public class NameInputPair : MonoBehaviour
{
	// Text to select a value from.
	public Text m_Label;

	// Text to enter value into.
	public InputField m_InputField;

	//
	// Get/Set the name of the data
	//
	public string nameText
	{
		get
		{
			if (m_Label)
			{
				return m_Label.text;
			}
			return string.Empty;
		}
		set
		{
			if (m_Label)
			{
				m_Label.text = value;
			}
		}
	}

	public string valueText
	{
		get
		{
			if (m_InputField)
			{
				return m_InputField.text;
			}
			return string.Empty;
		}
		set
		{
			if (m_InputField)
			{
				m_InputField.text = value;
			}
		}
	}
};
