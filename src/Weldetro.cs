using UnityEngine;

/// <summary>
/// Empty component; nothing in this file reads or drives it.
/// </summary>
public class Weldetro : MonoBehaviour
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
