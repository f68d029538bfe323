/*
 * Moves a follow target side to side across the model's start heading. Each frame, two points go
 * through GetHitPosition: both lie distanceFromStart behind the start position, 10 units to the
 * left and right in the start rotation's frame. A 0–1 parameter then ping-pongs between them.
 */
using UnityEngine;

namespace weldetro
{
    public class FollowSideToSide : FollowTrainingGame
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

            // The offset is rotated as a whole, so the sweep stays perpendicular to the start
            // heading. With identity start rotation this gives x −10 and +10 at z
            // −distanceFromStart.
            Vector3 start = startPosition + startRot * (-Vector3.forward * distanceFromStart + Vector3.right * -10.0f);
            Vector3 end = startPosition + startRot * (-Vector3.forward * distanceFromStart + Vector3.right * 10.0f);

            m_StartPoint = GetHitPosition(start);
            m_EndPoint = GetHitPosition(end);

            float animSpeed = 0.1f;

            if (m_bForward)
            {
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

            Vector3 p = Vector3.Lerp(m_StartPoint, m_EndPoint, m_AnimTime);
            // The lerped point is raised 3 units before going to GetHitPosition, and the result is
            // stored in hitPos and used as this object's position.
            hitPos = GetHitPosition(p + Vector3.up * 3.0f);
            transform.position = hitPos;
        }
    }
}
