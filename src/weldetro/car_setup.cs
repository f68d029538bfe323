/*
 * Serializable car setup that holds front and rear differential lock values, both 0.2 by default.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace weldetro
{
    namespace json
    { 
        [System.Serializable]
        public class car_differential
        {
            /// <summary>
            /// The lock values are private fields marked SerializeField, so Unity's serializer
            /// still stores them while other code can only read them through the get-only
            /// properties.
            /// </summary>
            [SerializeField]
            private float frontLock = 0.2f;
            [SerializeField]
            private float rearLock = 0.2f;

            public float FrontLock { get { return frontLock; } }
            public float RearLock { get { return rearLock; } }
        }

        [System.Serializable]
        public class car_setup
        {        
            public car_differential differential = new car_differential();
        }
    }
}
