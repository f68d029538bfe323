/*
 * Shows the on-screen transmitter tab group that matches the loaded model, each time the dialog is
 * enabled. On enable, Setup gets the current model avatar through the application manager's model
 * controller and turns on only the tab group for that avatar's model type. For helicopters it
 * chooses between the flybar and flybarless groups. It then resets the panel list so that just the
 * first panel is visible. The isInitialising flag is set for the length of this pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class VirtualTransmitter : UIDialog
    {
        /// <summary>
        /// Slider indices start at zero, and Count is not a slider: it equals the number of entries
        /// before it, eight.
        /// </summary>
        public enum InputSlidersEnum
        {
            Throttle = 0,
            Aileron,
            Elevator,
            Rudder,
            Gyro,
            Collective,
            Aux2,
            Aux3,
            Count
        }

        [SerializeField]
        GameObject m_FixedWingTabs;

        [SerializeField]
        GameObject m_FlybarTabs;

        [SerializeField]
        GameObject m_FlybarlessTabs;

        [SerializeField]
        GameObject m_MultiRotorTabs;

        [SerializeField]
        GameObject m_CarTabs;

        /// <summary>
        /// Panels are shown one at a time. Setup deactivates every entry and then reactivates index
        /// 0, so each entry must be non-null.
        /// </summary>
        [SerializeField]
        List<GameObject> m_Panels = new List<GameObject>();

        /// <summary>
        /// Set true at the start of Setup and back to false at its end.
        /// </summary>
        [SerializeField]
        bool m_IsInitialising = false;

        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        /// <summary>
        /// Setup runs here rather than in Start, so the tabs and panels are rebuilt every time the
        /// dialog is shown.
        /// </summary>
        private void OnEnable()
        {
            Setup();

        }

        /// <summary>
        /// If there is no model controller or no avatar, no tab group or panel changes, and the
        /// flag is only switched on and back off.
        /// </summary>
        private void Setup()
        {
            isInitialising = true;
            var applicationManager = ApplicationManager.instance;
            var modelController = applicationManager.modelController;
            if (modelController)
            {
                var modelAvatar = modelController.modelAvatar;
                if (modelAvatar)
                {
                    switch (modelAvatar.modelType)
                    {
                        case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                            m_FixedWingTabs.SetActive(false);
                            // A helicopter shows exactly one of the flybar and flybarless groups,
                            // depending on HasFlybar.
                            if (modelAvatar.HasFlybar())
                            {
                                m_FlybarTabs.SetActive(true);
                                m_FlybarlessTabs.SetActive(false);
                            }
                            else
                            {
                                m_FlybarTabs.SetActive(false);
                                m_FlybarlessTabs.SetActive(true);
                            }

                            m_MultiRotorTabs.SetActive(false);
                            m_CarTabs.SetActive(false);
                            break;

                        case Model.ModelType.E_MODEL_TYPE_PLANE:
                            m_FixedWingTabs.SetActive(true);
                            m_FlybarTabs.SetActive(false);
                            m_FlybarlessTabs.SetActive(false);
                            m_MultiRotorTabs.SetActive(false);
                            m_CarTabs.SetActive(false);
                            break;

                        case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                            m_FixedWingTabs.SetActive(false);
                            m_FlybarTabs.SetActive(false);
                            m_FlybarlessTabs.SetActive(false);
                            m_MultiRotorTabs.SetActive(true);
                            m_CarTabs.SetActive(false);
                            break;

                        case Model.ModelType.E_MODEL_TYPE_CAR:
                            m_FixedWingTabs.SetActive(false);
                            m_FlybarTabs.SetActive(false);
                            m_FlybarlessTabs.SetActive(false);
                            m_MultiRotorTabs.SetActive(false);
                            m_CarTabs.SetActive(true);
                            break;

                        // Any other model type leaves every tab group in the state it had before.
                        default:
                            break;
                    }

                    // The panel reset runs whenever an avatar exists, whatever its model type.
                    if (m_Panels != null)
                    {
                        //disable all panels
                        foreach (var panel in m_Panels)
                        {
                            panel.SetActive(false);
                        }

                        //set the first panel active
                        if (m_Panels.Count > 0)
                        {
                            // For example, with three panels all three are turned off, then panel
                            // 0 is turned back on, so the dialog reopens on the first panel.
                            m_Panels[0].SetActive(true);
                        }
                    }
                }
            }

            isInitialising = false;
        }


        public override void Start()
        {
            
        }

        public override void Update()
        {
            
        }


    }
}
