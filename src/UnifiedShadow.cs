/*
 * Pushes a ground height, a light position and an alpha to ShadowUtil.SetGlobalShadow every frame.
 * The position is placed c_fLightDistance units back along a directional light's forward direction
 * from the point (0, GroundHeight, 0), then shifted by m_LightOffset. Setup finds that light and
 * runs on Start and again after each level load.
 */
using GarvoVo;
using UnityEngine;

public class UnifiedShadow : MonoBehaviour
{
    public float GroundHeight = 0;
    public Vector3 LightPos = new Vector3(0, 10, 0);
    public float ShadowAlpha = 0.5f;

    [SerializeField]
    private Light m_MainLight;
    public Light mainLight
    {
        get { return m_MainLight; }
    }

    [SerializeField]
    private Vector3 m_dirMainLight = -Vector3.up;
    public Vector3 dirMainLight
    {
        get { return m_dirMainLight; }
    }

    [SerializeField]
    private Vector3 m_LightOffset = Vector3.zero;
    [SerializeField]
    private float c_fLightDistance = 100f;

    private void updateLightPos()
    {
        // Recomputes only when the direction changed. Example: forward (0.6,-0.8,0), distance 100,
        // ground 0 gives LightPos (-60,80,0). A light pointing exactly down matches the initial
        // value, so LightPos keeps its serialized value.
        if(m_MainLight != null && !m_MainLight.transform.forward.Equals(m_dirMainLight))
        {
            m_dirMainLight = m_MainLight.transform.forward;
            Vector3 mainLightTarget = Vector3.zero;
            mainLightTarget.y = GroundHeight;
            LightPos = mainLightTarget - c_fLightDistance * m_dirMainLight;
        }
    }
    
    private void Setup()
    {
        // 找个平行光作为主要光源
        Light[] lights = FindObjectsOfType<Light>();
        foreach (Light l in lights)
        {
            // Keeps a light already assigned; otherwise takes the first directional light found.
            if (m_MainLight == null && l.type == LightType.Directional)
            {
                m_MainLight = l;
                break;
            }
        }

        updateLightPos();
        ShadowUtil.SetGlobalShadow(GroundHeight, LightPos + m_LightOffset, ShadowAlpha, 0);
    }

    private void Start()
    {
        Setup();
    }

    private void Update()
    {
        updateLightPos();
        ShadowUtil.SetGlobalShadow(GroundHeight, LightPos + m_LightOffset, ShadowAlpha, 0);
    }

    private void OnLevelWasLoaded(int level)
    {
        Setup();
    }
}
