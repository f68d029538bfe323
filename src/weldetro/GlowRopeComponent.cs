using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Glow rope (night lights) of a model. Whether its lights are on comes from its "visibility"
    /// attribute, which the night lights switch sets to "5" for on and "1" for off.
    /// </summary>
    [Serializable]
    public class GlowRopeComponent : DefaultModelComponent
    {
        [SerializeField]
        private bool m_EnableLights;

        public bool enableLights
        {
            get { return m_EnableLights; }
            set { m_EnableLights = value; }
        }

        /// <summary>
        /// Reads the part data first, then the lights state; a missing attribute leaves the
        /// lights off.
        /// </summary>
        public override void Setup(Properties properties)
        {
            base.Setup(properties);
            enableLights = properties.GetPropertyValue("visibility") == "5";
        }
    }
}
