// Stand-in for the Amplify Bloom image effect (AmplifyBloom.AmplifyBloomEffect); the effect's rendering is not in this repository.
using UnityEngine;

namespace AmplifyBloom
{
	public class AmplifyBloomEffect : MonoBehaviour
	{
		// Strength of the bloom added to the camera image.
		public float OverallIntensity { get; set; } = 1f;
	}
}
