using UnityEngine;
using UnityEngine.UI;
using MaterialUI;
using System;
using System.Collections.Generic;

namespace weldetro
{
    /// <summary>
    /// TransmitterPanel
    /// </summary>
    public class TransmittersPanel : MonoBehaviour 
	{
        // m_Content is the parent where the configuration buttons go.
        [SerializeField]
		private GameObject m_Content;

        // m_AddTransmitter is the add transmitter button.
        [SerializeField]
		private MaterialButton m_AddTransmitter;

        // m_TxIconPrefab prefab to be used when instantiating n configuration buttons.
        [SerializeField]
		private GameObject m_TxIconPrefab;

        // m_Wizard instance of the wizard dialog.
        [SerializeField]
		private TxWizardDialog m_Wizard;

        // m_TransmittersPanel instance of the transmitters panel.
        [SerializeField]
        private GameObject m_TransmittersPanel;

        // m_SetupWizard instance of the setup wizard dialog.
        [SerializeField]
        private SetupWizardDialog m_SetupWizard;

        // transmitterIcons list of configuration buttons.
        [SerializeField]
		private List<TxIcon> m_TransmitterIcons = new List<TxIcon>();

        // m_NeedsReset determines if the application should be reset.
        [SerializeField]
        private bool m_NeedsReset = false;

        // m_AskedForFile is set while the file dialog is open for this panel's import or save.
        private bool m_AskedForFile = false;

        // transmitterIcons is the public access to m_TransmitterIcons.
        public List<TxIcon> transmitterIcons {
			get { return m_TransmitterIcons; }
			set { m_TransmitterIcons = value; }
		}

        /// <summary>
        /// Called upon Awake.
        /// </summary>
        void Awake()
		{

		}

