/*
 * Draws a percentage as a radial fill and a text label, redrawing at most once per updateInterval
 * seconds instead of every frame; other code sets progress, and Update reads it once the timer has
 * passed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
    public class ProgressPieChart : MonoBehaviour 
    {
        [SerializeField]
        private Image m_FillImage;

        [SerializeField]
        private UnityEngine.UI.Text m_Text;

        /// <summary>
        /// Range does not clamp at runtime; the progress setter accepts any int.
        /// </summary>
        [Range(0, 100)]
        private int m_Progress;

        [SerializeField]
        private float m_NextUpdateTime = 0f;

        [SerializeField]
        private float m_UpdateInterval = 0.25f;

        public Image fillImage
        {
            get
            {
                return m_FillImage;
            }

            set
            {
                m_FillImage = value;
            }
        }

        public UnityEngine.UI.Text text
        {
            get
            {
                return m_Text;
            }

            set
            {
                m_Text = value;
            }
        }

        public int progress
        {
            get
            {
                return m_Progress;
            }

            set
            {
                m_Progress = value;
            }
        }

        public float nextUpdateTime
        {
            get
            {
                return m_NextUpdateTime;
            }

            set
            {
                m_NextUpdateTime = value;
            }
        }

        public float updateInterval
        {
            get
            {
                return m_UpdateInterval;
            }

            set
            {
                m_UpdateInterval = value;
            }
        }

        // Update is called once per frame
        void Update()
        {
            //update UI chart at defined intervals
            if (nextUpdateTime < Time.time)
            {
                // Integer progress is divided as a float, so 37 becomes fillAmount 0.37 and the
                // label "37%".
                float percentage = progress / 100.0f;

                fillImage.fillAmount = percentage;

                text.text = progress + "%";

                // Scheduling from the current time, not the previous deadline, means an interval
                // of 0.25 gives about four redraws a second and a slow frame does not cause
                // catch-up redraws.
                nextUpdateTime = Time.time + updateInterval;
            }
        }
    }
}
