/*
 * Serializable physics descriptions. rigid_body gathers mass, drag, gravity and solver settings, a
 * layer with further layers, bounds, and one list per collider shape. constraint_data joins two
 * actors or bodies through local positions, orientations and per-axis motion ints. Alongside these
 * are friction and restitution values, buoyancy settings, a model-wide layer pair, an actor with
 * its transform, an event bundling actor, component and string data, and start and end points for
 * debug lines. Every reference field is created at construction.
 */
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class physics_material
        {
            public float staticFriction     = 1.0f;
            public float dynamicFriction    = 1.0f;
            public float restitution        = 0.1f;
            public float roughness;
        }

        [System.Serializable]
        public class bounds_data
        {
            public vec4 minExtents = new vec4();
            public vec4 maxExtents = new vec4();
        }
        
        [System.Serializable]
        public class constraint_data
        {
            public int type = 0;
            public int motionAxisX = 0;
            public int motionAxisY = 0;
            public int motionAxisZ = 0;
            public int motionTwist = 0;
            public int motionSwing1 = 0;
            public int motionSwing2 = 0;
            public int actorA = 0;
            public int actorB = 0;
            public int rigidBodyA = 0;
            public int rigidBodyB = 0;
            public vec4 localPositionA = new vec4();
            public vec4 localPositionB = new vec4();
            /// <summary>
            /// Orientations default to (0, 0, 0, 1), which read as an x, y, z, w quaternion is the
            /// identity rotation. Positions use the parameterless vec4 constructor.
            /// </summary>
            public vec4 localOrientationA = new vec4(0.0f, 0.0f, 0.0f, 1.0f);
            public vec4 localOrientationB = new vec4(0.0f, 0.0f, 0.0f, 1.0f);
        }

        [System.Serializable]
        public class rigid_body
        {
            /// <summary>
            /// Defaults give a static, non-kinematic body of mass 1 that uses gravity, with 10
            /// solver iterations and angular drag 0.05.
            /// </summary>
            public int          numSolverIterations = 10;
            public float        mass = 1.0f;
            public float        drag = 0.0f;
            public float        angularDrag = 0.05f;
            public bool         useGravity = true;
            public bool         isKinematic = false;
            public bool         isStatic = true;
            public bool         autoWind = true;
            public bool         autoBouyancy = true;
            // layer
            public layer_data   layer = new layer_data();  
            /// <summary>
            /// collidableLayers is a list of further layer_data entries, each of whose values
            /// defaults to -1 like the body's own layer.
            /// </summary>
            public List<layer_data> collidableLayers = new List<layer_data>();           
            public bounds_data  bounds = new bounds_data();
            
            /// <summary>
            /// Each primitive shape has its own typed list. Each compound entry holds the same five
            /// primitive lists again, so shapes nest at most one level down.
            /// </summary>
            public List<sphere_collider>  sphereColliders = new List<sphere_collider>();
            public List<plane_collider>   planeColliders = new List<plane_collider>();
            public List<box_collider>     boxColliders = new List<box_collider>();
            public List<mesh_collider>    meshColliders = new List<mesh_collider>();
            public List<terrain_collider> terrainColliders = new List<terrain_collider>();
            public List<compond_collider> compondColliders = new List<compond_collider>();

        }

        [System.Serializable]
        public class model_layer_data
        {
            public layer_data layer = new layer_data();  
            public List<layer_data> collidableLayers = new List<layer_data>();                       
        }

        [System.Serializable]
        public class buoyancy_data
        {
            public int actorId = 0;
            public bool isConcave = false;
            /// <summary>
            /// Defaults are density 700, 2 slices per axis, a voxel limit of 16 and a wave velocity
            /// of 0.05.
            /// </summary>
            public float density = 700.0f;
            public int slicesPerAxis = 2;
            public int voxelsLimit = 16;
            public float waveVelocity = 0.05f;
        }

        [System.Serializable]
        public class actor_data
        {
            public int actorId = 0;
            public string actorName = string.Empty;
            public transform_data transformData = new transform_data();
        }

        [System.Serializable]
        public class actor_event_data
        {
            /// <summary>
            /// All four payload parts exist from construction, so an event can fill any subset of
            /// them and the rest are still non-null.
            /// </summary>
            public string eventName = string.Empty;
            public actor_data actorData = new actor_data();
            public component_event_data componentData = new component_event_data();
            public component_data modelComponentData = new component_data();
            public List<string> strData = new List<string>();
        }

        [System.Serializable]
        public class debug_draw
        {
            public int id;
            public vec4 start = new vec4();
            public vec4 end = new vec4();
        }
    }
} // end of namespaces
