namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// Four floats as written to JSON: positions and sizes use x, y, z (w = 0), orientations
        /// are quaternions in x, y, z, w. The JSON form of WeldetroVec.
        /// </summary>
        [System.Serializable]
        public class vec4
        {
            public float x;
            public float y;
            public float z;
            public float w;

            public vec4()
            {
            }

            /// <summary>
            /// The three-value form leaves w at 0.
            /// </summary>
            public vec4(float fX, float fY, float fZ)
            {
                x = fX; y = fY; z = fZ;
            }

            public vec4(float fX, float fY, float fZ, float fW)
            {
                x = fX; y = fY; z = fZ; w = fW;
            }

            /// <summary>
            /// A new instance on every read, so a field initialised from it is never shared.
            /// </summary>
            public static vec4 zero
            {
                get { return new vec4(); }
            }
        }

        /// <summary>
        /// Position, orientation (quaternion) and scale, plus rotation as Euler angles in degrees.
        /// A new one is the identity transform: unrotated, scale 1.
        /// </summary>
        [System.Serializable]
        public class transform_data
        {
            public vec4 position = new vec4();
            public vec4 orientation = new vec4(0.0f, 0.0f, 0.0f, 1.0f);
            public vec4 scale = new vec4(1.0f, 1.0f, 1.0f);
            public vec4 rotation = new vec4();
        }
    }
}
