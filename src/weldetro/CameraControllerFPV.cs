/*
 * Chase-style camera that follows the application's model controller, turned half a circle about
 * the model's up axis, tilted by a stored vertical angle, and kept above the ground. FixedUpdate
 * raycasts down at most once a second and caches the hit ground as a plane. LateUpdate casts a ray
 * from above the model against that cached plane and lifts the camera when the model comes within
 * m_Radius of it. The vertical angle and field of view are kept in the application settings,
 * pushed into the camera settings dialog on load, and changed through HandleSetting.
 */
using static WeldetroTypes;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.XR;

namespace weldetro
{
    public class CameraControllerFPV : CameraController
    {
        public Transform target;

        /// <summary>
        /// Turning by the negative of this angle about the right axis tilts the view upward by this
        /// many degrees; it is stored as cameracontrollerfpv_verticalangle.
        /// </summary>
        public float m_VerticalAngle = 24;
        /// <summary>
        /// Mapped linearly in LateUpdate onto the camera's field of view rather than used directly.
        /// </summary>
        public float m_FOV;
        /// <summary>
        /// Clearance kept between the model and the cached ground plane before the camera is
        /// lifted.
        /// </summary>
        public float m_Radius = 0.3f;
        public float m_Speed = 10.0f;
        public float m_RayOffset = 1.0f;
        public float m_CorrectionSpeed = 10.0f;
        /// <summary>
        /// Set to the lift applied on each correction: 0.2 up when the model is 0.1 above the
        /// ground with a 0.3 radius.
        /// </summary>
        public Vector3 m_CorrectionForce = Vector3.zero;
        /// <summary>
        /// -1 sets every bit, so the ground raycast tests all layers.
        /// </summary>
        public LayerMask m_LayerMask = -1;
        /// <summary>
        /// Ground cached by FixedUpdate. Until the first hit its normal is zero, which fails the
        /// upward-facing check in LateUpdate, so no correction happens.
        /// </summary>
        public Plane m_CollisionPlane = new Plane();
        /// <summary>
        /// Time.time before which FixedUpdate skips the ground raycast.
        /// </summary>
        [SerializeField]
        float m_NextCollisionTime = 0.0f;
      
        public float verticalAngle
        {
            get { return m_VerticalAngle; }
            set { m_VerticalAngle = value; }
        }

        public float fov
        {
            get { return m_FOV; }
            set { m_FOV = value; }
        }


        
        


