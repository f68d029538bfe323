/*
 * Each frame copies the recorded camera pose from the shared application state onto this
 * transform, and skips the frame when no application manager exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro
{
	public class PlaybackCamera : CameraController
	{

		public PlaybackCamera () : base() {
		}

		public override void LateUpdate()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			if ( applicationManager ) {
				WeldetroState state = applicationManager.weldetroState;
				WeldetroVec pos = state.cameraData.transform.position;
				WeldetroVec ori = state.cameraData.transform.orientation;
				WeldetroVec up = state.cameraData.up;
				WeldetroVec forward = state.cameraData.forward;
				WeldetroVec right = state.cameraData.right;
				// This mirrors across the z plane, so a stored (1,2,3) lands at (1,2,-3). Negating
				// the quaternion's x and y keeps the rotation consistent with that flip.
				Vector3 vecPos = new Vector3( pos.x, pos.y, -pos.z );
				Quaternion quatRot = new Quaternion( -ori.x, -ori.y, ori.z, ori.w );
				transform.position = vecPos;
				transform.rotation = quatRot;
			}
		}

	}

}
