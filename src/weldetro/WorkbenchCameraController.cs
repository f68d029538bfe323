/*
 * Orbits the camera around a point on the model, with m_Spherical holding the radius (x), the yaw
 * (y) and the pitch (z) in degrees. Reset calls SetupCameraPosition, which sizes the radius from
 * the model's bounds and places the camera at once. Each LateUpdate then applies mouse drag,
 * scroll zoom and the keyboard spin that OnGUI accumulates. It works out the ideal orbit position
 * and blends the camera, its up vector and its look point toward it. A double-click in OnGUI picks
 * a new look point on a plane through the model and stores it as an offset from the avatar, which
 * LateUpdate turns back into a world point each frame so the point follows the model.
 */
namespace weldetro
{
	using UnityEngine;
	using System;

	public class WorkbenchCameraController : CameraController 
	{
		public float m_TargetPositionOffset = 0f;

		public Vector3 m_CurrentTargetPosition = Vector3.zero;
		public Vector3 m_TargetPosition = Vector3.zero;
		public Vector3 m_RelativeTarget = Vector3.zero;
		public Vector3 m_SphericalAnimation = Vector3.zero;
		public Vector3 m_Spherical = Vector3.zero;
		/// <summary>
		/// Radius 1, yaw 0, pitch 0; SetupCameraPosition starts from this and replaces the radius
		/// when an avatar is present.
		/// </summary>
		public Vector3 m_DefaultSpherical = Vector3.right;
		public Vector3 m_Yaw = Vector3.zero;
		public Vector3 m_Pitch = Vector3.zero;
		public Vector3 m_Up = Vector3.zero;
		public float m_DoubleClickTime = 0.3f;
		public float m_LastClickTime = 0f;
		public float m_Speed = 30f;
		public float m_ZoomSpeed = 10f;
		public float m_MinZoom = 0.3f;
		public float m_MaxZoom = 3f;
		public float xSpeed = 175f;
		public float ySpeed = 75f;
		public float m_FOV = 55f;


		////////////////////////////////////////////////////////////////////////////////

		public Vector3 targetPosition
		{
			get 
			{
				return m_TargetPosition;
			}
			set 
			{
				m_TargetPosition = value;
			}
		}

		public Vector3 relativeTarget
		{
			get 
			{
				return m_RelativeTarget;
			}
			set 
			{
				m_RelativeTarget = value;
			}
		}

		public Vector3 spherical
		{
			get 
			{
				return m_Spherical;
			}
			set 
			{
				m_Spherical = value;
			}
		}

		public float lastClickTime
		{
			get 
			{
				return m_LastClickTime;
			}
			set 
			{
				m_LastClickTime = value;
			}
		}

		public override void Start()
		{
			try
			{
				base.Start ();
			}
			catch (Exception e)
			{
				Debug.LogException (e);
			}
		}

		private void SetupCameraPosition ()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			if (applicationManager) 
			{
				ModelController modelController = applicationManager.modelController;
				if(modelController)
				{	
					targetPosition = modelController.transform.position + modelController.transform.forward * m_TargetPositionOffset;
					m_Spherical = m_DefaultSpherical;

					Model modelAvatar = modelController.modelAvatar;
					
                    if (modelAvatar)
                    {
                        Bounds bounds = modelAvatar.GetWorldBoundsFromActiveChildren();
	                    targetPosition = modelController.transform.position + modelController.transform.forward * m_TargetPositionOffset;
	                    // The radius comes from the avatar's world bounds width, scaled by model
	                    // type: a plane 2 units wide gets 1.3 and a car 2 units wide gets 3.5.
	                    // LateUpdate later clamps it to m_MinZoom–m_MaxZoom, 0.3 to 3 by default.
	                    m_Spherical.x = bounds.size.x;
	                    switch (modelAvatar.modelType)
	                    {
	                    case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
	                        m_Spherical.x = bounds.size.x * 0.65f;
	                        break;
	                    case Model.ModelType.E_MODEL_TYPE_PLANE:
	                        m_Spherical.x = bounds.size.x * 0.65f;
	                        break;
	                    case Model.ModelType.E_MODEL_TYPE_CAR:
	                        m_Spherical.x = bounds.size.x * 1.75f;
	                        break;
	                    default:
	                        m_Spherical.x = bounds.size.x;
	                        break;
	                    }
                    }

					Vector3 pos;
					Vector3 up;
					// Computes the orbit offset and up vector from the new spherical values before
					// the camera is placed.
					UpdatePosition (out pos, out up);
					m_Up = up;

					Vector3 lookatPos = m_TargetPosition + pos;
					// The camera jumps straight to the orbit position and the current look point
					// is set to match, so the blending in LateUpdate starts with no gap.
					base.gameObject.transform.position = lookatPos;
					this.m_CurrentTargetPosition = m_TargetPosition;
                    // LookAt is skipped when the target or the up vector is not finite.
                    if (PRIBETRO.FBMath.IsFinite(m_TargetPosition) && PRIBETRO.FBMath.IsFinite(m_Up))
					    base.gameObject.transform.LookAt(m_TargetPosition, m_Up);

                    if (modelAvatar)
					{
						// Stored as a world-space offset from the avatar; LateUpdate passes it
						// through the avatar's TransformPoint each frame.
						relativeTarget = m_TargetPosition - modelAvatar.gameObject.transform.position;
					}
				}
			}

