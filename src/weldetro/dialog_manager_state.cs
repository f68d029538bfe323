/*
 * Serializable flag recording whether a full-screen dialog is displayed.
 */
using System;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class dialog_manager_state
        {
            public bool fullScreenDialogDisplayed;
        }
    }
}
