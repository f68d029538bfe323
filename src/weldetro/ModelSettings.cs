/*
 * When the dialog is shown, it finds the first MultiRotorSettings component in its children and
 * has it refresh its slider values. The Start and Update hooks are empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ModelSettings : UIDialog
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnShow()
        {
            MultiRotorSettings multiRotorSettings = this.gameObject.GetComponentInChildren<MultiRotorSettings>();
            if (multiRotorSettings)
            {
                multiRotorSettings.UpdateSliderValues();
            }
        }
    }

}
