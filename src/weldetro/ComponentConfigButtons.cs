/*
 * Switches a config dialog's button area between two mutually exclusive panels: Apply/Cancel or a
 * single Close. Each switch sets both panels and logs any exception, such as an unassigned panel
 * reference.
 */
using UnityEngine;

namespace weldetro
{
    public class ComponentConfigButtons : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_ApplyAndCancelPanel;

        [SerializeField]
        private GameObject m_ClosePanel;

        void Start()
        {

        }

        void Update()
        {

        }

        /// <summary>
        /// If the first SetActive throws, the second never runs, so the panels can be left half
        /// switched.
        /// </summary>
        public void ShowApplyCancelPanel()
        {
            try
            {
                m_ApplyAndCancelPanel.SetActive(true);
                m_ClosePanel.SetActive(false);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void ShowClosePanel()
        {
            try
            {
                m_ApplyAndCancelPanel.SetActive(false);
                m_ClosePanel.SetActive(true);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
