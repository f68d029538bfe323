/*
 * Declares the speed-unit enum, the callback delegate signatures and the plugin event record as
 * members nested in the partial ApplicationManager class, so the class and its callers share these
 * types.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using static WeldetroTypes;

namespace weldetro
{
    public partial class ApplicationManager : PRIBETRO.FBBehaviour
    {
        public enum ESpeedUnits
        {
            Mph,
            Kmh,
            /// <summary>
            /// Count follows the real units, so its value, 2, equals the number of units before it.
            /// </summary>
            Count
        }

        public delegate void DatabaseResultDelegate(string tag,string queryStr);

        public delegate void PluginCallbackDelegate(int eventName, IntPtr pEventData);
        public delegate void PluginCallbackRetDelegate(int eventName, IntPtr pEventData);
        public delegate void PluginEventDelegate(string eventName, PluginEvent eventData);

        public struct PluginEventData
        {
            public int eventHash;
            public string eventName;
            public PluginEvent pluginEvent;
        }
    }
}