            CameraManager cameraManager = CameraManager.instance;
			if (cameraManager)
			{
				cameraManager.fieldOfView = m_FOV;
				cameraManager.MakeViewDirty(0.1f);
			}
		}

		public override void Reset()
		{
			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				// Setup and resetTime are skipped while a model or scene is loading; ResetXR still
				// runs.
				if(!applicationManager.isModelLoading && !applicationManager.isSceneLoading)
				{
					resetTime = Time.time;
					SetupCameraPosition();
				}
				ResetXR();
			}
			catch (Exception e)
			{
				Debug.LogException (e);
			}
		}

	    public override void LateUpdate()
	    {
			base.LateUpdate();

			try
			{
				ApplicationManager applicationManager = ApplicationManager.instance;
				UIManager uiManager = UIManager.instance;
				if (!applicationManager) return;
				if (!uiManager) return;

				if (m_TargetCamera)
				{
					// Keeps the target camera at this object's origin with no local rotation, so
					// only this transform moves the view.
					m_TargetCamera.transform.localPosition = Vector3.zero;
					m_TargetCamera.transform.localRotation = Quaternion.identity;
				}

				CameraManager cameraManager = CameraManager.instance;
				if (cameraManager)
				{
					cameraManager.fieldOfView = m_FOV;
                    // The view is marked dirty every frame during the first 10 seconds of a level
                    // and the first 3 seconds after a reset.
                    if (Time.timeSinceLevelLoad < 10f) cameraManager.viewIsDirty = true;
                    if (this.timeSinceReset < 3) cameraManager.viewIsDirty = true;
				}

				float deltaTime = Time.smoothDeltaTime;
				if (deltaTime > 0.06666667f) deltaTime = 0.06666667f; // 15 fps
				if (Time.timeSinceLevelLoad < 1.0f) deltaTime = 1f / Application.targetFrameRate;

				// OnGUI adds or subtracts 30 for each Ctrl+Shift+arrow release, so one press spins
				// the yaw at 30 degrees per second until the opposite press cancels it.
				if (!m_SphericalAnimation.y.Equals (0f)) 
				{
					m_Spherical.y += m_SphericalAnimation.y * deltaTime;
				}

                // If the camera gets more than 10 units from the world origin, it and the look
                // point snap back to the origin and the blend below restarts from there.
                if (this.gameObject.transform.position.magnitude > 10f)
                {
                    m_CurrentTargetPosition = Vector3.zero;
                    this.gameObject.transform.position = Vector3.zero;
                }

				// Mouse input is ignored for the first second after a reset, while a fullscreen
				// dialog is shown, and while the pointer is over the UI.
				if (this.timeSinceReset > 1f &&! uiManager.isFullscreenDialogDisplayed && !uiManager.isMouseOver)
				{
					if (Input.GetMouseButton (0)) 
					{
                        // Interacting with the model
					    Vector2 mouseDelta = ApplicationManager.instance.mouseDelta;
						// Horizontal drag turns the yaw and vertical drag turns the pitch, scaled
						// by xSpeed and ySpeed per second of frame time.
						m_Spherical.y += mouseDelta.x * this.xSpeed * deltaTime;
                        m_Spherical.z += mouseDelta.y * this.ySpeed * deltaTime;
					}

					if (Input.mouseScrollDelta.y > 0) 
					{
						m_Spherical.x -= m_ZoomSpeed * deltaTime;
					} 
					else if (Input.mouseScrollDelta.y < 0) 
					{
						m_Spherical.x += m_ZoomSpeed * deltaTime;
					}
				}
				// The clamp runs every frame, so a radius from setup or input outside the default
				// 0.3–3 range is pulled back here.
				m_Spherical.x = Mathf.Clamp (m_Spherical.x, m_MinZoom, m_MaxZoom);

				Vector3 pos;
				Vector3 up;

				UpdatePosition(out pos, out up);
				// m_Up is only replaced outright when it holds NaN; otherwise it is blended toward
				// the new up vector below.
				if(float.IsNaN(m_Up.x) || float.IsNaN(m_Up.y) || float.IsNaN(m_Up.z))
				{
					m_Up = up;
				}

				Vector3 targetPosition = m_TargetPosition;

				ModelController modelController = applicationManager.modelController;
				if (modelController)
				{
					Model model = modelController.modelAvatar;
					if (model)
					{
						// With a model, the look point is rebuilt from the stored offset so it
						// moves with the model; without one, m_TargetPosition is used.
						targetPosition = model.gameObject.transform.TransformPoint (relativeTarget);
					}
				}

				Vector3 idealPosition = targetPosition + pos;

				// Moves m_Speed * deltaTime of the remaining gap each frame, at most all of it:
				// 30 * 0.0167 ≈ 0.5 at 60 fps.
				float blend = Mathf.Clamp01(m_Speed * deltaTime);
				// Position, up and look point each move the same fraction of their gap, so they
				// converge together.
				this.gameObject.transform.position = this.gameObject.transform.position + (idealPosition - this.gameObject.transform.position) * blend;
				cameraManager.SetPosition(this.gameObject.transform.position);
				m_Up = m_Up + (up - m_Up) * blend;
				m_CurrentTargetPosition = m_CurrentTargetPosition + (targetPosition - m_CurrentTargetPosition) * blend;
				gameObject.transform.LookAt (m_CurrentTargetPosition, m_Up);
			}
			catch (Exception e)
		    {
				UnityEngine.Debug.LogException (e);
		    }
	    }

		/// <summary>
		/// Rotates a point at distance x along +z by the pitch and then the yaw. Radius 2 with yaw
		/// 0 and pitch 0 gives pos (0, 0, 2) and up (0, 1, 0), and yaw 90 gives pos (2, 0, 0). Both
		/// results are offsets from the look point.
		/// </summary>
		private void UpdatePosition(out Vector3 pos, out Vector3 up)
		{
			Quaternion rotation = Quaternion.Euler (m_Spherical.z, m_Spherical.y, 0);
			Vector3 spherical = new Vector3 (0, 0, m_Spherical.x);
			up = rotation * Vector3.up;
			pos = rotation * spherical;
		}

        public override void SceneWasLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            base.SceneWasLoaded(scene, loadSceneMode);
        }

        private void OnGUI()
		{
			try
			{
				Event e = Event.current;
				switch (e.type)
				{
				case EventType.KeyDown:
					break;
				case EventType.KeyUp:
					if (e.shift && e.control && e.keyCode == KeyCode.LeftArrow)
					{
						m_SphericalAnimation.y -= 30f;
					}
					if(e.shift && e.control && e.keyCode == KeyCode.RightArrow)
					{
						m_SphericalAnimation.y += 30f;
					}
					break;
				case EventType.MouseUp:
					UIManager uiManager = UIManager.instance;
					if (this.timeSinceReset > 1f && !uiManager.isFullscreenDialogDisplayed && !uiManager.isMouseOver) 
					{
						// A second release within m_DoubleClickTime of the previous one, 0.3
						// seconds by default, counts as a double-click.
						if (Time.time - lastClickTime < m_DoubleClickTime) 
						{
							ApplicationManager applicationManager = ApplicationManager.instance;
							ModelController modelController = applicationManager.modelController;
							Model modelAvatar = modelController.modelAvatar;
							Ray ray = targetCamera.ScreenPointToRay(Input.mousePosition);
							Vector3 normal = -ray.direction;
							// When the ray's x component is beyond ±0.1, the plane turns to face
							// along the x axis; otherwise it faces the camera. Either way it
							// passes through the model controller's position.
							if (normal.x > 0.1f)
							{
								normal = Vector3.right;
							}
							else if (normal.x < -0.1f)
							{
								normal = Vector3.left;
							}
							Plane plane = new Plane(normal, modelController.position);
							float distance = 0f;
							// Raycast returns false when the ray is parallel to the plane or the
							// plane lies behind the camera, and the old target is then kept.
							if (plane.Raycast(ray, out distance))
							{
								Vector3 hit = ray.origin + (ray.direction * distance);
								targetPosition = hit;
								// Saved as a world offset from the avatar so LateUpdate keeps the
								// new point with the model.
								Vector3 target = hit - modelAvatar.gameObject.transform.position;
								relativeTarget = target;
							}
						}
						// Updated on every accepted release, so a third quick click is also read
						// as a double-click.
						lastClickTime = Time.time;
					}
					break;
				case EventType.Layout:
					break;
				case EventType.Used:
					break;
				}
			}
			catch(Exception exception)
			{
				Debug.LogException(exception);
			}
		}
	}
}
