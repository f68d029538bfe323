/*
 * Holds an integer that the two public handlers step by one, and each frame copies it as a decimal
 * string into the assigned Text, so the label can trail a change by up to one frame.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class TrimButtons : MonoBehaviour 
{
    [SerializeField]
    private int m_Value = 0;
    [SerializeField]
    private Text m_ValueText;
    [SerializeField]
    private Button m_IncrementValue;
    [SerializeField]
    private Button m_DecrementValue;
    [SerializeField]
    private string m_Data = string.Empty;

    public string data {
        get { return m_Data; }
        set { m_Data = value; }
    }

    public int value {
        get { return m_Value; }
        set { m_Value = value; }
    }

    // Use this for initialization
    void Start () 
	{
        
    }
	
	// Update is called once per frame
	void Update () 
	{
        if (m_ValueText)
        {
            m_ValueText.text = value.ToString();
        }	
	}

    public void OnIncrementValue()
    {
        // No bounds are applied, so the value can go negative or past any expected range.
        ++m_Value;
    }

    public void OnDecrementValue()
    {
        --m_Value;
    }
}
