/*
 * A debug dialog whose OnEnable and Update bodies are both empty.
 */
using UnityEngine;

namespace weldetro
{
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
