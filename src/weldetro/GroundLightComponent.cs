using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Ground light of a model; only one is kept per model.
    /// </summary>
    [Serializable]
    public class GroundLightComponent : DefaultModelComponent
    {
        public GroundLightComponent()
        {

        }
    }
}
