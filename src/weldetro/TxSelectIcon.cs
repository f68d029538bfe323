/*
 * A selectable profile entry with the same id, highlight, delete and rename handling as TxIcon. It
 * differs in that a click raises onSelect with the input field's text and marks the icon as
 * selected itself, instead of asking the transmitters panel. Start shows the serialized selection
 * once.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


namespace weldetro
{
    public class TxSelectIcon : MonoBehaviour
    {
        [SerializeField] private InputField m_InputField = null;
        [SerializeField] private Text m_Label = null;
        [SerializeField] private Image m_Highlight = null;
        [SerializeField] private bool m_IsSelected = false;
        [SerializeField] private int m_ProfileId = -1;

        /// <summary>
        /// Raised on click with the input field's current text, so subscribers receive the profile
        /// name rather than the id.
        /// </summary>
        public event UnityAction<string> onSelect;

        public InputField inputField
        {
            get { return m_InputField; }
            set { m_InputField = value; }
        }

        public int profileId
        {
            get { return m_ProfileId; }
            set { m_ProfileId = value; }
        }

        public Image highlight
        {
            get { return m_Highlight; }
            set { m_Highlight = value; }
        }

        public bool isSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                // Setting selection also toggles the highlight object, so the stored flag and the
                // display change together.
                SetupHighlight(value);
            }
        }

        private void Start()
        {
            try
            {
                SetupHighlight(isSelected);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void Update()
        {

        }

        private void SetupHighlight(bool val)
        {
            try
            {
                // A missing highlight throws and is only logged, leaving the stored selection
                // without a visible highlight.
                highlight.gameObject.SetActive(val);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnClickDelete()
        {
            try
            {
                var uiManager = UIManager.instance;
                // Deletes by profile id through the transmitters panel, the same way TxIcon does.
                uiManager.transmittersPanel.DeleteProfile(profileId);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnClick()
        {
            try
            {
                // Listeners run before the icon marks itself selected, so during the event they
                // still see the old isSelected; this method does not deselect any other icon.
                onSelect?.Invoke(inputField.text);
                isSelected = true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnEndEdit(string val)
        {
            try
            {
                var transmitter = Transmitter.instance;
                if (transmitter)
                {
                    // Renames the profile by id from the input field's text; nothing happens when
                    // there is no Transmitter instance.
                    transmitter.SetProfileName(profileId, inputField.text);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
