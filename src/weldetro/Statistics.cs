using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Utility;

namespace weldetro
{
	/// <summary>
	/// One racer's race statistics: rank, lap, lap and race times, finish and knock-out state, the
	/// wrong-way flag, and the circuit's nodes (path). Laps are counted from the ProgressTracker on
	/// the same object: its node index wraps to 0 on reaching the circuit's last node, which ends a
	/// lap. Ranks are set by RankManager (on the host) and passed on through the RaceView.
	/// </summary>
	public class Statistics : MonoBehaviour
	{
		public int rank;
		public int lap = 1;
		// -1 until the racer has finished.
		public int finishRank = -1;
		public bool finishedRace;
		public bool knockedOut;
		public bool goingWrongway;

		// Seconds.
		public float lapTimeCounter;
		public float totalTimeCounter;
		// 0 until a lap is done.
		public float bestLapCounter;

		// Empty until a lap is done.
		public string prevLapTime = string.Empty;

		// Marks the node the racer heads for (set by its ProgressTracker).
		public Transform target;

		private List<Transform> m_Path = new List<Transform>();
		private int m_LastNode;
		private Vector3 m_LastPosition;
		private float m_WrongwayTime;

		/// <summary>
		/// The nodes of the scene's waypoint circuit, found again once a scene change has destroyed
		/// them; empty without a circuit.
		/// </summary>
		public List<Transform> path
		{
			get
			{
				if (m_Path.Count == 0 || !m_Path[0])
				{
					m_Path.Clear();
					WaypointCircuit circuit = FindObjectOfType<WaypointCircuit>();
					if (circuit)
						m_Path.AddRange(circuit.waypointList.items);
				}
				return m_Path;
			}
		}

		// Index in path of the node the racer heads for.
		public int currentNodeNumber
		{
			get
			{
				ProgressTracker tracker = GetComponent<ProgressTracker>();
				return tracker ? tracker.currentIndex : 0;
			}
		}

		// Times read as minutes:seconds:hundredths.
		public string currentLapTime
		{
			get { return FormatTime(lapTimeCounter); }
		}

		public string totalRaceTime
		{
			get { return FormatTime(totalTimeCounter); }
		}

		// Empty until a lap is done.
		public string bestLapTime
		{
			get { return bestLapCounter > 0 ? FormatTime(bestLapCounter) : string.Empty; }
		}

		void Awake()
		{
			Setup();
		}

		/// <summary>
		/// Back to the start of a race; the rank stays until the grid or RankManager sets it.
		/// </summary>
		public void Setup()
		{
			lap = 1;
			finishRank = -1;
			finishedRace = false;
			knockedOut = false;
			goingWrongway = false;
			lapTimeCounter = 0;
			totalTimeCounter = 0;
			bestLapCounter = 0;
			prevLapTime = string.Empty;
			m_LastNode = 0;
			m_WrongwayTime = 0;
			m_LastPosition = transform.position;
		}

		void Update()
		{
			RaceManager race = RaceManager.instance;
			if (!race || !race.raceStarted || finishedRace || knockedOut)
			{
				m_LastPosition = transform.position;
				return;
			}

			lapTimeCounter += Time.deltaTime;
			totalTimeCounter += Time.deltaTime;

			ProgressTracker tracker = GetComponent<ProgressTracker>();
			if (tracker)
			{
				int node = tracker.currentIndex;
				if (node < m_LastNode)
					CompleteLap(race);
				m_LastNode = node;
			}

			if (!finishedRace && !knockedOut)
				UpdateWrongway();
			m_LastPosition = transform.position;

			// In a knockout race the last racer left wins.
			if (race._raceType == RaceManager.RaceType.LapKnockout && !finishedRace && !knockedOut)
			{
				RankManager ranks = RankManager.instance;
				if (ranks && ranks.totalRacers > 1 && ranks.currentRacers == 1)
					FinishRace();
			}
		}

