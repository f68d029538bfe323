/*
 * Drives a chase camera that follows the flown model, updated each frame from LateUpdate. Each
 * frame it picks the target transform, applies scroll-wheel zoom to distance, and smooths the
 * orbit angle, the height and a speed-dependent follow distance, then places the camera and aims
 * it above the target. User settings arrive through HandleSetting as percentage strings, are
 * mapped into each field's min-max range and are saved to PlayerPrefs. LoadPreferences reads them
 * back and reports them to the camera settings dialog as percentages. The smoothing velocities
 * yVelocity and zVelocity, m_LastPosition and usedDistance carry state from one frame to the next.
 */
namespace weldetro
{
	using UnityEngine;
	using System;

	public class ThirdPerson : CameraController 
	{
	    public Transform target;
	    public float distance = 5.0f;
		public float m_MinDistance = 0f;
		public float m_MaxDistance = 10f;
	    public float height = 1.5f;
		public float m_MinHeight = 0f;
		public float m_MaxHeight = 5f;
	    public float heightDamping = 2.0f;
	    public float rotationSnapTime = 0.35f;
		public float m_MinRotationSnapTime = 0f;
		public float m_MaxRotationSnapTime = 3f;
	    public float distanceSnapTime = 1.5f;
		public float m_MinDistanceSnapTime = 0f;
		public float m_MaxDistanceSnapTime = 3f;
	    public float distanceMultiplier = 0.025f;
	    
	    Vector3 lookAtVector;
	    float usedDistance;
	    float wantedRotationAngle;
	    float wantedHeight;
	    /// <summary>
	    /// Start sets this back to 45 when it is zero or negative; LateUpdate then smooths it
	    /// toward wantedRotationAngle, which HandleRotation sets.
	    /// </summary>
	    float currentRotationAngle = 45.0f;
	    float currentHeight;
	    Quaternion currentRotation;
	    Vector3 wantedPosition;
	    float yVelocity;
	    float zVelocity;
	    public float lookAtHeight;

		public float m_ZoomSpeed = 10f;

		public Vector3 m_LastPosition = Vector3.zero;
		public Vector3 m_Velocity = Vector3.zero;

