/*
 * Creates a Mesh from vertex, UV and triangle lists and returns it in an array with splits *
 * splits slots, of which only the first is set. The two static SaveMesh overloads have empty
 * bodies.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace PRIBETRO
{
    public class FBMeshUtil : MonoBehaviour
    {
        
        public Mesh[] GetMeshChunks(int width, int length, int splits)
        {

            // Integer division truncates, so width 10 with splits 3 gives 3, and splits of 0
            // throws a DivideByZeroException.
            int splitWidth = width / splits;
            int splitLength = length / splits;
            Mesh[] meshes = new Mesh[splits * splits];

            Mesh mesh = new Mesh();
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();

            for (int z = 0; z < splitLength; z++)
            {
                for (int x = 0; x <= splitWidth; x++)
                {
                    var index = (z * width) + x;
               }

                if (z < splitLength - 1)
                {
                    for (int i = 0; i < splitWidth * 6; i++)
                {
                    var index = (z * (width - 6))  + i;
                    }
                }
            }

            //now apply this data to your Mesh
            mesh.vertices = vertices.ToArray();
            // Vertices must be assigned before triangles, because Unity checks each triangle index
            // against the current vertex count.
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            meshes[0] = mesh;
            return meshes;
        }

        public static void SaveMesh(string path, Mesh mesh, bool makeNewInstance, bool optimizeMesh)
        {
        }

        public static void SaveMesh(string path, Mesh mesh, bool makeNewInstance, bool optimizeMesh, bool weld)
        {

        }
    }
}