        /// <summary>
        /// Called upon Initialization.
        /// </summary>
		void Start()
		{
			try
			{
                // Subscribes to a static event, so this handler stays attached for as long as the
                // event lives and hears every file dialog submit; it acts only on its own.
                FileBrowserDialog.submitClicked += new UnityEngine.Events.UnityAction<string>(ClickFileDialogSubmit);
                FileBrowserDialog.cancelClicked += new UnityEngine.Events.UnityAction<string>(ClickFileDialogCancel);
                m_SetupWizard.onClose += new UnityEngine.Events.UnityAction(OnSetupWizardClose);
				m_SetupWizard.onFinish += new UnityEngine.Events.UnityAction(OnSetupWizardFinish);
				m_Wizard.onClose += new UnityEngine.Events.UnityAction(OnWizardClose);
				m_Wizard.onFinish += new UnityEngine.Events.UnityAction(OnWizardFinish);
				// Must run before the layout reset below, because it rebuilds the children and
				// sets the scroll area's height.
				PopulateTransmitters();

                // Reset the position of the transmitter panel in the horizontal.
                RectTransform viewContent = m_Content.GetComponent<RectTransform>();
				viewContent.anchoredPosition = Vector2.zero;
				// Only the width is zeroed, which keeps the height that was just computed from the
				// profile count.
				viewContent.sizeDelta = new Vector2(0.0f, viewContent.sizeDelta.y);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

        /// <summary>
        /// Called upon Updates.
        /// </summary>
		void Update()
		{

		}

        /// <summary>
        /// Called upon panel is visible.
        /// </summary>
        void OnBecameVisible()
        {
            try
            {
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Called upon enabling the transmitter panel.
        /// </summary>
        void OnEnable()
		{
            try
            {
                // A fresh enable starts with no pending reset, but the SelectProfile call reached
                // from PopulateTransmitters sets it straight back to true.
                m_NeedsReset = false;
                ApplicationManager mgr = ApplicationManager.instance;
                mgr.SendPluginEvent("setAdapterMode", new PluginEvent()
                {
                    arg1 = "setTxData"
                });
                // Rebuilding here picks up profiles that were added or deleted while the panel was
                // hidden.
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Called upon disabling the transmitter panel.
        /// </summary>
        void OnDisable()
		{
            try
            {
                ApplicationManager mgr = ApplicationManager.instance;
                Transmitter trans = Transmitter.instance;

                // The adapter mode event goes out before the reset so that the model is reset
                // against the newly configured adapter.
                mgr.SendPluginEvent("setAdapterMode", new PluginEvent()
                {
                    arg1 = "setTxData"
                });

                // We want to reset the model after the adapter has been configured..
                if (m_NeedsReset == true)
                {
                    // A reset happens only if a profile was selected while the panel was enabled.
                    mgr.ResetModel();
                    m_NeedsReset = false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Callback called on clicking the add transmitter button.
        /// </summary>
        public void OnClickAddTransmitter()
		{
            m_SetupWizard.gameObject.SetActive(true);
            m_Wizard.gameObject.SetActive(false);
			m_TransmittersPanel.SetActive(false);
		}

        /// <summary>
        /// Populates the list of transmitter configuration buttons.
        /// </summary>
        private void PopulateTransmitters()
		{
			try
			{
                Transmitter trans = Transmitter.instance;
				// The list is cleared first so that icon indices line up with profile indices
				// again; SelectProfile relies on that match.
				m_TransmitterIcons.Clear();

                // Clear out the m_Content container.
                Util.DestroyAllChildren(m_Content.gameObject);

                // Iterate over all the transmitter profiles in the currently loaded file.
				int profileId = 0;
				foreach (TransmitterProfile profile in trans.transmitterProfiles.Profiles)
				{
                    // If the prefab has no TxIcon, the object is still parented and profileId
                    // still advances, so later icons no longer line up with their profile index.
                    GameObject obj = GameObject.Instantiate(m_TxIconPrefab);
					TxIcon icon = obj.gameObject.GetComponentInChildren<TxIcon>();
					if (icon)
					{
						icon.inputField.text = profile.name;
						icon.profileId = profileId;
						m_TransmitterIcons.Add(icon);
					}
                    obj.transform.SetParent(m_Content.gameObject.transform, false);
					// This counts every profile, not just the ones that got an icon, and it is
					// used below as the profile count for sizing.
					profileId++;
				}

                // Adjust sizing of the scroll area.
				if (m_Content)
				{
					GameObject objViewport = m_Content.transform.parent.gameObject;
					if (objViewport)
					{
						RectTransform viewport = objViewport.GetComponent<RectTransform>();
						if (viewport)
						{
							Vector2 curSize = viewport.sizeDelta;
                            // The height is sized for four icons per row, with one extra row of
                            // 340 units. For example, 6 profiles give (1.5 + 1) * 340 = 850, and 0
                            // profiles give 340. The division is float, so partial rows count
                            // fractionally.
                            curSize.y = ((float)profileId / 4.0f + 1.0f) * 340;
                            viewport.sizeDelta = curSize;
						}
					}
					RectTransform viewContent = m_Content.GetComponent<RectTransform>();
					if (viewContent)
					{
						Vector2 curSize = viewContent.sizeDelta;
                        curSize.y = ((float)profileId / 4.0f + 1.0f) * 340;
                        viewContent.sizeDelta = curSize;
					}
				}

                // Call the select profile method so that the currently active profile is displayed.
				SelectProfile(trans.transmitterProfiles.SelectedProfile);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

        /// <summary>
        /// Selects the profile from its id.
        /// </summary>
        public void SelectProfile(int id)
		{
			try
			{
				int iCurIdx = 0;
				foreach (TxIcon icon in m_TransmitterIcons)
				{
					// This assumes icon index equals profile id. An id that matches no icon leaves
					// every icon unselected.
					icon.isSelected = (id == iCurIdx);
					iCurIdx++;
				}

                // Select the profile.
                Transmitter trans = Transmitter.instance;
                // Selecting always flags a model reset, which is carried out when the panel is
                // disabled.
                trans.SelectProfile(id, false);
                m_NeedsReset = true;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

        /// <summary>
        /// Callback called when the transmitter wizard closes.
        /// </summary>
        public void OnWizardClose()
        {
            try
            {
                m_Wizard.gameObject.SetActive(false);
                m_TransmittersPanel.SetActive(true);
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Callback called when the transmitter wizard finishes.
        /// </summary>
        public void OnWizardFinish()
        {
            try
            {
                ApplicationManager mgr = ApplicationManager.instance;
                Transmitter trans = Transmitter.instance;
                DatabaseManager dbMgr = DatabaseManager.instance;
                m_Wizard.gameObject.SetActive(false);
                m_TransmittersPanel.SetActive(true);
                TransmitterProfile profile = trans.CreateDefaultProfile();
                if (profile != null)
                {
                    // The new profile takes its name from the "txmake" setting, which may be
                    // empty.
                    profile.name = dbMgr.GetSetting("txmake", string.Empty);
                    profile.rawInput = false;
                    trans.AddProfile(profile);
                    trans.SaveAll();
                }
                // This runs even when CreateDefaultProfile returns null, in which case it selects
                // whatever profile is already last.
                trans.SelectLastProfile();
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Callback called when the setup wizard closes.
        /// </summary>
        public void OnSetupWizardClose()
        {
            try
            {
                m_SetupWizard.gameObject.SetActive(false);
                m_Wizard.gameObject.SetActive(false);
                m_TransmittersPanel.SetActive(true);
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Callback called when the setup wizard finishes.
        /// </summary>
        public void OnSetupWizardFinish()
        {
            try
            {
                m_SetupWizard.gameObject.SetActive(false);
                ApplicationManager mgr = ApplicationManager.instance;
                Transmitter trans = Transmitter.instance;
                DatabaseManager dbMgr = DatabaseManager.instance;
                string txMake = dbMgr.GetSetting("txmake", string.Empty);
                // Only "Custom" and "Game Controller" go on to the manual transmitter wizard.
                // Every other make gets a default profile straight away, while the panel stays
                // hidden during the wizard.
                if ((txMake == "Custom") || (txMake == "Game Controller")) 
                {
                    m_Wizard.gameObject.SetActive(true);
                }
                else
                {
                    m_TransmittersPanel.SetActive(true);
                    TransmitterProfile profile = trans.CreateDefaultProfile();
                    if (profile != null)
                    {
                        profile.name = dbMgr.GetSetting("txmake", string.Empty);
                        profile.rawInput = false;
                        trans.AddProfile(profile);
                        trans.SaveAll();
                    }
                    // Loaded here: the SelectProfile of PopulateTransmitters sees no change of index.
                    trans.SelectProfile(trans.transmitterProfiles.Profiles.Count - 1, false);
                }
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Deletes the profile with the given id.
        /// </summary>
        public void DeleteProfile(int id)
		{
            try
            {
                Transmitter trans = Transmitter.instance;
                // The list is saved and rebuilt right after the delete, so the icon ids are
                // renumbered from 0.
                trans.DeleteProfile(id);
                trans.SaveAll();
                PopulateTransmitters();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Callback called when the import transmitter button is clicked.
        /// </summary>
        public void ClickImport()
		{
            try
            {
                ApplicationManager mgr = ApplicationManager.instance;
                string initialFilePath = mgr.pathData.mydocumentsPath;
                UIStateManager mgrUI = UIStateManager.instance;
                if (mgrUI)
                {
                    m_AskedForFile = true;
                    mgrUI.ShowFileOpenDialog(initialFilePath, "*.accurctx");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Callback called when the save transmitter button is clicked.
        /// </summary>
        public void ClickSave()
		{
            try
            {
                ApplicationManager mgr = ApplicationManager.instance;
                string initialFilePath = mgr.pathData.mydocumentsPath;
                UIStateManager mgrUI = UIStateManager.instance;
                if (mgrUI)
                {
                    m_AskedForFile = true;
                    mgrUI.ShowFileSaveDialog(initialFilePath, "*.accurctx");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // A cancelled file dialog leaves no submit to wait for.
        public void ClickFileDialogCancel(string fileName)
        {
            m_AskedForFile = false;
        }

        /// <summary>
        /// Callback called when the file dialog submits (import or save)
        /// </summary>
        public void ClickFileDialogSubmit(string filePath)
        {
            UIManager uiMgr = UIManager.instance;
            // The submit event is shared with other screens and panels, so this handler acts only
            // on a submit it asked for, while the input configuration dialog is showing.
            if (!m_AskedForFile)
            {
                return;
            }
            m_AskedForFile = false;
            if (!uiMgr.inputConfiguration)
            {
                return;
            }
            // Is the dialog visible.
            if (!uiMgr.inputConfiguration.dialog.visible)
            {
                return;
            }

            Transmitter trans = Transmitter.instance;
            FileBrowserDialog browser = uiMgr.fileBrowser;
            if (browser)
            {
                // Handle import.
                if (browser.mode == FileBrowserDialog.Mode.Open)
                {
                    // An unreadable file throws here, and this method has no try/catch, so the
                    // exception reaches the caller of the event.
                    string json = System.IO.File.ReadAllText(filePath);
                    TransmitterProfile profile = JsonUtility.FromJson<TransmitterProfile>(json);
                    if (profile != null)
                    {
                        // An imported profile gets a new guid so it cannot share an identity with
                        // an existing or re-imported profile.
                        profile.guid = Guid.NewGuid().ToString();
                        trans.AddProfile(profile);
                        trans.SaveAll();
                        PopulateTransmitters();
                    }
                }
                // Handle save.
                else if (browser.mode == FileBrowserDialog.Mode.Save)
                {
                    TransmitterProfile profile = trans.currentProfile;
                    // The in-memory current profile gets a new guid before export, so the exported
                    // file does not share the guid it had before.
                    profile.guid = Guid.NewGuid().ToString();
                    string json = JsonUtility.ToJson(profile, true);
                    string ext = ".accurctx";
                    string saveFilePath = filePath;
                    // This is a substring test, so a path that already contains ".accurctx"
                    // anywhere, even mid-name, gets no extension added.
                    if (!saveFilePath.Contains(ext))
                    {
                        saveFilePath += ext;
                    }
                    System.IO.File.WriteAllText(saveFilePath, json);
                }
            }
        }
    }
}
