using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// TxAux2WizardPanel
    /// </summary>
    public class TxAux2WizardPanel : MonoBehaviour 
	{
        // m_StartText instance of the start text.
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
