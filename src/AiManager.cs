using UnityEngine;

public class AiManager : MonoBehaviour
{
    private static AiManager _instance;

    /// <summary>
    /// Public so the Inspector can set it; the aiDifficulty property reads and writes this same
    /// field.
    /// </summary>
    public Ai.AiDifficulty m_AiDifficulty = Ai.AiDifficulty.NORMAL;

    public static AiManager instance
    {
        get
        {
            return _instance;
        }
    }

    public Ai.AiDifficulty aiDifficulty
    {
        get
        {
            return m_AiDifficulty;
        }
        set {
            m_AiDifficulty = value;
        }
    }

    /// <summary>
    /// Set in Awake so other scripts can use it in Start; the last AiManager awakened wins.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        _instance = this;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
