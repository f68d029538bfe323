/*
 * A serialized asset that holds a build type and a list of bundle names, both exposed through
 * read-write properties. GenerateData is an inspector button that switches on the type. None and
 * Count match no case, and the body shared by the six product types contains no statements, so a
 * call leaves the asset as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class BuildData : SerializedScriptableObject
    {
        public enum BuildType
        {
            None,
            AccuRC_Demo,
            AccuRC_Demo_Dev,
            AccuRC,
            AccuRC_Dev,
            AccuRC_Drone_Simulator,
            AccuRC_Drone_Simulator_Dev,
            /// <summary>
            /// Count follows the real types, so its value, 7, equals the number of members before
            /// it.
            /// </summary>
            Count
        }

        [SerializeField]
        BuildType m_Type;
        [SerializeField]
        List<string> m_BundleList = new List<string>();

        public List<string> bundleList
        {
            get { return m_BundleList; }
            set { m_BundleList = value; }
        }

        public BuildType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        [Button]
        void GenerateData()
        {
            switch(type)
            {
                case BuildType.AccuRC:
                case BuildType.AccuRC_Dev:
                case BuildType.AccuRC_Drone_Simulator:
                case BuildType.AccuRC_Drone_Simulator_Dev:
                case BuildType.AccuRC_Demo:
                case BuildType.AccuRC_Demo_Dev:
                    {

                    }
                    break;
            }
        }

    }
}
