/*
 * Holds a default start position and a list of start positions. In a built player, Start turns off
 * the Renderer on each listed start position, so the markers are visible only when running in the
 * editor. The properties only wrap the serialized fields.
 */
using UnityEngine;

public class ModelStart : MonoBehaviour {

    public GameObject m_DefaultStartPosition;
    public GameObject[] m_StartPositions;

    public GameObject defaultStartPosition
    {
        get
        {
            return m_DefaultStartPosition;
        }

        set
        {
            m_DefaultStartPosition = value;
        }
    }

    public GameObject[] startPositions
    {
        get
        {
            return m_StartPositions;
        }

        set
        {
            m_StartPositions = value;
        }
    }

    // Use this for initialization
    void Start () {

        if(Application.isEditor == false)
        {
            foreach (GameObject go in m_StartPositions)
            {
                // Entries without a Renderer are skipped by the check below.
                Renderer r = go.GetComponent<Renderer>();
                if (r)
                {
                    r.enabled = false;
                }
            }
        }

    }

    // Update is called once per frame
    void Update () {
	}


}
