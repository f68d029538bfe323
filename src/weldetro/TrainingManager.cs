/*
 * Runs one persistent manager that creates, replaces and removes the active training game, and
 * keeps the training HUD dialog in step with training mode and the application state. Awake stores
 * the static instance and keeps the object across scene loads. Start subscribes to the
 * ApplicationManager scene events, and OnDestroy removes those handlers. When a scene loads in the
 * flight state with training mode on, the game matching trainingGameType is built from the
 * template list. In the work bench state any current game is dropped along with this object's
 * children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

namespace weldetro
{
	public class TrainingManager : MonoBehaviour
	{
		[SerializeField] private TrainingGame m_TrainingGame;
		[SerializeField] private bool m_IsTrainingMode;
		[SerializeField] TrainingGame.ETrainingGame m_TrainingGameType;
		/// <summary>
		/// Templates to copy from; CreateGame picks the ones whose trainingGame value equals
		/// trainingGameType.
		/// </summary>
		[SerializeField] List<TrainingGame> m_TrainingGames = new List<TrainingGame>();

		private static TrainingManager _instance;

		public static TrainingManager instance
		{
			get { return _instance; }
		}

		public TrainingGame trainingGame
		{
			get { return m_TrainingGame; }
			set { m_TrainingGame = value; }
		}

		public TrainingGame.ETrainingGame trainingGameType
		{
			get { return m_TrainingGameType; }
			set { m_TrainingGameType = value; }
		}

		public bool isTrainingMode
		{
			get
			{
				return m_IsTrainingMode;
			}
			set
			{
				// The toggle runs only on an actual change, so assigning the current value again
				// does not re-show or re-hide the dialog.
				if (m_IsTrainingMode != value)
				{
					m_IsTrainingMode = value;
					OnTrainingModeToggle();
				}
			}
		}

		private void OnTrainingModeToggle()
		{
			UIManager ui = UIManager.instance;

			if (m_IsTrainingMode == true)
			{
				ui.trainingHud.dialog.Show();
			}
			else
			{
				ui.trainingHud.dialog.Hide();
			}
		}

		private void Awake()
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}

		// Start is called before the first frame update
		private void Start()
		{
			_instance = this;
			ApplicationManager.sceneLoaded += OnSceneLoaded;
			ApplicationManager.sceneUnloaded += OnSceneUnloaded;
		}

		private void OnDestroy()
		{
			ApplicationManager.sceneLoaded -= OnSceneLoaded;
			ApplicationManager.sceneUnloaded -= OnSceneUnloaded;
		}

		// Update is called once per frame
		private void Update()
		{
			ApplicationManager am = ApplicationManager.instance;
			UIManager ui = UIManager.instance;
			WeldetroTypes.ApplicationState applicationState = am.applicationState;

			// Runs every frame, so the dialog is corrected even after other code shows or hides
			// it: visible only in flight with training mode on.
			if(applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
			{
				if(isTrainingMode)
				{
					if(!ui.trainingHud.dialog.visible)
					{
						ui.trainingHud.dialog.Show();
					}
				}
				else
				{
					if (ui.trainingHud.dialog.visible)
					{
						ui.trainingHud.dialog.Hide();
					}
				}
			}
			else
			{
				if (ui.trainingHud.dialog.visible)
				{
					ui.trainingHud.dialog.Hide();
				}
			}
		}

		void OnSceneUnloaded(Scene scene)
		{
			if(isTrainingMode)
			{
			}
		}

		[Button]
		public void CreateGame()
		{
			try
			{
				if (trainingGame)
				{
					Util.Destroy(trainingGame);
					trainingGame = null;
				}
				Util.DestroyAllChildren(gameObject);

				// Every matching template is instantiated and started; if several match, all are
				// created but trainingGame keeps only the last.
				foreach (TrainingGame tg in m_TrainingGames)
				{
					if(tg && tg.trainingGame == trainingGameType)
					{
						GameObject newGame = GameObject.Instantiate(tg.gameObject);
						newGame.transform.SetParent(gameObject.transform, false);
						trainingGame = newGame.GetComponent<TrainingGame>();
						// Setting isStarted to true calls OnStarted on the new game, which shows
						// the "Training started." message.
						trainingGame.isStarted = true;
					} 
				}
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
		}

		public void DestroyGame()
		{
			try
			{
				if (trainingGame)
				{
					Util.Destroy(trainingGame);
					trainingGame = null;
				}
				Util.DestroyAllChildren(gameObject);
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
		}

		void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			try
			{
				ApplicationManager am = ApplicationManager.instance;
				UIManager ui = UIManager.instance;
				WeldetroTypes.ApplicationState applicationState = am.applicationState;

				if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				{
					if(isTrainingMode)
					{
						CreateGame();
					}
					// Called whether or not training mode is on, so entering flight also hides the
					// dialog when the mode is off.
					OnTrainingModeToggle();
				}
				else if (applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH)
				{
					// Children are destroyed only when a game reference exists; with no game set,
					// nothing under this object is removed.
					if (m_TrainingGame)
					{
						m_TrainingGame = null;
						if (gameObject)
						{
							List<GameObject> children = Util.GetChildren(gameObject);
							foreach(GameObject child in children)
							{
								Util.Destroy(child);
							}
						}
					}
				}
			}
			catch (Exception excep)
			{
				Debug.LogException(excep);
			}
		}

		public void ScriptsReloaded()
		{
			try
			{
				ApplicationManager.sceneLoaded += OnSceneLoaded;
			}
			catch(Exception excep)
			{
				Debug.LogError(excep.ToString());
			}
		}

		[Button]
		public void SetupGameList()
		{

		}
	}
}
