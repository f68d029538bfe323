/*
 * Spins the object about the world up axis every frame, at m_rotateSpeed degrees per second.
 */
using UnityEngine;

namespace DynamicShadowProjector.Sample
{
    /// <summary>
    /// Rotation to the Y axis.
    /// </summary>
    public class Rotate : MonoBehaviour
    {
        public float m_rotateSpeed = 90.0f;

        void Update()
        {
            // Multiplying on the left applies the turn in world space.
            transform.rotation = Quaternion.AngleAxis(m_rotateSpeed * Time.deltaTime, Vector3.up) * transform.rotation;
        }
    }
}
