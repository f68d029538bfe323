/*
 * Implements a CameraController that holds the camera at the start position and turns it to follow
 * the model, deriving the field of view from where the model's ground point lands on screen. Each
 * LateUpdate chooses a time step, smooths a target position toward the model, and blends a level
 * factor from the model's horizontal distance. It then projects the model's ground point through
 * the current camera and turns the projected height into a target FOV, which is mixed with
 * mouse-wheel zoom according to enableZoom and autoZoom. The FOV moves toward that target at a
 * capped rate and is written to CameraManager, after which the camera looks at a point whose
 * height is blended between its own and the target's. With XR enabled it only locks translation.
 */
using System;
using UnityEngine;
using UnityEngine.XR;
using PRIBETRO;

namespace weldetro
{   
    public class GroundInView : CameraController
    {
        /// <summary>
        /// m_ZoomLevel is used only in auto zoom. It is 1 minus the clamped distance fraction, and
        /// it scales how strongly manual zoom takes over.
        /// </summary>
        public float m_ZoomLevel = 0.0f;
        public float m_TargetDistance = 0.0f;
        public bool m_InvertMouseZoom = false;
        public float m_MaxFollowSpeed = 60.0f;
        public float m_MinFollowSpeed = 1.0f;
        public float m_FollowSpeed = 1.0f;
        public float m_MinFOV = 10.0f;
        public float m_MaxFOV = 90.0f;
        public float m_BaseFOV = 10.0f;
        public float m_FOV = 55.0f;
        /// <summary>
        /// Despite the name, this holds the smoothed, level-scaled normalized screen height of the
        /// model's ground point, not an angle.
        /// </summary>
        public float m_ProjectionFOV = 55.0f;
        public float m_TargetFOV = 55.0f;
        public float m_DefaultFOV = 55.0f;
        public float m_Level = 0.0f;
        /// <summary>
        /// This is the change applied to m_FOV in one frame, limited to plus or minus m_MaxFOVRate.
        /// </summary>
        public float m_FOVRate = 0.0f;
        /// <summary>
        /// The mouse wheel and preferences change this value, and LateUpdate clamps it to 0..1. A
        /// value of 1 means fully zoomed in, because manual FOV uses 1 minus this.
        /// </summary>
        public float m_ZoomCoeff = 1.0f;
        public float m_MaxZoomDistance = 75.0f;
        public float m_MinZoomDistance = 5.0f;
        public float m_ZoomSpeed = 10.0f;
        public Vector3 m_TargetPosition = Vector3.zero;
        public bool m_EnableZoom = true;
        public bool m_AutoZoom = true;
        /// <summary>
        /// These are scratch results of the projection, rewritten each frame.
        /// </summary>
        public Vector4 p = Vector4.zero;
        public Vector3 result = Vector3.zero;

        public float m_MaxFOVRate = 1.0f;

        public float followSpeed
        {
            get { return m_FollowSpeed; }
            set { m_FollowSpeed = value; }
        }

        public bool enableZoom
        {
            get { return m_EnableZoom; }
            set { m_EnableZoom = value; }
        }

        public bool autoZoom
        {
            get { return m_AutoZoom; }
            set { m_AutoZoom = value; }
        }

        public bool invertMouseZoom
        {
            get { return m_InvertMouseZoom; }
            set { m_InvertMouseZoom = value; }
        }

