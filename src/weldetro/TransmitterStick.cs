using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace weldetro
{
    /// <summary>
    /// TransmitterStick
    /// </summary>
    public class TransmitterStick : MonoBehaviour 
	{
		public enum Arrows 
		{
			/// <summary>
			/// These values are used as indices into m_Arrows, so the list must be ordered up,
			/// down, left, right.
			/// </summary>
			UP = 0,
			DOWN,
			LEFT,
			RIGHT
		}

        // m_ReverseAxisX flag used in reversing one or more axes.
        [SerializeField]
		private bool m_ReverseAxisX = false;

        // m_ReverseAxisY flag used in reversing one or more axes.
        [SerializeField]
		private bool m_ReverseAxisY = false;

        // m_Transform the rect transform of the stick.
        [SerializeField]
		private RectTransform m_Transform;

        // m_Arrows list of gameobjects containng arrow UI elements.
        [SerializeField]
		private List<GameObject> m_Arrows = new List<GameObject>();

        // m_OriginalPosition original position of the stick.
        [SerializeField]
		private Vector3 m_OriginalPosition = Vector3.zero;
        /// <summary>
        /// This is the distance in UI units that a full -1 or 1 input moves the stick from its
        /// original position, per axis.
        /// </summary>
        [SerializeField]
		private Vector3 m_StickTravel = Vector3.one;
        /// <summary>
        /// Update moves the stick here. Only the X and Y components are set from input.
        /// </summary>
        [SerializeField]
		private Vector3 m_TargetPosition = Vector3.zero; // Target position. 

        // originalPosition returns the original position of the stick.
		public Vector3 originalPosition {
			get { return m_OriginalPosition; }
			set { m_OriginalPosition = value; }
		}

        /// <summary>
        /// Sets the visibility of the arrows.
        /// </summary>
        /// <param name="bVisible">True to set to visible.</param>
		public void SetArrowsVisible(bool bVisible) {
			try
			{
                foreach (var objArrow in m_Arrows)
                {
                    objArrow.SetActive(bVisible);
                }
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

        /// <summary>
        /// Sets the visibility of an arrow by its id.
        /// </summary>
        /// <param name="eArrow">The id.</param>
        /// <param name="bVisible">True to set to visible.</param>
        public void SetArrowVisible(Arrows eArrow, bool bVisible)
        {
            try
            {
                // An arrow index beyond the list size throws; the exception is caught and logged.
                m_Arrows[(int)eArrow].SetActive(bVisible);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Called upon Initialization.
        /// </summary>
        void Start () 
		{
            // Set the original position and grab the stick image reference.
            RectTransform trans = GetComponent<RectTransform>();
			if (trans)
			{
				originalPosition = trans.anchoredPosition;
				m_Transform = trans;
			}

            // Turn off all arrows.
			SetArrowsVisible(false);
		}

        /// <summary>
        /// Called upon Updates.
        /// </summary>
        void Update()
		{
			if (m_Transform)
			{
                // Move from the current position to the target position.
                Vector3 newPos = m_Transform.anchoredPosition3D + ((m_TargetPosition - m_Transform.anchoredPosition3D) * 1.0f);
				// A step of 1000 units or more is treated as invalid, and the stick snaps back to
				// its original position.
				if ((newPos - m_Transform.anchoredPosition3D).magnitude < 1000)
                {
                    m_Transform.anchoredPosition3D = newPos;
                }
				else
				{
                    // The jump is too large, move the stick to its original position.
					m_Transform.anchoredPosition3D = originalPosition;
				}
			}
		}

        /// <summary>
        /// Sets the stick position along the X axis.
        /// </summary>
        /// <param name="pos">X axis position .</param>
		public void SetStickPositionX(float pos) 
		{
            // Clamp the range from -1.0 to 1.0.
            pos = Mathf.Clamp(pos, -1.0f, 1.0f);
            // For example, with original x 50, travel 40 and input 0.5, the target is 70.
            float newPos = originalPosition.x + (m_StickTravel.x * pos);
            if (m_ReverseAxisX)
            {
                // The reversal negates only the offset, not the origin.
                // So 70 becomes 30, mirroring about the original position.
                newPos = originalPosition.x - (m_StickTravel.x * pos);
            }

            Vector3 calcTargetPos = m_TargetPosition;
            calcTargetPos.x = newPos;
            m_TargetPosition = calcTargetPos;
        }


        /// <summary>
        /// Sets the stick position along the Y axis.
        /// </summary>
        /// <param name="pos">Y axis position .</param>
        public void SetStickPositionY(float pos)
        {
            // Clamp the range from -1.0 to 1.0.
            pos = Mathf.Clamp(pos, -1.0f, 1.0f);
            // This follows the same rule as X: reversal mirrors the offset about the Y origin.
            float newPos = originalPosition.y + (m_StickTravel.y * pos);
            if (m_ReverseAxisY)
            {
                newPos = originalPosition.y - (m_StickTravel.y * pos);
            }

            Vector3 calcTargetPos = m_TargetPosition;
            calcTargetPos.y = newPos;
            m_TargetPosition = calcTargetPos;
        }
    }
}
