using System.IO;
using UnityEngine;
using System;

#if UNITY_EDITOR

using UnityEditor;

#endif // UNITY_EDITOR

namespace weldetro
{
    public class CollisionUtil {
        public static void WriteTerrainFile(string filePath, int width, int height, Vector3 terrainSize, Vector3 heightScale, float[] heights)
        {
            try
            {
                FileStream fstream = new FileStream(filePath, FileMode.OpenOrCreate);
                BinaryWriter writer = new BinaryWriter(fstream);

                writer.Write(terrainSize.x);
                writer.Write(terrainSize.y);
                writer.Write(terrainSize.z);
                writer.Write(heightScale.x);
                writer.Write(heightScale.y);
                writer.Write(heightScale.z);
                writer.Write(width);
                writer.Write(height);
                
                for(int i=0; i<heights.Length; ++i)
                {
                    float val = heights[i];

                    writer.Write(val);
                }

                fstream.Flush();
                fstream.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        public static void WriteMeshFile(string filePath, Mesh mesh)
        {
            try
            {
                string modelName = "";

                FileStream fstream = new FileStream(filePath, FileMode.OpenOrCreate);
                BinaryWriter writer = new BinaryWriter(fstream);

                Vector3[] vec = mesh.vertices;
                writer.Write(vec.Length);

                if(modelName.Contains("blend")) 
                {
                    Quaternion rot = Quaternion.AngleAxis(0.0f, new Vector3(1.0f, 0.0f, 0.0f));

                    for (int i=0; i<vec.Length; ++i)
                    {
                        Vector3 v = rot * vec[i];
                        writer.Write(v.x);
                        writer.Write(v.y);
                        writer.Write(v.z);
                    }
                }
                else
                {
                    for (int i=0; i<vec.Length; ++i)
                    {
                        Vector3 v = vec[i];
                        writer.Write(v.x);
                        writer.Write(v.y);
                        writer.Write(v.z);
                    }
                }

                writer.Write(mesh.subMeshCount);
                int subCount = mesh.subMeshCount;
                for(int i=0; i<subCount; ++i)
                {
                    int[] indices = mesh.GetIndices(i);
                    writer.Write(indices.Length);
                    int indexCount = indices.Length;
                    for(int t=0; t<indexCount; ++t)
                    {
                        writer.Write(indices[t]);
                    }
                }

                fstream.Flush();
                fstream.Close();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }
        }

        public static void createComponentCollisionData(ref GameObject go)
        {
            WeldetroCompoundCollider cc = go.GetComponent<WeldetroCompoundCollider>();
            if(cc)
            {
                WeldetroCollider[] colliders = cc.colliders;
                foreach(WeldetroCollider c in colliders)
                {
                    WeldetroMeshCollider mc = c as WeldetroMeshCollider;
                    if(mc)
                    {
                        Mesh m = mc.sharedMesh;
                        if(m)
                        {
                            string projectPath = Application.dataPath;
                            string scenePath = "PROJECT_PATH";
                            string sceneExtension = ".unity";
                            string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                        
                            string modelname = mc.gameObject.name + ".collisionmesh";
                            if(m.name != "CombineMesh" && m.name != string.Empty)
                            {
                                modelname = mc.collisionMeshName + ".collisionmesh";
                            }

                            string path = projectPath + "/../media/collision/" + sceneName;
                            System.IO.Directory.CreateDirectory(path);
                            string output = path + "/" + modelname;

                            WriteMeshFile(output, m);
                        }
                    }
                }
            }
        }
        
        public static void WriteGameObjectFile(GameObject go)
        {
            Transform goTransform = go.transform;

            MeshCollider mc = go.GetComponent<MeshCollider>();
            if(mc)
            {
                Mesh m = mc.sharedMesh;
                if(m)
                {
                    string projectPath = Application.dataPath;
                    string scenePath = "PROJECT_PATH";
                    string sceneExtension = ".unity";
                    string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                    
                    string modelname = m.name + ".collisionmesh";
                    
                    string path = projectPath + "/../media/collision/" + sceneName;
                    System.IO.Directory.CreateDirectory(path);
                    string output = path + "/" + modelname;

                    WriteMeshFile(output, m);
                }
            }

            createComponentCollisionData(ref go);

            WeldetroMeshCollider smc = go.GetComponent<WeldetroMeshCollider>();
            if(smc)
            {
                Mesh m = smc.sharedMesh;
                if(m)
                {
                    string projectPath = Application.dataPath;
                    string scenePath = "PROJECT_PATH";
                    string sceneExtension = ".unity";
                    string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                
                    string modelname = go.name + ".collisionmesh";
                    if(m.name != "CombineMesh")
                    {
                        modelname = smc.collisionMeshName + ".collisionmesh";
                    }

                    string path = projectPath + "/../media/collision/" + sceneName;
                    System.IO.Directory.CreateDirectory(path);
                    string output = path + "/" + modelname;

                    WriteMeshFile(output, m);
                }
            }

            TerrainCollider tc = go.GetComponent<TerrainCollider>();
            if(tc)
            {
                TerrainData mTerrain = tc.terrainData;

                Vector3 terrainSize = mTerrain.size;

                float[,] heights2d = mTerrain.GetHeights(0, 0, mTerrain.heightmapWidth, mTerrain.heightmapHeight);
                float[] heights = new float[mTerrain.heightmapWidth * mTerrain.heightmapHeight];

                int counter = 0;
                for(int z=0; z<mTerrain.heightmapWidth; z++)
                {
                    for(int x=0; x<mTerrain.heightmapWidth; x++)
                    {
                        heights[counter] = heights2d[z, x];
                        counter += 1;
                    }
                }

                string projectPath = Application.dataPath;
                string scenePath = "PROJECT_PATH";
                string sceneExtension = ".unity";
                string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                
                string modelname = mTerrain.name + ".collisionterrain";

                string path = projectPath + "/../media/collision/" + sceneName;
                System.IO.Directory.CreateDirectory(path);
                string output = path + "/" + modelname;

                WriteTerrainFile(output, mTerrain.heightmapWidth, mTerrain.heightmapHeight, terrainSize, mTerrain.heightmapScale, heights);
            }

            WeldetroTerrainCollider stc = go.GetComponent<WeldetroTerrainCollider>();
            if(stc)
            {
                TerrainData mTerrain = stc.terrainData;

                Vector3 terrainSize = mTerrain.size;
                stc.collisionMeshName = mTerrain.name;

                float[,] heights2d = mTerrain.GetHeights(0, 0, mTerrain.heightmapWidth, mTerrain.heightmapHeight);
                float[] heights = new float[mTerrain.heightmapWidth * mTerrain.heightmapHeight];

                int counter = 0;
                for(int z=0; z<mTerrain.heightmapWidth; z++)
                {
                    for(int x=0; x<mTerrain.heightmapWidth; x++)
                    {
                        heights[counter] = heights2d[z, x];
                        counter += 1;
                    }
                }

                string projectPath = Application.dataPath;
                string scenePath = "PROJECT_PATH";
                string sceneExtension = ".unity";
                string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                
                string modelname = mTerrain.name + ".collisionterrain";

                string path = projectPath + "/../media/collision/" + sceneName;
                System.IO.Directory.CreateDirectory(path);
                string output = path + "/" + modelname;

                WriteTerrainFile(output, mTerrain.heightmapWidth, mTerrain.heightmapHeight, terrainSize, mTerrain.heightmapScale, heights);
            }

            for(int i=0; i<goTransform.childCount; ++i)
            {
                Transform child = goTransform.GetChild(i);

                WriteGameObjectFile(child.gameObject);
            }

        }

        public static void WriteModelGameObjectFile(GameObject go, string modelName)
        {
            Transform goTransform = go.transform;

            MeshCollider mc = go.GetComponent<MeshCollider>();
            if(mc)
            {
                Mesh m = mc.sharedMesh;
                if(m)
                {
                    string projectPath = Application.dataPath;
                    string scenePath = "PROJECT_PATH";
                    string sceneExtension = ".unity";
                    string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                    sceneName = modelName;
                    
                    string modelname = go.name + "_" + m.name + ".collisionmesh";
                    
                    string path = projectPath + "/../media/collision/" + sceneName;
                    System.IO.Directory.CreateDirectory(path);
                    string output = path + "/" + modelname;

                    WriteMeshFile(output, m);
                }
            }

            createComponentCollisionData(ref go);

            WeldetroMeshCollider smc = go.GetComponent<WeldetroMeshCollider>();
            if(smc)
            {
                Mesh m = smc.sharedMesh;
                if(m)
                {
                    smc.collisionMeshName = m.name;
                    string projectPath = Application.dataPath;
                    string scenePath = "PROJECT_PATH";
                    string sceneExtension = ".unity";
                    string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                    sceneName = modelName;
                
                    string modelname = go.name + ".collisionmesh";
                    if(string.IsNullOrEmpty(go.name))
                        modelname = "unknown" + Time.realtimeSinceStartup;
                    
                    string path = projectPath + "/../media/collision/" + sceneName;
                    System.IO.Directory.CreateDirectory(path);
                    string output = path + "/" + modelname;

                    WriteMeshFile(output, m);
                }
            }

            TerrainCollider tc = go.GetComponent<TerrainCollider>();
            if(tc)
            {
                TerrainData mTerrain = tc.terrainData;

                Vector3 terrainSize = mTerrain.size;

                float[,] heights2d = mTerrain.GetHeights(0, 0, mTerrain.heightmapWidth, mTerrain.heightmapHeight);
                float[] heights = new float[mTerrain.heightmapWidth * mTerrain.heightmapHeight];

                int counter = 0;
                for(int z=0; z<mTerrain.heightmapWidth; z++)
                {
                    for(int x=0; x<mTerrain.heightmapWidth; x++)
                    {
                        heights[counter] = heights2d[z, x];
                        counter += 1;
                    }
                }

                string projectPath = Application.dataPath;
                string scenePath = "PROJECT_PATH";
                string sceneExtension = ".unity";
                string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                sceneName = modelName;
                
                string modelname = mTerrain.name + ".collisionterrain";

                string path = projectPath + "/../media/collision/" + sceneName;
                System.IO.Directory.CreateDirectory(path);
                string output = path + "/" + modelname;

                WriteTerrainFile(output, mTerrain.heightmapWidth, mTerrain.heightmapHeight, terrainSize, mTerrain.heightmapScale, heights);
            }

            WeldetroTerrainCollider stc = go.GetComponent<WeldetroTerrainCollider>();
            if(stc)
            {
                TerrainData mTerrain = stc.terrainData;

                Vector3 terrainSize = mTerrain.size;
                stc.collisionMeshName = mTerrain.name;

                float[,] heights2d = mTerrain.GetHeights(0, 0, mTerrain.heightmapWidth, mTerrain.heightmapHeight);
                float[] heights = new float[mTerrain.heightmapWidth * mTerrain.heightmapHeight];

                int counter = 0;
                for(int z=0; z<mTerrain.heightmapWidth; z++)
                {
                    for(int x=0; x<mTerrain.heightmapWidth; x++)
                    {
                        heights[counter] = heights2d[z, x];
                        counter += 1;
                    }
                }

                string projectPath = Application.dataPath;
                string scenePath = "PROJECT_PATH";
                string sceneExtension = ".unity";
                string sceneName = scenePath.Substring(0, scenePath.Length - sceneExtension.Length);
                sceneName = modelName;
                
                string modelname = mTerrain.name + ".collisionterrain";

                string path = projectPath + "/../media/collision/" + sceneName;
                System.IO.Directory.CreateDirectory(path);
                string output = path + "/" + modelname;

                WriteTerrainFile(output, mTerrain.heightmapWidth, mTerrain.heightmapHeight, terrainSize, mTerrain.heightmapScale, heights);
            }

            for(int i=0; i<goTransform.childCount; ++i)
            {
                Transform child = goTransform.GetChild(i);

                WriteModelGameObjectFile(child.gameObject, modelName);
            }

        }
    }
}
