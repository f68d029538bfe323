using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Records the racer's run (one pose per physics step) while record is set, for its ghost.
	/// </summary>
	public class GhostVehicle : MonoBehaviour
	{
		public bool record;

		private List<Vector3> m_Positions = new List<Vector3>();
		private List<Quaternion> m_Rotations = new List<Quaternion>();

		void FixedUpdate()
		{
			if (!record)
				return;

			m_Positions.Add(transform.position);
			m_Rotations.Add(transform.rotation);
		}
	}
}
