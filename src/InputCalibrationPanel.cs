using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placeholder component; it is only turned on and off as the calibration wizard.
/// </summary>
public class InputCalibrationPanel : MonoBehaviour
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
