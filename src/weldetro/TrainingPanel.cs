/*
 * Base class for the training panels. Its start handler turns training mode on and then branches
 * on where the app is. From the start menu it shows a loading dialog and runs a timed coroutine
 * that changes scene and sets up the plugin. In flight it hides the pause menu and creates the
 * training game. At the work bench it shows a loading dialog and sends a "goToScene" plugin event.
 * The class also holds the refresh timer its subclasses share.
 */
using UnityEngine;
using System;
using System.Collections;

namespace weldetro
{
    public class TrainingPanel : MonoBehaviour
    {
        /// <summary>
        /// The Time.time value, in seconds, after which a subclass next refreshes; it starts at 0,
        /// so the first check fires at once.
        /// </summary>
        protected float m_NextPanelUpdate;

        private void Start()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// On the start menu it waits one second, asks UIStateManager for the selected scene, waits
        /// another second, then calls SetupPlugin(true, -1). When the start menu is not showing by
        /// the time it runs, it only hides the pause menu.
        /// </summary>
        IEnumerator ClickStartMenuCurrentSceneCoroutine()
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if (UIManager.instance.isStartMenu)
            {
                yield return new WaitForSeconds(1f);

                UIStateManager.instance.GotoSelectedScene();

                yield return new WaitForSeconds(1f);

                appManager.SetupPlugin(true, -1);
            }
            else
            {
                UIStateManager.instance.HidePauseMenu();
            }
            yield break;
        }

        public void OnClickStart()
        {
            try
            {
                TrainingManager trainingManager = TrainingManager.instance;
                // The flag is set before branching, so it is on in every path, including
                // application states that match neither branch below.
                trainingManager.isTrainingMode = true;

                if (UIManager.instance.isStartMenu)
                {
                    UIManager uiManager = UIManager.instance;
                    UIStateManager uiStateManager = UIStateManager.instance;
                    uiStateManager.ShowLoadingDialog();
                    // The coroutine is started on UIStateManager, so its lifetime follows that
                    // object rather than this panel.
                    uiStateManager.StartCoroutine(ClickStartMenuCurrentSceneCoroutine());
                }
                else
                {
                    ApplicationManager appManager = ApplicationManager.instance;
                    UIStateManager uiStateManager = UIStateManager.instance;
                    if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
                    {
                        uiStateManager.HidePauseMenu();
                        trainingManager.CreateGame();
                    }
                    else if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
                    {
                        uiStateManager.ShowLoadingDialog();

                        // This check runs only after appManager.applicationState has already been
                        // read above.
                        if (appManager)
                        {
                            PluginEvent api = new PluginEvent();
                            appManager.SendPluginEvent("goToScene", api);
                        }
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
