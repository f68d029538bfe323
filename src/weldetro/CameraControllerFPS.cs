/*
 * Free-fly camera for use without XR, driven by the mouse and the arrow keys; with XR enabled it
 * hands over to the base LockTranslation. Each LateUpdate first runs the base reset of the target
 * camera. It then applies mouse-drag yaw and pitch, scroll zoom and arrow-key movement, all scaled
 * by smoothed frame time. Finally it fixes the field of view at 55 degrees and holds the position
 * at the origin for 2D scenery.
 */
using System;
using UnityEngine;
using UnityEngine.XR;

namespace weldetro
{
    public class CameraControllerFPS : CameraController
    {
        /// <summary>
        /// Degrees per second per unit of mouse delta: a delta of 0.5 at 100 over a 0.02 s frame
        /// adds 1 degree of yaw.
        /// </summary>
        [SerializeField]
        float m_YawSpeed = 100.0f;
        [SerializeField]
        float m_PitchSpeed = 100.0f;
        [SerializeField]
        float m_MovementSpeed = 1.0f;
        [SerializeField]
        float m_ZoomSpeed = 10.0f;

        // Use this for initialization
        public override void Start()
        {
            try
            {
                base.Start();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // Update is called once per frame
        public override void LateUpdate()
        {
            base.LateUpdate();

            var applicationManager = ApplicationManager.instance;

            if (XRSettings.enabled == false)
            {
                if (Input.GetMouseButton(0) == true)
                {
                    var rot = transform.rotation;
                    var euler = rot.eulerAngles;
                    // The mouse delta comes from ApplicationManager, which must exist here.
                    var md = applicationManager.mouseDelta;
                    euler.y += (md.x * m_YawSpeed) * Time.smoothDeltaTime;
                    // Subtracting y makes moving the mouse up pitch the view up, because a
                    // positive rotation about x tilts the forward direction down.
                    euler.x -= (md.y * m_PitchSpeed) * Time.smoothDeltaTime;
                    rot.eulerAngles = euler;
                    transform.rotation = rot;
                }

                var scrollDelta = Input.mouseScrollDelta;
                transform.position += transform.forward * scrollDelta.y * m_ZoomSpeed * Time.smoothDeltaTime;

                // Up wins over down, and right over left, when both keys are held.
                if (Input.GetKey(KeyCode.UpArrow) == true)
                {
                    transform.position += transform.forward * Time.smoothDeltaTime * m_MovementSpeed;
                }
                else if (Input.GetKey(KeyCode.DownArrow) == true)
                {
                    transform.position += -transform.forward * Time.smoothDeltaTime * m_MovementSpeed;
                }

                if (Input.GetKey(KeyCode.RightArrow) == true)
                {
                    transform.position += transform.right * Time.smoothDeltaTime * m_MovementSpeed;
                }
                else if (Input.GetKey(KeyCode.LeftArrow) == true)
                {
                    transform.position += -transform.right * Time.smoothDeltaTime * m_MovementSpeed;
                }


                var cameraManager = CameraManager.instance;
                if (cameraManager != null)
                {
                    cameraManager.fieldOfView = 55.0f;
                }

                if(applicationManager.currentScenery != null)
                {
                    if(applicationManager.currentScenery.is3d == false)
                    {
                        // 2D scenery keeps the controller at the world origin and cancels the
                        // movement above, so only rotation has an effect there.
                        transform.position = Vector3.zero;
                    }
                }
            }
            else
            {
               LockTranslation();
            }


           

        
        }

        
    }

}