		public override void Start()
		{
			try
			{
				base.Start();
				lookAtVector = new Vector3(0.0f, lookAtHeight, 0.0f);
				if (this.currentRotationAngle <= 0f) currentRotationAngle = 45f;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public override void LateUpdate()
	    {
			UIManager uiManager = UIManager.instance;

			// While a fullscreen dialog is shown the whole update is skipped, including the base
			// class's, so the camera freezes in place.
			if (uiManager && uiManager.isFullscreenDialogDisplayed) return;

			base.LateUpdate ();
			ApplicationManager applicationManager = ApplicationManager.instance;
			ModelController modelController = applicationManager.modelController;
			float deltaTime = Time.smoothDeltaTime;
			// Caps the step so a slow frame cannot make the damping jump; the Lerp and zoom steps
			// below use this value.
			if (deltaTime > 0.06666667f) deltaTime = 0.06666667f; // 15 fps
			// In the first five seconds after a level loads, a fixed step of one target frame
			// replaces measured time. The same happens below when there is no model, when the
			// model is in another flight state, or within three seconds of a reset.
			if (Time.timeSinceLevelLoad < 5.0f) deltaTime = 1f / Application.targetFrameRate;
			if (modelController) 
			{
				if (modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL || 
					modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH)
				{
					if (modelController.timeSinceReset < 3f)
					{
						deltaTime = 1f / Application.targetFrameRate;
					}
				}
				else
				{
					deltaTime = 1f / Application.targetFrameRate;
				}
			}
			else 
			{
				deltaTime = 1f / Application.targetFrameRate;
			}

			// The target is cleared every frame and set again only when a model exists and is not
			// resetting; with no target the placement code below is skipped and the camera stays
			// where it is.
			this.target = null;
			if (applicationManager && modelController && !modelController.IsResetting())
			{
				Model model = modelController.modelAvatar;
				if (model && model.referenceModelSetupData.physicsType == Model.ModelPhysicsType.E_MODEL_PHYSICS_TYPE_PLANE_CSHARP)
				{
					// Plane specific
					target = model.transform;
				}
				else
				{
					// Contact/BMRS & Starter Package RCX model specific
					target = modelController.transform;
				}
			}

			if (Input.mouseScrollDelta.y > 0)
			{
				// Scrolling up brings the camera closer; the step scales with frame time, e.g. 10
				// * 0.0167 ≈ 0.17 units per scrolling frame at 60 fps.
				distance -= m_ZoomSpeed * deltaTime;
			}
			else if (Input.mouseScrollDelta.y < 0)
			{
				distance += m_ZoomSpeed * deltaTime;
			}
			distance = Mathf.Clamp(distance, m_MinDistance, m_MaxDistance);

	        if (target != null) 
			{
	            wantedHeight = target.position.y + height;	

	            currentHeight = transform.position.y;					
				// Inverts the setting into a smooth time, so a larger setting turns faster: with
				// max 3 and min 0, the field's 0.35 default gives 2.65 seconds and the 2.85
				// LoadPreferences default gives 0.15.
				float rotationSnapTime2 = m_MaxRotationSnapTime - (this.rotationSnapTime + m_MinRotationSnapTime);
	            currentRotationAngle = Mathf.SmoothDampAngle(currentRotationAngle, wantedRotationAngle, ref this.yVelocity, rotationSnapTime2);
                // Height closes heightDamping * deltaTime of the remaining gap per frame, 2 *
                // 0.0167 ≈ 3% at 60 fps.
                currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * deltaTime);
	            
	            wantedPosition = target.position;
	            wantedPosition.y = currentHeight;
 
				// Target speed from its move since the last frame; on the first frame
				// m_LastPosition is still zero, so this can be large, and the clamp below bounds
				// the resulting distance.
				m_Velocity = (target.position - m_LastPosition) / deltaTime;
				float distanceSnapTime2 = m_MaxDistanceSnapTime - (this.distanceSnapTime + m_MinDistanceSnapTime);
				// The follow distance grows with speed: distance 5 at 20 units per second with
				// multiplier 0.025 aims for 5.5. Its snap time is inverted the same way as the
				// rotation's.
				usedDistance = Mathf.SmoothDampAngle(usedDistance, distance + m_Velocity.magnitude * distanceMultiplier, ref this.zVelocity, distanceSnapTime2);
				usedDistance = Mathf.Clamp(usedDistance, m_MinDistance, m_MaxDistance);

				// Offsets the camera horizontally by usedDistance along the smoothed angle; a
				// target with yaw 0 gives a wanted angle of 180, which turns (0, 0, -usedDistance)
				// into (0, 0, +usedDistance).
				wantedPosition += Quaternion.Euler(0, currentRotationAngle, 0) * new Vector3(0, 0, -usedDistance);

				// Runs after the angle was smoothed above, so the new wanted angle takes effect on
				// the next frame.
				HandleRotation();

				transform.position = wantedPosition;
				transform.LookAt (target.position + lookAtVector);

				// Stored after placement so the next frame's velocity covers exactly one frame of
				// movement.
				m_LastPosition = target.position;
	        }			

			CameraManager cameraManager = CameraManager.instance;
			if (cameraManager)
			{
				cameraManager.fieldOfView = 55f;
			}

			if (UnityEngine.XR.XRSettings.enabled)
			{
				this.UpdateXrCamera3d();
			}
	    }

	    /// <summary>
	    /// Sets the wanted orbit angle to the target's yaw plus 180 degrees; it reads target, so it
	    /// may only run while target is set.
	    /// </summary>
	    void HandleRotation() 
		{			
			Vector3 localVelocity = target.InverseTransformDirection (this.m_Velocity);
			if (localVelocity.z <= -1)
			{
				wantedRotationAngle = target.eulerAngles.y + 180;
			}
			else
			{
				wantedRotationAngle = target.eulerAngles.y + 180;
			}
	    }

		/// <summary>
		/// Converts val with FBMath.GetValueFromPecentage against the height limits; the three
		/// setters below do the same for their own fields and limits.
		/// </summary>
		void SetHeightAsPercentage(float val)
		{
			height = PRIBETRO.FBMath.GetValueFromPecentage (val, m_MinHeight, m_MaxHeight);
		}

		void SetDistanceAsPercentage(float val)
		{
			distance = PRIBETRO.FBMath.GetValueFromPecentage (val, m_MinDistance, m_MaxDistance);
		}

		void SetRotationSpeedAsPercentage(float val)
		{
			rotationSnapTime = PRIBETRO.FBMath.GetValueFromPecentage (val, m_MinRotationSnapTime, m_MaxRotationSnapTime);
		}

		void SetFollowSpeedAsPercentage(float val)
		{
			distanceSnapTime = PRIBETRO.FBMath.GetValueFromPecentage (val, m_MinDistanceSnapTime, m_MaxDistanceSnapTime);
		}

		public override void SavePreferences()
		{
			PlayerPrefs.SetFloat ("thirdperson_height", height);
			PlayerPrefs.SetFloat ("thirdperson_distance", distance);
			PlayerPrefs.SetFloat ("thirdperson_rotationspeed", rotationSnapTime);
			PlayerPrefs.SetFloat ("thirdperson_followspeed", distanceSnapTime);
		}

		public override void LoadPreferences()
		{
			height = PlayerPrefs.GetFloat ("thirdperson_height", 1f);
			distance = PlayerPrefs.GetFloat ("thirdperson_distance", 3f);
			// Defaults to 95% of the maximum, which the inversion in LateUpdate turns into a 0.15
			// second smooth time.
			rotationSnapTime = PlayerPrefs.GetFloat ("thirdperson_rotationspeed", m_MaxRotationSnapTime * 0.95f);
			distanceSnapTime = PlayerPrefs.GetFloat ("thirdperson_followspeed", m_MaxDistanceSnapTime * 0.95f);

			// The values are read first and then sent to the settings dialog as percentage
			// strings, so its controls match the loaded camera.
			UIManager uiManager = UIManager.instance;
			if (uiManager)
			{
				CameraSettingsDialog cameraSettingsDialog = uiManager.cameraSettings;
				if (cameraSettingsDialog)
				{
					UnityDialog dialog = cameraSettingsDialog.GetComponent<UnityDialog>();
					if (dialog)
					{
						dialog.HandleSettingsChanged ("thirdperson_height", PRIBETRO.FBMath.GetValueAsPercentageString (height, m_MinHeight, m_MaxHeight));
						dialog.HandleSettingsChanged ("thirdperson_distance", PRIBETRO.FBMath.GetValueAsPercentageString (distance, m_MinDistance, m_MaxDistance));
						dialog.HandleSettingsChanged ("thirdperson_rotationspeed", PRIBETRO.FBMath.GetValueAsPercentageString (rotationSnapTime, m_MinRotationSnapTime, m_MaxRotationSnapTime));
						dialog.HandleSettingsChanged ("thirdperson_followspeed", PRIBETRO.FBMath.GetValueAsPercentageString (distanceSnapTime, m_MinDistanceSnapTime, m_MaxDistanceSnapTime));
					}
				}
			}
		}

		public override void HandleSetting(string name, string value)
		{
			// Values are parsed with float.Parse, which throws on text that is not a number.
			// SavePreferences runs after every call, even when the name matches none of these
			// keys.
			base.HandleSetting (name, value);
			if (name == "thirdperson_height") 
			{
				SetHeightAsPercentage (float.Parse (value));
			}
			if (name == "thirdperson_distance") 
			{
				SetDistanceAsPercentage (float.Parse (value));
			}
			if (name == "thirdperson_rotationspeed") 
			{
				SetRotationSpeedAsPercentage (float.Parse (value));
			}
			if (name == "thirdperson_followspeed") 
			{
				SetFollowSpeedAsPercentage (float.Parse (value));
			}
			SavePreferences ();
		}

		public override void Reset()
		{
			try 
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				if (applicationManager) 
				{
					// Turns the camera toward the model's start position; an exception here is
					// logged and skips ResetXR.
					base.gameObject.transform.LookAt (applicationManager.modelStartPosition);
				}
				ResetXR ();
			} 
			catch (Exception e) 
			{
				Debug.LogException (e);
			}
		}
	}
}
