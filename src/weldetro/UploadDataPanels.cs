/*
 * Declares two UploadDataPanel subclasses, one for models and one for scenes, whose own Start and
 * Update methods are empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class UploadModelPanel : UploadDataPanel
    {
        private void Start()
        {
            
        }

        private void Update()
        {
            
        }
    }

    public class UploadScenePanel : UploadDataPanel
    {
        private void Start()
        {
            
        }

        private void Update()
        {
            
        }
    }
}
