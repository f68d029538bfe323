using UnityEngine;
using UnityEngine.SceneManagement;
using weldetro.json;

/// <summary>
/// Has no behaviour yet.
/// </summary>
public class LifecycleService : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
