// Stand-in for the LAM terrain library's SetLayerCullDistances component (NorvoLor.LAM).
using UnityEngine;

namespace NorvoLor.LAM
{
	// Keeps per-layer cull distances (one per layer, 32) for the camera it sits on and hands them to the camera.
	public class SetLayerCullDistances : MonoBehaviour
	{
		public float[] LayerDistances;

		// Also apply the distances to the editor's scene camera (there is no editor here).
		public bool ApplyToEditorCamera;

		private void OnEnable()
		{
			Camera cam = GetComponent<Camera>();
			if (cam != null && LayerDistances != null && LayerDistances.Length == 32)
			{
				cam.layerCullDistances = LayerDistances;
			}
		}
	}
}
