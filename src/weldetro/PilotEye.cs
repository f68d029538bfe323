/*
 * Implements a CameraController that holds the camera at the start position and turns it toward
 * the model, choosing the field of view from distance or mouse-wheel zoom rather than from screen
 * projection. LateUpdate runs the base first; outside XR it picks a time step with the same rules
 * as GroundInView, smooths a target toward the model, and looks at it. It then derives a target
 * FOV from auto zoom, manual zoom or a fixed 55°, eases the FOV toward it, and writes it to
 * CameraManager. LoadPreferences fills the zoom, follow-speed, FOV-coefficient and flag fields
 * from DatabaseManager settings.
 */
using System;
using UnityEngine;
using UnityEngine.XR;
using PRIBETRO;

namespace weldetro
{
    public class PilotEye : CameraController
    {

        public float m_ZoomLevel = 0.0f;
        public float m_TargetDistance = 0.0f;
        /// <summary>
        /// These private fields can be set in the Inspector because they are serialized; other code
        /// reaches them through the properties below.
        /// </summary>
        [SerializeField]
        private bool m_InvertMouseZoom=false;
        public float m_MaxFollowSpeed = 30.0f;
        public float m_MinFollowSpeed = 1.0f;
        public float m_FollowSpeed = 1.0f;
        public float m_MinFOV = 10.0f;
        public float m_MaxFOV = 60.0f;
        public float m_FOV = 55.0f;
        public float m_TargetFOV = 55.0f;
        public float m_DefaultFOV = 55.0f;
        [SerializeField]
        private float m_MinFOVCoeff = 1.0f;
        [SerializeField]
        private float m_MaxFOVCoeff = 1.0f;
        [SerializeField]
        private float m_ZoomCoeff = 1.0f;
        public float m_MaxZoomDistance = 75.0f;
        public float m_MinZoomDistance = 5.0f;
        public float m_ZoomSpeed = 10.0f;
        public Vector3 m_TargetPosition = Vector3.zero;
        [SerializeField]
        private bool m_EnableZoom = true;
        [SerializeField]
        private bool m_EnableAutoZoom = true;

        public float minFOVCoeff
        {
            get { return m_MinFOVCoeff; }
            set { m_MinFOVCoeff = value; }
        }

        public float maxFOVCoeff
        {
            get { return m_MaxFOVCoeff; }
            set { m_MaxFOVCoeff = value; }
        }

        public float zoomCoeff
        {
            get { return m_ZoomCoeff; }
            set { m_ZoomCoeff = value; }
        }

        public float followSpeed
        {
            get { return m_FollowSpeed; }
            set { m_FollowSpeed = value; }
        }

        public bool enableAutoZoom
        {
            get { return m_EnableAutoZoom; }
            set { m_EnableAutoZoom = value; }
        }

        public bool enableZoom
        {
            get { return m_EnableZoom; }
            set { m_EnableZoom = value; }
        }