        public float zoomCoeff
        {
            get { return m_ZoomCoeff; }
            set { m_ZoomCoeff = value; }
        }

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
                resetTime = Time.time;
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager)
                {
                    // The FOV is reset to 55 and the camera is placed looking at the model start
                    // only when an ApplicationManager exists; ResetXR runs either way.
                    m_FOV = 55.0f;
                    m_TargetFOV = 55.0f;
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
            float smoothDeltaTime = Time.smoothDeltaTime;
            // The step is capped at about 0.0667 s (15 fps), so a 0.1 s hitch is treated as 0.0667
            // and the smoothing cannot jump.
            if (smoothDeltaTime > 0.06666667f) {
                smoothDeltaTime = 0.06666667f;
            }
            // In the first 5 s of a level, within 5 s of a model reset, in any flight state other
            // than normal or crash, or with no model, the nominal step 1/targetFrameRate is used
            // instead; at 60 fps that is about 0.0167.
            if (Time.timeSinceLevelLoad < 5.0f) {
                smoothDeltaTime = 1.0f/Application.targetFrameRate;
            }
            if (modelController) {
                if(modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL
                    || modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH)
                {
                    if(modelController.timeSinceReset<5.0f) {
                        smoothDeltaTime = 1.0f/Application.targetFrameRate;
                    }
                }else
                {
                    smoothDeltaTime = 1.0f/Application.targetFrameRate;
                }
            }else{
                smoothDeltaTime = 1.0f/Application.targetFrameRate;
            }
            base.LateUpdate();

            if (!XRSettings.enabled)
            {

                CameraManager cameraManager = CameraManager.instance;

                Vector3 vec = Vector3.zero;
                // Nothing moves while loading or until the model is ready, so the camera keeps its
                // last pose.
                if (applicationManager.isModelLoading || applicationManager.isSceneLoading)
                {
                    return;
                }
                if (!applicationManager.isModelReady)
                {
                    return;
                }
                transform.position = ApplicationManager.instance.cameraStartPosition;// Ensures the camera is always at the right start postion until valid calculations can be done
                if (modelController)
                {
                    Vector3 vec2;

                    // vec stays zero when there is no model; while the model is resetting, the
                    // method returns just below.
                    if (!modelController.IsResetting())
                    {
                        vec = modelController.transform.position;
                        vec2 = modelController.transform.position;

                        // An exponential follow: with speed 10 and a step of 0.02 the target
                        // closes 20% of the gap each frame; speed × step is capped at 1 so it
                        // cannot overshoot.
                        m_TargetPosition += (vec2 - m_TargetPosition) * Mathf.Clamp(m_FollowSpeed * smoothDeltaTime, 0.0f, 1.0f);
                    }

                    if (modelController.IsResetting())
                    {
                        return;
                    }
                }
                // During the first 0.3 s after a level load, the FOV and look direction are left
                // untouched.
                if (Time.timeSinceLevelLoad < 0.3f)
                {
                    return;
                }

                // For 0.3 s after a reset, the projection state is cleared and the FOV is pinned
                // at 55, so the blend starts from a known value.
                if (timeSinceReset < 0.3f)
                {
                    m_ProjectionFOV = 0.0f;
                    m_FOV = 55.0f;
                    m_TargetFOV = 55.0f;
                    return;
                }

                // A NaN FOV is replaced and the value is bounded to ±10000 so that the rate step
                // below stays finite.
                if (float.IsNaN(m_FOV))
                {
                    m_FOV = 0.0f;
                }
                m_FOV = Mathf.Clamp(m_FOV, -10000.0f, 10000.0f);


                // Handle zoom state

                Vector2 mouseScrollDelta = Input.mouseScrollDelta;

                if (m_InvertMouseZoom)
                {
                    // One wheel notch (y = 1) at speed 10 with a step of 0.02 changes zoomCoeff by
                    // 0.2; inverted zoom subtracts instead.
                    m_ZoomCoeff -= mouseScrollDelta.y * m_ZoomSpeed * smoothDeltaTime;
                }
                else
                {
                    m_ZoomCoeff += mouseScrollDelta.y * m_ZoomSpeed * smoothDeltaTime; 
                }

                zoomCoeff = Mathf.Clamp(zoomCoeff, 0.0f, 1.0f);
                float reversedZoomCoeff = ((1.0f - zoomCoeff));
                Vector3 flatTargetPosition = m_TargetPosition;
                flatTargetPosition.y = 0.0f;
                float modelDistance = flatTargetPosition.magnitude;
                // At a horizontal distance of 0 the level is 0, at 20 it is 1 - 20*0.025 = 0.5,
                // and at 40 or more it is 1.
                float targetLevel = 1.0f - ((modelDistance >= 40.0f) ? 0.0f : ((40.0f - modelDistance) * 0.025f));
                m_Level -= (m_Level - targetLevel) * Mathf.Clamp(smoothDeltaTime * m_FollowSpeed, 0.0f, 1.0f);
                Vector3 currentLookAt = gameObject.transform.position;
                Vector3 targetLookAt = m_TargetPosition;
                // With m_Level 0 the camera looks straight at the target height; with 1 it looks
                // halfway between its own height and the target's.
                targetLookAt.y = currentLookAt.y + (targetLookAt.y - currentLookAt.y) * (1.0f - 0.5f * m_Level);
                // This is the model's ground point: x and z scaled by 100, height 0, and w = 1 so
                // the matrices treat it as a point.
                p = new Vector4(vec.x * 100.0f, 0.0f, vec.z * 100.0f, 1.0f);
                if (cameraManager)
                {
                    Camera camera = cameraManager.currentCamera;
                    p = camera.worldToCameraMatrix * p;
                    p = camera.projectionMatrix * p;
                }

                result = new Vector3(p.x, p.y, p.z);
                // The perspective divide gives normalized device coordinates and is skipped when w
                // is 0. The height is scaled by the level and then eased toward the new value at
                // 30 × step.
                if (p.w != 0.0f)
                {
                    result /= p.w;
                    result.y *= m_Level;
                    m_ProjectionFOV -= (m_ProjectionFOV - result.y) * Mathf.Clamp(smoothDeltaTime * 30.0f, 0.0f, 1.0f);
                    m_ProjectionFOV = Mathf.Clamp(m_ProjectionFOV, -10000.0f, 10000.0f);
                }
                if (enableZoom)
                {
                    if (!autoZoom)
                    {
                        // Between -0.2 and 0.5, percent blends from the projection FOV to the
                        // manual FOV and pulls the look height toward the model's height. For
                        // example, with zoomCoeff 0.5 and limits 10..90, the manual FOV is 50.
                        if (m_ProjectionFOV > -0.2f)
                        {
                            float percent = FBMath.GetValueAsPercentage(m_ProjectionFOV, -0.2f, 0.5f) / 100.0f;
                            percent = Mathf.Clamp(percent, 0.0f, 1.0f);
                            targetLookAt.y = targetLookAt.y + (vec.y - targetLookAt.y) * percent;
                            m_TargetFOV -= m_BaseFOV * reversedZoomCoeff * percent;
                            // The projection FOV is 0.45 + |height|*0.35 radians converted to
                            // degrees by 57.29578. A height of 0.5 gives 0.625 rad, about 35.8°,
                            // capped at m_MaxFOV.
                            float tempFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
                            tempFOV *= 57.29578f;
                            tempFOV = (tempFOV > m_MaxFOV) ? m_MaxFOV : tempFOV;

                            float manualFOV = m_MinFOV + (m_MaxFOV - m_MinFOV) * reversedZoomCoeff;
                            m_TargetFOV = tempFOV + (manualFOV - tempFOV) * percent;

                        }
                        else
                        {
                            // Below -0.2 only the projection FOV is used; a height of -1 gives 0.8
                            // rad, about 45.8°.
                            m_TargetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
                            m_TargetFOV *= 57.29578f;
                            m_TargetFOV = (m_TargetFOV > m_MaxFOV) ? m_MaxFOV : m_TargetFOV;
                        }
                    }
                    else
                    {
                        // The distance is capped at the maximum and then increased by (max - min)
                        // × zoomCoeff. With the defaults, a distance of 30 at zoomCoeff 0.5
                        // becomes 30 + 70*0.5 = 65.
                        m_TargetDistance = (m_TargetPosition - gameObject.transform.position).magnitude;
                        if ((m_MaxZoomDistance - m_TargetDistance) <= 0.0f)
                        {
                            m_TargetDistance = m_MaxZoomDistance;
                        }
                        m_TargetDistance -= ((m_MaxZoomDistance - m_MinZoomDistance) * (reversedZoomCoeff - 1.0f));
                        m_ZoomLevel = FBMath.GetValueAsPercentage(m_TargetDistance, m_MinZoomDistance, m_MaxZoomDistance);
                        m_ZoomLevel /= 100.0f;
                        m_ZoomLevel = 1.0f - Mathf.Clamp(m_ZoomLevel, 0.0f, 1.0f);

                        if (m_ProjectionFOV > -0.2f)
                        {
                            float percent = FBMath.GetValueAsPercentage(m_ProjectionFOV, -0.2f, 0.5f) / 100.0f;
                            // Unlike the manual branch, percent here is also scaled by
                            // m_ZoomLevel, so a low zoom level keeps the projection FOV.
                            percent = Mathf.Clamp(percent, 0.0f, 1.0f)*m_ZoomLevel;
                            targetLookAt.y = targetLookAt.y + (vec.y - targetLookAt.y) * percent;
                            m_TargetFOV -= m_BaseFOV * reversedZoomCoeff * percent;
                            float tempFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
                            tempFOV *= 57.29578f;
                            tempFOV = (tempFOV > m_MaxFOV) ? m_MaxFOV : tempFOV;

                            float manualFOV = m_MinFOV + (m_MaxFOV - m_MinFOV) * reversedZoomCoeff;
                            m_TargetFOV = tempFOV + (manualFOV - tempFOV) * percent;

                        }
                        else
                        {
                            m_TargetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
                            m_TargetFOV *= 57.29578f;
                            m_TargetFOV = (m_TargetFOV > m_MaxFOV) ? m_MaxFOV : m_TargetFOV;
                        }
                    }
                }
                else
                {
                    // With zoom disabled, the FOV comes from the projected height alone.
                    m_TargetFOV = 0.45f + Mathf.Abs(m_ProjectionFOV) * 0.35f;
                    m_TargetFOV *= 57.29578f;
                    m_TargetFOV = (m_TargetFOV>m_MaxFOV) ? m_MaxFOV : m_TargetFOV;
                }
                m_TargetFOV = Mathf.Clamp(m_TargetFOV, m_MinFOV, m_MaxFOV);

                // The FOV closes 30 × step of the gap each frame, then the change is capped; a 20°
                // gap at 1/60 s gives 10°, cut to 1° by the default m_MaxFOVRate.
                m_FOVRate = (m_TargetFOV - m_FOV)*Mathf.Clamp(smoothDeltaTime*30.0f, 0.0f, 1.0f);
                m_FOVRate = Mathf.Clamp(m_FOVRate, -m_MaxFOVRate, m_MaxFOVRate);
                m_FOV += m_FOVRate;
                // During the first second after a reset, the target snaps to the model and the FOV
                // jumps straight to its target.
                if (timeSinceReset < 1.0f)
                {
                    m_TargetPosition = vec;
                    if (FBMath.IsFinite(m_TargetPosition))
                    {
                        gameObject.transform.LookAt(m_TargetPosition);
                    }
                    m_FOV = m_TargetFOV;
                }
                if (cameraManager)
                {
                    cameraManager.fieldOfView = m_FOV;
                }

                // This LookAt runs after the one above, so in that first second the blended ground
                // point still sets the final rotation.
                if (FBMath.IsFinite(targetLookAt))
                {
                    gameObject.transform.LookAt(targetLookAt);// Look Point on the ground
                }
            }
            else
            {
                // With XR active, the headset drives the view, and this class only locks
                // translation.
                LockTranslation();
            }
        }

