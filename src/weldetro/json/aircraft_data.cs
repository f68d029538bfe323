using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// Fixed-wing rig written to the .modelrig file: centre of gravity, drag and the lists of
        /// wings, control surfaces, engines, wheels and prop wash.
        /// </summary>
        [System.Serializable]
        public class aircraft_data
        {
            public vec4 cgPosition = new vec4();
            public vec4 drag = new vec4();
            public List<aircraft_wing_data> wingData = new List<aircraft_wing_data>();
            public List<aircraft_control_surface_data> controlSurfaceData = new List<aircraft_control_surface_data>();
            public List<aircraft_engine_data> engineData = new List<aircraft_engine_data>();
            public List<aircraft_wheel_data> wheelData = new List<aircraft_wheel_data>();
            public List<aircraft_prop_wash_data> propWashData = new List<aircraft_prop_wash_data>();
        }

        /// <summary>
        /// One wing panel: size and section count, tip shape, edges and collider box, aerofoil and
        /// aerodynamic multipliers. A new panel is rectangular (tip as wide as the root) with its
        /// lift line at the quarter chord, and all multipliers 1.
        /// </summary>
        [System.Serializable]
        public class aircraft_wing_data : aircraft_attachment_data
        {
            public bool isMirror = false;
            public vec4 size = new vec4();
            public int sectionCount = 0;
            public vec4 subDivision = new vec4();
            public float wingTipWidthZeroToOne = 1.0f;
            public float wingTipSweep = 0.0f;
            /// <summary>
            /// Degrees.
            /// </summary>
            public float wingTipAngle = 0.0f;
            /// <summary>
            /// 0 is the trailing edge, 1 the leading edge.
            /// </summary>
            public float liftLineChordPosition = 0.75f;
            public float wingArea = 0.0f;
            public float cdOverride = 0.0f;
            public string aerofoilName = string.Empty;
            public float aoaMultiplier = 1.0f;
            public float clMultiplier = 1.0f;
            public float cdMultiplier = 1.0f;
            public float cmMultiplier = 1.0f;
            public vec4 wingBoxColliderMin = new vec4();
            public vec4 wingBoxColliderMax = new vec4();
            public vec4 wingRootLeadingEdge = new vec4();
            public vec4 wingRootTrailingEdge = new vec4();
            public vec4 wingTipLeadingEdge = new vec4();
            public vec4 wingTipTrailingEdge = new vec4();
        }

        /// <summary>
        /// A hinged control surface: hinge distances from the trailing edge at root and tip, the
        /// axis it turns about, the surface it belongs to (-1 none) and whether it is reversed.
        /// </summary>
        [System.Serializable]
        public class aircraft_control_surface_data : aircraft_attachment_data
        {
            public bool reverse = false;
            public float rootHingeDistanceFromTrailingEdge;
            public float tipHingeDistanceFromTrailingEdge;
            public vec4 modelRotationAxis = new vec4();
            public int surfaceId = -1;
            public float aoaMultiplier = 1.0f;
        }

        /// <summary>
        /// Prop wash from propwashSource over a wing: strength, and per wing section whether it is
        /// affected (1 or 0) and by how much.
        /// </summary>
        [System.Serializable]
        public class aircraft_prop_wash_data
        {
            public string name = string.Empty;
            public string propwashSource = string.Empty;
            public float strength;
            public List<int> affectedSections = new List<int>();
            public List<float> sectionMultipliers = new List<float>();
        }

        /// <summary>
        /// An aircraft wheel with its suspension and tyre friction (extremum and asymptote points
        /// of the forward and sideways slip curves).
        /// </summary>
        [System.Serializable]
        public class aircraft_wheel_data : aircraft_attachment_data
        {
            public float radius;
            public float mass;
            public float wheelDamping;
            public float suspensionDistance;
            public float springRate;
            public float suspensionDamper;
            public float forwardExtremumSlip;
            public float forwardExtrememValue;
            public float forwardAsymptoteSlip;
            public float forwardAsymptoteValue;
            public float forwardStiffness;
            public float sidewaysExtremumSlip;
            public float sidewaysAsymptoteSlip;
            public float sidewaysAsymptoteValue;
            public float sidewaysStiffness;
        }

        /// <summary>
        /// Truck rig written to the .modelrig file: its wheels.
        /// </summary>
        [System.Serializable]
        public class truck_data
        {
            public List<vehicle_wheel_data> wheelData = new List<vehicle_wheel_data>();
        }

        [System.Serializable]
        public class vehicle_wheel_data : vehicle_attachment_data
        {
        }
    }
}
