// Stand-in for the weapon package's rocket (RWSP_Rocket); its flight and hit effects are not in this repository.
using UnityEngine;

public class RWSP_Rocket : MonoBehaviour
{
	private GameObject m_Shooter;
	private Component m_Target;
	private bool m_Guided;
	private float m_Speed;

	// Launches the rocket from position, shot by shooter at target (null for none).
	public void Fire(GameObject shooter, Component target, bool guided, Vector3 position, float speed)
	{
		m_Shooter = shooter;
		m_Target = target;
		m_Guided = guided;
		m_Speed = speed;
		transform.position = position;
	}
}
