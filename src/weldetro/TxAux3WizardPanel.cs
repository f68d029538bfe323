using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// TxAux3WizardPanel
    /// </summary>
    public class TxAux3WizardPanel : MonoBehaviour 
	{
        // m_StartText instance of the display text.
        [SerializeField]
        private UnityEngine.UI.Text m_StartText;

        /// <summary>
        /// Called when enabled.
        /// </summary>
        public void OnEnable()
        {

        }
    }
}
