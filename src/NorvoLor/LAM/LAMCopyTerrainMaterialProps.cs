/*
 * Once at start, passes the parent terrain's color paint texture (a gray texture when none is
 * set), world position and size to this object's renderer through a material property block. It
 * does nothing unless the terrain, the LAMTerrainTool and the renderer are all found.
 */
using UnityEngine;

namespace NorvoLor.LAM
{
    public class LAMCopyTerrainMaterialProps : MonoBehaviour
    {
        void Start()
        {
            Terrain t = GetComponentInParent<Terrain>();
            LAMTerrainTool tt = GetComponentInParent<LAMTerrainTool>();
            Renderer r = GetComponent<Renderer>();

            if (!t || !tt || !r)
                return;

            MaterialPropertyBlock pb = new MaterialPropertyBlock();
            pb.SetTexture("_LAM_ColoringLayer", tt.ColorPaintTexture ? tt.ColorPaintTexture : LAMTerrainTool.GetGrayTexture());
            pb.SetVector("_LAM_TerrainWorldPosition", t.transform.position);
            pb.SetVector("_LAM_TerrainSize", t.terrainData.size);

            GetComponent<Renderer>().SetPropertyBlock(pb);
        }
    }
}
