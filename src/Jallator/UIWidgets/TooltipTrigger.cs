/*
 * Shows a shared tooltip after the pointer has rested over this UI element's rectangle, and
 * releases it once the pointer moves away. Each frame, Update tests a stored cursor position
 * against the RectTransform and times the hover through isMouseOver and mouseOverTime. It raises
 * or lowers the shared Tooltip's referenceCount when this trigger starts or stops showing. Pointer
 * and mouse enter/exit callbacks set the same within-bounds flag directly. Start must run first to
 * fetch the shared instance from UIManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using weldetro;

namespace Jallator.UIWidgets
{
    public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        string instanceName = "Tooltip";

        [SerializeField]
        bool showBackground;

        [SerializeField]
        float width = 300;

        public Sprite icon;

        [SerializeField]
        private Color color = Color.white;

        [TextArea]
        public string tooltip;

        private Tooltip instance;

        [SerializeField]
        private bool m_ShowTooltip;

        [SerializeField]
        private bool m_IsWithinBounds;

        [SerializeField]
        private Vector3 mousePosition = Vector3.zero;

        /// <summary>
        /// Only a change from false to true restarts the hover clock, so repeated true assignments
        /// keep the original start time and timeSinceMouseOver measures the whole stay.
        /// </summary>
        public bool isMouseOver
        {
            get { return this.m_IsWithinBounds; }
            set
            {
                if (this.m_IsWithinBounds != value)
                {
                    this.m_IsWithinBounds = value;
                    if (value) this.mouseOverTime = Time.time;
                }
            }
        }

        [SerializeField]
        private float m_HoverTime;

        public float mouseOverTime
        {
            get { return this.m_HoverTime; }
            set { this.m_HoverTime = value; }
        }

        public float timeSinceMouseOver
        {
            get { return Time.time - this.m_HoverTime; }
        }

        [SerializeField]
        private RectTransform m_RectTransform;

        public RectTransform rectTransform
        {
            get
            {
                if (!this.m_RectTransform)
                    this.m_RectTransform = this.GetComponent<RectTransform>();
                return this.m_RectTransform;
            }
        }

        [SerializeField]
        Bounds m_Bounds;

        [SerializeField]
        Rect m_Rect;

        void Start()
        {
            this.instance = UIManager.instance.tooltip;
            // Without a shared tooltip the component switches itself off, so Update never reaches
            // the missing instance.
            if (this.enabled && this.instance == null) this.enabled = false;
            this.m_Bounds = Util.GetBounds(this.rectTransform);
            this.m_Rect = new Rect(this.m_Bounds.center, this.m_Bounds.size);
        }

        void OnDisable()
        {
            // Only gives back a count this trigger took, keeping referenceCount balanced when the
            // object is disabled mid-display.
            if (this.m_ShowTooltip)
            {
                this.m_ShowTooltip = false;
                this.instance.referenceCount -= 1;
            }
        }

        private void Update()
        {
            // The bounds test uses the stored position, not the live cursor, and the stored point
            // is only refreshed by the branches below.
            this.isMouseOver =
                RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform,
                    new Vector2(this.mousePosition.x, this.mousePosition.y));
            if (this.m_ShowTooltip)
            {

                var delta = (this.mousePosition - Input.mousePosition).magnitude;
                // Once shown, moving more than 10 pixels from where it appeared releases this
                // trigger's count; for example, a 12-pixel drift releases it on the next frame.
                if (delta > 10)
                {
                    this.m_ShowTooltip = false;
                    this.instance.referenceCount -= 1;
                }
            }
            else if (this.isMouseOver)
            {
                var delta = (this.mousePosition - Input.mousePosition).magnitude;
                // A cursor within 30 pixels of the stored point counts as resting; entering at
                // 10.0 s and holding still shows the tooltip on the first frame after 13.0 s.
                if (delta < 30)
                {
                    if (this.timeSinceMouseOver > 3)
                    {
                        this.m_ShowTooltip = true;
                        this.instance.referenceCount += 1;
                        ShowToolTip();
                    }
                }
                else
                {
                    // A larger jump re-anchors the resting point without restarting the hover
                    // clock.
                    this.mousePosition = Input.mousePosition;
                }
            }
            else
            {
                this.mousePosition = Input.mousePosition;
            }
        }

        /// <summary>
        /// After waiting delay seconds, it shows the tooltip only if the trigger is still in the
        /// showing state and has text, so a count released during the wait leaves it hidden.
        /// </summary>
        public IEnumerator ShowToolTipCoorotine(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (this.m_ShowTooltip &&
                !string.IsNullOrEmpty(this.tooltip))
                this.instance.Show(UIUtility.ColorString(this.tooltip, this.color),
                    this.icon, this.width, this.showBackground);
        }

        public void ShowToolTip()
        {
            // With empty text nothing is shown, though Update has already counted this trigger as
            // showing.
            if (!string.IsNullOrEmpty(this.tooltip))
            {
                // Re-anchoring here makes the 10-pixel release check in Update measure from where
                // the tooltip appeared.
                this.mousePosition = Input.mousePosition;
                this.instance.Show(UIUtility.ColorString(this.tooltip, this.color),
                this.icon, this.width, this.showBackground);
            }
                
        }


        #region IPointerEnterHandler implementation

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Sets the field directly rather than through isMouseOver, so the hover clock is not
            // restarted here.
            this.m_IsWithinBounds = true;
        }

        #endregion

        #region IPointerExitHandler implementation

        public void OnPointerExit(PointerEventData eventData)
        {
            this.m_IsWithinBounds = false;
        }

        #endregion

        /// <summary>
        /// These mouse callbacks drive the same flag as the pointer handlers.
        /// </summary>
        void OnMouseEnter() { this.m_IsWithinBounds = true; }
        void OnMouseExit() { this.m_IsWithinBounds = false; }
    }
}
