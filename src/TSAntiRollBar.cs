/*
 * Each physics step pushes two wheels in opposite directions, in proportion to their compression
 * difference.
 */
using UnityEngine;


public class TSAntiRollBar : MonoBehaviour 
{
    public TSSimpleCar_Wheel wheel1,wheel2;
    public float coefficient = 6000.0f;

    void FixedUpdate()
    {
        float value = (wheel1.compression - wheel2.compression) * coefficient;

        wheel1.AntiRollBarForce = value;
        wheel2.AntiRollBarForce = -value;
    }
}
