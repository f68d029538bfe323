/*
 * Start records the RectTransform's anchored position and world Euler rotation, then SetPosition
 * turns the lever about Z away from that stored rotation by 30 degrees per unit of input, and
 * SetVisible toggles the image's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    /// <summary>
    /// TransmitterSwitch
    /// </summary>
    public class TransmitterSwitch : MonoBehaviour 
	{
		[SerializeField] 
		private Image m_SwitchImage;
		[SerializeField]
		private RectTransform m_Transform;
        [SerializeField]
        private Vector3 m_OriginalPosition = Vector3.zero;
        [SerializeField]
        private Vector3 m_OriginalRotation = Vector3.zero;

        // We need to move the lever via rotation.
        public Image switchImage {
			get { return m_SwitchImage; }
			set { m_SwitchImage = value; }
		}
		public Vector3 originalPosition {
			get { return m_OriginalPosition; }
			set { m_OriginalPosition = value; }
		}
		public Vector3 originalRotation {
			get { return m_OriginalRotation; }
			set { m_OriginalRotation = value; }
		}

		/// <summary>
		/// Called upon Initialization.
		/// </summary>
		void Start () 
		{
            // Store the original position and rotation.
            RectTransform trans = GetComponent<RectTransform>();
			if (trans)
			{
				originalPosition = trans.anchoredPosition3D;
				originalRotation = trans.rotation.eulerAngles;
				m_Transform = trans;
			}
		}

		public void SetVisible(bool val)
		{
			if (switchImage)
			{
				switchImage.gameObject.SetActive(val);
			}
		}

		public void SetPosition(float pos)
		{
			// When no transform is set, the call does nothing.
			if (m_Transform)
			{
				Vector3 vecRot = originalRotation;
				// Example: with a stored z of 0, pos 1 gives 30 degrees and pos -0.5 gives -15;
				// input is not clamped, so pos 2 gives 60.
				vecRot.z = vecRot.z + (pos * 30.0f);
                Quaternion rot = new Quaternion();
                rot.eulerAngles = vecRot;
				m_Transform.rotation = rot;
			}
		}
	}
}
