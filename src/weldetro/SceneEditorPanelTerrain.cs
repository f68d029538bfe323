/*
 * Terrain panel whose two inspector buttons forward terrain generation and clearing to
 * SceneEditorManager, and do nothing when no manager instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;
using colorpicker;

namespace weldetro
{
    public class SceneEditorPanelTerrain : SceneEditorPanel
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }


        #region Private Methods
        [Button]
        private void GenerateTerrain()
        {
            SceneEditorManager em = SceneEditorManager.instance;
            if(em)
            {
                em.GenerateTerrain();
            }
        }

        /// <summary>
        /// Forwards to the manager's ClearAll, so what gets removed is decided there.
        /// </summary>
        [Button]
        private void ClearAll()
        {
            SceneEditorManager em = SceneEditorManager.instance;
            if (em)
            {
                em.ClearAll();
            }
        }
        #endregion
    }
} // namespace weldetro
