// Stand-in for GPU Particle Flow's example camera script (GPUPFExample.MouseOrbit).
using UnityEngine;

namespace GPUPFExample
{
	public class MouseOrbit : MonoBehaviour
	{
		// The object the camera orbits.
		public Transform target;
	}
}
