/*
 * Every frame, highlights the button matching the application manager's current multi-rotor mode
 * by selecting that button's ToggleButton component. The five buttons map one-to-one onto the five
 * handled modes. Any other mode leaves the buttons as they are.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ModesPanel : MonoBehaviour
    {
        public Button m_RateButton = null;
        public Button m_AttitudeButton = null;
        public Button m_RattitudeButton = null;
        public Button m_FlybarButton = null;
        public Button m_AcroButton = null;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Re-applying the highlight every frame picks up a mode changed elsewhere without any
            // notification.
            SetupHighlight();
        }

        void HighlightButton(Button btn)
        {
            // A button without a ToggleButton is ignored. The button itself must be assigned for
            // any mode that maps to it.
            ToggleButton tb = btn.gameObject.GetComponent<ToggleButton>();
            if (tb)
            {
                tb.Select();
            }
        }

        void SetupHighlight()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            // The instance is not null-checked, so an ApplicationManager must exist whenever this
            // panel updates.
            switch (appManager.multiRotorMode)
            {
                case (MultiRotorCtrl.MultiRotorMode.E_MULTI_ROTOR_MODE_RATE):
                    HighlightButton(m_RateButton);
                    break;

                case (MultiRotorCtrl.MultiRotorMode.E_MULTI_ROTOR_MODE_ATTITUDE):
                    HighlightButton(m_AttitudeButton);
                    break;

                case (MultiRotorCtrl.MultiRotorMode.E_MULTI_ROTOR_MODE_RATTITUDE):
                    HighlightButton(m_RattitudeButton);
                    break;

                case (MultiRotorCtrl.MultiRotorMode.E_MULTI_ROTOR_MODE_FLYBAR):
                    HighlightButton(m_FlybarButton);
                    break;

                case (MultiRotorCtrl.MultiRotorMode.E_MULTI_ROTOR_MODE_ACRO):
                    HighlightButton(m_AcroButton);
                    break;

            }

        }


        void OnEnable()
        {

        }


    }

}
