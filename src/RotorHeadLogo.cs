using UnityEngine;

/// <summary>
/// Empty component; neither Start nor Update does anything.
/// </summary>
public class RotorHeadLogo : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
