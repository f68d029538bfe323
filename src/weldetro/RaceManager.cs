using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Utility;

namespace weldetro
{
	/// <summary>
	/// The race controller: race type and laps, the racers (their RaceViews) and start grid, the
	/// countdown, the start and end times, and the networked race manager view. It lives for the
	/// whole session and is reset when race mode is entered or left and when a scene loads.
	/// </summary>
	public class RaceManager : MonoBehaviour
	{
		public enum RaceType
		{
			Circuit,
			LapKnockout,
			TimeTrial,
			SpeedTrap,
			Checkpoints,
			Elimination
		}

		private static RaceManager _instance;

		public RaceType _raceType = RaceType.Circuit;
		public int totalLaps = 3;
		public int totalRacers = 0;
		public int numOpponents = 0;
		public int playerStartRank = 0;
		public bool enableGhostVehicle = false;

		// Seconds from the start click to the start, as in ApplicationManager.ClickStartRace.
		public float countdownTime = 5f;

		public bool raceStarted;
		public bool raceCompleted;
		public bool racePaused;
		public bool viewingReplay;
		public bool isRestarting;
		public bool isSessionEnding;
		public bool isUserStarting;
		public bool countDownStarted;

		// Photon network time (PhotonNetwork.time) of the start and of the end; 0 while not set.
		public double raceStartTime;
		public double raceEndTime;

		// Grid slots in rank order (rank 1 first). When empty, the scene's ModelStartPosition
		// objects are taken, the main one first.
		[SerializeField] private List<Transform> m_StartGrid = new List<Transform>();
		[SerializeField] private RaceManagerView m_RaceManagerView;

		private List<RaceView> m_RaceViews = new List<RaceView>();
		private List<RaceView> m_ActiveRaceViews = new List<RaceView>();
		private List<GameObject> m_AiModelControllers = new List<GameObject>();
		// What a replay switched off, on again for the next race.
		private List<Behaviour> m_ReplayedParts = new List<Behaviour>();
		private WaypointCircuit m_Circuit;

		public static RaceManager instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Outside a room the local player is the host.
		/// </summary>
		public bool isHost
		{
			get { return !MultiplayerConnector.inRoom || MultiplayerConnector.isHost; }
		}

		/// <summary>
		/// The local player has been knocked out.
		/// </summary>
		public bool raceKO
		{
			get
			{
				Statistics player = PlayerStatistics();
				return player && player.knockedOut;
			}
		}

		/// <summary>
		/// Length of the waypoint circuit (a closed loop) times the laps; 0 without a circuit.
		/// </summary>
		public float raceDistance
		{
			get
			{
				if (!m_Circuit)
					m_Circuit = FindObjectOfType<WaypointCircuit>();
				if (!m_Circuit)
					return 0f;

				Transform[] points = m_Circuit.waypointList.items;
				float lapLength = 0f;
				for (int i = 0; i < points.Length; i++)
				{
					lapLength += Vector3.Distance(points[i].position, points[(i + 1) % points.Length].position);
				}
				return lapLength * totalLaps;
			}
		}

		public RaceManagerView raceManagerView
		{
			get
			{
				if (!m_RaceManagerView)
					m_RaceManagerView = FindObjectOfType<RaceManagerView>();
				return m_RaceManagerView;
			}
		}

		// Every racer's view in the scene.
		public List<RaceView> raceViews
		{
			get { return m_RaceViews; }
		}

		// The views that have joined the race and hold a start rank.
		public List<RaceView> activeRaceViews
		{
			get { return m_ActiveRaceViews; }
		}

		public List<GameObject> aiModelControllers
		{
			get { return m_AiModelControllers; }
		}

		void Awake()
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);

