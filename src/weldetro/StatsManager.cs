using UnityEngine;

namespace weldetro
{
/// <summary>
/// Keeps a crash count that lasts across scenes and sessions, read from PlayerPrefs in Start and
/// written back in OnDestroy, with the latest awakened instance reachable statically.
/// </summary>
public class StatsManager : MonoBehaviour {	

	private static StatsManager _instance = null;

    [SerializeField] private int m_NumCrashes = 0;

    public static StatsManager instance
    {
        get { return _instance; }
    }

    public int numCrashes {
        get { return m_NumCrashes; }
        set { m_NumCrashes = value; }
    }

	// Use this for initialization
	void Awake () {

		// A second instance replaces the first here without any check.
		_instance = this;

        DontDestroyOnLoad(gameObject);
    }
	
	// Use this for initialization
	void Start () {
        
        numCrashes = PlayerPrefs.GetInt("num_crashes", 0);
    }

    private void OnDestroy()
    {
        PlayerPrefs.SetInt("num_crashes", numCrashes);
    }
}
}
