// Stand-in for the TS traffic package's wheel and traffic AI components (TSSimpleCar_Wheel, TSTrafficAI); the lanes and wheel simulation are not in this repository.
using UnityEngine;

public class TSSimpleCar_Wheel : MonoBehaviour
{
	// How far the suspension is compressed (0 = fully extended).
	public float compression;

	// Extra suspension force from an anti-roll bar.
	public float AntiRollBarForce;
}

// Drives a vehicle along the traffic lanes through the callbacks its owner sets.
public class TSTrafficAI : MonoBehaviour
{
	public delegate void OnUpdateAIDelegate(float steering, float brake, float throttle, bool isUpSideDown);
	public delegate void UpdateCarSpeedDelegate(out float carSpeed);

	// Receives the AI's steering, brake and throttle.
	public OnUpdateAIDelegate OnUpdateAI;

	// Asked for the vehicle's current speed.
	public UpdateCarSpeedDelegate UpdateCarSpeed;
}