        // Use this for initialization
        public override void Start () {
            try
            {
                base.Start();
                
               
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
		}

        /// <summary>
        /// Saved on disable, on scene unload, on destroy and after every HandleSetting call.
        /// </summary>
        public override void SavePreferences()
        {
            try
            {
                var applicationManager = ApplicationManager.instance;
                if(applicationManager != null)
                {
                    applicationManager.SetSettingAsFloat("cameracontrollerfpv_verticalangle", verticalAngle);
                    applicationManager.SetSettingAsFloat("cameracontrollerfpv_fov", fov);

                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The current values are the defaults when nothing is stored. The loaded values are then
        /// sent to the camera settings dialog as invariant-culture strings, so the dialog shows
        /// what the camera uses.
        /// </summary>
        public override void LoadPreferences()
        {
            try
            {
                var applicationManager = ApplicationManager.instance;
                if(applicationManager != null)
                {
                    verticalAngle = applicationManager.GetSettingAsFloat("cameracontrollerfpv_verticalangle", verticalAngle);
                    fov = applicationManager.GetSettingAsFloat("cameracontrollerfpv_fov", fov);

                    var uiManager = UIManager.instance;
                    if(uiManager != null)
                    {
                        var cameraSettingsDialog = uiManager.cameraSettings;
                        if(cameraSettingsDialog != null)
                        {
                            var unityDialog = cameraSettingsDialog.GetComponent<UnityDialog>();
                            if(unityDialog != null)
                            {
                                unityDialog.HandleSettingsChanged("cameracontrollerfpv_verticalangle", verticalAngle.ToString(CultureInfo.InvariantCulture));
                                unityDialog.HandleSettingsChanged("cameracontrollerfpv_fov", fov.ToString(CultureInfo.InvariantCulture));

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void FixedUpdate()
        {

            if(m_NextCollisionTime < Time.time)
            {
                Transform lockedTransform = null;
                var applicationManager = ApplicationManager.instance;
                if (applicationManager != null)
                {
                    var modelController = applicationManager.modelController;
                    if (modelController != null)
                    {
                        lockedTransform = modelController.transform;
                    }
                }
                

                var pos = transform.position;
                // The ray starts m_RayOffset above the camera and reaches 1000 units down; a miss
                // keeps the previously cached plane.
                Ray ray = new Ray(pos + Vector3.up * m_RayOffset, Vector3.down);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000.0f, m_LayerMask))
                {
                    m_CollisionPlane.SetNormalAndPosition(hit.normal, hit.point);
                }

                // The next check is scheduled one second later whether or not the ray hit.
                m_NextCollisionTime = Time.time + 1.0f;
            }

            
        }
		
		// Update is called once per frame
		public override void LateUpdate () {

            base.LateUpdate();
            // Capped at 1/15 s, so 0.1 becomes about 0.0667; during the first 5 s after a level
            // load it is replaced by 1/targetFrameRate.
            float deltaSpace = Time.smoothDeltaTime;
            if (deltaSpace > (1.0f / 15.0f))
            {
                deltaSpace = (1.0f / 15.0f);
            }
            if(Time.timeSinceLevelLoad < 5.0f)
            {
                deltaSpace = 1.0f / Application.targetFrameRate;
            }

            Transform lockedTransform = null;
            var applicationManager = ApplicationManager.instance;
            if(applicationManager != null)
            {
                var modelController = applicationManager.modelController;
                if(modelController != null)
                {
                    lockedTransform = modelController.transform;
                }
            }
            

            // Without a model controller the camera keeps its pose and only the field of view
            // below is updated.
            if (lockedTransform  != null )
            {
                var lockedPosition = lockedTransform.position;
                var moveOffset = 0.2f;
                // Places the anchor 0.2 units behind the model, opposite its forward direction.
                var lockedForward = (lockedTransform.forward * - moveOffset);
                lockedPosition += lockedForward;

                var verticalAngleQuat = Quaternion.AngleAxis(-verticalAngle, Vector3.right);
                var right180Quat = Quaternion.AngleAxis(180.0f, Vector3.up);
                // The order matters: first the model's rotation, then the half turn about its up
                // axis, then the tilt about the resulting right axis.
                var finalQuat = lockedTransform.rotation * right180Quat * verticalAngleQuat;
                Ray ray = new Ray(lockedTransform.position + Vector3.up * m_RayOffset, Vector3.down);
                float rayDistance;

                // Only planes that face mostly up are used, with the normal within about 45.6
                // degrees of vertical since 0.7 is that angle's cosine. The ray must also meet the
                // plane.
                if (Vector3.Dot(m_CollisionPlane.normal, Vector3.up) > 0.7f && m_CollisionPlane.Raycast(ray, out rayDistance))
                {
                    // rayDistance minus the offset is the model's height above the plane. With
                    // offset 1 and a model 0.1 above the ground, rayDistance is 1.1, the height
                    // 0.1 is within the 0.3 radius, and the camera is set 0.3 above the ground
                    // point, still 0.2 behind the model.
                    if (rayDistance - m_RayOffset <= m_Radius)
                    {
                        var hitPt = ray.GetPoint(rayDistance);
                        float penetration = m_Radius - (rayDistance - m_RayOffset);
                        m_CorrectionForce = Vector3.up * penetration;
                        var newPos = hitPt + Vector3.up * m_Radius;
                      
                        var newLockedPos = newPos + lockedForward;
                        var forward = finalQuat * Vector3.forward;
                        var up = finalQuat * Vector3.up;

                        transform.position = newLockedPos;
                        transform.rotation = Quaternion.LookRotation(forward, up);
                    }
                    else
                    {
                        var forward = finalQuat * Vector3.forward;
                        var up = finalQuat * Vector3.up;
                        transform.position = lockedPosition;
                        transform.rotation = Quaternion.LookRotation(forward, up);
                    }

                }
                else
                {
                    var forward = finalQuat * Vector3.forward;
                    var up = finalQuat * Vector3.up;
                    transform.position = lockedPosition;
                    transform.rotation = Quaternion.LookRotation(forward, up);
                }
            }

            var cameraManager = CameraManager.instance;
            if(cameraManager != null)
            {
                // Maps a setting of -60 to 55 degrees, 0 to 80 and 60 to 105, because each 120
                // setting units add 50 degrees.
                var normalizeFOV = (fov + 60.0f) / 120.0f;
                var addFOV = normalizeFOV * 50.0f;
                var newFOV = 55.0f + addFOV;
                cameraManager.fieldOfView = newFOV;
            }
		}

        /// <summary>
        /// Replaces the base Reset, so this controller neither records resetTime nor looks at the
        /// model start position; only the XR reset runs.
        /// </summary>
        public override void Reset()
        {
            try
            {
                ResetXR();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// A value that float.Parse cannot read throws out of this method before anything is saved.
        /// Otherwise every call, matching name or not, saves both values.
        /// </summary>
        public override void HandleSetting(string name, string value)
        {
            base.HandleSetting(name, value);
            if (name == "cameracontrollerfpv_verticalangle")
            {
                verticalAngle = float.Parse(value);
            }

            if (name == "cameracontrollerfpv_fov")
            {
                fov = float.Parse(value);
            }

            SavePreferences();
        }



    }

}
