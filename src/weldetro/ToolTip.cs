/*
 * Tracks whether the mouse is over this element's RectTransform and tells the shared TooltipView
 * to show this element's text at the cursor or to hide. UpdateToolTip runs the test each time it
 * is called. isMouseOver stamps the time of each change from off to on, and timeSinceMouseOver
 * measures from that stamp. Enabling, disabling and visibility changes all clear the flag and
 * reset the stamp to zero.
 */
using UnityEngine;
using weldetro;

namespace weldetro
{
    public class ToolTip : MonoBehaviour
    {
        [SerializeField]
        private bool m_IsMouseOver = false;

        [SerializeField]
        private float m_MouseOverTime = 0.0f;

        [SerializeField]
        private string m_Tooltip = string.Empty;

        [SerializeField]
        private Vector3 position = Vector3.zero;

        public bool isMouseOver
        {
            get
            {
                return m_IsMouseOver;
            }
            set
            {
                // Only a change from false to true stamps the time. Staying over, or leaving,
                // keeps the old stamp, so assigning true again does not restart the delay.
                if (m_IsMouseOver != value)
                {
                    m_IsMouseOver = value;

                    if (value == true)
                    {
                        mouseOverTime = Time.time;
                    }

                }
            }
        }

        public string tooltip
        {
            get
            {
                return m_Tooltip;
            }
            set
            {
				m_Tooltip = value;
            }
        }

        public float mouseOverTime
        {
            get
            {
                return m_MouseOverTime;
            }
            set
            {
                m_MouseOverTime = value;
            }
        }

        /// <summary>
        /// Seconds since the last stamp, in Time.time. After a reset to zero this equals the time
        /// since startup, for example 12.5 when Time.time is 12.5.
        /// </summary>
        public float timeSinceMouseOver
        {
            get
            {
                return Time.time - m_MouseOverTime;
            }
        }

        public void OnDisable()
        {
            isMouseOver = false;
            mouseOverTime = 0.0f;
        }

        public void OnEnable()
        {
            isMouseOver = false;
            mouseOverTime = 0.0f;          
        }

        public void OnBecameInvisible()
        {
            isMouseOver = false;
            mouseOverTime = 0.0f;
        }

        public void OnBecameVisible()
        {
            isMouseOver = false;
			mouseOverTime = 0.0f;
        }

		// Use this for initialization
		void Start ()
        { 

        }

        public void UpdateToolTip()
        {
			try
			{
				// check mouse over 
				RectTransform transform = gameObject.GetComponent<RectTransform>();
				
				// The view is placed at the mouse in screen pixels from the bottom edge, as an
				// overlay canvas places its rects and as the hit test below reads the mouse.
				position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f);
				
				// A null camera treats the rect as sitting on a screen-space overlay canvas.
				if(RectTransformUtility.RectangleContainsScreenPoint(transform, Input.mousePosition, null))
				{
					isMouseOver = true;
				}
				else
				{
					isMouseOver = false;
				}
				
				// show tooltip after 1 second
				if(timeSinceMouseOver > 1.0f) {
					
					// Each call either shows or hides the one shared view. If several ToolTip
					// components update in the same frame, the last call decides.
					TooltipView view = TooltipView.instance;
					
					if(view) {
						view.ShowTooltip(tooltip, position);	      
					}
				}
				else{
					
					TooltipView view = TooltipView.instance;
					
					if(view) {
						view.HideTooltip();  
					}        	
				}
			}
			catch(System.Exception e) {
				Debug.LogException (e);
			}
        }
    }
}
