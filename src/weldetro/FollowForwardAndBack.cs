/*
 * Moves a follow target back and forth behind the model's start position. Each frame, two points
 * along the start rotation's back direction go through GetHitPosition: one at distanceFromStart
 * and one 10 units further. A 0–1 parameter then ping-pongs between them.
 */
using UnityEngine;

namespace weldetro
{
    public class FollowForwardAndBack : FollowTrainingGame
    {
        private float m_AnimTime;

        private Vector3 m_StartPoint = Vector3.zero;
        private Vector3 m_EndPoint = Vector3.zero;

        private bool m_bForward = true;

        public override void Start()
        {
            base.Start();
        }

        public override void UpdateAnimation()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            Vector3 startPosition = appManager.modelStartPosition;
            Quaternion startRot = appManager.modelStartRotation;

            Vector3 start = startPosition + startRot * -Vector3.forward * distanceFromStart;
            Vector3 end = startPosition + startRot * -Vector3.forward * (distanceFromStart + 10.0f);

            m_StartPoint = GetHitPosition(start);
            m_EndPoint = GetHitPosition(end);

            float animSpeed = 0.1f;

            if (m_bForward)
            {
                // With followSpeed 2 at 60 fps the step is 2 × 1/60 × 0.1 ≈ 0.0033 per frame, so
                // one sweep takes about five seconds.
                m_AnimTime += followSpeed * Time.smoothDeltaTime * animSpeed;

                if (m_AnimTime > 1.0f)
                {
                    m_bForward = false;
                }
            }
            else
            {
                m_AnimTime -= followSpeed * Time.smoothDeltaTime * animSpeed;

                if (m_AnimTime < 0.0f)
                {
                    m_bForward = true;
                }
            }

            // Lerp clamps its parameter, so an overshoot just past 0 or 1 holds the end point for
            // that frame while the direction flips.
            Vector3 p = Vector3.Lerp(m_StartPoint, m_EndPoint, m_AnimTime);
            hitPos = GetHitPosition(p + Vector3.up * 3.0f);
            transform.position = hitPos;
        }
    }
}
