/*
 * Race setup dialog whose step buttons adjust laps, opponents, race type and AI difficulty. Update
 * runs every frame. It refreshes the labels, switches between the offline and online button
 * panels, and copies the current values into RaceManager and AiManager when those exist. It also
 * saves a changed, non-empty player name to ApplicationManager and PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace weldetro {
	public class RaceSettings : UIDialog {

		public int m_Laps = 3;

		public int m_Opponents = 0;

		public RaceManager.RaceType m_RaceType;

		public UnityEngine.UI.Text m_LapsText = null;

		public UnityEngine.UI.Text m_OpponentsText = null;

		public UnityEngine.UI.Text m_RaceTypeText = null;

		public UnityEngine.UI.Text m_AiDifficultyText = null;

		public UnityEngine.UI.InputField m_PlayerNameText = null;

		public Ai.AiDifficulty m_AiDifficulty = Ai.AiDifficulty.NORMAL;

		public UnityEngine.GameObject m_OfflineButtonPanel = null;

		public UnityEngine.GameObject m_OnlineButtonPanel = null;

		public override void Start () {
			base.Start ();
		}

		void OnBecameVisible(){
			ApplicationManager am = ApplicationManager.instance;

			if (am) {
				m_PlayerNameText.text = am.playerName;
			}
		}

		/// <summary>
		/// Reloads the name field from ApplicationManager on enable, so Update compares against the
		/// stored name rather than a stale field.
		/// </summary>
		void OnEnable(){
			ApplicationManager am = ApplicationManager.instance;

			if (am) {
				m_PlayerNameText.text = am.playerName;
			}
		}

		public override void Update () {

			if (MultiplayerConnector.inRoom) {
				m_OfflineButtonPanel.SetActive (false);
				m_OnlineButtonPanel.SetActive (true);
			} else {
				m_OfflineButtonPanel.SetActive (true);
				m_OnlineButtonPanel.SetActive (false);
			}

			m_LapsText.text = m_Laps.ToString ();
			m_OpponentsText.text = m_Opponents.ToString ();

			// A race type with no case here leaves the label empty.
			string raceTypeStr = string.Empty;
			switch (m_RaceType) {
			case RaceManager.RaceType.Circuit:
				raceTypeStr = "Circuit";
				break;
			case RaceManager.RaceType.LapKnockout:
				raceTypeStr = "Knockout";
				break;
			case RaceManager.RaceType.TimeTrial:
				raceTypeStr = "Time Trial";
				break;
			case RaceManager.RaceType.SpeedTrap:
				raceTypeStr = "Speed Trap";
				break;
			case RaceManager.RaceType.Checkpoints:
				raceTypeStr = "Checkpoints";
				break;
			case RaceManager.RaceType.Elimination:
				raceTypeStr = "Elimination";
				break;
			}
			m_RaceTypeText.text = raceTypeStr;

			RaceManager rm = RaceManager.instance;
			if (rm) {
				rm.totalLaps = m_Laps;
				rm._raceType = m_RaceType;
				rm.numOpponents = m_Opponents;
			}

			ApplicationManager am = ApplicationManager.instance;
			// An empty field is never saved, so clearing the text keeps the previous name.
			if (am && am.playerName != m_PlayerNameText.text && !string.IsNullOrEmpty(m_PlayerNameText.text)) {
				am.playerName = m_PlayerNameText.text;
				PlayerPrefs.SetString ("playerName", am.playerName);
			}

			switch (m_AiDifficulty) {
			case Ai.AiDifficulty.EASY:
				if (m_AiDifficultyText) {
					m_AiDifficultyText.text = "Easy";
				}
				break;
			case Ai.AiDifficulty.NORMAL:
				if (m_AiDifficultyText) {
					m_AiDifficultyText.text = "Normal";
				}
				break;
			case Ai.AiDifficulty.HARD:
				if (m_AiDifficultyText) {
					m_AiDifficultyText.text = "Hard";
				}
				break;
			}

			if (AiManager.instance) {
				AiManager.instance.aiDifficulty = m_AiDifficulty;
			}

		}

		/// <summary>
		/// Clamped to 1..1000; for example, 1 plus -1 gives 0, which is raised back to 1.
		/// </summary>
		public void AddLaps(int index)
		{
			m_Laps += index;
			if (m_Laps > 1000) {
				m_Laps = 1000;
			}
			if (m_Laps < 1) {
				m_Laps = 1;
			}
		}

		/// <summary>
		/// Clamped to between 0 and 5 opponents.
		/// </summary>
		public void AddOpponent(int index)
		{
			m_Opponents += index;
			if (m_Opponents > 5) {
				m_Opponents = 5;
			}
			if (m_Opponents < 0) {
				m_Opponents = 0;
			}
		}

		/// <summary>
		/// Wraps instead of clamping: going below zero selects TimeTrial and going past TimeTrial
		/// selects Circuit.
		/// </summary>
		public void AddRaceType(int index)
		{
			m_RaceType += index;
			if (m_RaceType < 0) {
				m_RaceType = RaceManager.RaceType.TimeTrial;
			}
			if (m_RaceType > RaceManager.RaceType.TimeTrial) {
				m_RaceType = RaceManager.RaceType.Circuit;
			}
		}

		public void AddAiDifficulty(int index)
		{
			m_AiDifficulty += index;
			m_AiDifficulty = (Ai.AiDifficulty)Util.Wrap ((int)m_AiDifficulty, 0, 3);
		}

		/// <summary>
		/// Returns to the online menu when UIManager has one assigned.
		/// </summary>
		public void ClickBack()
		{
			dialog.Hide ();
			UIManager uimanager = UIManager.instance;
			if (uimanager && uimanager.onlineMenu) {
				uimanager.onlineMenu.dialog.Show ();
			}
		}

	}

}
