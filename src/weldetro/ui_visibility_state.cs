/*
 * Serializable pair of flags for HUD and visual transmitter visibility.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class ui_visibility_state
        {
            public bool bHudVisible;
            public bool bVisualTxVisible;
        }
    }
}
