/*
 * Dialog whose Apply button resets the model through the shared ApplicationManager; its Start and
 * Update overrides do nothing.
 */
namespace weldetro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class QuickFixedwing : UIDialog
    {
        public override void Start()
        {

        }

        public override void Update()
        {

        }

        public void ClickApply()
        {
            ApplicationManager am = ApplicationManager.instance;
            am.ResetModel();
        }
    }
}
