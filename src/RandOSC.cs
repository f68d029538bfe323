/*
 * Picks random motion parameters once in Start, then recomputes rotation and height from level
 * time every frame instead of accumulating them, so the motion does not drift.
 */
using UnityEngine;

// 使cube产生随机旋转，同时y方向的位置也产生随机的波动
public class RandOSC : MonoBehaviour
{
    /// <summary>
    /// Quaternion.AngleAxis takes degrees, so this range gives about 31.4 to 62.8 degrees per
    /// second.
    /// </summary>
    static Vector2 s_RotSpeedRange = new Vector2(10f * Mathf.PI, 20f * Mathf.PI);
    static Vector2 s_OSCFreqRange = new Vector2(1f, 3f);
    static Vector2 s_OSCAmpRange = new Vector2(0.1f, 0.2f);

    // Start is called before the first frame update
    void Start()
    {
        m_v3RotAxis = Random.onUnitSphere;

        m_fRotSpeed = Random.Range(s_RotSpeedRange.x, s_RotSpeedRange.y);
        // Sin takes radians, so 1 to 3 gives a period of roughly 6.3 to 2.1 seconds.
        m_fOSCFrequency = Random.Range(s_OSCFreqRange.x, s_OSCFreqRange.y);
        m_fOSCAmplitude = Random.Range(s_OSCAmpRange.x, s_OSCAmpRange.y);

        // The oscillation is added to this stored height, so any other change to y is overwritten
        // each frame.
        m_fInitY = transform.position.y;

        updateRot();
        updateOSC();
    }


    // Update is called once per frame
    void Update()
    {
        updateRot();
        updateOSC();
    }

    Vector3 m_v3RotAxis;
    float m_fRotSpeed;
    float m_fOSCFrequency;
    float m_fOSCAmplitude;
    float m_fInitY;
    
    // 旋转
    void updateRot()
    {
        // 根据时间设置旋转角度
        float angle = Time.timeSinceLevelLoad * m_fRotSpeed;
        // Assigned outright, this replaces any starting or externally set rotation.
        transform.rotation = Quaternion.AngleAxis(angle, m_v3RotAxis);
    }

    // 上下振荡
    void updateOSC()
    {
        // y轴方向的振荡
        float yPos = m_fOSCAmplitude * Mathf.Sin(m_fOSCFrequency * Time.timeSinceLevelLoad);
        Vector3 pos = transform.position;
        pos.y = m_fInitY + yPos;
        transform.position = pos;
    }
}
