/*
 * Shows elapsed and remaining time in two UI Text fields, refreshing both every frame from
 * m_CurrentTime and m_TotalTime, which other code sets through the currentTime and totalTime
 * properties; nothing here advances the time.
 */
using UnityEngine;
using UnityEngine.UI;


public class PlayerTimer : MonoBehaviour
{
    [SerializeField]
    private Text m_StartTimeText;

    [SerializeField]
    private Text m_EndTimeText;

    [SerializeField]
    private float m_CurrentTime;

    [SerializeField]
    private float m_TotalTime = 1.0f;

    public float currentTime
    {
        get
        {
            return m_CurrentTime;
        }

        set
        {
            m_CurrentTime = value;
        }
    }

    public float totalTime
    {
        get
        {
            return m_TotalTime;
        }

        set
        {
            m_TotalTime = value;
        }
    }
    // Use this for initialization
    void Start()
    {

    }

    private void Update()
    {
        float timeSpentSeconds = m_CurrentTime;
        // Remaining time is total minus current with no clamping; current 75 and total 200 give
        // 125 seconds, shown as "1:15" and "-2:05".
        float timeLeftSeconds = m_TotalTime - m_CurrentTime;

        System.TimeSpan timeSpent = System.TimeSpan.FromSeconds(timeSpentSeconds);

        // Only the Minutes and Seconds components are shown, so hours are dropped: 3700 seconds
        // displays as 1:40.
        m_StartTimeText.text = string.Format("{0:D1}:{1:D2}", timeSpent.Minutes, timeSpent.Seconds);

        timeSpent = System.TimeSpan.FromSeconds(timeLeftSeconds);

        m_EndTimeText.text = "-" + string.Format("{0:D1}:{1:D2}", timeSpent.Minutes, timeSpent.Seconds);
    }
}
