/*
 * Mirrors the GameObject's transform into fields every frame, so other code can read the
 * listener's up, forward, position and orientation through properties. Update keeps the previous
 * position before reading the new one, then derives a velocity from the per-frame displacement
 * divided by Unity's smoothed frame time. That derived velocity is capped at a magnitude of 1000.
 * The velocity property reads and writes m_Velocity, which Update does not touch.
 */
using UnityEngine;

public class WeldetroAudioListener : MonoBehaviour {
    [SerializeField]
    Vector3 m_Up = Vector3.up;
    [SerializeField]
    Vector3 m_Forward = Vector3.forward;

    public Vector3 m_Position = Vector3.zero;
    public Quaternion m_Orientation = Quaternion.identity;
    public Vector3 m_Velocity = Vector3.zero;
    public Vector3 m_LastPosition = Vector3.zero;
    public Vector3 m_DerivedVelocity = Vector3.zero;


    /// <summary>
    /// Update overwrites m_Up from the transform every frame, so a value set here lasts only until
    /// the next Update.
    /// </summary>
    public Vector3 up
    {
        get {
            return m_Up;
        }
        set {
            m_Up = value;
        }
    }

    public Vector3 forward
    {
        get {
            return m_Forward;
        }
        set {
            m_Forward = value;
        }
    }

    public Vector3 position {
        get {
            return m_Position;
        }
        set {
            m_Position = value;
        }
    }

    public Quaternion orientation
    {
        get {
            return m_Orientation;
        }
        set {
            m_Orientation = value;
        }
    }

    public Vector3 velocity {
        get {
            return m_Velocity;
        }
        set {
            m_Velocity = value;
        }
    }

    private void Start() {
    }

    // Update is called once per frame
    void Update() {
        m_Up = gameObject.transform.up;
        m_Forward = gameObject.transform.forward;
        // This must run before m_Position is refreshed, or both fields would hold the same value
        // and the derived velocity would be zero.
        m_LastPosition = m_Position; // Save the last saved position
        m_Position = gameObject.transform.position;
        m_Orientation = gameObject.transform.rotation;
        float dt = Time.smoothDeltaTime;
        // The upper bound is 1/30 s, so a 0.1 s hitch counts as 0.0333 s and a 1-unit move gives
        // 30 units/s, not 10. The lower bound stops a division by zero.
        dt = Mathf.Clamp(dt, float.Epsilon, 1.0f / 30.0f);
        m_DerivedVelocity = (m_Position - m_LastPosition) * (1.0f / dt);
        // Cap the velocity arbitrarily to help avoid crazy math.
        if (m_DerivedVelocity.magnitude > 1000.0f) {
            // Keeps the direction but rescales to length 1000, so (0, 3000, 4000), of length 5000,
            // becomes (0, 600, 800).
            m_DerivedVelocity = m_DerivedVelocity.normalized * 1000.0f;
        }
    }
}
