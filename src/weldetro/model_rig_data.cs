/*
 * Serializable rig and network records built on UnityEngine Vector3 and Quaternion rather than
 * vec4. model_rig_data pairs tail offset values with a scene_node_data tree. model_network_data
 * groups per-rotor and per-muffler state under one viewId. model_ctrl_network_data carries a
 * model's reference and player ids, state ints and flags, its names and its linear and angular
 * velocity under its own viewId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class model_rig_data
        {
            /// <summary>
            /// tailOffset defaults to Vector3.forward, which is (0, 0, 1). The other offsets
            /// default to small positive floats.
            /// </summary>
            public Vector3 tailOffset = Vector3.forward;
            public float tailLinkOffset = 0.01f;
            public float tailGripOffset = 0.1f;
            public float tailGripJointOffset = 0.01f;
            public float tailForkOffset = 0.05f;
            public float tailForkLinkOffset = 0.01f;
            public scene_node_data sceneNodeData = new scene_node_data();
        }

        [System.Serializable]
        public class muffler_network_data
        {
            public int hashName = 0;
            public float throttlePos = 0.0f;
            public Vector3 inFlow = Vector3.zero;
            public Vector3 windDirection = Vector3.zero;
            public Vector3 position = Vector3.zero;
            /// <summary>
            /// rotation defaults to Quaternion.identity, meaning no rotation, while the vectors
            /// default to Vector3.zero.
            /// </summary>
            public Quaternion rotation = Quaternion.identity;
        }

        [System.Serializable]
        public class rotor_network_data
        {
            public int hashName = 0;
            public float dynamicAlpha = 0.0f;
            public float mediumAlpha = 0.0f;
            public float staticAlpha = 0.0f;
            public float rotation = 0.0f;
            public float rpm = 0.0f;
        }

        [System.Serializable]
        public class model_network_data
        {
            public int viewId = 0;
            public List<rotor_network_data> rotors = new List<rotor_network_data>();
                public List<muffler_network_data> mufflers = new List<muffler_network_data>();            
        }

        [System.Serializable]
        public class model_ctrl_network_data
        {
            public int viewId = 0;
            public int iModelReferenceId = 0;
            public int iApplicationState = 0;
            public int iModelState = 0;
            public int iPlayerId = 0;
            public bool bIsVisible = false;
            public bool bIsResetting = false;
            public bool bIsSpectator = false;
            public string multiplayerName = string.Empty;
            public string sModelPrefabName = string.Empty;
            public Vector3 vel = Vector3.zero;
            public Vector3 angVel = Vector3.zero;
        }
    }
}