        public void SetFollowSpeedAsPercentage(float val)
        {
            followSpeed = FBMath.GetValueFromPecentage(val, m_MinFollowSpeed, m_MaxFollowSpeed);
        }

        public void SetMaxZoomOutAsPercentage(float val)
        {
            // A higher percentage gives a lower zoomCoeff, so it zooms further out.
            zoomCoeff = 1.0f - FBMath.GetValueFromPecentage(val, 0.0f, 1.0f);
        }

		public override void SavePreferences()
		{
			 
		}

		public override void LoadPreferences()
		{
			DatabaseManager databaseManager = DatabaseManager.instance;
			//Default
			m_ZoomCoeff = databaseManager.GetSettingAsFloat("groundinview_zoom", 50.0f)/100.0f;

			float ttrackingSpeed = databaseManager.GetSettingAsFloat("groundinview_trackingspeed", 50.0f)/100.0f;
			float mts = m_MinFollowSpeed + (m_MaxFollowSpeed - m_MinFollowSpeed)*ttrackingSpeed;
			followSpeed = mts;
			enableZoom = databaseManager.GetSettingAsBool("groundinview_enablezoom", true);
			autoZoom = databaseManager.GetSettingAsBool("groundinview_autozoom", true);
			m_InvertMouseZoom = databaseManager.GetSettingAsBool ("groundinview_invertzoom", false);
		}

        public override void HandleSetting(string name,string value)
        {
            
        }
    }
}
