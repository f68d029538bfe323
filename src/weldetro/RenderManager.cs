/*
 * Exposes this component through a static accessor and keeps it alive across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro {
public class RenderManager : MonoBehaviour {
    static RenderManager _instance;
    public static RenderManager instance { get { return _instance; } }
    void Awake() {
        // Each newly awakened instance overwrites the stored reference.
        _instance = this;
        DontDestroyOnLoad(this);
    }

    void Start() {
    }

    void Update() {

    }
}
}
