/*
 * This is a follow camera held at the application's camera start position, turning to watch the
 * model while easing a target point toward it and adjusting the field of view. Each LateUpdate
 * clamps the frame time and waits out loading, model reset and short settling windows. It then
 * lowers or raises the aim height by a smoothed ground-view level. It projects a point built from
 * the model's horizontal position through the current camera, and that projected height feeds a
 * target field of view which m_FOV eases toward and passes to the camera manager. LoadPreferences
 * fills zoom, tracking speed, ground height and zoom switches from stored settings. With XR
 * enabled, LateUpdate only calls LockTranslation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

namespace weldetro
{
	public class SmartViewCamera : CameraController
	{

		// --------------------------------------------------------
		// Public Properties
		// --------------------------------------------------------

		public float minFOVCoeff
		{
			get { return m_MinFOVCoeff; }
			set
			{
				m_MinFOVCoeff = value;
			}
		}

		public float maxFOVCoeff
		{
			get { return m_MaxFOVCoeff; }
			set
			{
				m_MaxFOVCoeff = value;
			}
		}

		/// <summary>
		/// The rate at which the target point chases the model. It is multiplied by deltaTime and
		/// clamped to 1 per frame.
		/// </summary>
		public float followSpeed
		{
			get { return m_FollowSpeed; }
			set
			{
				m_FollowSpeed = value;
			}
		}

		public bool enableZoom
		{
			get { return m_EnableZoom; }
			set
			{
				m_EnableZoom = value;
			}
		}

		public bool autoZoom
		{
			get { return m_AutoZoom; }
			set
			{
				m_AutoZoom = value;
			}
		}

		public bool invertMouseZoom
		{
			get { return m_InvertMouseZoom; }
			set
			{
				m_InvertMouseZoom = value;
			}
		}

		/// <summary>
		/// Clamped to 0..1 in LateUpdate. zoomLevel is 1 minus this value, so a higher coefficient
		/// gives a narrower minimum target FOV.
		/// </summary>
		public float zoomCoeff
		{
			get { return m_ZoomCoeff; }
			set
			{
				m_ZoomCoeff = value;
			}
		}

		// --------------------------------------------------------
		// Private/Protected Properties
		// --------------------------------------------------------

		public float m_ZoomLevel = 0;
		/// <summary>
		/// Loaded as a percentage divided by 100. When positive, it enables the depth blend that
		/// levels the aim toward camera height.
		/// </summary>
		public float m_GroundHeight = 0;
		public float m_TargetDistance = 0;
		/// <summary>
		/// Bounds used when converting a tracking-speed percentage into followSpeed.
		/// </summary>
		public float m_MaxFollowSpeed = 60;
		public float m_MinFollowSpeed = 1;
		public float m_FollowSpeed = 1;
		public bool m_InvertMouseZoom = false;

        [SerializeField]
        private float m_MinFOVCoeff = 1;
        [SerializeField]
        private float m_MaxFOVCoeff = 1;
        
		/// <summary>
		/// A smoothed vertical aim factor from 0 to 1. At 1 the camera aims at the target's true
		/// height, and at 0 it aims level at its own height.
		/// </summary>
		public float m_Level = 0;
		public float m_FOVRate = 0;
		public float m_MinFOV = 10;
		public float m_MaxFOV = 90;
		public float m_BaseFOV = 10;
		public float m_FOV = 55;
		/// <summary>
		/// The smoothed vertical normalized-device coordinate of the projected point, scaled by
		/// m_Level. Larger magnitudes widen the target FOV.
		/// </summary>
		public float m_ProjectionFOV = 55;
		public float m_TargetFOV = 55;
		public float m_DefaultFOV = 55;
		public float m_ZoomCoeff = 1;
		/// <summary>
		/// The distance range used by auto zoom.
		/// </summary>
		public float m_MaxZoomDistance = 75;
		public float m_MinZoomDistance = 5;
		public float m_ZoomSpeed = 10;

		public Vector3 m_TargetPosition = Vector3.zero;
		public bool m_EnableZoom = true;
		public bool m_AutoZoom = true;
		/// <summary>
		/// Scratch results of the projection, kept as fields.
		/// </summary>
		public Vector4 p = Vector4.zero;
		public Vector3 result = Vector3.zero;
		public float m_MaxFOVRate = 1;

		// --------------------------------------------------------
		// Events
		// --------------------------------------------------------

		public override void Start()
		{
			try
			{
				base.Start();

			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		public override void Reset()
		{
			try
			{
				// Reset puts the FOV back to 55, moves the camera to the start position and aims
				// it at the model start position before resetting XR.
				resetTime = Time.time;

                                ApplicationManager applicationManager = ApplicationManager.instance;
                                if (applicationManager)
                                {
                                    m_FOV = 55;
                                    m_TargetFOV = 55;
                                    transform.position = ApplicationManager.instance.cameraStartPosition;
                                    gameObject.transform.LookAt(applicationManager.modelStartPosition);
                                }

				ResetXR();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		public override void LateUpdate()
		{
			ApplicationManager applicationManager = ApplicationManager.instance;
			ModelController modelController = applicationManager.modelController;

			// Frame time is capped at 1/15 s. A fixed 1/targetFrameRate is used instead in four
			// cases: for the first 5 s after load, within 5 s of a model reset in normal or crash
			// state, in any other flight state, or with no model controller.
			float deltaTime = Time.smoothDeltaTime;
			if (deltaTime > 1.0f / 15.0f)
			{
				deltaTime = 1.0f / 15.0f;
			}
			if (Time.timeSinceLevelLoad < 5)
			{
				deltaTime = 1.0f / Application.targetFrameRate;
			}
			

			if ( modelController ) {
				if (modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL ||
					modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH)
				{
					if ( modelController.timeSinceReset < 5 ) {
						deltaTime = 1.0f / Application.targetFrameRate;
					}
				}
				else
				{
					// keep observers and first person view clean
					deltaTime = 1.0f / Application.targetFrameRate;
				}
			}
			else
			{
				deltaTime = 1.0f / Application.targetFrameRate;
			}
				
				base.LateUpdate();

				if ( !UnityEngine.XR.XRSettings.enabled )
				{
					CameraManager cameraManager = CameraManager.instance;
					Vector3 targetModelPos = Vector3.zero;

					// Nothing moves while a model or scene is loading, or before the model is
					// ready.
					if ( applicationManager.isModelLoading ) {
						return;
					}

					if ( applicationManager.isSceneLoading ) {
						return;
					}

					if ( !applicationManager.isModelReady ) {
						return;
					}

					// The position is pinned to the start position every frame, so only rotation
					// and FOV change in this method.
					transform.position = applicationManager.cameraStartPosition;

					if ( modelController ) {
						if ( !modelController.IsResetting() ) {
							targetModelPos = modelController.transform.position;
							Vector3 p = modelController.transform.position;
							// This is an exponential follow. At a followSpeed of 30 and deltaTime
							// of 1/60, the target covers half the remaining gap each frame, and
							// the clamp prevents overshoot once the product exceeds 1.
							m_TargetPosition += ( p - m_TargetPosition ) * Mathf.Clamp01(m_FollowSpeed * deltaTime);
						}
						
						// While the model is resetting, the target point is neither updated nor
						// used.
						if ( modelController.IsResetting() ) {
							return;
						}
					}

					if (Time.timeSinceLevelLoad < 0.3f)
					{
						return;
					}

					// For 0.3 s after a reset, the FOV is forced to 55 and the projection reading
					// is cleared, so smoothing restarts from a known state.
					if ( timeSinceReset < 0.3f ) {
						m_ProjectionFOV = 0;
						m_FOV = 55;
						m_TargetFOV = 55;
						return;
					}

					// A NaN FOV is reset to 0 and extreme values are bounded, so one bad frame
					// cannot persist in m_FOV.
					if (float.IsNaN(m_FOV))
					{
						m_FOV = 0;
					}

					m_FOV = Mathf.Clamp(m_FOV, -10000, 10000);

					// Scroll input adjusts zoomCoeff, inverted when the preference is set. For
					// example, a scroll of 1 at speed 10 and 1/60 s adds about 0.17 before
					// clamping to [0,1].
					Vector2 mouseScroll = Input.mouseScrollDelta;
					if (m_InvertMouseZoom)
					{
						m_ZoomCoeff -= mouseScroll.y * m_ZoomSpeed * deltaTime;
					}
					else
					{
						m_ZoomCoeff += mouseScroll.y * m_ZoomSpeed * deltaTime;
					}
					zoomCoeff = Mathf.Clamp(zoomCoeff, 0, 1);
					float zoomLevel = (1 - zoomCoeff);
					

					// determine what percentage of the fov view is placed above the horizon line
					Vector3 posXZ = m_TargetPosition - gameObject.transform.position;
					// Height is removed, so dist measures horizontal range from the camera to the
					// target point.
					posXZ.y = 0;
					float dist = posXZ.magnitude;
					float depth = 1f;
					float depthCoeff = 0f;
					// how far will the camera begin to return back to normal behavior as the distance to the target
					// shortens
					const float depthSpan = 0.025f;

					if (m_GroundHeight > 0)
					{
							float d = (modelController.transform.position.y - transform.position.y);
							depth = (d) / (m_GroundHeight * 30);

							// calculate attenuation for closer proximity to target
							depthCoeff = (40 - dist) * depthSpan; // reverse the distance so that the lower the distance shows a higher depth coeff
							depthCoeff = Mathf.Clamp01(depthCoeff);

							depth = Mathf.Clamp01(depth);
					}
					else
					{
						depth = 1;
					}

					// depthCoeff 0 (dist 40 or more) leaves depth at 1. depthCoeff 1 passes the
					// raw height ratio through.
					depth = 1f - (depthCoeff * (1f - depth));
					depth = Mathf.Clamp01(depth);

					// given a distance D, perform a lerp using depth coefficient L, so that if L is small 
					// we return closer to an unaffected picture, then add that effect to the regular level
					if (dist < 5f)
					{
						// Within 5 units horizontally, the full-height aim is restored regardless
						// of ground height.
						depth = 1;
					}

					// m_Level eases toward depth by deltaTime of the gap, which is about 1/60 per
					// frame at 60 fps.
					m_Level -= ( m_Level - depth ) * deltaTime;

					Vector3 cameraPos = gameObject.transform.position;
					Vector3 target = m_TargetPosition;

					// At level 1 the aim keeps target.y. At level 0.5 it aims halfway between
					// camera height and target height.
					target.y = cameraPos.y + ((target.y - cameraPos.y) * m_Level);



					// The model's x and z times 100, at height 0, go through the current camera's
					// view and projection matrices. Without a camera manager, the point is used
					// untransformed, so its y is 0.
					p = new Vector4(targetModelPos.x * 100, 0, targetModelPos.z * 100, 1);

					if ( cameraManager )
					{
						Camera cam = cameraManager.currentCamera;

						p = cam.worldToCameraMatrix * p;
						p = cam.projectionMatrix * p;
					}

					
					result = new Vector3(p.x, p.y, p.z);

					// The perspective divide gives the normalized y, which is scaled by m_Level
					// and eased in at 10 times deltaTime (capped at 1). When w is 0 the previous
					// reading is kept.
					if (p.w != 0)
					{
						result /= p.w;

						result.y *= m_Level;

						m_ProjectionFOV -= (m_ProjectionFOV - result.y) * Mathf.Clamp(deltaTime * 10, 0, 1);
						m_ProjectionFOV = Mathf.Clamp(m_ProjectionFOV, -10000, 10000);
					}

					float effectiveMinFOV = m_MinFOV;
					float effectiveMaxFOV = m_MaxFOV;

					if (enableZoom)
					{
							if ( !autoZoom )
							{
									if ( m_ProjectionFOV > -0.2f )
									{
											// projFOVCoeff is the FBMath result for the -0.2..0.5
											// range divided by 100 and clamped to 0..1. It blends
											// from the projection-based FOV toward minTargetFOV.
											float projFOVCoeff = PRIBETRO.FBMath.GetValueAsPercentage(m_ProjectionFOV, -0.2f, 0.5f) / 100.0f;
											projFOVCoeff = Mathf.Clamp(projFOVCoeff, 0, 1);
											target.y += ((targetModelPos.y - target.y) * projFOVCoeff);

											m_TargetFOV -= (m_BaseFOV * zoomLevel) * projFOVCoeff;

											// The projection-based FOV is 0.45 + 0.35*|proj|,
											// treated as radians. For example, proj 0.5 gives
											// 0.625 rad, about 35.8 degrees, capped at the maximum
											// FOV.
											float targetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
											targetFOV *= Mathf.Rad2Deg;

											targetFOV = ( targetFOV > effectiveMaxFOV ) ? effectiveMaxFOV : targetFOV;

											// This runs from m_MinFOV at zoomLevel 0 to m_MaxFOV
											// at zoomLevel 1. For example, zoomLevel 0.5 with the
											// defaults 10 and 90 gives 50.
											float minTargetFOV = effectiveMinFOV + ( effectiveMaxFOV - effectiveMinFOV ) * zoomLevel;
											m_TargetFOV = targetFOV + ( minTargetFOV - targetFOV ) * projFOVCoeff;	
									}
									else
									{


										// At or below -0.2, only the projection-based FOV is used,
										// with no zoom blend.
										m_TargetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
										m_TargetFOV *= Mathf.Rad2Deg;

										m_TargetFOV = ( m_TargetFOV > effectiveMaxFOV ) ? effectiveMaxFOV : m_TargetFOV;
									}
									
							}
							else
							{
								// FOV is base on target distance
								m_TargetDistance = (m_TargetPosition - gameObject.transform.position ).magnitude;
								// Distances beyond the maximum count as the maximum. The distance
								// is then lengthened by (max - min)*(1 - zoomLevel), which is 70
								// units at zoomLevel 0 with the defaults, before becoming
								// m_ZoomLevel.
								if ( m_MaxZoomDistance - m_TargetDistance <= 0 )
								{
									m_TargetDistance = m_MaxZoomDistance;
								}
								m_TargetDistance -= (m_MaxZoomDistance - m_MinZoomDistance) * ( zoomLevel - 1 );
								m_ZoomLevel = PRIBETRO.FBMath.GetValueAsPercentage( m_TargetDistance, m_MinZoomDistance, m_MaxZoomDistance );
								m_ZoomLevel /= 100.0f;
								m_ZoomLevel = 1 - Mathf.Clamp( m_ZoomLevel, 0, 1 );

								if ( m_ProjectionFOV > -0.2f )
								{
										float projFOVCoeff = PRIBETRO.FBMath.GetValueAsPercentage(m_ProjectionFOV, -0.2f, 0.5f) / 100.0f;
										projFOVCoeff = Mathf.Clamp(projFOVCoeff, 0, 1);
										// The auto-zoom level further scales the blend toward
										// minTargetFOV.
										projFOVCoeff *= m_ZoomLevel;
										target.y += ((targetModelPos.y - target.y) * projFOVCoeff);

										m_TargetFOV -= (m_BaseFOV * zoomLevel) * projFOVCoeff;

									float targetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
									targetFOV *= Mathf.Rad2Deg;

										targetFOV = ( targetFOV > effectiveMaxFOV ) ? effectiveMaxFOV : targetFOV;

										float minTargetFOV = effectiveMinFOV + ( effectiveMaxFOV - effectiveMinFOV ) * zoomLevel;
										m_TargetFOV = targetFOV + ( minTargetFOV - targetFOV ) * projFOVCoeff;	
								}
								else
								{

				                    m_TargetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
				                    m_TargetFOV *= Mathf.Rad2Deg;

				                    m_TargetFOV = ( m_TargetFOV > effectiveMaxFOV ) ? effectiveMaxFOV : m_TargetFOV;
				                }
							}
					}
					
					else
					{
						// With zoom disabled, the target FOV comes only from the projection.
						m_TargetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
						m_TargetFOV *= Mathf.Rad2Deg;

						m_TargetFOV = ( m_TargetFOV > effectiveMaxFOV ) ? effectiveMaxFOV : m_TargetFOV;
					}

					// A final clamp keeps any branch inside the [m_MinFOV, m_MaxFOV] range.
					m_TargetFOV = Mathf.Clamp( m_TargetFOV, effectiveMinFOV, effectiveMaxFOV );

					// The height-adjusted aim point becomes the next frame's follow start, so the
					// adjustment carries forward.
					m_TargetPosition = target;
					// m_FOV eases toward the target by deltaTime of the gap. For example, moving
					// from 55 toward 35 at 1/60 s changes it by about 0.33.
					m_FOV += (m_TargetFOV - m_FOV) * (deltaTime);

					// For the first second after a reset, the camera aims straight at the model
					// rather than at the blended point.
					if (timeSinceReset < 1.0f)
					{
						m_TargetPosition = targetModelPos;
						if ( PRIBETRO.FBMath.IsFinite( m_TargetPosition ) )
						{
							gameObject.transform.LookAt( m_TargetPosition );
						}
					}
					
					if ( cameraManager ) {
						cameraManager.fieldOfView = m_FOV;
					}
					
					// LookAt runs only with finite components, so a NaN aim cannot corrupt the
					// rotation.
					if ( PRIBETRO.FBMath.IsFinite( target ) )
					{
						gameObject.transform.LookAt( target );
					}

				}
				else
				{
					// With XR on, none of the follow or FOV logic runs.
					LockTranslation();
				}

			
		}

		public void SetFollowSpeedAsPercentage( float val )
		{
			// Converts val through FBMath across the m_MinFollowSpeed..m_MaxFollowSpeed range.
			followSpeed = PRIBETRO.FBMath.GetValueFromPecentage(val, m_MinFollowSpeed, m_MaxFollowSpeed );
		}

		public void SetMaxZoomOutAsPercentage( float val )
		{
			// zoomCoeff becomes 1 minus the converted value, so a larger val gives a smaller
			// coefficient.
			zoomCoeff = 1.0f - PRIBETRO.FBMath.GetValueFromPecentage(val, 0, 1 );
		}

		// --------------------------------------------------------
		// Inherited Methods
		// --------------------------------------------------------

		public override void SavePreferences()
		{
		}

		public override void LoadPreferences()
		{

			DatabaseManager databaseManager = DatabaseManager.instance;

			// Settings stored as percentages are divided by 100, and missing zoom or tracking
			// values default to 50 (0.5).
			m_ZoomCoeff = databaseManager.GetSettingAsFloat("smartview_zoom", 50) / 100.0f;
			m_GroundHeight = databaseManager.GetSettingAsFloat("smartview_groundviewheight", 0) / 100.0f;

			float coeff = databaseManager.GetSettingAsFloat("smartview_trackingspeed", 50) / 100.0f;
			// For example, tracking 50 gives 1 + 59*0.5 = 30.5.
			float followSpeed = m_MinFollowSpeed + ((m_MaxFollowSpeed - m_MinFollowSpeed) * coeff );
			this.followSpeed = followSpeed;

			// The smartview_maximumzoom setting feeds m_MinFOVCoeff, and smartview_minimumzoom
			// feeds maxFOVCoeff.
			m_MinFOVCoeff = databaseManager.GetSettingAsFloat("smartview_maximumzoom", 50) / 100.0f;
			this.maxFOVCoeff = databaseManager.GetSettingAsFloat("smartview_minimumzoom", 50) / 100.0f;
			this.enableZoom = databaseManager.GetSettingAsBool("smartview_enablezoom", true);
			this.autoZoom = databaseManager.GetSettingAsBool("smartview_autozoom", true);
			this.m_InvertMouseZoom = databaseManager.GetSettingAsBool("smartview_invertzoom", false);

		}

		public override void HandleSetting(string name, string value)
		{
		}
	}
}
