using UnityEngine;
using System.Linq; // Get sum of array elements

/// <summary>
/// Editor tool that rebuilds the terrain splatmap from height, steepness and normal; it needs at
/// least four alpha layers.
/// </summary>
public class AssignSplatMap : MonoBehaviour {

    public void Splat()
    {
        Terrain terrain = GetComponent<Terrain>();
        TerrainData terrainData = terrain.terrainData;

        var splatMap = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

        for (int y = 0; y < terrainData.alphamapHeight; y++)
        {
            for (int x = 0; x < terrainData.alphamapWidth; x++)
            {
                // Converts the alphamap cell to a 0..1 coordinate so it can address the heightmap
                // and normal queries at a different resolution.
                float y_01 = (float)y / (float)terrainData.alphamapHeight;
                float x_01 = (float)x / (float)terrainData.alphamapWidth;
                float height = terrainData.GetHeight(Mathf.RoundToInt(y_01 * terrainData.heightmapHeight), Mathf.RoundToInt(x_01 * terrainData.heightmapWidth));
                var normal = terrainData.GetInterpolatedNormal(y_01, x_01);
                float steepness = terrainData.GetSteepness(y_01, x_01); // 0 = completely flat, 90 = cliff straight up

                // Setup an array to record the mix of texture weights at this point
                float[] splatWeights = new float[terrainData.alphamapLayers];

                // bump everything up a little to zero array
                splatWeights[0] = 0.5f;


                // Nonzero only where height is within one unit of the value heightmapHeight,
                // because Clamp01 caps the difference.
                splatWeights[1] = Mathf.Clamp01(terrainData.heightmapHeight - height);
                // Falls from 1 to 0 as steepness squared reaches a fifth of heightmapHeight; with
                // 513 that limit is 102.6, about 10 degrees.
                splatWeights[2] = 1.0f - Mathf.Clamp01(steepness * steepness / (terrainData.heightmapHeight  / 5.0f));
                // Grows with height on surfaces whose normal has a positive z component; a
                // negative z gives 0.
                splatWeights[3] = height * Mathf.Clamp01(normal.z);



                // Sum of all textures weights must add to 1, so calculate normalization factor from sum of weights
                float z = splatWeights.Sum();

                // Loop through each terrain texture
                for (int i = 0; i < terrainData.alphamapLayers; i++)
                {
                    // Normalize so that sum of all texture weights = 1
                    splatWeights[i] /= z;

                    // Assign this point to the splatmap array
                    splatMap[x, y, i] = splatWeights[i];
                }
            }
        }

        // Finally assign the new splatmap to the terrainData
        terrainData.SetAlphamaps(0, 0, splatMap);
    }

}
