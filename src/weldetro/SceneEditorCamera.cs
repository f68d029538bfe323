/*
 * This is an orbit camera around a target point. LateUpdate turns spherical coordinates (distance,
 * yaw, pitch) into an offset, places the object at target plus offset and looks back at the
 * target. Dragging with the left mouse button changes yaw and pitch, and the scroll wheel changes
 * distance within fixed bounds. OnGUI handles the other inputs. A double click moves the target to
 * where the mouse ray meets a plane through the model. Ctrl+Shift arrow releases set a continuous
 * yaw spin, which LateUpdate applies through the shared m_Spherical and m_SphericalAnimation
 * fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace weldetro
{
    public class SceneEditorCamera : CameraController
    {
        // --------------------------------------------------------
        // Public Properties
        // --------------------------------------------------------

        public Vector3 targetPosition
        {
            get { return m_TargetPosition; }
            set
            {
                m_TargetPosition = value;
            }
        }

        public Vector3 relativeTarget
        {
            get { return m_RelativeTarget; }
            set
            {
                m_RelativeTarget = value;
            }
        }

        /// <summary>
        /// Distance is packed in x, yaw degrees in y and pitch degrees in z, which is the layout
        /// UpdatePosition reads.
        /// </summary>
        public Vector3 spherical
        {
            get { return m_Spherical; }
            set
            {
                m_Spherical = value;
            }
        }

        /// <summary>
        /// Holds the Time.time of the previous mouse release, which OnGUI compares against to
        /// detect a double click.
        /// </summary>
        public float lastClickTime
        {
            get { return m_LastClickTime; }
            set
            {
                m_LastClickTime = value;
            }
        }

        // --------------------------------------------------------
        // Private/Protected Properties
        // --------------------------------------------------------

        public Vector3 m_CurrentTargetPosition = Vector3.zero;
        public Vector3 m_TargetPosition = Vector3.zero;
        public Vector3 m_RelativeTarget = Vector3.zero;

        /// <summary>
        /// Only y is read. It is added to yaw every frame in degrees per second, so 30 turns the
        /// orbit 30 degrees each second.
        /// </summary>
        public Vector3 m_SphericalAnimation = Vector3.zero;
        public Vector3 m_Spherical = Vector3.zero;
        public Vector3 m_DefaultSpherical = Vector3.right;
        public Vector3 m_Yaw = Vector3.zero;
        public Vector3 m_Pitch = Vector3.zero;
        /// <summary>
        /// The up vector passed to LookAt, refreshed each frame from the orbit rotation.
        /// </summary>
        public Vector3 m_Up = Vector3.zero;

        /// <summary>
        /// The longest gap in seconds between two mouse releases that still counts as a double
        /// click.
        /// </summary>
        public float m_DoubleClickTime = 0.3f;
        public float m_TargetPositionOffset = 0;
        public float m_LastClickTime = 0;
        public float m_Speed = 30;
        public float m_ZoomSpeed = 10;
        /// <summary>
        /// Bounds on the orbit distance m_Spherical.x, enforced every frame after scroll input.
        /// </summary>
        public float m_MinZoom = 0.3f;
        public float m_MaxZoom = 3;
        /// <summary>
        /// Degrees of yaw (x) or pitch (y) per unit of mouse delta per second while the left button
        /// is held.
        /// </summary>
        public float xSpeed = 175.0f;
        public float ySpeed = 75.0f;
        /// <summary>
        /// Pushed to the camera manager's field of view on every frame.
        /// </summary>
        public float m_FOV = 55.0f;

        // --------------------------------------------------------
        // Events
        // --------------------------------------------------------

        public override void Start()
        {
            // Exceptions from the base Start are logged rather than allowed to escape Start.
            try
            {
                base.Start();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                UIManager uiManager = UIManager.instance;

                // The rendering camera is snapped to this object's origin with no local rotation,
                // so this transform alone defines the view.
                if (m_TargetCamera)
                {
                    m_TargetCamera.transform.localPosition = Vector3.zero;
                    m_TargetCamera.transform.localRotation = Quaternion.identity;
                }

                CameraManager cameraManager = CameraManager.instance;
                if (cameraManager)
                {
                    cameraManager.fieldOfView = m_FOV;
                    // The view is marked dirty for the first 10 seconds after a level load and the
                    // first 3 seconds after a reset, so the manager treats it as changed
                    // throughout those windows.
                    if (Time.timeSinceLevelLoad < 10)
                    {
                        cameraManager.viewIsDirty = true;
                    }
                    if (timeSinceReset < 3)
                    {
                        cameraManager.viewIsDirty = true;
                    }
                }

                // The smoothed frame time is capped at 1/15 s, so a stall moves the orbit no
                // further than one 15 fps frame would. During the first second after load it is
                // replaced by 1/targetFrameRate, for example 1/60 when the target rate is 60.
                float deltaTime = Time.smoothDeltaTime;
                if (deltaTime > 1.0f / 15.0f)
                {
                    deltaTime = 1.0f / 15.0f;
                }
                if (Time.timeSinceLevelLoad < 1f)
                {
                    deltaTime = 1.0f / Application.targetFrameRate;
                }


                // Applies the continuous yaw spin. For example, a rate of 30 at a deltaTime of
                // 1/60 adds 0.5 degrees.
                if (!m_SphericalAnimation.y.Equals(0))
                {
                    m_Spherical.y += m_SphericalAnimation.y * deltaTime;
                }


                // If this object drifts more than 10 units from the world origin, both it and the
                // cached target position are snapped back to zero before the new pose is computed.
                Vector3 currPos = gameObject.transform.position;
                if (currPos.magnitude > 10.0f)
                {
                    m_CurrentTargetPosition = Vector3.zero;
                    gameObject.transform.position = Vector3.zero;
                }

                // Mouse input is ignored for the first second after a reset, while a fullscreen
                // dialog is shown, and while the pointer is over UI.
                if (timeSinceReset > 1.0f && !uiManager.isFullscreenDialogDisplayed && !uiManager.isMouseOver)
                {
                    if (Input.GetMouseButton(0))
                    {
                        Vector2 mouseDelta = ApplicationManager.instance.mouseDelta;
                        // Horizontal mouse movement drives yaw and vertical movement drives pitch.
                        // For example, a delta of 0.1 at 175 deg/s and 1/60 s adds about 0.29
                        // degrees of yaw.
                        m_Spherical.y += mouseDelta.x * xSpeed * deltaTime;
                        m_Spherical.z += mouseDelta.y * ySpeed * deltaTime;
                    }


                    Vector2 mouseScroll = Input.mouseScrollDelta;

                    // Only the sign of the scroll matters. Each frame of scrolling up moves closer
                    // by m_ZoomSpeed*deltaTime (about 0.17 at 60 fps), and scrolling down moves
                    // away by the same amount.
                    if (mouseScroll.y > 0)
                    {
                        m_Spherical.x -= m_ZoomSpeed * deltaTime;
                    }
                    else if (mouseScroll.y < 0)
                    {
                        m_Spherical.x += m_ZoomSpeed * deltaTime;
                    }

                }
                // The clamp runs even without input, so a value written through the spherical
                // setter is also pulled into [m_MinZoom, m_MaxZoom] here.
                m_Spherical.x = Mathf.Clamp(m_Spherical.x, m_MinZoom, m_MaxZoom);


                Vector3 r, pos;
                // Gets the orbit offset and its matching up vector from the current spherical
                // coordinates.
                UpdatePosition(out pos, out r);



                if (float.IsNaN(m_Up.x) || float.IsNaN(m_Up.y) || float.IsNaN(m_Up.z))
                {
                    m_Up = r;
                }

                // The camera sits at the target plus the offset. For example, target (0,0,0) with
                // distance 2, yaw 0 and pitch 0 puts it at (0,0,2).
                Vector3 upPos = m_TargetPosition;
                Vector3 targetPos = upPos + pos;

                gameObject.transform.position = targetPos;

                // The camera manager receives the final world position after it has been set on
                // the transform.
                cameraManager.SetPosition(gameObject.transform.position);

                m_Up = r;
                m_CurrentTargetPosition = upPos;
                // Using the orbit rotation's up vector instead of world up keeps the camera's roll
                // tied to the orbit rotation.
                gameObject.transform.LookAt(m_CurrentTargetPosition, m_Up);



            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }



        }

        private void UpdatePosition(out Vector3 pos, out Vector3 up)
        {
            // Euler applies pitch about x (from m_Spherical.z) and yaw about y (from
            // m_Spherical.y) with no roll. It then rotates a forward offset of length
            // m_Spherical.x, and up is the same rotation applied to world up.
            Quaternion q = Quaternion.Euler(m_Spherical.z, m_Spherical.y, 0);
            Vector3 v0 = new Vector3(0, 0, m_Spherical.x);

            up = q * Vector3.up;
            pos = q * v0;

        }

        /// <summary>
        /// Folds only one full turn before clamping. So -400 becomes -40, but -800 becomes -440 and
        /// is then clamped to min.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {

            if (angle < -360F)
                angle += 360F;
            if (angle > 360F)
                angle -= 360F;

            return Mathf.Clamp(angle, min, max);

        }

        /// <summary>
        /// Only MouseUp and KeyUp do any work; the other listed events just break.
        /// </summary>
        private void OnGUI()
        {
            try
            {
                // record double clicks for targetting
                Event aEvent = Event.current;

                switch (aEvent.type)
                {
                    case EventType.MouseMove:
                        {
                            break;
                        }
                    case EventType.MouseDrag:
                        {
                            break;
                        }
                    case EventType.MouseDown:
                        {
                            break;
                        }

                    case EventType.MouseUp:
                        {
                            // A release within m_DoubleClickTime of the previous release is a
                            // double click. lastClickTime is updated after every release, so a
                            // quick third release also counts.
                            if (Time.time - lastClickTime < m_DoubleClickTime)
                            {
                                ApplicationManager applicationManager = ApplicationManager.instance;
                                ModelController modelController = applicationManager.modelController;
                                Model aircraft = modelController.modelAvatar;

                                Ray mouseRay = targetCamera.ScreenPointToRay(Input.mousePosition);

                                // The picking plane faces back toward the camera. When the ray's x
                                // component exceeds 0.1 either way, its normal snaps to pure right
                                // or left, giving a side-on plane.
                                Vector3 targetDir = -mouseRay.direction;
                                if (targetDir.x > 0.1f) targetDir = Vector3.right;
                                else if (targetDir.x < -0.1f) targetDir = Vector3.left;

                                float enter;
                                // The plane passes through the model controller's position, so the
                                // clicked point is projected onto a plane through the model.
                                Plane plane = new Plane(targetDir, modelController.position);

                                // Raycast fails when the ray is parallel to the plane or meets it
                                // behind the origin; in that case the target is left unchanged.
                                if (plane.Raycast(mouseRay, out enter))//Plane intersection
                                {
                                    Vector3 v = mouseRay.origin + (mouseRay.direction * enter);//Did hit something with raycast
                                    targetPosition = v;

                                    // Stores the hit point relative to the model avatar's
                                    // position.
                                    Vector3 rel = v - aircraft.gameObject.transform.position;
                                    relativeTarget = rel;
                                }

                            }

                            lastClickTime = Time.time;
                            break;
                        }


                    case EventType.KeyDown:
                        {
                            break;
                        }
                    case EventType.KeyUp:
                        {

                            // Each Ctrl+Shift+Left or Right release steps the spin rate by 30
                            // degrees per second, and repeated presses accumulate. For example,
                            // two Right releases give 60, and one Left brings it back to 30.
                            if (aEvent.shift && aEvent.control)
                            {

                                if (Event.current.keyCode == KeyCode.LeftArrow)
                                {
                                    m_SphericalAnimation.y -= 30;
                                }
                                else if (Event.current.keyCode == KeyCode.RightArrow)
                                {
                                    m_SphericalAnimation.y += 30;
                                }

                            }


                            break;
                        }
                    case EventType.ScrollWheel:
                        {
                            break;
                        }
                }
            }
            catch (System.Exception e)
            {
                // Any exception during event handling is logged and the event is dropped.
                Debug.LogException(e);
            }

        }

    }

}