		void CompleteLap(RaceManager race)
		{
			prevLapTime = FormatTime(lapTimeCounter);
			if (bestLapCounter <= 0 || lapTimeCounter < bestLapCounter)
			{
				bestLapCounter = lapTimeCounter;
				SaveBestTime();
			}
			lapTimeCounter = 0;

			// A time trial has no last lap.
			if (race._raceType != RaceManager.RaceType.TimeTrial && lap >= race.totalLaps)
			{
				FinishRace();
				return;
			}

			// Before the last lap of a knockout race, the last racer to end a lap is out.
			if (race._raceType == RaceManager.RaceType.LapKnockout)
			{
				RankManager ranks = RankManager.instance;
				if (ranks && ranks.currentRacers > 1 && rank == ranks.currentRacers)
				{
					knockedOut = true;
					goingWrongway = false;
					ranks.RefreshRacerCount();
					return;
				}
			}

			lap++;
			RaceView view = GetComponent<RaceView>();
			if (view)
				view.OnSetLap(lap);
		}

		// The player's best lap on this scenery is kept in PlayerPrefs under "BestTime" + its label,
		// where RaceUI and MenuManager read it.
		void SaveBestTime()
		{
			ApplicationManager app = ApplicationManager.instance;
			if (!app || !app.IsPlayer(gameObject) || !app.selectedScenery)
				return;

			string key = "BestTime" + app.selectedScenery.label;
			if (!PlayerPrefs.HasKey(key) || ParseTime(PlayerPrefs.GetString(key)) > bestLapCounter)
				PlayerPrefs.SetString(key, bestLapTime);
		}

		// Moving away from the node ahead for more than a second is going the wrong way; standing
		// still keeps the last verdict.
		void UpdateWrongway()
		{
			List<Transform> nodes = path;
			int node = currentNodeNumber;
			if (node >= nodes.Count)
				return;

			Vector3 move = transform.position - m_LastPosition;
			if (move.sqrMagnitude < 1e-6f)
				return;

			Vector3 toNode = nodes[node].position - transform.position;
			m_WrongwayTime = Vector3.Dot(move, toNode) < 0 ? m_WrongwayTime + Time.deltaTime : 0;
			goingWrongway = m_WrongwayTime > 1f;
		}

		public void SetRank(int value)
		{
			if (rank == value)
				return;

			rank = value;
			RaceView view = GetComponent<RaceView>();
			if (view)
				view.OnSetRank(value);
		}

		public void SetRankFromRPC(int value)
		{
			rank = value;
		}

		public void SetLapFromRPC(int value)
		{
			lap = value;
		}

		/// <summary>
		/// The finish rank is the order of finishing: one more than the racers already finished.
		/// </summary>
		public void FinishRace()
		{
			if (finishedRace)
				return;

			int finished = 0;
			foreach (Statistics other in FindObjectsOfType<Statistics>())
			{
				if (other != this && other.finishedRace)
					finished++;
			}

			finishedRace = true;
			finishRank = finished + 1;
			goingWrongway = false;

			RaceView view = GetComponent<RaceView>();
			if (view)
				view.OnFinishedRace();
		}

		/// <summary>
		/// Hands the racer over to AI control.
		/// </summary>
		public void AIMode()
		{
			ModelController controller = GetComponent<ModelController>();
			if (controller)
				controller.isAiPlayer = true;
		}

		static string FormatTime(float seconds)
		{
			int hundredths = (int)(seconds * 100f);
			return string.Format("{0:00}:{1:00}:{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
		}

		// Reads a time written by FormatTime; anything else reads as no time.
		static float ParseTime(string text)
		{
			string[] parts = text.Split(':');
			int minutes, seconds, hundredths;
			if (parts.Length == 3 && int.TryParse(parts[0], out minutes) && int.TryParse(parts[1], out seconds) && int.TryParse(parts[2], out hundredths))
				return minutes * 60 + seconds + hundredths / 100f;
			return float.MaxValue;
		}
	}
}