			ApplicationManager.enterRaceMode += ResetRace;
			ApplicationManager.leaveRaceMode += ResetRace;
			ApplicationManager.sceneLoaded += SceneWasLoaded;
		}

		void OnDestroy()
		{
			ApplicationManager.enterRaceMode -= ResetRace;
			ApplicationManager.leaveRaceMode -= ResetRace;
			ApplicationManager.sceneLoaded -= SceneWasLoaded;
		}

		void Update()
		{
			try
			{
				if (!raceStarted)
				{
					// A start time, set by the start click or received from the host, counts
					// down to the start.
					if (raceStartTime > 0)
					{
						countDownStarted = true;
						double left = raceStartTime - PhotonNetwork.time;
						if (left <= 0)
							StartRace();
						else
							ShowCountdown(Mathf.CeilToInt((float)left).ToString());
					}
				}
				else if (!raceCompleted)
				{
					// The race is over for this player once its racer has finished.
					Statistics player = PlayerStatistics();
					if (player && player.finishedRace)
					{
						raceCompleted = true;
						raceEndTime = PhotonNetwork.time;
						if (ReplayManager.instance)
							ReplayManager.instance.record = false;
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		void SceneWasLoaded(Scene scene, LoadSceneMode mode)
		{
			ResetRace();
		}

		void ResetRace()
		{
			raceStarted = false;
			raceCompleted = false;
			racePaused = false;
			viewingReplay = false;
			isSessionEnding = false;
			isUserStarting = false;
			countDownStarted = false;
			raceStartTime = 0;
			raceEndTime = 0;
			// A replay under way ends with the race, and the next one plays from its start. The next race is a new
			// recording, as on a race scene's own recorder (a place for each of up to 100 racers, which AddRacers
			// cuts to the race's); what the replay switched off is on again, and the view leaves the replay camera.
			ReplayManager replay = ReplayManager.instance;
			if (replay)
			{
				replay.play = false;
				replay.record = false;
				replay.progress = 0;
				replay.racers = new List<ReplayManager.Racers>();
				for (int i = 0; i < 100; i++)
					replay.racers.Add(new ReplayManager.Racers());
			}
			foreach (Behaviour part in m_ReplayedParts)
			{
				if (part)
					part.enabled = true;
			}
			m_ReplayedParts.Clear();
			ReplayCamera replayCamera = FindObjectOfType<ReplayCamera>();
			if (replayCamera)
			{
				if (replayCamera.GetComponent<PlayerCamera>())
					replayCamera.GetComponent<PlayerCamera>().enabled = true;
				Destroy(replayCamera);
			}

			// Every racer's statistics and progress start over, so a new race does not begin where the last ended.
			foreach (RaceView view in m_RaceViews.ToArray())
			{
				if (view)
					view.RestartRace();
			}
		}

		Statistics PlayerStatistics()
		{
			ApplicationManager app = ApplicationManager.instance;
			if (app && app.modelController)
				return app.modelController.GetComponent<Statistics>();
			return null;
		}

		void ShowCountdown(string text)
		{
			RaceUI ui = RaceUI.instance;
			if (ui && ui.countdown)
				ui.countdown.text = text;
		}

		IEnumerator ClearCountdown(float delay)
		{
			yield return new WaitForSeconds(delay);
			ShowCountdown(string.Empty);
		}

		void RefreshRanks()
		{
			RankManager ranks = RankManager.instance;
			if (ranks)
				ranks.RefreshRacerCount();
		}

		/// <summary>
		/// The player asks to start. The host (or a single player) sets the start time; clients
		/// get it from the host's race manager view.
		/// </summary>
		public void SetupRaceStart()
		{
			if (raceStarted || countDownStarted)
				return;

			isUserStarting = true;
			if (isHost)
				raceStartTime = PhotonNetwork.time + countdownTime;
		}

		public void StartRace()
		{
			raceStarted = true;
			countDownStarted = false;
			if (raceStartTime <= 0)
				raceStartTime = PhotonNetwork.time;

			RefreshRanks();

			ReplayManager replay = ReplayManager.instance;
			if (replay)
			{
				replay.AddRacers(FindObjectsOfType<Statistics>());
				replay.record = true;
			}

			ShowCountdown("GO!");
			StartCoroutine(ClearCountdown(1f));
		}

		/// <summary>
		/// Back to the grid: every racer's statistics and progress start over and the player is
		/// reset to its start slot. The host passes the restart on to the others.
		/// </summary>
		public void RestartRace()
		{
			isRestarting = true;
			try
			{
				ResetRace();

				RaceManagerView managerView = raceManagerView;
				if (managerView)
					managerView.OnRestartRace();

				ApplicationManager app = ApplicationManager.instance;
				if (app && app.modelController)
				{
					Vector3 position;
					Quaternion rotation;
					GetStartTransform(playerStartRank, out position, out rotation);
					app.SetStartTransform(position, rotation);
					app.ResetModel();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			finally
			{
				isRestarting = false;
			}
		}

		/// <summary>
		/// The host has left the room: the session ends, and a race under way ends now.
		/// </summary>
		public void HostQuit()
		{
			isSessionEnding = true;
			if (raceStarted && !raceCompleted)
			{
				raceCompleted = true;
				raceEndTime = PhotonNetwork.time;
			}
		}

		public bool IsReady()
		{
			foreach (RaceView view in m_RaceViews)
			{
				if (view && !view.IsReady())
					return false;
			}
			return true;
		}

		/// <summary>
		/// Position and rotation of the grid slot for a start rank (1 = first slot); ranks outside
		/// the grid take its nearest end. Without a grid both stay at zero/identity.
		/// </summary>
		public void GetStartTransform(int rank, out Vector3 position, out Quaternion rotation)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;

			List<Transform> grid = StartGrid();
			if (grid.Count == 0)
				return;

			Transform slot = grid[Mathf.Clamp(rank - 1, 0, grid.Count - 1)];
			position = slot.position;
			rotation = slot.rotation;
		}

		List<Transform> StartGrid()
		{
			m_StartGrid.RemoveAll(t => !t);
			if (m_StartGrid.Count == 0)
			{
				List<ModelStartPosition> marks = new List<ModelStartPosition>(FindObjectsOfType<ModelStartPosition>());
				marks.Sort((a, b) => a.isMainStartPosition != b.isMainStartPosition
					? (a.isMainStartPosition ? -1 : 1)
					: string.CompareOrdinal(a.name, b.name));
				foreach (ModelStartPosition mark in marks)
					m_StartGrid.Add(mark.transform);
			}
			return m_StartGrid;
		}

		/// <summary>
		/// Called by each RaceView as it starts. Offline every racer joins here; in a room the host
		/// joins its own racer here and the others through RaceView.JoinRace.
		/// </summary>
		public void AddRaceView(RaceView view)
		{
			if (!view)
				return;

			if (!m_RaceViews.Contains(view))
				m_RaceViews.Add(view);

			if (!MultiplayerConnector.inRoom || (MultiplayerConnector.isHost && (!view.photonView || view.photonView.isMine)))
				JoinRace(view);
		}

		public void RemoveRaceView(RaceView view)
		{
			m_RaceViews.Remove(view);
			LeaveRace(view);
		}

		/// <summary>
		/// The racer joins the race and, if it has none, takes the lowest free start rank.
		/// </summary>
		public void JoinRace(RaceView view)
		{
			if (!view)
				return;

			if (!m_ActiveRaceViews.Contains(view))
				m_ActiveRaceViews.Add(view);

			if (view.startRank <= 0)
			{
				int rank = 1;
				while (m_ActiveRaceViews.Exists(v => v && v != view && v.startRank == rank))
					rank++;
				view.SetStartRank(rank);
			}

			totalRacers = m_ActiveRaceViews.Count;
			RefreshRanks();
		}

		public void LeaveRace(RaceView view)
		{
			m_ActiveRaceViews.Remove(view);
			m_ActiveRaceViews.RemoveAll(v => !v);
			totalRacers = m_ActiveRaceViews.Count;
			RefreshRanks();
		}

		/// <summary>
		/// A replayed racer is moved by the replay, not by its controllers, its progress tracker or, another player's,
		/// its interpolation of the network's places.
		/// </summary>
		public void DisableRacerComponents(GameObject racer)
		{
			if (!racer)
				return;

			Behaviour[] parts = {
				racer.GetComponent<Car_Controller>(),
				racer.GetComponent<Motorbike_Controller>(),
				racer.GetComponent<Drone_Controller>(),
				racer.GetComponent<ProgressTracker>(),
				racer.GetComponent<ModelInterpolation>()
			};
			foreach (Behaviour part in parts)
			{
				if (part && part.enabled)
				{
					part.enabled = false;
					m_ReplayedParts.Add(part);
				}
			}
		}
	}
}
