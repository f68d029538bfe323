/*
 * Holds a Text and a panel GameObject assigned in the inspector, and exposes both through
 * read-write properties for other scripts to use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class InformationText : MonoBehaviour
    {
        [SerializeField]
        private Text m_Text;

        [SerializeField]
        private GameObject m_Panel;

        public Text text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public GameObject panel
        {
            get { return m_Panel; }
            set { m_Panel = value; }
        }
    }
}
