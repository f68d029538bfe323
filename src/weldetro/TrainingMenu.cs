/*
 * A dialog whose close handler returns to the start menu through UIStateManager; its Start and
 * Update overrides are empty.
 */
using UnityEngine;

namespace weldetro
{
    public class TrainingMenu : UIDialog
    {
        public override void Start()
        {

        }

        public override void Update()
        {

        }

        public void OnClickClose()
        {
            UIStateManager uiStateManager = UIStateManager.instance;
            uiStateManager.ShowStartMenu();
        }
    }
}
