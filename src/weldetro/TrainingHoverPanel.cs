/*
 * Copies the choice in a toggle button group onto TrainingManager as one of four hover game types.
 * The group's index maps 0 to 3 onto tail-in, nose-in, side-in and inverted. The choice is pushed
 * on every toggle event, every three seconds from Update through the inherited m_NextPanelUpdate
 * timer, and when the panel is disabled. Both the manager and the group are checked for presence
 * first, so the panel can exist before either is ready. Exceptions are logged rather than thrown.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace weldetro
{
    public class TrainingHoverPanel : TrainingPanel
    {
        [SerializeField]
        private ToggleButtonGroup m_ToggleButtonGroup;

        private void Start()
        {
            try
            {
                // The handler is subscribed only when a group is assigned; the timed refresh still
                // runs without it but does nothing because of the check in UpdateSelected.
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
            // pushes come at 3-second intervals.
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
                // Skipping when either object is missing means the game type is only written once
                // both exist. The timed refresh then picks the choice up on a later pass.
                if (trainingManager && m_ToggleButtonGroup)
                {
                    // Indexes outside 0 to 3 match no case and leave the manager's game type
                    // unchanged.
                    switch (m_ToggleButtonGroup.GetButtonIndex())
                    {
                        case 0:
                            trainingManager.trainingGameType = TrainingGame.ETrainingGame.HoverTailIn;
                        break;
                        case 1:
                            trainingManager.trainingGameType = TrainingGame.ETrainingGame.HoverNoseIn;
                        break;
                        case 2:
                            trainingManager.trainingGameType = TrainingGame.ETrainingGame.HoverSideIn;
                        break;
                        case 3:
                            trainingManager.trainingGameType = TrainingGame.ETrainingGame.HoverInverted;
                        break;
                    }  
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
