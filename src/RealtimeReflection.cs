/*
 * Keeps the ReflectionProbe on the same GameObject positioned and rendered according to
 * m_UpdateMode, with Update picking a branch each frame. When camera reflection is on, the probe
 * is moved to the main camera mirrored in a horizontal plane: x and z are copied and y becomes -y
 * + m_Offset, so a camera at (2, 3, 5) with offset 0.5 puts the probe at (2, -2.5, 5). The dirty
 * and reset flags act as one-shot requests that a branch clears after it renders, and the scene
 * load and unload handlers set the dirty flag again.
 */
#define PROFILE
#define CHECK_ASSERT
using UnityEngine;
using SceneManagement = UnityEngine.SceneManagement;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class RealtimeReflection : MonoBehaviour
{
	private ReflectionProbe probe;
	public enum EUpdateMode
	{
		EUPDATE_MODE_REALTIME,
		EUPDATE_MODE_WHEN_DIRTY,
		EUPDATE_MODE_WHEN_CAMERA_MOVES,
        EUPDATE_MODE_INTERVAL,
        EUPDATE_MODE_STATIC,
	}

	public float m_Offset;

	public EUpdateMode m_UpdateMode;
	public bool m_IsDirty = true;
    public GameObject m_ReflectionSurface;
    public bool m_IsCameraReflectiion;
    public bool m_IsResetNeeded = true;
	public Vector3 m_LastCameraPosition = Vector3.zero;
	public Vector3 m_LastCameraRotation = Vector3.zero;

    public bool isCameraReflectiion { get { return m_IsCameraReflectiion; } set { m_IsCameraReflectiion = value; } }
    public bool isDirty { get { return m_IsDirty; } set { m_IsDirty = value; } }

    public EUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }
    public bool isResetNeeded { get { return m_IsResetNeeded; } set { m_IsResetNeeded = value; } }
    /// <summary>
    /// The probe is looked up once here, so Update expects a ReflectionProbe component on this
    /// GameObject.
    /// </summary>
    void Start()
	{
		probe = GetComponent<ReflectionProbe>();
	}

	public void Update()
	{
		switch (m_UpdateMode)
		{
		// Realtime mode only moves the probe; it does not call RenderProbe itself.
		case EUpdateMode.EUPDATE_MODE_REALTIME:
			if (isCameraReflectiion)
			{
				Camera camera = Camera.main;
				if (camera)
					probe.transform.position = new Vector3(camera.transform.position.x, -1.0f * camera.transform.position.y + m_Offset, camera.transform.position.z);
			}
			break;
		case EUpdateMode.EUPDATE_MODE_WHEN_DIRTY:
			// Renders once per request: the flag stays false until something sets it again, such
			// as a scene load.
			if (isDirty)
			{
				if (isCameraReflectiion)
				{
					Camera camera = Camera.main;
					if (camera)
						probe.transform.position = new Vector3(camera.transform.position.x, -1.0f * camera.transform.position.y + m_Offset, camera.transform.position.z);
				}
				probe.RenderProbe();
				isDirty = false;
			}
			break;
		case EUpdateMode.EUPDATE_MODE_WHEN_CAMERA_MOVES:
			{
				Camera camera = Camera.main;

				// A dirty flag set from outside is kept, and the rotation test runs only if the
				// position has not changed, so either kind of change triggers a render.
				if (isDirty == false && camera)
					isDirty = (Util.IsEqualVector3(camera.transform.position, m_LastCameraPosition) == false);
				if (isDirty == false && camera)
					isDirty = (Util.IsEqualVector3(camera.transform.rotation.eulerAngles, m_LastCameraRotation) == false);

				if (isDirty)
				{
					if (isCameraReflectiion && camera)
					{
						probe.transform.position = new Vector3(camera.transform.position.x, -1.0f * camera.transform.position.y + m_Offset, camera.transform.position.z);
					}
					probe.RenderProbe();
					// The last pose is stored only when a main camera exists, so without one the
					// comparison baseline stays unchanged.
					if (camera)
					{
						m_LastCameraPosition = camera.transform.position;
						m_LastCameraRotation = camera.transform.rotation.eulerAngles;
					}
					isDirty = false;
				}
				break;
			}
        case EUpdateMode.EUPDATE_MODE_STATIC:
            // Static mode renders once and then does nothing more until isResetNeeded is set to
            // true again.
            if (isResetNeeded)
            {
                if (isCameraReflectiion)
                {
                    Camera camera = Camera.main;
                    if (camera)
                        probe.transform.position = new Vector3(camera.transform.position.x, -1.0f * camera.transform.position.y + m_Offset, camera.transform.position.z);
                }
                probe.RenderProbe();
                isResetNeeded = false;
            }
            break;
        }
	}

    /// <summary>
    /// Its parameters match the SceneManager.sceneLoaded callback; it only marks the probe dirty so
    /// the dirty and camera-move modes render on their next Update.
    /// </summary>
    void OnLevelLoaded(SceneManagement.Scene scene, SceneManagement.LoadSceneMode mode)
	{
		isDirty = true;
	}

    void OnLevelUnloaded(SceneManagement.Scene scene)
	{
		isDirty = true;
	}
}
