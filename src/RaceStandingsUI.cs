/*
 * Holds the five Text fields of one results row; RaceCompletedUI finds this component on each
 * instantiated result prefab and fills the texts through the lowercase properties.
 */
using UnityEngine;
using UnityEngine.UI;
public class RaceStandingsUI : MonoBehaviour {

    public Text m_Position, m_RacerName, m_VehicleName, m_BestLapTime, m_TotalTime;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public Text position { get { return m_Position; } set { m_Position = value; } }
    public Text racerName { get { return m_RacerName; } set { m_RacerName = value; } }
    public Text vehicleName { get { return m_VehicleName; } set { m_VehicleName = value; } }
    public Text bestLapTime { get { return m_BestLapTime; } set { m_BestLapTime = value; } }
    public Text totalTime { get { return m_TotalTime; } set { m_TotalTime = value; } }
}
