/*
 * Chooses which LOD object is shown from how much of the screen the object's bounds cover.
 * UpdateLOD is the public entry point: it projects the eight corners of the local-space bounds
 * through the main camera to get a coverage percentage and stores it in screenCoverage. SelectLOD
 * then turns that percentage into lodLevel and the selected LOD, and activates only that LOD's
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIBETRO
{
    [ExecuteInEditMode]
    public class GameObjectLOD : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs a GameObject with a screen-coverage threshold, in percent, that
        /// SelectLOD compares against the current coverage.
        /// </summary>
        [Serializable]
        public class LOD
        {
            public GameObject gameObject;
            public float screenCoverage;
            public float cameraDistance;
        }

        public enum LodTechnique
        {
            CameraDistance,
            ScreenCoverage
        }

        [SerializeField] private int m_LodLevel;
        [SerializeField] private LOD m_SelectedLod;
        [SerializeField] private List<LOD> m_Lods = new List<LOD>();
        [SerializeField] private LodTechnique m_LodTechnique = LodTechnique.ScreenCoverage;
        [SerializeField] private Bounds m_Bounds = new Bounds();
        /// <summary>
        /// Percentage of the screen area, from 0 to 100, overwritten by each UpdateLOD call.
        /// </summary>
        [SerializeField] private float m_ScreenCoverage = 100.0f;

        public float screenCoverage
        {
            get => m_ScreenCoverage;
            set => m_ScreenCoverage = value;
        }

        public int lodLevel
        {
            get => m_LodLevel;
            set => m_LodLevel = value;
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public List<LOD> lods
        {
            get => m_Lods;
            set => m_Lods = value;
        }

        // Use this for initialization
        private void Start()
        {
        }

        private void SelectLOD()
        {
            // With zero or one entry, nothing is chosen and no object's active state changes.
            if (lods.Count <= 1) return;

            lodLevel = 0;

            var last = lods[lods.Count - 1];

            // If even the last threshold exceeds the coverage, for example 10 against a coverage
            // of 5, the last LOD is taken directly without scanning.
            if (last.screenCoverage > screenCoverage)
            {
                lodLevel = lods.Count - 1;
            }
            else
            {
                // The loop keeps the last index whose threshold is still at or above the coverage,
                // so thresholds 100, 50, 10 with a coverage of 30 end on index 1. If none
                // qualifies, lodLevel stays 0, and the threshold at index 0 is never compared.
                for (var l = 1; l < lods.Count; l++)
                {
                    var curr = lods[l];
                    if (curr.screenCoverage >= screenCoverage) lodLevel = l;
                }
            }

            m_SelectedLod = lods[lodLevel];

            foreach (var lod in m_Lods)
            {
                // Entries are matched by GameObject, so any entry sharing the selected object
                // stays active and all others are switched off.
                if (lod.gameObject != m_SelectedLod.gameObject)
                {
                    lod.gameObject.SetActive(false);
                    continue;
                }

                if (m_SelectedLod.gameObject) m_SelectedLod.gameObject.SetActive(true);
            }
        }

        public void UpdateLOD()
        {
            screenCoverage = CalcScreenPercentage();
            SelectLOD();
        }

        private float CalcScreenPercentage()
        {
            // Screen Xmin/Xmax and Ymin/Ymax where the object is displayed
            var minX = float.PositiveInfinity;
            var minY = float.PositiveInfinity;
            var maxX = float.NegativeInfinity;
            var maxY = float.NegativeInfinity;

            var b = bounds;
            var center = b.center;
            var extents = b.extents;
            // BoundsPoint which will be transformed for Corner Points
            var boundsArray = new[]
            {
                new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z),
                new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z),
                new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z),
                new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z),

                new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z),
                new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z),
                new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z),
                new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)
            };

            for (var i = 0; i < boundsArray.Length; i++)
            {
                var cnPoint = boundsArray[i];

                // The corners are built in local space, so they go through the object's transform
                // before being projected to pixel coordinates.
                cnPoint = transform.TransformPoint(cnPoint);

                cnPoint = Camera.main.WorldToScreenPoint(cnPoint);

                if (cnPoint.x > maxX)
                    maxX = cnPoint.x;
                if (cnPoint.x < minX)
                    minX = cnPoint.x;
                if (cnPoint.y > maxY)
                    maxY = cnPoint.y;
                if (cnPoint.y < minY)
                    minY = cnPoint.y;

                // Clamping inside the loop keeps the running extremes within the screen rectangle,
                // so parts projected off-screen add no area.
                minX = Mathf.Clamp(minX, 0, Screen.width);
                maxX = Mathf.Clamp(maxX, 0, Screen.width);
                minY = Mathf.Clamp(minY, 0, Screen.height);
                maxY = Mathf.Clamp(maxY, 0, Screen.height);
            }

            var width = maxX - minX;
            var height = maxY - minY;

            var screenSize = width * height;

            // For example, a 960 by 540 pixel rectangle on a 1920 by 1080 screen gives 518400 /
            // 2073600 * 100 = 25.
            var screenPercentage = screenSize / (Screen.width * Screen.height) * 100;

            return screenPercentage;
        }
    }
}
