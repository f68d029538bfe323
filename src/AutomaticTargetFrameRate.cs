/*
 * Adapts the application's target frame rate at runtime when render quality is low or ultra low.
 * After a 5-second grace period following Reset, Update lowers the rate toward the measured frame
 * rate when frames lag, and otherwise raises it back toward the selected ceiling. UpdateSettings
 * applies the integer rate to Unity and ApplicationManager at most once every 5 seconds. Reset
 * runs on scene load and unload events registered in Awake; it restores the selected rate, chooses
 * vsync and restarts the grace period.
 */
using UnityEngine;
using weldetro;

public class AutomaticTargetFrameRate : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake and cleared by OnDestroy.
    /// </summary>
    static AutomaticTargetFrameRate _instance = null;
    /// <summary>
    /// Time.time before which UpdateSettings does nothing; it moves 5 seconds ahead after each
    /// check, even when nothing changed.
    /// </summary>
    public float m_NextUpdate = 0f;
    /// <summary>
    /// Time.time of the last Reset; Update adapts only once more than 5 seconds have passed since
    /// then.
    /// </summary>
    public float m_ResetTime = 0f;
    public float m_SelectedTargetFrameRate = 60.0f;
    /// <summary>
    /// Adaptive rate, kept between 30 and the selected rate; UpdateSettings applies it truncated to
    /// an integer, so 59.5 becomes 59.
    /// </summary>
    public float m_CurrentTargetFrameRate = 60.0f;

    [Range(0, 1)]
    public float m_Tollerance = 0.9f;
    [Range(0, 30)]
    public float m_AdjustSpeed = 1f;

    //returns singleton
    public static AutomaticTargetFrameRate instance
    {
        get { return _instance; }
    }

    public float selectedTargetFrameRate {
        get { return m_SelectedTargetFrameRate; }
        set { m_SelectedTargetFrameRate = value; }
    }
    public float currentTargetFrameRate {
        get { return m_CurrentTargetFrameRate; }
        set { m_CurrentTargetFrameRate = value; }
    }

    public float timeSinceReset { get { return Time.time - m_ResetTime; } }

    void Awake()
    {
        try
        {
            _instance = this;
            // Routes scene loads and unloads to Reset; OnDestroy removes these handlers.
            ApplicationManager.sceneLoaded += this.SceneWasLoaded;
            ApplicationManager.sceneUnloaded += this.SceneWasUnloaded;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    void OnDestroy()
    {
        try
        {
            _instance = null;
            ApplicationManager.sceneLoaded -= this.SceneWasLoaded;
            ApplicationManager.sceneUnloaded -= this.SceneWasUnloaded;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    void Update()
    {
        // Other render qualities leave the rate untouched.
        switch (ApplicationManager.instance.renderQuality)
        {
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:

                if (timeSinceReset > 5f)
                {
                    // Measured frames per second from Unity's smoothed frame time; for example,
                    // 0.025 s gives 40.
                    float current = 1.0f / Time.smoothDeltaTime;
                    if (current < m_CurrentTargetFrameRate * m_Tollerance)
                    {
                        // Closes a fraction of the gap each frame: with target 60, measured 40,
                        // speed 1 and 0.025 s, the result is 60 - 20 * 0.025 = 59.5.
                        m_CurrentTargetFrameRate = m_CurrentTargetFrameRate + (current - m_CurrentTargetFrameRate)*m_AdjustSpeed*Time.smoothDeltaTime;
                        m_CurrentTargetFrameRate = Mathf.Clamp(m_CurrentTargetFrameRate, 30, m_SelectedTargetFrameRate);
                    }
                    else if ((int)m_CurrentTargetFrameRate < (int)m_SelectedTargetFrameRate)
                    {
                        // The frame rate is not lagging and is still below the ceiling (compared
                        // as integers), so the rate climbs linearly, for example by 1 per second
                        // at speed 1.
                        m_CurrentTargetFrameRate = m_CurrentTargetFrameRate + m_AdjustSpeed*Time.smoothDeltaTime;
                        m_CurrentTargetFrameRate = Mathf.Clamp(m_CurrentTargetFrameRate, 30, m_SelectedTargetFrameRate);
                    }


                }

                break;
        }
        

        UpdateSettings();
    }

    void SetupVSync( int currentTargetFrameRate )
    {
        // Vsync is on only when the target is within 5 of the display refresh rate: 60 on a 60 Hz
        // display enables it, and 30 disables it.
        if (Mathf.Abs(Screen.currentResolution.refreshRate - currentTargetFrameRate) < 5)
        {
            if (QualitySettings.vSyncCount != 1)
            {
                QualitySettings.vSyncCount = 1;
            }
        }
        else
        {
            if (QualitySettings.vSyncCount != 0)
            {
                QualitySettings.vSyncCount = 0;
            }
        }
    }

    void UpdateSettings()
    {

        switch (ApplicationManager.instance.renderQuality)
        {
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:

                if (m_NextUpdate < Time.time)
                {
                    int nextTargetRate = (int)m_CurrentTargetFrameRate;

                    // Changes are applied only when the integer rate differs from Unity's current
                    // target.
                    if (Application.targetFrameRate != nextTargetRate)
                    {
                        Application.targetFrameRate = nextTargetRate;
                        ApplicationManager.instance.SetRate(nextTargetRate);

                        // Vsync is turned off here only when the rate is more than 12 away from
                        // the refresh rate, such as 45 on 60 Hz; it is turned back on only through
                        // Reset.
                        if (Mathf.Abs(Screen.currentResolution.refreshRate - nextTargetRate) > 12)
                        {
                            if (QualitySettings.vSyncCount != 0)
                            {
                                QualitySettings.vSyncCount = 0;
                                CameraManager manager = CameraManager.instance;
                                if (manager)
                                {
                                    // Runs only when vsync actually switched off. Probes with a
                                    // RealtimeReflection are flagged for reset, and the others
                                    // render at once.
                                    foreach (ReflectionProbe probe in manager.reflectionProbes)
                                    {
                                        RealtimeReflection realtimeReflection = probe.GetComponent<RealtimeReflection>();
                                        if (realtimeReflection)
                                        {
                                            realtimeReflection.isResetNeeded = true;
                                        }
                                        else
                                        {
                                            probe.RenderProbe();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    m_NextUpdate = Time.time + 5f;
                }

                break;
        }
    }

    public void Reset()
    {
        switch (ApplicationManager.instance.renderQuality)
        {
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:

                currentTargetFrameRate = selectedTargetFrameRate;
                int nextTargetRate = (int)selectedTargetFrameRate;
                if(Application.targetFrameRate != nextTargetRate)
                {
                    Application.targetFrameRate = nextTargetRate;
                    ApplicationManager.instance.SetRate(currentTargetFrameRate);
                }

                SetupVSync((int)currentTargetFrameRate);

                // Restarts the 5-second grace period that Update waits out.
                m_ResetTime = Time.time;

                break;
        }

    }

    public void SceneWasLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {
        switch (ApplicationManager.instance.renderQuality)
        {
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_LOW:
            case WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_ULTRA_LOW:

                // Restores the selected rate and vsync, then re-renders every reflection probe
                // found and flags each RealtimeReflection.
                Reset();


                ReflectionProbe[] reflectionProbes = FindObjectsOfType<ReflectionProbe>();
                foreach (ReflectionProbe probe in reflectionProbes)
                {
                    probe.RenderProbe();
                }

                RealtimeReflection[] realtimeReflections = FindObjectsOfType<RealtimeReflection>();
                foreach(RealtimeReflection reflection in realtimeReflections)
                {
                    reflection.isResetNeeded = true;
                }

                break;
        }
    }

    public void SceneWasUnloaded(UnityEngine.SceneManagement.Scene scene)
    {
        // Reset itself has no effect outside low and ultra low quality.
        Reset();
    }
}
