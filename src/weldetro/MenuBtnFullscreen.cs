/*
 * Holds a menu button's Button, label Text, drop shadow Image and ToggleButton. Each is exposed
 * through a read-write property so other code can reach or replace it. The class has no behaviour
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;


namespace weldetro
{
    public class MenuBtnFullscreen : MonoBehaviour
    {
        [SerializeField] private Button m_Button = null;
        [SerializeField] private Text m_Text = null;
        [SerializeField] private Image m_DropShadow = null;
        [SerializeField] private ToggleButton m_ToggleButton = null;

        public Button button { get { return m_Button;  } set { m_Button = value; } }
        public Text text { get { return m_Text;  } set { m_Text = value; } }
        public Image dropShadow { get { return m_DropShadow; } set { m_DropShadow = value; } }
        public ToggleButton toggleButton { get { return m_ToggleButton; } set { m_ToggleButton = value; } }

        void Start()
        {
        }

    }

}// namespace weldetro
