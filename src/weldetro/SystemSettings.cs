/*
 * Settings dialog that applies changes when it is disabled. OnEnable records the current render
 * quality. UpdateSettings then re-reads settings, shows the start menu and sends a
 * systemSettingsChanged plugin event. Outside the start menu, if the render quality differs from
 * the recorded value, it announces and triggers an asset reload, provided a model id is known.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace weldetro
{
    public class SystemSettings : UIDialog
    {
        public Text m_Label;

        public Dropdown m_Dropdown;

        public SystemSettingsGraphics m_GraphicsPanel;

        /// <summary>
        /// Snapshot taken in OnEnable and compared in UpdateSettings to detect a quality change
        /// while the dialog was open.
        /// </summary>
        private WeldetroTypes.ERenderQuality m_RenderQuality = WeldetroTypes.ERenderQuality.E_RENDER_QUALITY_MEDIUM;

        // Start is called before the first frame update
        public override void Start()
        {
        }

        // Update is called once per frame
        public override void Update()
        {

        }

        public void OnDropdownChanged(int val)
        {
        }

        private void OnEnable()
        {
            ApplicationManager ApplicationMgr = ApplicationManager.instance;

            m_RenderQuality = ApplicationMgr.renderQuality;
        }

        /// <summary>
        /// Settings are applied whenever the component is disabled, whatever disabled it.
        /// </summary>
        private void OnDisable()
        {
            UpdateSettings();
        }

        public override void ClickClose()
        {
            dialog.Hide();
        }

        private void UpdateSettings()
        {
            try
            {
                UIManager UIMgr = UIManager.instance;

                UIStateManager UIStateMgr = UIStateManager.instance;
                if (UIStateMgr)
                {
                    UIStateMgr.ShowStartMenu();
                }

                LoadingManager LoadingMgr = LoadingManager.instance;

                DatabaseManager DBMgr = DatabaseManager.instance;

                SettingsManager SettingsMgr = SettingsManager.instance;
                SettingsMgr.ReadSettings();

                ApplicationManager ApplicationMgr = ApplicationManager.instance;
                if (ApplicationMgr)
                {

                    ApplicationMgr.SendPluginEvent("systemSettingsChanged", new PluginEvent());

                    // This check runs after ShowStartMenu has been called above.
                    if (!UIMgr.isStartMenu)
                    {
                        if (m_RenderQuality != ApplicationMgr.renderQuality)
                        {
                            UIMgr.ShowInformation("Reloading render assets.", 15.0f);

                            // Uses the database's current model id, or modelConfigId when that id
                            // is 0, and reloads only for a positive id. For example, 0 then 12
                            // reloads; 0 then 0 does not.
                            int ModelId = DBMgr.GetCurrentModelId();

                            if (ModelId == 0)
                            {
                                ModelId = ApplicationMgr.modelConfigId;
                            }

                            if (ModelId > 0)
                            {
                                LoadingMgr.Reload();
                            }
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                Debug.LogException(Ex);
            }
        }
    }
}
