/*
 * A serializable record pairing one Terrain with five materials, one for each quality level from
 * ultra low to ultra high; Scenery keeps an array of these for the inspector.
 */
using UnityEngine;

using PRIBETRO;

namespace weldetro
{
    [System.Serializable]
    public class TerrainLOD
    {
        public Terrain m_Terrain;
        public Material m_UltraHighMaterial;
        public Material m_HighMaterial;
        public Material m_MediumMaterial;
        public Material m_LowMaterial;
        public Material m_UltraLowMaterial;

        private void UpdateSettings()
        {
            ApplicationManager appl = ApplicationManager.instance;
            if (appl != null)
            {
            }
        }
    }
}
