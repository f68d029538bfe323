using UnityEngine;
using UnityEngine.UI;
using tsk;
using tsk.json;

using Rewired.UI.ControlMapper;

namespace weldetro
{
    /// <summary>
    /// Gear wizard page; enabling it currently does nothing.
    /// </summary>
    public class TxGearWizardPanel : MonoBehaviour
    {
        [SerializeField] private Text m_StartText = null;

        public void OnEnable()
        {
        }
    }
}
