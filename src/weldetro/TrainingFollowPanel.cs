/*
 * Copies the choice in a toggle button group onto TrainingManager as one of three follow game
 * types. The group's index maps 0, 1 and 2 to figure-eight, side-to-side and forward-and-back. The
 * panel pushes that choice when a button toggles, again every three seconds from Update, and once
 * more when the panel is disabled. This keeps the manager's game type in step with the panel even
 * without a toggle event. The timer field m_NextPanelUpdate is inherited from TrainingPanel.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace weldetro
{
    public class TrainingFollowPanel : TrainingPanel
    {
        [SerializeField]
        private ToggleButtonGroup m_ToggleButtonGroup;

        private void Start()
        {
            try
            {
                // The handler is subscribed only when a group is assigned in the inspector;
                // without one, only the timer and OnDisable call UpdateSelected.
                if (m_ToggleButtonGroup)
                    m_ToggleButtonGroup.buttonToggled += OnGameToggled;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnDisable()
        {
            UpdateSelected();
        }

        private void Update()
        {
            // m_NextPanelUpdate starts at 0, so the first Update pushes the selection, and later
            // pushes come at 3-second intervals of game time.
            if (m_NextPanelUpdate < Time.time)
            {
                UpdateSelected();
                m_NextPanelUpdate = Time.time + 3f;
            }   
        }

        public void OnGameToggled()
        {
            UpdateSelected();
        }

        private void UpdateSelected()
        {
            try
            {
                TrainingManager trainingManager = TrainingManager.instance;
                // Any index other than 0, 1 or 2 matches no case, so the manager's game type stays
                // as it was. Exceptions here are logged rather than thrown, so a failure in
                // Update, OnDisable or the toggle handler does not stop the caller.
                switch (m_ToggleButtonGroup.GetButtonIndex())
                {
                    case 0:
                        trainingManager.trainingGameType = TrainingGame.ETrainingGame.FollowFigureEight;
                    break;
                    case 1:
                        trainingManager.trainingGameType = TrainingGame.ETrainingGame.FollowSideToSide;
                    break;
                    case 2:
                        trainingManager.trainingGameType = TrainingGame.ETrainingGame.FollowForwardAndBack;
                    break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
