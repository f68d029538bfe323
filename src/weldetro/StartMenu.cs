/*
 * Drives the start and pause menu. It shows the version and build number. Each frame, it shows the
 * resume and leave-training buttons only in flight or workbench state, and the leave-training
 * button only in training mode. The click handlers hand navigation to UIStateManager, apart from
 * leaving training, which TrainingManager handles directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

using weldetro.json;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class StartMenu : UIDialog
    {
        /// <summary>
        /// Set in the inspector or through buildNumber, and shown after the application version in
        /// the version text.
        /// </summary>
        [SerializeField]
        private string m_BuildNumber = string.Empty;
        [SerializeField]
        private GameObject m_LeaveTrainingButton;
        [SerializeField]
        private GameObject m_ResumeButton;
        [SerializeField]
        private Text m_VersionText;
        [SerializeField]
        private Material m_BaseButtonMaterial;
        [SerializeField]
        private List<GameObject> m_TopButtons = new List<GameObject>();
        [SerializeField]
        private List<GameObject> m_BottomButtons = new List<GameObject>();

        public string buildNumber
        {
            get
            {
                return m_BuildNumber;
            }
            set
            {
                m_BuildNumber = value;
            }
        }

        public override void Start()
        {
            base.Start();
            UpdateVersionText();
        }

        /// <summary>
        /// Builds the label from a fixed prefix, Application.version and the build number; version
        /// 1.2 and build 345 give the prefix followed by "1.2 Build 345". The Button attribute lets
        /// it be rerun from the inspector after editing the build number.
        /// </summary>
        [Button]
        public void UpdateVersionText()
        {
            m_VersionText.text = "AccuRC " + Application.version + " Build " + buildNumber;
        }

        /// <summary>
        /// Re-evaluated every frame, so the buttons follow state changes without other code
        /// toggling them. If ApplicationManager is missing, the buttons keep their last state.
        /// </summary>
        public override void Update()
        {
            base.Update();
            ApplicationManager appManager = ApplicationManager.instance;
            if(appManager)
            {
                WeldetroTypes.ApplicationState appState = appManager.applicationState;
                if (appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT ||
                    appState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                {
                    TrainingManager tm = TrainingManager.instance;
                    if(tm.isTrainingMode)
                    {
                        if(m_LeaveTrainingButton)
                        {
                            // The active check only avoids calling SetActive when the button
                            // already shows the wanted state.
                            if(!m_LeaveTrainingButton.activeInHierarchy)
                            {
                                m_LeaveTrainingButton.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        if (m_LeaveTrainingButton)
                        {
                            if (m_LeaveTrainingButton.activeInHierarchy)
                            {
                                m_LeaveTrainingButton.SetActive(false);
                            }
                        }
                    }
                    if (m_ResumeButton)
                    {
                        m_ResumeButton.SetActive(true);
                    }
                }
                else
                {
                    if (m_ResumeButton)
                    {
                        m_ResumeButton.SetActive(false);
                    }
                    if (m_LeaveTrainingButton)
                    {
                        m_LeaveTrainingButton.SetActive(false);
                    }
                }
            }
        }

        void OnEnable()
        {
        }

        public void OnClickResume()
        {
            UIStateManager uiManager = UIStateManager.instance;
            uiManager.HidePauseMenu();
        }

        /// <summary>
        /// Clears the training flag before destroying the game, so the next Update hides this
        /// button again.
        /// </summary>
        public void OnClickLeaveTraining()
        {
            try
            {
                TrainingManager tm = TrainingManager.instance;
                tm.isTrainingMode = false;
                tm.DestroyGame();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void OnClickModels()
        {
            UIStateManager uiManager = UIStateManager.instance;
            uiManager.ShowModelHanger();
        }

        public void OnClickSceneries()
        {
            UIStateManager uiManager = UIStateManager.instance;
            uiManager.ShowScenerySelector();
        }

        public void OnClickTraining()
        {
            UIStateManager uiManager = UIStateManager.instance;
            uiManager.ShowTraining();
        }

        public void OnClickStats()
        {
            UIStateManager uiManager = UIStateManager.instance;
            uiManager.ShowStats();
        }

        [Button]
        public void AssignButtonMaterials()
        {
        }

        [Button]
        public void SetupButtons()
        {
        }
    }
}
