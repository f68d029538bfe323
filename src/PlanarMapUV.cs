/*
 * Writes a planar projection into the second UV channel on Start: each vertex's world X and Z,
 * divided by 1000, become its uv2.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanarMapUV : MonoBehaviour
{
    public PlanarMapUV()
    {
        
    }
    public void PlanarMapUV2()
    {
//屏幕坐标（Screen position）是后处理或GUI组件使用的二维位置矢量，单位是屏幕的像素。
//世界坐标（World position）是物体所在的位置坐标，每个物体计算的位置相当于是距离世界原点的距离，是绝对位置
        var filter = GetComponent<MeshFilter>();
        if (filter)
        {
            var mesh = filter.mesh;
            var vertices = mesh.vertices;
            Vector2[] newUV = new Vector2[vertices.Length];

            for (var i = 0; i < newUV.Length; ++i)
            {
                var pos = vertices[i];
                pos = transform.TransformPoint(pos);
                var scale = 1000f;

                // For example, a vertex at world x 500, z -250 gets a uv2 of (0.5, -0.25).
                newUV[i] = new Vector2(pos.x / scale, pos.z / scale);

            }
            mesh.uv2 = newUV;
        }
    }
    private void Start()
    {
        
        PlanarMapUV2();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnPreprocessModel(GameObject obj)
    {
        var modiferMeshFilter = obj.GetComponent<MeshFilter>();
        var uv2List = new List<Vector2>();
        // Copies UV channel 1 (uv2) of the shared mesh into channel 3, so the change reaches every
        // object using that mesh.
        modiferMeshFilter.sharedMesh.GetUVs(1, uv2List);
        modiferMeshFilter.sharedMesh.SetUVs(3, uv2List);
    }

}
