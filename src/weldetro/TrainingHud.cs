/*
 * A dialog that holds a progress pie chart reference and exposes it as a read-write property; its
 * Start and Update methods do nothing.
 */
using UnityEngine;

namespace weldetro
{
    public class TrainingHud : UIDialog
    {
        [SerializeField]
        private ProgressPieChart m_ProgressPieChart;

        // accessors

        public ProgressPieChart progressPieChart
        {
            get
            {
                return m_ProgressPieChart;
            }
            set
            {
                m_ProgressPieChart = value;
            }
        }

        private void Start()
        {
        }

        private void Update()
        {

        }
    }
}
