/*
 * Marks a scene object as a start position. It stores whether this is the main start position and
 * which GameObject owns it. The properties only wrap the serialized fields, and Start and Update
 * do nothing.
 */
using UnityEngine;

public class ModelStartPosition : MonoBehaviour {

    public bool m_IsMainStartPosition;
    public GameObject m_Owner;

    public bool isMainStartPosition
    {
        get
        {
            return m_IsMainStartPosition;
        }

        set
        {
            m_IsMainStartPosition = value;
        }
    }

    public GameObject owner
    {
        get
        {
            return m_Owner;
        }

        set
        {
            m_Owner = value;
        }
    }

    // Use this for initialization
    void Start () {

       
    }

    // Update is called once per frame
    void Update () {
	}
}
