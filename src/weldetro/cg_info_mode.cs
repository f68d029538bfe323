/*
 * Serializable record of mass and control surface values (left and right aileron, elevator and
 * flap, plus rudder), with a free-form float list that starts empty.
 */
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class cg_info_mode
        {
            public float    mass;
            public float    ailLeft;
            public float    ailRight;
            public float    elevLeft;
            public float    elevRight;
            public float    rudder;
            public float    flapLeft;
            public float    flapRight;
            public List<float> data = new List<float>();
        }
    }
}
