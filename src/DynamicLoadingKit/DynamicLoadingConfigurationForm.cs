/*
 * Stores the settings for dynamic loading: the player transform, a WorldGrid, the world origin,
 * whether each axis is endless, and the inner grid size with its outer ring width. The values are
 * serialized for editing in the Inspector, and the public properties expose them to other code.
 * Every setter writes only while allowSetting is true. That flag starts true, and this class never
 * changes it. The class only holds these values and does not act on them itself.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
    public class DynamicLoadingConfigurationForm : MonoBehaviour
    {
        [SerializeField] private Transform player;
        [SerializeField] private WorldGrid worldGrid;
        [SerializeField] private bool isHorizontalAxisEndless;
        [SerializeField] private bool isVerticalAxisEndless;
        [SerializeField] private Vector3 originOfWorld;
        /// <summary>
        /// No setter validates these counts, so zero or negative values are stored as given. All
        /// three default to 1.
        /// </summary>
        [SerializeField] private int innerRows = 1;
        [SerializeField] private int innerColumns = 1;
        [SerializeField] private int outerRingWidth = 1;
        /// <summary>
        /// This class only stores this flag and never replaces originOfWorld with its own position.
        /// WorldOrigin returns the serialized value unchanged.
        /// </summary>
        [SerializeField] private bool usePositionOfThisGameObjectAsOrigin = true;
        [SerializeField] private bool useDynamicBoundaries = true;
        /// <summary>
        /// Gates every property setter. While it is false, assignments are silently ignored and the
        /// serialized values stay as they are.
        /// </summary>
        private bool allowSetting = true;
        public bool IsHorizontalAxisEndless
        {
            get { return isHorizontalAxisEndless; }
            set { if (allowSetting) { isHorizontalAxisEndless = value; } }
        }

        public bool IsVerticalAxisEndless
        {
            get { return isVerticalAxisEndless; }
            set { if (allowSetting) { isVerticalAxisEndless = value; } }
        }

        public int InnerRows
        {
            get { return innerRows; }
            set { if (allowSetting) { innerRows = value; } }
        }

        public int InnerColumns
        {
            get { return innerColumns; }
            set { if (allowSetting) { innerColumns = value; } }
        }

        public int OuterRingWidth
        {
            get { return outerRingWidth; }
            set { if (allowSetting) { outerRingWidth = value; } }
        }

        public Transform Player
        {
            get { return player; }
            set { if (allowSetting) { player = value; } }
        }

        public Vector3 WorldOrigin
        {
            get { return originOfWorld; }
            set { if (allowSetting) { originOfWorld = value; } }
        }

        public bool UseDynamicBoundaries
        {
            get { return useDynamicBoundaries; }
            set { if (allowSetting) { useDynamicBoundaries = value; } }
        }

        /// <summary>
        /// This property wraps the worldGrid field. Its setter follows the same allowSetting gate
        /// as the others.
        /// </summary>
        public WorldGrid World_Grid
        {
            get { return worldGrid; }
            set { if (allowSetting) { worldGrid = value; } }
        }

        public bool UsePositionOfThisGameObjectAsOrigin
        {
            get { return usePositionOfThisGameObjectAsOrigin; }
            set { if (allowSetting) { usePositionOfThisGameObjectAsOrigin = value; } }
        }
    }
}
