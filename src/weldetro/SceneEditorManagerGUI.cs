/*
 * Drives the scene editor's on-screen controls by switching a fixed set of panel GameObjects
 * between the play, edit, selector and upload layouts. It builds icon buttons from serialized
 * button data and from the asset list of the selected object type, and forwards icon clicks,
 * terrain requests and save/load requests to the SceneEditorManager singleton. Edit-panel icons
 * carry a panel name that OnClick matches against m_Panels to set the manager's selectedType.
 * Selector icons carry object data whose type decides whether the object is created at once or
 * kept for placement. A file chosen in the dialog reaches ClickFileDialogSubmit only after Start
 * has subscribed it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;

using Sirenix.OdinInspector;

namespace weldetro
{
    /// <summary>
    /// Holds only the UI layout and references; the editing itself is done by
    /// SceneEditorManager.instance, which the handlers look up when they run instead of keeping a
    /// reference.
    /// </summary>
    public class SceneEditorManagerGUI : UIDialog
    {
        public SceneEditorManagerGUI() : base()
        { }

        #region Overrides
        public override void Start()
        {
            // The file dialog that LoadScene opens hands its choice back through this event.
            FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
        }

        public override void OnDestroy()
        {
            // Mirrors the subscription in Start; the event is static, so without this the
            // destroyed component would stay referenced by the event and still be invoked on later
            // submits.
            FileBrowserDialog.submitClicked -= ClickFileDialogSubmit;
        }

        public override void Update()
        {
        }

        #endregion

        #region GUI Behaviour
        [Button]
        public void OnClickPlay()
        {
            // Play layout: the edit, panels and selector containers are hidden and only the edit
            // button stays visible, so the user can get back into editing; the upload panel is
            // left as it is.
            m_EditPanel.gameObject.SetActive(false);
            m_PanelsGo.gameObject.SetActive(false);
            m_SelectorPanel.gameObject.SetActive(false);
            m_EditButton.gameObject.SetActive(true);
        }

        [Button]
        public void OnClickEdit()
        {
            // Edit layout, the reverse of play: the edit panel is shown and the edit button is
            // hidden because the editor is already open; unlike OnClickPlay, this also closes the
            // upload panel.
            m_EditPanel.gameObject.SetActive(true);
            m_PanelsGo.gameObject.SetActive(false);
            m_SelectorPanel.gameObject.SetActive(false);
            m_EditButton.gameObject.SetActive(false);
            m_UploadPanel.gameObject.SetActive(false);
        }

        [Button]
        public void OnClickEditPanel()
        {
            // hide all other panels
            HidePanels();

            // show the wanted panel
            m_EditPanel.gameObject.SetActive(false);
            // The edit panel is swapped for the panels container, which the panel chosen below is
            // then shown in.
            m_PanelsGo.gameObject.SetActive(true);
            m_SelectorPanel.gameObject.SetActive(false);
            m_EditButton.gameObject.SetActive(false);

            // The type overload of ShowPanel activates the panel whose type equals the manager's
            // current selectedType; if no panel has that type, every panel stays hidden after
            // HidePanels.
            SceneEditorManager em = SceneEditorManager.instance;
            ShowPanel(em.selectedType);
        }

        [Button]
        public void Reset()
        {
            // Same layout as OnClickEdit, except that the upload panel is not touched.
            m_EditPanel.gameObject.SetActive(true);
            m_PanelsGo.gameObject.SetActive(false);
            m_SelectorPanel.gameObject.SetActive(false);
            m_EditButton.gameObject.SetActive(false);
        }

        [Button]
        public void SetupEditorButtons()
        {
            // Existing children are removed first, so running this again rebuilds the row instead
            // of adding a second set of buttons.
            Util.DestroyAllChildren(m_EditorButtons);

            foreach (EditorButtonData bd in m_EditorButtonsData)
            {
                // One icon per EditorButtonData entry, in list order; isEditPanel makes OnClick
                // treat a click as a panel switch, and the panelName kept in userData is what
                // OnClick compares with each SceneEditorPanel.panelName.
                GameObject go = Instantiate(m_SceneEditorIconPrefab);
                SceneEditorIcon si = go.GetComponent<SceneEditorIcon>();
                // A prefab without SceneEditorIcon still adds a child under m_EditorButtons, just
                // without a label, thumbnail or panel name.
                if(si)
                {
                    si.SetIconName(bd.label);
                    si.userData = bd.panelName;
                    si.thumb.sprite = bd.thumb;
                    si.isEditPanel = true;
                }

                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the new parent instead of preserving its world placement, so the icon lands
                // where the parent's layout puts it.
                go.transform.SetParent(m_EditorButtons.transform, false);
            }
        }

        [Button]
        public void CreateSceneRoot()
        {
            // Creates the root only when none exists, so repeated calls leave a single "Scene
            // Root".
            if(!m_SceneRoot)
            {
                m_SceneRoot = new GameObject("Scene Root");
            }
        }

        [Button]
        public void DestroySceneRoot()
        {
            if(m_SceneRoot)
            {
                // Destroy is deferred to the end of the frame and meant for play mode; outside
                // play mode the object has to be removed with DestroyImmediate instead.
                if(Application.isPlaying)
                {
                    Destroy(m_SceneRoot);
                }
                else
                {
                    DestroyImmediate(m_SceneRoot);
                }
            }
        }

        /// <summary>
        /// Activates the given panel, then lets its two flags decide whether the object-select row
        /// and the transform panel are shown; these controls are shared by all panels, so whichever
        /// panel is shown last sets their visibility.
        /// </summary>
        private void ShowPanel(SceneEditorPanel p)
        {
            try
            {
                // A null p throws here, and the catch logs it instead of passing it to the caller.
                GameObject panel = p.gameObject;
                panel.SetActive(true);

                // check control data:
                SceneEditorPanel em = panel.GetComponent<SceneEditorPanel>();
                // When the component lookup returns nothing, both shared controls keep whatever
                // state they had before.
                if(em)
                {
                    // applies to object select row
                    if(em.isSelectButtonEnabled)
                    {
                        m_SelectObjectRow.SetActive(true);
                    }
                    else
                    {
                        m_SelectObjectRow.SetActive(false);
                    }

                    // applies to translation panel
                    if (em.isTranslatePanelEnabled)
                    {
                        m_ObjectTransformPanel.SetActive(true);
                    }
                    else
                    {
                        m_ObjectTransformPanel.SetActive(false);
                    }
                }

            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Shows the first panel in m_Panels whose type matches and leaves other panels as they
        /// were; callers that want a single visible panel call HidePanels first, as
        /// OnClickEditPanel does.
        /// </summary>
        public void ShowPanel(SceneEditorObject.SceneEditorObjectType type)
        {
            try
            {
                foreach (SceneEditorPanel p in m_Panels)
                {
                    if (p.type == type)
                    {
                        ShowPanel(p);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Same search by panelName; only the first match is shown, so a later panel with the same
        /// name is never reached here.
        /// </summary>
        public void ShowPanel(string panelName)
        {
            try
            {
                foreach (SceneEditorPanel p in m_Panels)
                {
                    if (p.panelName == panelName)
                    {
                        ShowPanel(p);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Deactivates only the first panel with that name and leaves the shared select row and
        /// transform panel unchanged.
        /// </summary>
        public void HidePanel(string panelName)
        {
            try
            {
                foreach (SceneEditorPanel p in m_Panels)
                {
                    if (p.panelName == panelName)
                    {
                        p.gameObject.SetActive(false);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Button]
        public void HidePanels()
        {
            try
            {
                // Only the panels themselves are deactivated; their container and the shared
                // controls keep their state.
                foreach (SceneEditorPanel p in m_Panels)
                {
                    p.gameObject.SetActive(false);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Button]
        public void ShowSelector()
        {
            // Selector layout: only the selector panel is visible; the upload panel is not changed
            // here.
            m_EditPanel.gameObject.SetActive(false);
            m_PanelsGo.gameObject.SetActive(false);
            m_SelectorPanel.gameObject.SetActive(true);
            m_EditButton.gameObject.SetActive(false);
        }

        [Button]
        private void PopulateSelector()
        {
            try
            {
                // to wipe previous setup:
                Util.DestroyAllChildren(m_SelectorContent);

                // grab loading manager
                LoadingManager lm = LoadingManager.instance;

                // this is where we edit the data:
                SceneEditorManager sem = SceneEditorManager.instance;

                // get bundle path:
                string bundlePath = lm.GetBundlePath();
                // Every thumbnail comes from one bundle named editor_thumbs; no separator is added
                // in the concatenation, so the string from GetBundlePath has to end with one.
                AssetBundle thumbs = lm.LoadAssetBundle(bundlePath + "editor_thumbs");
 
                // get object file names:
                SceneEditorObject.SceneEditorObjectType type = sem.selectedType;
                // Only objects of the manager's current selectedType are listed, in the order of
                // this name list.
                List<string> objectNames = sem.objectData[type];
                foreach (string objName in objectNames)
                {
                    // grab associated scriptable object.
                    SceneEditorObjectData savedData = sem.GetData(objName);
                    if(savedData)
                    {
                        GameObject go = Instantiate(m_SceneEditorIconPrefab);
                        SceneEditorIcon si = go.GetComponent<SceneEditorIcon>();
                        if (si)
                        {
                            // Thumbnails are looked up by bare asset name, so any folder and
                            // extension are stripped first; for example "thumbs/rock_01.png"
                            // becomes "rock_01".
                            string thumbName = Path.GetFileNameWithoutExtension(savedData.thumbnailName);
                            Sprite spr = thumbs.LoadAsset<Sprite>(thumbName);
                            si.thumb.sprite = spr;
                            // The flag and the attached data let OnClick create or place this
                            // object when its icon is clicked.
                            si.isSelectorPanel = true;
                            si.SetIconName(savedData.label);
                            si.sceneEditorObjectData = savedData;
                        }

                        go.transform.SetParent(m_SelectorContent.transform, false);
                    }
                    else
                    {
                        // A name with no data gets no icon, and the error is logged so the rest of
                        // the list is still built.
                        Debug.LogError("Could not load: " + objName);
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Button]
        private void ClearSelector()
        {
            try
            {
                Util.DestroyAllChildren(m_SelectorContent);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        [Button]
        private void SelectEditorObject()
        {
            // load the object from the selection
            int childIndex = 0;
            // Counts through the selector's children and creates the object of the child whose
            // index equals m_SelectedObjectIndex; with the default of -1, or an index past the
            // last child, nothing is created.
            List<GameObject> childList = Util.GetChildren(m_SelectorContent);
            foreach (GameObject go in childList)
            {
                if(m_SelectedObjectIndex == childIndex)
                {
                    // item found, select it
                    SceneEditorIcon si = go.GetComponent<SceneEditorIcon>();
                    if (si)
                    {
                        SceneEditorManager.instance.CreateObject(si.sceneEditorObjectData);
                    }
                }

                childIndex++;
            }
        }

        public void OnClick(SceneEditorIcon icon)
        {
            // Edit-panel icons switch the visible panel: all panels are hidden, then each panel
            // whose name equals the icon's userData sets the manager's selectedType and is shown,
            // so if several names match, the last match sets the type.
            if (icon.isEditPanel)
            {
                // show the edit panel
                SceneEditorManager sem = SceneEditorManager.instance;
                m_EditPanel.gameObject.SetActive(false);
                m_PanelsGo.gameObject.SetActive(true);
                // close any other panels:
                HidePanels();
                foreach (SceneEditorPanel panel in m_Panels)
                {
                    if (panel.panelName == icon.userData)
                    {
                        sem.selectedType = panel.type;
                        ShowPanel(panel);
                    }
                }
            }
            else
            {
                SceneEditorManager sem = SceneEditorManager.instance;
                if(sem)
                {
                    SceneEditorObjectData data = icon.sceneEditorObjectData;

                    // how is this resource handled?
                    SceneEditorManager.SelectorMode mode = sem.GetSelectorModeByType(data.type);
                    sem.selectorMode = mode;
                    switch(mode)
                    {
                        case SceneEditorManager.SelectorMode.Select:
                        {
                            sem.CreateObject(data);
                        }
                        break;

                        case SceneEditorManager.SelectorMode.Place:
                        {
                            sem.SetCurrentObjectData(data);
                        }
                        break;
                    }
                }
            }
        }
        #endregion

        #region Panels
        [Button]
        public void OnCloseEditorPanel()
        {
            // Goes back from the panels container to the edit panel; the selector and the edit
            // button are not touched.
            m_EditPanel.gameObject.SetActive(true);
            m_PanelsGo.gameObject.SetActive(false);
        }

        [Button]
        public void OnCLickSelectorButton()
        {
            // Layout comes first, then content; the selector is rebuilt from scratch each time it
            // opens, so it always lists the current selectedType.
            ShowSelector();
            PopulateSelector();
        }

        [Button]
        public void OnCloseSelector()
        {
            // Closing the selector returns to the panels view for the current selectedType rather
            // than to the edit panel.
            OnClickEditPanel();
        }
        #endregion

        #region Top Bar
        [Button]
        public void LoadScene()
        {
            try
            {
				ApplicationManager am = ApplicationManager.instance;
				// Scene files are looked for in an Exports folder under the user's documents path
				// and filtered to the .accurcscene extension; the choice arrives later through
				// ClickFileDialogSubmit.
				string exportsPath = am.pathData.mydocumentsPath + "/Exports/";

                UIStateManager uiman = UIStateManager.instance;
                // Without a UIStateManager no dialog opens and nothing is logged.
                if(uiman)
                {
                    uiman.ShowFileOpenDialog(exportsPath, "*.accurcscene");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void ClickFileDialogSubmit(string filePath)
        {
            // Other dialogs share the static submit event, so a file is loaded only while the editor is shown;
            // a submit with no file name (the folder alone) names no scene file.
            if (dialog.visible && !string.IsNullOrEmpty(System.IO.Path.GetFileName(filePath)))
            {
                SceneEditorManager sem = SceneEditorManager.instance;
                // The chosen path is handed to the manager before either the save or the load
                // call.
                sem.sceneFilePath = filePath;
                // The file asked for by a save (SceneEditorManager.SaveScene) is saved to, any other is loaded.
                if (UIManager.instance.fileBrowser.mode == FileBrowserDialog.Mode.Save)
                {
                    sem.SaveScene();
                }
                else
                {
                    sem.LoadScene();
                }
            }
        }

        [Button]
        public void SaveScene()
        {
            ApplicationManager am = ApplicationManager.instance;
            if(am)
            {
                PluginEvent ev = new PluginEvent();
            }
            // Saving is left to SceneEditorManager.SaveScene, which is called whether or not an
            // ApplicationManager exists.
            SceneEditorManager.instance.SaveScene();
        }

        [Button]
        public void GenerateTerrain()
        {
            // Terrain creation and removal are done by the manager; these two buttons only forward
            // the request.
            SceneEditorManager sem = SceneEditorManager.instance;
            sem.GenerateTerrain();
        }

        [Button]
        public void DestroyTerrain()
        {
            SceneEditorManager sem = SceneEditorManager.instance;
            sem.DestroyTerrain();
        }

        [Button]
        private void SetupGuiStyle()
        {

        }

        [Button]
        public void OnClickUploadButton()
        {
            // Upload layout: all other containers are hidden and only the upload panel is shown;
            // OnClickEdit is the handler that hides it again.
            m_EditPanel.gameObject.SetActive(false);
            m_PanelsGo.gameObject.SetActive(false);
            m_SelectorPanel.gameObject.SetActive(false);
            m_EditButton.gameObject.SetActive(false);
            m_UploadPanel.gameObject.SetActive(true);
        }
        #endregion

        #region Private Types
        /// <summary>
        /// Serializable so that entries can be edited in the inspector list m_EditorButtonsData;
        /// panelName has to equal the panelName of a SceneEditorPanel in m_Panels for its button to
        /// open anything.
        /// </summary>
        [Serializable]
        public class EditorButtonData
        {
            public Sprite thumb = null;
            public string label = string.Empty;
            public string panelName = string.Empty;
        }
        #endregion

        #region Private Fields
        [SerializeField]
        private GameObject m_SceneRoot = null;

        [SerializeField]
        private GameObject m_EditPanel = null;

        [SerializeField]
        private GameObject m_PanelsGo = null;

        [SerializeField]
        private GameObject m_SelectorPanel = null;

        [SerializeField]
        private GameObject m_UploadPanel = null;

        [SerializeField]
        private GameObject m_EditorButtons = null;

        /// <summary>
        /// Shared by the editor-button row and the selector list; both builders look for a
        /// SceneEditorIcon on each instance.
        /// </summary>
        [SerializeField]
        private GameObject m_SceneEditorIconPrefab = null;

        [SerializeField]
        private GameObject m_ObjectListContent = null;

        /// <summary>
        /// Parent of the selector icons; its child order is what SelectEditorObject indexes.
        /// </summary>
        [SerializeField]
        private GameObject m_SelectorContent = null;

        /// <summary>
        /// Visibility is set by the isTranslatePanelEnabled flag of whichever panel ShowPanel
        /// showed last.
        /// </summary>
        [SerializeField]
        private GameObject m_ObjectTransformPanel = null;

        /// <summary>
        /// Visibility is set by the isSelectButtonEnabled flag of whichever panel ShowPanel showed
        /// last.
        /// </summary>
        [SerializeField]
        private GameObject m_SelectObjectRow = null;

        /// <summary>
        /// Child index into m_SelectorContent used by SelectEditorObject; -1 selects nothing.
        /// </summary>
        [SerializeField]
        private int m_SelectedObjectIndex = -1;

        /// <summary>
        /// Searched in order by name and by type; in ShowPanel and HidePanel the first match wins.
        /// </summary>
        [SerializeField]
        private List<SceneEditorPanel> m_Panels = new List<SceneEditorPanel>();

        [SerializeField]
        private List<EditorButtonData> m_EditorButtonsData = new List<EditorButtonData>();

        [SerializeField]
        private Button m_EditButton = null;
        #endregion
    } // class SceneEditorManagerGUI
} // namespace weldetro
