/*
 * Keeps one serialized start text reference; its enable handler contains no statements.
 */
using UnityEngine;
using UnityEngine.UI;


namespace weldetro
{
    public class TxGearWizardPanel : MonoBehaviour
    {
        [SerializeField] private Text m_StartText = null;

        public void OnEnable()
        {
        }
    }
}
