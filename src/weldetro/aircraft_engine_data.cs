/*
 * Serializable engine record for an aircraft attachment. It inherits the controllable flag, name
 * and local transform from aircraft_attachment_data. It adds RPM range and lerp speed, pitch at
 * idle and at maximum RPM, run volume, an int engine state, propwash speed and thrust. Every
 * numeric field starts at zero.
 */
namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class aircraft_engine_data : aircraft_attachment_data
        {
            public float rpmToUseFastProp       = 0.0f;
            public float idleRPM                = 0.0f;
            public float maxRPM                 = 0.0f;
            public float forceAtMaxRPM          = 0.0f;
            public float rpmToAddPerKTOfSpeed   = 0.0f;
            public float rpmLerpSpeed           = 0.0f;
            public float pitchAtIdleRPM         = 0.0f;
            public float pitchAtMaxRPM          = 0.0f;
            public float currentRPM             = 0.0f;
            public float desiredRPM             = 0.0f;
            public float engineRunVolume        = 0.0f;
            public int currentEngineState       = 0;
            public float propwashSpeed          = 0.0f;
            /// <summary>
            /// The propeller pivot is stored twice, as world and local transform_data, and both are
            /// created at construction. The rotate axis and thrust start at vec4.zero.
            /// </summary>
            public transform_data worldAnimatedPropellerPivot = new transform_data();
            public transform_data localAnimatedPropellerPivot = new transform_data();
            public vec4 animatedPropellerPivotRotateAxis = vec4.zero;
            public vec4 thrust = vec4.zero;
        }
    }
}
