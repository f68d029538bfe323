/*
 * Drives the in-race HUD and panels from the race and application state each frame. Update calls
 * UpdateUI, which hides everything outside flight race mode, finds the local pilot's Statistics
 * when needed and fills the HUD texts for the current race type. HandlePanelActivation then
 * chooses among the start, race, pause, results and knockout panels, and the standings rows are
 * filled from RankManager's order. The static instance lets other code post timed messages through
 * ShowRaceInfo, which queues them while another is on screen. The button handlers toggle pause,
 * restart the race or leave race mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace weldetro
{
	using UnityEngine.SceneManagement;
	using static WeldetroTypes;

	public class RaceUI : MonoBehaviour 
	{
		#region static vars

		/// <summary>
		/// One row of the on-screen standings; all three Text references must be assigned, since
		/// Start and SetStanding write to them without checks.
		/// </summary>
		[System.Serializable]
		public class RaceStandings
		{
			public Text pos;
			public Text name;
			public Text time;
		}

		/// <summary>
		/// Set in Awake, so instance returns the most recently awakened RaceUI.
		/// </summary>
		static RaceUI _instance;

		#endregion

		#region vars

        /// <summary>
        /// Statistics of the local pilot, looked up in UpdateUI from pilotObject while still
        /// missing; until it is found, DefaultUI writes no HUD text.
        /// </summary>
        private Statistics player;

		[Header("Panels")]
		public GameObject racePanel;
		public GameObject pausePanel;
		public GameObject race_completePanel;
		public GameObject race_ko_Panel;
		public GameObject raceSessionStartPanel;

		/// <summary>
		/// Rows are filled in rank order; racers beyond the row count are not shown, and rows
		/// beyond the racer count are blanked.
		/// </summary>
		public List<RaceStandings> raceStandings = new List<RaceStandings>();
		public string menuScene = "Menu";

		[Header("Texts")]
		public Text rank;
		public Text lap;
		public Text currentLapTime;
		public Text previousLapTime;
		public Text bestLapTime;
		public Text totalTime;
		public Text currentSpeed;
		public Text currentGear;
		public Text countdown;
		public Text raceInfo;
		public Text wrongwayText;
		
		[Header("Speedometer")]
		public RectTransform needle;
		float needleRotation;
		public float minNeedleAngle = -20;
		public float maxNeedleAngle = 160;
        public float rotationMultiplier = 0.85f;

		/// <summary>
		/// Messages waiting while raceInfo shows another; they are cleared on every scene load or
		/// unload and taken last-in, first-out.
		/// </summary>
		[HideInInspector]
		public List<string> raceInfos = new List<string>();

		#endregion

		#region properties

		public static RaceUI instance
		{
			get { return _instance; }
		}

		#endregion

		void Awake()
		{
			_instance = this;
		}

		void Start ()
		{
			try {
                // These events are reached through the ApplicationManager type, so OnDestroy must
                // detach the handlers or the events keep pointing at this destroyed component.
                ApplicationManager.sceneLoaded += SceneWasLoaded;
                ApplicationManager.sceneUnloaded += SceneWasUnloaded;

                // init stuff
                for (int i=0;i<raceStandings.Count;i++)
				{
					// Blanks every standings row so rows start in the same empty state that
					// SetStanding uses for rows without a racer.
					raceStandings[i].pos.text = string.Empty;
					raceStandings[i].name.text = string.Empty;
					raceStandings[i].time.text = string.Empty;
				}

				if(raceInfo)
					raceInfo.text = string.Empty;
			} catch(System.Exception e) {
				Debug.Log(e.Message);
			}
		}

        void OnDestroy() {
			ApplicationManager.sceneLoaded -= SceneWasLoaded;
			ApplicationManager.sceneUnloaded -= SceneWasUnloaded;
		}

		#region Scene Events
		
		/// <summary>
		/// Dropping queued messages on a scene change keeps one race's messages from appearing in
		/// the next.
		/// </summary>
		public void SceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			// reset things
			
			raceInfos.Clear();
		}
		
		public void SceneWasUnloaded(Scene scene)
		{
			// reset things
			
			raceInfos.Clear();
		}

		#endregion

		#region GUI Handlers
		
		void HideAll()
		{
			racePanel.SetActive(false);
            pausePanel.SetActive(false);
			race_completePanel.SetActive(false);
			race_ko_Panel.SetActive(false);

            raceSessionStartPanel.SetActive(false);
		}

		#endregion

		// Update is called once per frame
		void Update ()
		{
			try {
                UpdateUI();

                VehicleGUI();

				RaceManager race = RaceManager.instance;
				if(race.viewingReplay)
					UpdateReplayUI();
			} catch(System.Exception e) {
                Debug.LogException(e);
            }
        }

        void UpdateUI()
        {
			try {
				ApplicationManager app = ApplicationManager.instance;
				RaceManager race = RaceManager.instance;
                    
				// While quitting, nothing is touched, not even the panels.
				if(app.isQuitting)
					return;

				// hide all UIs if we are not flying
				if(app.applicationState != ApplicationState.WELDETRO_STATE_FLIGHT)
                {
					// Outside flight state, or in flight but not in race mode, every panel is
					// hidden and no HUD or standings update runs.
					HideAll();
					return;
				}

				if(!app.isRaceMode)
                {
					HideAll();
					return;
				}

				// Unity's null check also treats a destroyed Statistics as missing, so a replaced
				// pilot object is looked up again.
				if(!player)
                {
					GameObject obj = app.pilotObject;
					if(obj)
						player = obj.GetComponent<Statistics>();
				}

				// Circuit, LapKnockout and SpeedTrap share DefaultUI and TimeTrial has its own
				// HUD; any other value writes no HUD text here.
				switch(race._raceType)
				{
				case RaceManager.RaceType.Circuit:
					DefaultUI();
					break;
				case RaceManager.RaceType.LapKnockout:
					DefaultUI();
					break;
				case RaceManager.RaceType.TimeTrial:
					TimeTrialUI();
					break;
				case RaceManager.RaceType.SpeedTrap:
					DefaultUI();
					break;
				case RaceManager.RaceType.Checkpoints:
					CheckpointRaceUI();
					break;
				case RaceManager.RaceType.Elimination:
					EliminationRaceUI();
					break;
				}


				// HandlePanelActivation can still turn on the race and results panels for a
				// completed race while a fullscreen dialog is up, so the HideAll below keeps every
				// panel hidden in that case.
				HandlePanelActivation();

				UIManager ui = UIManager.instance;
				if(ui)
				{
					if(ui.isFullscreenDialogDisplayed)
					{
						HideAll();
					}
				}

				// Standings show live ranks until the race is completed and then final row
				// numbering; both write to the same rows.
				if(!race.raceCompleted)
					UpdateInRaceStandings(); 
				else
					UpdateEndRaceStandings();

			}catch(System.Exception e) {
				Debug.LogException(e);
			}
		}

		void EliminationRaceUI()
		{}


		void CheckpointRaceUI()
		{}

		void TimeTrialUI()
		{
			if(rank)
				rank.text = "Pos "+player.rank+"/"+RankManager.instance.currentRacers;
			
			if(lap)
				lap.text = "Lap "+player.lap;
			
			if(currentLapTime)
				currentLapTime.text = "Current "+player.currentLapTime;
			
			if(totalTime)
				totalTime.text = "Total "+player.totalRaceTime;
			
			if(previousLapTime)
			{
				if(player.prevLapTime != string.Empty)
					previousLapTime.text = "Last "+player.prevLapTime;
				else
					previousLapTime.text = "Last --:--:--";
			}
			
			if(bestLapTime)
			{
				ApplicationManager app = ApplicationManager.instance;
				SceneSetup scene = app.selectedScenery;
				if(scene)
				{
					string levelName = scene.label;
					// The best time comes from PlayerPrefs under "BestTime" plus the scenery
					// label, so it is stored per track and persists between sessions; it is not
					// read from this racer's Statistics.
					if(PlayerPrefs.HasKey("BestTime"+levelName))
						bestLapTime.text = "Best "+PlayerPrefs.GetString("BestTime"+levelName);
					else
						bestLapTime.text = "Best --:--:--";
				}
			}
			
			if(wrongwayText)
				if (player.GetComponent<Statistics>().goingWrongway)
					wrongwayText.text = "Wrong Way!";
				else
					wrongwayText.text=string.Empty;
		}

		/// <summary>
		/// The final results as the race-complete panel lists them: RankManager's order, numbered
		/// by row, each racer with its total time.
		/// </summary>
		void UpdateEndRaceStandings()
		{
			List<Ranker> ranks = RankManager.instance.racerRanks;
			for(int i=0;i<raceStandings.Count;i++)
			{
				// Both an index beyond the ranks and a null ranker give null stats, which blanks
				// the row; with 8 rows and 5 ranks, rows 6 to 8 are empty.
				Statistics stats = i < ranks.Count && ranks[i] != null ? ranks[i].racerStats : null;
				SetStanding(raceStandings[i], stats ? (i+1).ToString() : string.Empty, stats);
			}
		}

		/// <summary>
		/// Live standings in RankManager's order: a finished racer shows its finish rank, the others
		/// their current rank; the time is the race time so far (fixed once a racer has finished).
		/// </summary>
		void UpdateInRaceStandings()
		{
			List<Ranker> ranks = RankManager.instance.racerRanks;
			for(int i=0;i<raceStandings.Count;i++)
			{
				Statistics stats = i < ranks.Count && ranks[i] != null ? ranks[i].racerStats : null;
				SetStanding(raceStandings[i], stats ? (stats.finishedRace ? stats.finishRank : stats.rank).ToString() : string.Empty, stats);
			}
		}

		// Rows without a racer are left empty, as Start leaves them.
		void SetStanding(RaceStandings row, string pos, Statistics stats)
		{
			row.pos.text = pos;
			row.name.text = stats ? StandingName(stats.gameObject) : string.Empty;
			row.time.text = stats ? stats.totalRaceTime : string.Empty;
		}

		/// <summary>
		/// Named as on the results panel: the local pilot by the player's name (its own in a room),
		/// others by their RacerName, then their model's name, then their object's name.
		/// </summary>
		static string StandingName(GameObject racer)
		{
			ModelController modelController = racer.GetComponent<ModelController>();
			RacerName racerName = racer.GetComponent<RacerName>();
			Model model = racer.GetComponentInChildren<Model>();
			// The local-pilot check comes first, so a human racer is named by the player name even
			// if it also carries a RacerName.
			if(modelController && !modelController.isAiPlayer)
				return MultiplayerConnector.inRoom && !string.IsNullOrEmpty(modelController.playerName) ? modelController.playerName : ApplicationManager.instance.playerName;
			if(racerName && !string.IsNullOrEmpty(racerName.playerName))
				return racerName.playerName;
			if(model && !string.IsNullOrEmpty(model.referenceModelSetupData.modelName))
				return model.referenceModelSetupData.modelName;
			return racer.name;
		}

		void UpdateReplayUI()
		{}

		void VehicleGUI()
		{}

		void DefaultUI()
		{
			try {
				// update stuff
				if(player == null)
					return;
				
				if(rank)
				{
					// Once finished, the fixed finish rank replaces the live rank, for example
					// "Pos 1/8".
					if(player.finishedRace)
						rank.text = "Pos "+player.finishRank+"/"+RankManager.instance.currentRacers;
					else
						rank.text = "Pos "+player.rank+"/"+RankManager.instance.currentRacers;
				}
				
				if(lap)
					lap.text = "Lap "+player.lap+"/"+RaceManager.instance.totalLaps;
				
				if(currentLapTime)
					currentLapTime.text = "Current "+player.currentLapTime;
				
				if(totalTime)
					totalTime.text = "Total "+player.totalRaceTime;
				
				Statistics stats = player;
				if(stats)
				{
					// An empty previous-lap string shows a dashed placeholder.
					if(stats.prevLapTime != string.Empty)
					{
						if(previousLapTime)
							previousLapTime.text = "Last "+player.prevLapTime;
					}
					else
					{
						if(previousLapTime)
							previousLapTime.text = "Last --:--:--";
					}
				}
				
				ApplicationManager app = ApplicationManager.instance;
				SceneSetup scene = app.selectedScenery;
				if(scene)
				{
					string levelName = scene.label;
					if(PlayerPrefs.HasKey("BestTime"+levelName))
						bestLapTime.text = "Best "+PlayerPrefs.GetString("BestTime"+levelName);
					else
						bestLapTime.text = "Best --:--:--";
				}
				
				if(stats)
				{
					if(stats.goingWrongway)
					{
						if(wrongwayText)
							wrongwayText.text = "Wrong Way!";
					}
					else
					{
						if(wrongwayText)
							wrongwayText.text = string.Empty;
					}
				}
			}catch(System.Exception e) {
				Debug.Log(e.Message);
			}
		}

		void UpdateOld()
		{
			try {
			// hide all UIs if we are not flying
			ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
				if(app.applicationState != ApplicationState.WELDETRO_STATE_FLIGHT)
				{
					HideAll();
				return;
				}

				if(app.isRaceMode == false)
				{
					HideAll();
					return;
				}
			}
			
			if(player == null)
			{
				GameObject obj = app.pilotObject;
				if(obj != null)
					player = obj.GetComponent<Statistics>();
			}
			else
			{
				UpdateUI();

				HandlePanelActivation();

				UIManager ui = UIManager.instance;
				if(ui)
				{
					if(ui.isFullscreenDialogDisplayed)
					{
						HideAll();
					}
				}
			}
		}	catch(System.Exception e) {
			Debug.Log(e.Message);
		}
		}


		/// <summary>
		/// The results list is refreshed only while HandlePanelActivation sees a completed race;
		/// RaceCompletedUI limits how often it actually rebuilds.
		/// </summary>
		void ShowRaceResults()
		{
			RaceCompletedUI raceCompletedUI = race_completePanel.GetComponent<RaceCompletedUI>();
			if(raceCompletedUI)
			{
				raceCompletedUI.UpdateResults();
			}
		}

		/// <summary>
		/// Later blocks override earlier ones: a knockout hides what the completed block showed,
		/// and completion hides the pause panel. For example, a completed race that is also knocked
		/// out ends with only the knockout panel visible, though ShowRaceResults still runs.
		/// </summary>
		public void HandlePanelActivation()
		{
			try {
			
			RaceManager race = RaceManager.instance;
			
			UIManager ui = UIManager.instance;

			if(ui.isFullscreenDialogDisplayed)
			{
				if(raceSessionStartPanel)
					raceSessionStartPanel.SetActive(false);

				if(racePanel)
					racePanel.SetActive(false);
				
				if(race_completePanel)
					race_completePanel.SetActive(false);

				if(race_ko_Panel)
					race_ko_Panel.SetActive(false);
			}
			else if(!race.racePaused)
			{
                // Start panel is only visible the first time a track loads
                if (race.isUserStarting || race.countDownStarted || race.raceStarted) {
                    if (raceSessionStartPanel)
                        raceSessionStartPanel.SetActive(false);
                }
                else {
                    bool showStartPanel = false;

                    // Only Circuit races show the start panel, and not while the session is
                    // ending.
                    if (race._raceType == RaceManager.RaceType.Circuit)
                        showStartPanel = true;

                    if (race.isSessionEnding)
                        showStartPanel = false;

                    if (showStartPanel) {
                        if (raceSessionStartPanel)
                            raceSessionStartPanel.SetActive(true);
                    }
                    else {
                        if (raceSessionStartPanel)
                            raceSessionStartPanel.SetActive(false);
                    }
                }

                if (racePanel)
					racePanel.SetActive(true);
				
				if(pausePanel)
					pausePanel.SetActive(false);
				
				if(race_completePanel)
					race_completePanel.SetActive(false);
				
				if(race_ko_Panel)
					race_ko_Panel.SetActive(false);
			}
			
			// Pausing only adds the pause panel; because the branch above is skipped while paused,
			// the race panel keeps whatever state it already had.
			if(race.racePaused && !ui.isFullscreenDialogDisplayed)
			{
				if(pausePanel)
					pausePanel.SetActive(true);
			}

			if(race.raceCompleted)
			{
                if (pausePanel)
					pausePanel.SetActive(false);

                if (race.isSessionEnding) {
                    if (racePanel)
                        racePanel.SetActive(true);
                    if (race_completePanel)
                        race_completePanel.SetActive(true);
                    if (raceSessionStartPanel)
                        raceSessionStartPanel.SetActive(false);
                }
                else {
                    if (racePanel)
                        racePanel.SetActive(true);
                    if (race_completePanel)
                        race_completePanel.SetActive(true);
                    if (raceSessionStartPanel)
                        raceSessionStartPanel.SetActive(false);
                }
                
                if (race_ko_Panel)
					race_ko_Panel.SetActive(false);
				
				ShowRaceResults();
			}

			if(race.raceKO)
			{
				if(pausePanel)
					pausePanel.SetActive(false);
				
				if(racePanel)
					racePanel.SetActive(false);
				
				if(race_completePanel)
					race_completePanel.SetActive(false);
				
				if(race_ko_Panel)
					race_ko_Panel.SetActive(true);
			}
			
			}	catch(System.Exception e) {
				Debug.LogException(e);
			}
		}

		#region Race Information
		
		public void ShowRaceInfo(string info, float time, Color c)
		{
			StartCoroutine(RaceInfo(info, time));
		}
		
		public void ShowRaceInfo(string info, float time)
		{
			StartCoroutine(RaceInfo(info, time));
		}
		
		/// <summary>
		/// Shows the message only when the text is empty and otherwise queues it. After the given
		/// number of seconds the text clears and the latest queued message is started for 2
		/// seconds, so queued messages play one at a time.
		/// </summary>
		IEnumerator RaceInfo(string info, float time)
		{
			if(raceInfo)
			{
				if(raceInfo.text == string.Empty)
				{
					raceInfo.text = info;
					
					yield return new WaitForSeconds(time);

					raceInfo.text = string.Empty;
					
					CheckRaceInfoList();
				}
				else
					raceInfos.Add(info);
			}
		}
		
		public void CheckRaceInfoList()
		{
			// The last queued message is taken, so if A and then B are waiting, B shows before A.
			if(raceInfos.Count > 0)
			{
				ShowRaceInfo(raceInfos[raceInfos.Count-1], 2);
				
				raceInfos.RemoveAt(raceInfos.Count-1);
			}
		}

	

		#endregion

		public void PauseResume()
		{
			// Only the flag is toggled; HandlePanelActivation shows or hides the pause panel on
			// the next frame.
			RaceManager.instance.racePaused = !RaceManager.instance.racePaused;
		}

		public void Restart()
		{
			RaceManager race = RaceManager.instance;
			if(race)
				race.RestartRace();
		}

		public void ClickExit()
		{
			ApplicationManager app = ApplicationManager.instance;
			// Leaving race mode makes UpdateUI hide every panel from the next frame on.
			if(app)
				app.isRaceMode = false;
		}
	}
}
