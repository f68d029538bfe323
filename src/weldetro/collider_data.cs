/*
 * Serializable shape descriptions, each deriving from collider. A sphere is given by center and
 * radius, a plane by normal and distance, and a box by center and size. A mesh has vertex and
 * index lists, sub-meshes and a file path. A terrain has a flat height list with scale and size
 * vectors. concave_collider keeps its pieces as a list of mesh_collider entries.
 */
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class sphere_collider : collider
        {
            public vec4 center = new vec4();
            public float radius;
        }
        
        [System.Serializable]
        public class plane_collider : collider
        {
            public vec4 normal = new vec4();
            public float distance;
        }
        
        [System.Serializable]
        public class box_collider : collider
        {
            public vec4 center = new vec4();
            public vec4 size = new vec4();
        }
        
        [System.Serializable]
        public class mesh_collider : collider
        {
            public bool isConvex;
            public string filePath = string.Empty;
            public List<vec4> vertices = new List<vec4>();
            public List<int> indices = new List<int>();
            public List<sub_mesh_collider> subMeshes = new List<sub_mesh_collider>();
        }

        [System.Serializable]
        public class compond_collider : collider
        {
            public List<sphere_collider>    sphereColliders = new List<sphere_collider>();
            public List<plane_collider>     planeColliders = new List<plane_collider>();
            public List<box_collider>       boxColliders = new List<box_collider>();
            public List<mesh_collider>      meshColliders = new List<mesh_collider>();
            /// <summary>
            /// A compound holds one list for each of the five primitive kinds. It has no list for
            /// compound or concave colliders, so compounds cannot contain one another.
            /// </summary>
            public List<terrain_collider>   terrainColliders = new List<terrain_collider>();
        }
        
        [System.Serializable]
        public class concave_collider : collider
        {
            public List<mesh_collider> convexMeshes = new List<mesh_collider>();
        }
        
        [System.Serializable]
        public class terrain_collider : collider
        {
            public string filePath = string.Empty;
            public vec4 heightScale = new vec4();
            public vec4 terrainSize = new vec4();
            public vec4 size = new vec4();
            /// <summary>
            /// heightData is a flat float list that starts empty.
            /// </summary>
            public List<float> heightData = new List<float>();
        }
    }
} // end of namespaces
