using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// The scene's image effect and terrain settings object. It is told which camera is the main
    /// one whenever the camera manager switches cameras, and which terrains a scenery has when it
    /// loads; it is disabled in the workbench.
    /// </summary>
    public class AdjustSettingsManager : MonoBehaviour
    {
        [SerializeField] private Camera m_MainCamera;
        [SerializeField] private Terrain[] m_Terrains = new Terrain[0];

        public void SetMainCamera(Camera camera)
        {
            m_MainCamera = camera;
        }

        public void SetMainTerrain(Terrain[] terrains)
        {
            m_Terrains = terrains;
        }
    }
}
