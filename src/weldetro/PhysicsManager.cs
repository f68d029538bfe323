using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Steps Unity physics manually, at most once every m_UpdateInterval seconds.
	/// </summary>
	public class PhysicsManager : MonoBehaviour
	{
		[SerializeField]private		float	m_NextUpdateTime = 0f;
		/// <summary>
		/// 1/15 s gives about 15 simulation steps per second, whatever the fixed timestep is.
		/// </summary>
		[SerializeField]private		float	m_UpdateInterval = 1.0f / 15f;

		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void FixedUpdate()
		{
			// Need to push the physics simulation forward... no idea what the correct way to do this is.
			// But calling it excessively is going to kill performance...

			if ( m_NextUpdateTime < Time.time )
			{
				// Each step always advances by a full interval even if more time has passed, so
				// the simulation can fall behind real time.
				Physics.Simulate( m_UpdateInterval );
				m_NextUpdateTime = Time.time + m_UpdateInterval;
			}
		}
	}
}
