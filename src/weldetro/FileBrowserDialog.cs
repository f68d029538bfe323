/*
 * Drives a file open/save dialog built on a uFileBrowser.FileBrowser component on the same
 * GameObject. The mode and folder-mode setters push a submit rule into that browser, and Update
 * shows the button group that matches the mode. Submitting hides the dialog and raises the static
 * submitClicked event with the chosen path, whether it comes from a button or from the browser's
 * own m_OnSubmit callback, which Start hooks and OnDestroy removes. Cancelling hides the dialog
 * and raises cancelClicked. Both events are static, so every instance raises them to the same
 * subscribers, who must remove themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace weldetro
{
    public class FileBrowserDialog : UIDialog
    {
        public enum Mode
        {
            Open,
            Save,
        }

        /// <summary>
        /// Raised with AddressPath + FileName after a submit, and only when a FileBrowser component
        /// is present.
        /// </summary>
        public static event UnityAction<string> submitClicked;
        /// <summary>
        /// Raised with the browser's FileName alone, without the directory, after a cancel.
        /// </summary>
        public static event UnityAction<string> cancelClicked;

        [SerializeField]
        Mode m_Mode;
        [SerializeField]
        GameObject m_OpenButtons;
        [SerializeField]
        GameObject m_SaveButtons;
        [SerializeField]
        bool m_IsFolderMode;

        /// <summary>
        /// Writes the same onlySubmitExistPath flag as mode, so whichever setter runs last decides
        /// it. Setting mode to Save and then isFolderMode to false leaves the flag true.
        /// </summary>
        public bool isFolderMode
        {
            get
            {
                return m_IsFolderMode;

            }
            set
            {
                m_IsFolderMode = value;

                var fb = GetComponent<uFileBrowser.FileBrowser>();
                if (fb)
                {
                    // only submit in the correct mode
                    fb.onlySubmitExistPath = !m_IsFolderMode;
                }
            }
        }

        /// <summary>
        /// Open requires an existing path and Save allows a new name. With no FileBrowser attached,
        /// only the field changes.
        /// </summary>
        public Mode mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;

                var fb = GetComponent<uFileBrowser.FileBrowser>();
                if (fb)
                {
                    // only submit in the correct mode
                    fb.onlySubmitExistPath = m_Mode == Mode.Open;
                }
            }
        }

        public GameObject openButtons
        {
            get
            {
                return m_OpenButtons;
            }
            set
            {
                m_OpenButtons = value;
            }
        }

        public GameObject saveButtons
        {
            get
            {
                return m_SaveButtons;
            }
            set
            {
                m_SaveButtons = value;
            }
        }

        /// <summary>
        /// Runs every frame. It toggles a button group only when its active state differs from the
        /// mode, and skips null groups. A Mode value with no case leaves both groups untouched.
        /// </summary>
        public override void Update()
        {
            switch (m_Mode)
            {
                case Mode.Open:

                    // turn on open buttons

                    if (m_OpenButtons && !m_OpenButtons.activeInHierarchy)
                    {
                        m_OpenButtons.SetActive(true);
                    }

                    // and off save buttons

                    if (m_SaveButtons && m_SaveButtons.activeInHierarchy)
                    {
                        m_SaveButtons.SetActive(false);
                    }

                    break;

                case Mode.Save:

                    // turn off open buttons

                    if (m_OpenButtons && m_OpenButtons.activeInHierarchy)
                    {
                        m_OpenButtons.SetActive(false);
                    }

                    // and on save buttons

                    if (m_SaveButtons && !m_SaveButtons.activeInHierarchy)
                    {
                        m_SaveButtons.SetActive(true);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides without raising either event, so listeners see neither a submit nor a cancel. An
        /// exception from Hide is logged, not thrown.
        /// </summary>
        public override void ClickClose()
        {

            try
            {
                dialog.Hide();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// Hides first, so if Hide throws, cancelClicked is not raised. Exceptions from the event's
        /// handlers are caught and logged the same way.
        /// </summary>
        public void ClickCancel()
        {

            try
            {
                dialog.Hide();

                var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

                if (fileBrowser)
                {
                    var path = fileBrowser.FileName;

                    if (cancelClicked != null)
                    {
                        cancelClicked(path);
                    }
                }


            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Handler for the browser's m_OnSubmit. The string it receives is ignored, and ClickSubmit
        /// rebuilds the path from the browser.
        /// </summary>
        public void OnSubmit(string str)
        {
            ClickSubmit();
        }

        public void ClickSubmit()
        {
            try
            {
                dialog.Hide();

                var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

                if (fileBrowser)
                {
                    // Directory and file name are joined by plain concatenation with no separator
                    // added, so this is a full path only when AddressPath already ends in one.
                    var path = fileBrowser.AddressPath + fileBrowser.FileName;

                    if (submitClicked != null)
                    {
                        submitClicked(path);
                    }
                }


            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void SetDirectory(string path)
        {
            var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

            if (fileBrowser)
            {
                fileBrowser.AddressPath = path;
            }
        }

        /// <summary>
        /// Replaces the filter list with the single extension given, passing null as the second
        /// argument.
        /// </summary>
        public void SetExtension(string ext)
        {
            var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

            if (fileBrowser)
            {
                fileBrowser.ClearSupportFileFormat();
                fileBrowser.AddSupportFileFormat(ext, null);
            }
        }

        public override void Start()
        {
            var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

            if (fileBrowser)
            {
                // Removed again in OnDestroy, so the browser stops calling back into this dialog
                // once it is destroyed.
                fileBrowser.m_OnSubmit += OnSubmit;
            }
        }

        public override void OnDestroy()
        {
            var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

            if (fileBrowser)
            {
                fileBrowser.m_OnSubmit -= OnSubmit;
            }
            
        }

        public void Goto(string path)
        {
            var fileBrowser = GetComponent<uFileBrowser.FileBrowser>();

            if (fileBrowser)
            {
                fileBrowser.Goto(path);
            }
        }
	}
}