        public bool invertMouseZoom
        {
            get { return m_InvertMouseZoom; }
            set { m_InvertMouseZoom = value; }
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
                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager)
                {
                    transform.position = ApplicationManager.instance.cameraStartPosition;
                    transform.LookAt(applicationManager.modelStartPosition);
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
            // The base update runs before the time step is chosen, which is the reverse of the
            // order used in GroundInView.
            base.LateUpdate();
            ApplicationManager applicationManager = ApplicationManager.instance;
            ModelController modelController = applicationManager.modelController;
            if (!XRSettings.enabled)
            {
                float smoothDeltaTime = Time.smoothDeltaTime;
                // The step is capped at about 0.0667 s. It becomes 1/targetFrameRate during the
                // first 5 s of a level, within 5 s of a model reset, in other flight states, or
                // with no model.
                if (smoothDeltaTime > 0.06666667f)
                {
                    smoothDeltaTime = 0.06666667f;
                }
                if (Time.timeSinceLevelLoad < 5.0f)
                {
                    smoothDeltaTime = 1.0f/Application.targetFrameRate;
                }
                if (modelController)
                {
                    if (modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_NORMAL
                        || modelController.modelFlightState == Model.ModelFlightStates.MODEL_FLIGHT_STATE_CRASH)
                    {
                        if (modelController.timeSinceReset < 5.0f)
                        {
                            smoothDeltaTime = 1.0f/Application.targetFrameRate;
                        }
                    }
                    else
                    {
                        smoothDeltaTime = 1.0f/Application.targetFrameRate;
                    }
                }
                else
                {
                    smoothDeltaTime = 1.0f/Application.targetFrameRate;
                }
                Vector3 targetPosition = Vector3.zero;
                // While loading, the method returns before moving or rotating the camera.
                if (applicationManager.isModelLoading || applicationManager.isSceneLoading)
                {
                    return;
                }
                if (modelController)
                {
                    if (!modelController.IsResetting())
                    {
                        // targetPosition stays zero when there is no model or the model is
                        // resetting; the snap below relies on this value.
                        targetPosition = modelController.transform.position;

                        // Exponential follow; speed × step is capped at 1 so it cannot overshoot
                        // the model.
                        m_TargetPosition += (targetPosition - m_TargetPosition) * Mathf.Clamp01(m_FollowSpeed * smoothDeltaTime);

                        if (FBMath.IsFinite(m_TargetPosition))
                        {
                            gameObject.transform.LookAt(m_TargetPosition);
                        }

                    }
                }
                transform.position = ApplicationManager.instance.cameraStartPosition;// Ensures the camera is always at the right start postion until valid calculations can be done

                Vector2 mouseScrollDelta = Input.mouseScrollDelta;

                if (m_InvertMouseZoom)
                {
                    // One wheel notch at speed 10 with a step of 0.02 shifts zoomCoeff by 0.2; the
                    // result is clamped to 0..1 next.
                    m_ZoomCoeff -= mouseScrollDelta.y*m_ZoomSpeed*smoothDeltaTime;
                }
                else
                {
                    m_ZoomCoeff += mouseScrollDelta.y*m_ZoomSpeed*smoothDeltaTime;
                }

                zoomCoeff = Mathf.Clamp(zoomCoeff, 0.0f, 1.0f);

                float reversedZoomCoeff = ((1.0f - zoomCoeff));

                float minFov = m_MinFOV;
                float maxFov = m_MaxFOV;

                m_TargetDistance = (m_TargetPosition - gameObject.transform.position).magnitude;

                if (m_EnableZoom)
                {
                    if (m_EnableAutoZoom)
                    {
                        // The capped distance plus (max - min) × zoomCoeff becomes a zoom level of
                        // 1 minus the clamped fraction. The FOV is then chosen linearly, so a zoom
                        // level of 1 gives 60 and 0 gives 10 with the defaults.
                        if ((m_MaxZoomDistance - m_TargetDistance) <= 0.0f)
                        {
                            m_TargetDistance = m_MaxZoomDistance;
                        }
                        m_TargetDistance -= ((m_MaxZoomDistance - m_MinZoomDistance) * (reversedZoomCoeff - 1.0f));
                        m_ZoomLevel = FBMath.GetValueAsPercentage(m_TargetDistance, m_MinZoomDistance, m_MaxZoomDistance);
                        m_ZoomLevel /= 100.0f;
                        m_ZoomLevel = 1.0f - Mathf.Clamp(m_ZoomLevel, 0.0f, 1.0f);
                        m_TargetFOV = minFov + (maxFov - minFov) * m_ZoomLevel;
                    }
                    else
                    {
                        m_ZoomCoeff = Mathf.Clamp(m_ZoomCoeff, 0.0f, 1.0f);
                        // For manual zoom, zoomCoeff 0.5 gives 10 + 50*0.5 = 35°.
                        m_TargetFOV = minFov + (maxFov - minFov) * reversedZoomCoeff;
                    }
                }
                else
                {
                    // With zoom off, the FOV is fixed at 55°, which lies inside the default 10..60
                    // limits.
                    m_TargetFOV = 55.0f;
                }
                m_TargetFOV = Mathf.Clamp(m_TargetFOV, minFov, maxFov);
                // Each frame the FOV closes 30 × step of the gap, which is half at 60 fps; unlike
                // GroundInView, there is no per-frame rate cap.
                m_FOV += ((m_TargetFOV - m_FOV) * smoothDeltaTime * 30.0f);
                // During the first second after a reset, the target and FOV snap to their goals,
                // but only if they are finite.
                if (timeSinceReset < 1.0f)
                {
                    if (FBMath.IsFinite(targetPosition))
                    {
                        m_TargetPosition = targetPosition;
                        gameObject.transform.LookAt(m_TargetPosition);
                    }
                    if (FBMath.IsFinite(m_TargetFOV))
                    {
                        m_FOV = m_TargetFOV;
                    }
                }
                CameraManager cameraManager = CameraManager.instance;
                if (cameraManager)
                {
                    cameraManager.fieldOfView = m_FOV;
                }
            }
            else
            {
                // Under XR, only translation is locked and the view is left to the headset.
                LockTranslation();
            }
        }

        public void SetFollowSpeedAsPercentage(float val)
        {
            followSpeed = FBMath.GetValueFromPecentage(val, m_MinFollowSpeed, m_MaxFollowSpeed);
        }

		public override void SavePreferences()
		{
             
		}

		public override void LoadPreferences()
		{
			DatabaseManager databaseManager = DatabaseManager.instance;
			//Default
			m_ZoomCoeff = databaseManager.GetSettingAsFloat("piloteye_zoom", 50.0f)/100.0f;
			float ttrackingSpeed = databaseManager.GetSettingAsFloat("piloteye_trackingspeed", 50.0f)/100.0f;
			float mts = m_MinFollowSpeed + (m_MaxFollowSpeed - m_MinFollowSpeed)*ttrackingSpeed;
			followSpeed = mts;

			// The "maximumzoom" setting fills m_MinFOVCoeff and "minimumzoom" fills m_MaxFOVCoeff,
			// each divided by 100.
			m_MinFOVCoeff = databaseManager.GetSettingAsFloat("piloteye_maximumzoom", 50.0f)/100.0f;
			m_MaxFOVCoeff = databaseManager.GetSettingAsFloat("piloteye_minimumzoom", 50.0f)/100.0f;
			enableZoom = databaseManager.GetSettingAsBool("piloteye_enablezoom", true);
			enableAutoZoom = databaseManager.GetSettingAsBool("piloteye_autozoom", true);
			m_InvertMouseZoom = databaseManager.GetSettingAsBool ("piloteye_invertzoom", false);
		}

        public override void HandleSetting(string name,string value)
        {

        }
		 
	}
}
