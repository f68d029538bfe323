/*
 * Serializable hover tuning identified by a label: rotation speed and offset, a gravity vector
 * with its multiplier, hover force and height, throttle and brake multipliers, side slip and
 * linear damping. Most of these start at 1.0, 0.1 or 0.01; rotationSpeed and graivtyMultiplier
 * start at zero.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class hover_data
        {
            public float rotationSpeed;
            public string label = string.Empty;
            public vec4 gravity = vec4.zero;
            public float graivtyMultiplier = 0.0f;
            public vec4 rotationOffset = vec4.zero;
            public float throttleSpeedMultiplier = 0.01f;
            public float hoverForce = 1.0f;
            public float hoverHeight = 0.1f;
            public float brakeForceMultiplier = 0.01f;
            public float sideSlipCoefficient = 1.0f;
            public float linearDamping = 1.0f;
        }
    }
}
