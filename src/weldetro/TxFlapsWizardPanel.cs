/*
 * Holds a serialized start text field; enabling the component runs no code.
 */
using UnityEngine;
using UnityEngine.UI;


namespace weldetro
{
    public class TxFlapsWizardPanel : MonoBehaviour
    {
        [SerializeField] private Text m_StartText = null;

        public void OnEnable()
        {
        }
    }
}
