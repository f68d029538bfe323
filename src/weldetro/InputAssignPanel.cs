/*
 * Builds the per-vehicle input assignment lists and keeps the plugin's "setAdapterMode" in line
 * with the vehicle tab being shown. OnEnable refreshes the rx map data and clears every tab
 * button. It then activates the tab that matches the loaded avatar's model type, or the first tab
 * when there is no avatar, and sends the matching mode through OnPanelActivated. Start subscribes
 * OnPanelActivated to the tab group, so later tab clicks send their own mode. Setup fills each
 * content panel with one InputAssignItem per channel. OnDisable resends the avatar's mode and
 * hides the message box.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace weldetro
{
    public class InputAssignPanel : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The Layout of the Mouse Maps to be displayed.")]
        int _joystickMapDefaultLayout;
        /// <summary>
        /// Vehicle panel roots. When no avatar is loaded, OnEnable reads their activeSelf in heli,
        /// plane, drone, car order to pick a second mode event. A null panel is skipped, and the
        /// truck panel is never checked.
        /// </summary>
        [SerializeField]
        GameObject m_HeliPanel;
        [SerializeField]
        GameObject m_PlanePanel;
        [SerializeField]
        GameObject m_DronePanel;
        [SerializeField]
        GameObject m_CarPanel;
        [SerializeField]
        GameObject m_TruckPanel;
        /// <summary>
        /// Parents that Setup fills with one InputAssignItem per channel. Their existing children
        /// are destroyed first. If one of them is null, that vehicle's list is left as it is.
        /// </summary>
        [SerializeField]
        GameObject m_HeliPanelContent;
        [SerializeField]
        GameObject m_PlanePanelContent;
        [SerializeField]
        GameObject m_DronePanelContent;
        [SerializeField]
        GameObject m_CarPanelContent;
        [SerializeField]
        GameObject m_TruckPanelContent;
        /// <summary>
        /// Cloned once per channel by SetupChannels. Its root needs an InputAssignItem component,
        /// because GetComponent on the clone is used without a null check.
        /// </summary>
        [SerializeField]
        InputAssignItem m_InputAssignPrefab;
        /// <summary>
        /// Tab group whose buttons are indexed 0 heli, 1 plane, 2 drone, 3 car, both in OnEnable
        /// and in OnPanelActivated. OnEnable indexes up to 3 directly, so the array must hold at
        /// least four buttons.
        /// </summary>
        [SerializeField]
        TabButtonsUI m_Tab;
        
        [Tooltip("The maximum number of controllers allowed to be assigned to a Player. If set to any value other than " +
                 "1, a selectable list of currently-assigned controller will be displayed to the user. [0 = infinite]")]
        [SerializeField]
        private int _maxControllersPerPlayer = 1;

        /// <summary>
        /// Resends the adapter mode that matches the loaded avatar's type as the panel closes, then
        /// hides any message box. There is no try block here, so an exception is not caught
        /// locally.
        /// </summary>
        private void OnDisable()
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            var modelController = applicationManager.modelController;
            if (modelController != null)
            {
                var avatar = modelController.modelAvatar;
                if (avatar != null)
                {
                    var modelType = avatar.modelType;
                    // A truck avatar, or any type not listed here, matches no case, so no mode is
                    // sent when the panel closes.
                    switch (modelType)
                    {
                        case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                pluginEvent.arg1 = "setTxDataHeli";
                                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                            }
                            break;

                        case Model.ModelType.E_MODEL_TYPE_PLANE:
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                pluginEvent.arg1 = "setTxDataPlane";
                                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                            }
                            break;

                        case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                pluginEvent.arg1 = "setTxDataDrone";
                                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                            }
                            break;

                        case Model.ModelType.E_MODEL_TYPE_CAR:
                            {
                                PluginEvent pluginEvent = new PluginEvent();
                                pluginEvent.arg1 = "setTxDataCar";
                                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                            }
                            break;
                    }
                }
            }
            
            UIManager uiManager = UIManager.instance;
            uiManager.HideMessageBox();
        }

        /// <summary>
        /// Exactly one tab ends up active in each path that sets one. The mode is sent through
        /// OnPanelActivated, because the Start subscription does not exist yet the first time
        /// OnEnable runs.
        /// </summary>
        private void OnEnable()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                // The rx map data is refreshed before any tab or mode is chosen, so the panels
                // open on current data.
                applicationManager.UpdateRxmapData();

                // Every tab is cleared first, so the scans below find only the tab chosen in this
                // call and not one left over from a previous opening.
                foreach (var button in m_Tab.buttons)
                {
                    button.isActivated = false;
                }

                var modelController = applicationManager.modelController;
                if (modelController != null)
                {
                    var avatar = modelController.modelAvatar;
                    if (avatar != null)
                    {
                        var modelType = avatar.modelType;
                        // For example, a plane avatar sends setTxDataPlane and activates button 1.
                        // A truck matches no case, so no button is active afterwards and the scan
                        // below sends nothing.
                        switch (modelType)
                        {
                            case Model.ModelType.E_MODEL_TYPE_HELICOPTER:
                                {
                                    PluginEvent pluginEvent = new PluginEvent();
                                    pluginEvent.arg1 = "setTxDataHeli";
                                    applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                                    m_Tab.buttons[0].SetActive();
                                }
                                break;

                            case Model.ModelType.E_MODEL_TYPE_PLANE:
                                {
                                    PluginEvent pluginEvent = new PluginEvent();
                                    pluginEvent.arg1 = "setTxDataPlane";
                                    applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                                    m_Tab.buttons[1].SetActive();
                                }
                                break;

                            case Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
                                {
                                    PluginEvent pluginEvent = new PluginEvent();
                                    pluginEvent.arg1 = "setTxDataDrone";
                                    applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                                    m_Tab.buttons[2].SetActive();
                                }
                                break;

                            case Model.ModelType.E_MODEL_TYPE_CAR:
                                {
                                    PluginEvent pluginEvent = new PluginEvent();
                                    pluginEvent.arg1 = "setTxDataCar";
                                    applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                                    m_Tab.buttons[3].SetActive();
                                }
                                break;
                        }

                        // Calls OnPanelActivated for each active button. For the plane example,
                        // index 1 sends setTxDataPlane a second time, right after the switch has
                        // sent it.
                        for (int i = 0; i < m_Tab.buttons.Length; i++)
                        {
                            var button = m_Tab.buttons[i];
                            if (button.isActivated)
                            {
                                OnPanelActivated(i);
                            }
                        }
                    }
                    else
                    {
                        // An avatar-less model controller falls back to the first tab, in the same
                        // way as the case with no model controller below.
                        m_Tab.buttons[0].SetActive();

                        for (int i = 0; i < m_Tab.buttons.Length; i++)
                        {
                            var button = m_Tab.buttons[i];
                            if (button.isActivated)
                            {
                                OnPanelActivated(i);
                            }
                        }

                        // After the scan, one more mode is sent based on which vehicle panel
                        // GameObject is active, checked heli first. If the heli panel is the one
                        // shown, setTxDataHeli is sent twice in a row.
                        if (m_HeliPanel != null && m_HeliPanel.activeSelf)
                        {
                            PluginEvent pluginEvent = new PluginEvent();
                            pluginEvent.arg1 = "setTxDataHeli";
                            applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                        }
                        else if (m_PlanePanel != null && m_PlanePanel.activeSelf)
                        {
                            PluginEvent pluginEvent = new PluginEvent();
                            pluginEvent.arg1 = "setTxDataPlane";
                            applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                        }
                        else if (m_DronePanel != null && m_DronePanel.activeSelf)
                        {
                            PluginEvent pluginEvent = new PluginEvent();
                            pluginEvent.arg1 = "setTxDataDrone";
                            applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                        }
                        else if (m_CarPanel != null && m_CarPanel.activeSelf)
                        {
                            PluginEvent pluginEvent = new PluginEvent();
                            pluginEvent.arg1 = "setTxDataCar";
                            applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                        }
                    }
                }
                else
                {
                    // With no model controller at all, the first tab is used, then the same
                    // active-panel check as above runs.
                    m_Tab.buttons[0].SetActive();

                    for (int i = 0; i < m_Tab.buttons.Length; i++)
                    {
                        var button = m_Tab.buttons[i];
                        if (button.isActivated)
                        {
                            OnPanelActivated(i);
                        }
                    }

                    if (m_HeliPanel != null && m_HeliPanel.activeSelf)
                    {
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = "setTxDataHeli";
                        applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                    }
                    else if (m_PlanePanel != null && m_PlanePanel.activeSelf)
                    {
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = "setTxDataPlane";
                        applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                    }
                    else if (m_DronePanel != null && m_DronePanel.activeSelf)
                    {
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = "setTxDataDrone";
                        applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                    }
                    else if (m_CarPanel != null && m_CarPanel.activeSelf)
                    {
                        PluginEvent pluginEvent = new PluginEvent();
                        pluginEvent.arg1 = "setTxDataCar";
                        applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
                    }
                }              
            }
            catch(System.Exception e)
            {
                // Any exception, such as a null m_Tab or fewer than four buttons, is logged and
                // does not escape OnEnable.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Maps a tab index to an adapter mode: 0 heli, 1 plane, 2 drone, 3 car. Any other index,
        /// such as a fifth tab, sends nothing.
        /// </summary>
        void OnPanelActivated(int val)
        {
            ApplicationManager applicationManager = ApplicationManager.instance;

            if (val == 0)
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = "setTxDataHeli";
                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
            }
            else if (val == 1)
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = "setTxDataPlane";
                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
            }
            else if (val == 2)
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = "setTxDataDrone";
                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
            }
            else if (val == 3)
            {
                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = "setTxDataCar";
                applicationManager.SendPluginEvent("setAdapterMode", pluginEvent);
            }
        }

        /// <summary>
        /// Start runs once, after the first OnEnable. From then on, every tab switch by the user
        /// sends the matching mode. Later re-enables do not subscribe again.
        /// </summary>
        void Start()
        {
            m_Tab.panelActivated += OnPanelActivated;
        }

        /// <summary>
        /// Builds a list where each channel name serves as the function, the reference and the
        /// label at once.
        /// </summary>
        void SetupChannels(GameObject panelContent, System.Collections.Generic.List<string> channels, Model.ModelType modelType)
        {
            if (panelContent != null)
            {
                // Clearing first keeps repeated Setup calls from stacking duplicate items under
                // the same parent.
                Util.DestroyAllChildren(panelContent);

                foreach (var channel in channels)
                {
                    GameObject go = GameObject.Instantiate(m_InputAssignPrefab.gameObject);
                    // Passing false keeps the prefab's local layout values, so the item is placed
                    // by the parent instead of keeping its world position.
                    go.transform.SetParent(panelContent.transform, false);
                    var inputAssignItem = go.GetComponent<InputAssignItem>();
                    // Function and reference both get the channel name. modelType tags the item
                    // with the vehicle whose list it belongs to.
                    inputAssignItem.function = channel;
                    inputAssignItem.reference = channel;
                    inputAssignItem.modelType = modelType;
                    inputAssignItem.SetLabelText(channel);

                    // For Aileron and Rudder, the down image is turned to -180 degrees about z,
                    // the up image is reset to 0, and the slider is reversed. Every other channel
                    // keeps the prefab's orientation.
                    if (channel == "Aileron" || channel == "Rudder") {
                        RectTransform rt = inputAssignItem.downImage.GetComponent<RectTransform>();
                        rt.rotation = Quaternion.Euler(0f, 0f, -180);

                        RectTransform rt2 = inputAssignItem.upImage.GetComponent<RectTransform>();
                        rt2.rotation = Quaternion.Euler(0, 0, 0);

                        inputAssignItem.reverseSlider = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pair overload: Key becomes the function and reference, and Value is only the shown
        /// label.
        /// </summary>
        void SetupChannels(GameObject panelContent, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> channels, Model.ModelType modelType)
        {
            if (panelContent != null)
            {
                Util.DestroyAllChildren(panelContent);

                foreach (var channel in channels)
                {
                    GameObject go = GameObject.Instantiate(m_InputAssignPrefab.gameObject);
                    go.transform.SetParent(panelContent.transform, false);
                    var inputAssignItem = go.GetComponent<InputAssignItem>();
                    // For example, the pair ("Aileron", "Steering") gives function Aileron with
                    // the label Steering.
                    inputAssignItem.function = channel.Key;
                    inputAssignItem.reference = channel.Key;
                    inputAssignItem.modelType = modelType;
                    inputAssignItem.SetLabelText(channel.Value);

                    // The test runs on the function, not the label, so a "Steering" item keyed
                    // Aileron still gets the reversed slider and flipped arrows.
                    if (inputAssignItem.function == "Aileron" || inputAssignItem.function == "Rudder")
                    {
                        RectTransform rt = inputAssignItem.downImage.GetComponent<RectTransform>();
                        rt.rotation = Quaternion.Euler(0f, 0f, -180);

                        RectTransform rt2 = inputAssignItem.upImage.GetComponent<RectTransform>();
                        rt2.rotation = Quaternion.Euler(0, 0, 0);

                        inputAssignItem.reverseSlider = true;
                    }
                }
            }
        }

        /// <summary>
        /// Exposed as an inspector button by Odin. Heli gets five channels, with Collective Pitch
        /// added. Plane and drone get four each. Car and truck get two, with steering stored under
        /// the Aileron function.
        /// </summary>
        [Button]
        public void Setup()
        {
            System.Collections.Generic.List<string> heliChannels = new System.Collections.Generic.List<string>();
            heliChannels.Add("Throttle");
            heliChannels.Add("Aileron");
            heliChannels.Add("Elevator");
            heliChannels.Add("Rudder");
            heliChannels.Add("Collective Pitch");

            System.Collections.Generic.List<string> planeChannels = new System.Collections.Generic.List<string>();
            planeChannels.Add("Throttle");
            planeChannels.Add("Aileron");
            planeChannels.Add("Elevator");
            planeChannels.Add("Rudder");

            System.Collections.Generic.List<string> droneChannels = new System.Collections.Generic.List<string>();
            droneChannels.Add("Throttle");
            droneChannels.Add("Aileron");
            droneChannels.Add("Elevator");
            droneChannels.Add("Rudder");

            // Car and truck use pairs, so their steering control shows "Steering" while it is
            // assigned under the Aileron function.
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> carChannels = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            carChannels.Add(new System.Collections.Generic.KeyValuePair<string, string>("Throttle", "Throttle"));
            carChannels.Add(new System.Collections.Generic.KeyValuePair<string, string>("Aileron", "Steering"));

            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> truckChannels = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            truckChannels.Add(new System.Collections.Generic.KeyValuePair<string, string>("Throttle", "Throttle"));
            truckChannels.Add(new System.Collections.Generic.KeyValuePair<string, string>("Aileron", "Steering"));

            // Each list is rebuilt under its own content parent and tagged with its model type.
            // The truck list is built even though OnPanelActivated has no truck mode.
            SetupChannels(m_HeliPanelContent, heliChannels, Model.ModelType.E_MODEL_TYPE_HELICOPTER);
            SetupChannels(m_PlanePanelContent, planeChannels, Model.ModelType.E_MODEL_TYPE_PLANE);
            SetupChannels(m_DronePanelContent, droneChannels, Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR);
            SetupChannels(m_CarPanelContent, carChannels, Model.ModelType.E_MODEL_TYPE_CAR);
            SetupChannels(m_TruckPanelContent, truckChannels, Model.ModelType.E_MODEL_TYPE_TRUCK);
        }
    }
}
