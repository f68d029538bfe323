/*
 * Base for follow games, in which the user keeps the model over a moving target. Start builds the
 * spots and collision. Each Update runs the base game, then UpdateAnimation, which lets a subclass
 * move the target. It then grows or decays hoverTime, colours the hover spot, flags completion and
 * pushes percent progress to the HUD.
 */
using System;
using UnityEngine;

namespace weldetro
{
    public class FollowTrainingGame : TrainingGame
    {
        [SerializeField]
        private float m_HoverTime;
        [SerializeField]
        private float m_TargetHoverTime = 10.0f;

        private Vector3 m_TargetSpotPosition = Vector3.zero;
        private Vector3 m_HitPos = Vector3.zero;

        public float hoverTime
        {
            get
            {
                return m_HoverTime;
            }
            set
            {
                m_HoverTime = value;
            }
        }

        public float targetHoverTime
        {
            get
            {
                return m_TargetHoverTime;
            }
            set
            {
                m_TargetHoverTime = value;
            }
        }

        public Vector3 hitPos
        {
            get
            {
                return m_HitPos;
            }
            set
            {
                m_HitPos = value;
            }
        }

        public Vector3 targetSpotPosition
        {
            get
            {
                return m_TargetSpotPosition;
            }
            set
            {
                m_TargetSpotPosition = value;
            }
        }

        public override void Start()
        {
            try
            {
                CreateHoverSpot();
                CreateModelSpot();
                SetupCollision();
                UpdateSettings();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Called each Update before the hover test; subclasses override it to move the target.
        /// </summary>
        public virtual void UpdateAnimation()
        {

        }

        // Update is called once per frame
        public override void Update()
        {
            try
            {
                base.Update();

                UpdateAnimation();

                bool isHovering = IsHovering(0.1f, 20.0f);

                if (isHovering)
                {
                    // Growth is Time.deltaTime scaled by GetCenterOffset while hovering. A miss
                    // multiplies by 0.9 per frame, e.g. 10 → 9 → 8.1.
                    hoverTime += Time.deltaTime * GetCenterOffset();
                }
                else
                {
                    hoverTime = hoverTime * 0.9f;
                }

                hoverSpot.isHovering = isHovering;
                
                if (hoverTime > targetHoverTime)
                {
                    // Nothing in this class clears the flag once it is set.
                    isComplete = true;
                }

                UIManager uiManager = UIManager.instance;
                // Example: hoverTime 4 with target 10 shows 40. The clamp caps the display at 100
                // once hoverTime passes the target.
                uiManager.trainingHud.progressPieChart.progress = Mathf.RoundToInt(Mathf.Clamp(m_HoverTime / m_TargetHoverTime, 0.0f, 1.0f) * 100.0f);
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than rethrown, so Update runs again on the next
                // frame.
                Debug.LogException(e);
            }
        }

        void FixedUpdate()
        {
            SetupCollisionPlane();
        }
    }
}
