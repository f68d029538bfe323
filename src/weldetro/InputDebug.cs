using UnityEngine;
using Sirenix.Serialization;
using Rewired;
using Sirenix.OdinInspector;
using TMPro;

namespace weldetro
{
    /// <summary>
    /// Debug dialog whose enable and update hooks are empty, overriding the base Update.
    /// </summary>
    public class InputDebug : UIDialog
    {
        private void OnEnable()
        {
          
        }

        public override void Update()
        {
            
        }
    }
}
