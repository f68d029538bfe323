/*
 * Holds three adjustable render-queue numbers, for the background, training scene objects and
 * models, reachable through a static accessor that is set in Awake and kept across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro {
public class RenderQueueManager : MonoBehaviour {
    /// <summary>
    /// With no serialized value, the background queue defaults to zero.
    /// </summary>
    [SerializeField] int m_backgroundRenderQueue;
    [SerializeField] int m_trainingSceneObjectsRenderQueue = 100;
    [SerializeField] int m_modelsRenderQueue = 200;

    static RenderQueueManager _instance;
    public int backgroundRenderQueue { get { return m_backgroundRenderQueue; } set { m_backgroundRenderQueue = value; } }
    public int trainingSceneObjectsRenderQueue { get { return m_trainingSceneObjectsRenderQueue; } set { m_trainingSceneObjectsRenderQueue = value; } }
    public int modelsRenderQueue { get { return m_modelsRenderQueue; } set { m_modelsRenderQueue = value; } }

    public static RenderQueueManager instance { get { return _instance; } }
    void Awake() {
        // The most recently awakened instance wins.
        _instance = this;
        DontDestroyOnLoad(this);
    }

    void Start() {
    }

    void Update() {

    }
}
}
