/*
 * Provides one shared tooltip box. Awake records the instance and hides it, and ToolTip components
 * call ShowTooltip and HideTooltip through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;


namespace weldetro
{
    public class TooltipView : MonoBehaviour
    {
        public Text tooltipText;

        private static TooltipView _instance;

        public bool IsActive
        {
            get { return this.gameObject.activeSelf; }
        }
        
        void Awake()
        {
            _instance = this;
            HideTooltip();
        }

        public void ShowTooltip(string text, Vector3 pos)
        {
            // Text is assigned only when it differs, so showing the same tooltip every frame does
            // not reassign it.
            if (tooltipText.text != text)
                tooltipText.text = text;

            this.transform.position = pos;

            this.gameObject.SetActive(true);
        }

        public void HideTooltip()
        {
            this.gameObject.SetActive(false);
        }

        public static TooltipView instance
        {
            get
            {
                // Falls back to a scene search when Awake has not run. FindObjectOfType skips
                // inactive objects, so a view that starts inactive is not found this way.
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<TooltipView>();
                }

                return _instance;
            }
        }
    }
}
