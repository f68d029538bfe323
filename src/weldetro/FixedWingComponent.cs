/*
 * Model component that adds no behaviour: its constructor and Update override are both empty.
 */
using System;
using UnityEngine;
using weldetro.json;
using weldetro;

namespace weldetro
{
    [Serializable]
    public class FixedWingComponent : ModelComponent
    {
        public FixedWingComponent()
        {

        }
        public override void Update()
        {
            
        }
    }
}
