using System;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Level of detail of a model part: each level holds a mesh and the screen coverage (or the
    /// camera distance) from which it is used. The level is picked each frame against the main
    /// camera and its mesh is put in the part's MeshFilter; a level without a mesh keeps the
    /// current one.
    /// </summary>
    public class WeldetroLOD : MonoBehaviour
    {
        public enum EvalMode
        {
            CameraDistance,
            ScreenCoverage
        }

        [Serializable]
        public class LODLevelData
        {
            /// <summary>Highest coverage (0 to 1 of the screen) at which this level is used.</summary>
            public float m_fScreenCoverage;
            /// <summary>Camera distance from which this level is used.</summary>
            public float m_fMaxCameraDistance;
            /// <summary>Share of the full mesh's vertices this level was made with.</summary>
            public float m_fMeshVerticesAmount;
            public Mesh m_mesh;
            public int m_nColorEditorBarIndex;
        }

        [SerializeField] private List<LODLevelData> m_LODLevels = new List<LODLevelData>();
        [SerializeField] private EvalMode m_EvalMode = EvalMode.ScreenCoverage;
        [SerializeField] private float m_fMaxCameraDistance = 1000.0f;
        [SerializeField] private int m_nCurrentLOD = -1;

        /// <summary>
        /// Replaces the levels; with bRecurseIntoChildren the WeldetroLODs below this object get
        /// the same levels.
        /// </summary>
        public void SetLODLevels(List<LODLevelData> levels, EvalMode evalMode, float maxCameraDistance, bool bRecurseIntoChildren)
        {
            m_LODLevels = new List<LODLevelData>(levels);
            m_EvalMode = evalMode;
            m_fMaxCameraDistance = maxCameraDistance;
            m_nCurrentLOD = -1;

            if (bRecurseIntoChildren)
            {
                foreach (WeldetroLOD child in GetComponentsInChildren<WeldetroLOD>())
                {
                    if (child != this)
                    {
                        child.SetLODLevels(levels, evalMode, maxCameraDistance, false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the given level; a level outside the list is ignored.
        /// </summary>
        public void SwitchToLOD(int level, bool bRecurseIntoChildren)
        {
            if (level >= 0 && level < m_LODLevels.Count)
            {
                m_nCurrentLOD = level;
                Mesh mesh = m_LODLevels[level].m_mesh;
                MeshFilter meshFilter = GetComponent<MeshFilter>();
                if (mesh && meshFilter)
                {
                    meshFilter.sharedMesh = mesh;
                }
            }

            if (bRecurseIntoChildren)
            {
                foreach (WeldetroLOD child in GetComponentsInChildren<WeldetroLOD>())
                {
                    if (child != this)
                    {
                        child.SwitchToLOD(level, false);
                    }
                }
            }
        }

        private void Update()
        {
            Camera camera = Camera.main;
            if (!camera || m_LODLevels.Count == 0)
                return;

            int level = 0;
            if (m_EvalMode == EvalMode.CameraDistance)
            {
                // The last level whose start distance has been reached; beyond the maximum
                // distance the last level stays.
                float distance = Mathf.Min(Vector3.Distance(camera.transform.position, transform.position), m_fMaxCameraDistance);
                for (int i = 0; i < m_LODLevels.Count; i++)
                {
                    if (distance >= m_LODLevels[i].m_fMaxCameraDistance)
                        level = i;
                }
            }
            else
            {
                Renderer renderer = GetComponent<Renderer>();
                if (!renderer)
                    return;

                // The last level whose coverage is still at least the part's coverage; levels are
                // listed from full coverage down.
                float coverage = ScreenCoverage(camera, renderer.bounds);
                for (int i = 0; i < m_LODLevels.Count; i++)
                {
                    if (coverage <= m_LODLevels[i].m_fScreenCoverage)
                        level = i;
                }
            }

            if (level != m_nCurrentLOD)
            {
                SwitchToLOD(level, false);
            }
        }

        /// <summary>
        /// Share of the screen covered by the screen rectangle around the bounds' corners, 0 to 1;
        /// bounds reaching behind the camera count as covering the screen.
        /// </summary>
        private static float ScreenCoverage(Camera camera, Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 p = camera.WorldToScreenPoint(corner);
                if (p.z <= 0.0f)
                    return 1.0f;
                xMin = Mathf.Min(xMin, p.x);
                yMin = Mathf.Min(yMin, p.y);
                xMax = Mathf.Max(xMax, p.x);
                yMax = Mathf.Max(yMax, p.y);
            }

            float width = Mathf.Clamp(xMax, 0.0f, Screen.width) - Mathf.Clamp(xMin, 0.0f, Screen.width);
            float height = Mathf.Clamp(yMax, 0.0f, Screen.height) - Mathf.Clamp(yMin, 0.0f, Screen.height);
            return Mathf.Clamp01(width * height / Mathf.Max(1.0f, (float)Screen.width * Screen.height));
        }
    }
}
