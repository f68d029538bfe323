/*
 * Rebuilds the race-results list and chooses which button set to show. A caller invokes
 * UpdateResults each frame the results panel is up, as RaceUI's ShowRaceResults does.
 * UpdateResults runs PopulateGUI at most every 0.1 s. PopulateGUI destroys every row under
 * m_Content and instantiates one result prefab for each ranked racer that has Statistics. It fills
 * that prefab's RaceStandingsUI and stacks the row downward. Racer order comes from
 * RankManager.racerRanks, and names follow the same fallback chain as RaceUI's standings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
	public class RaceCompletedUI : MonoBehaviour
	{
		public GameObject m_Content;
		public GameObject m_ResultPrefab;
		/// <summary>
		/// Time.time after which the next rebuild may run; at its default of 0 the first call
		/// rebuilds at once.
		/// </summary>
		public float m_NextUpdateTime;

		public GameObject m_HostButtons;
		public GameObject m_ClientButtons;

		public RaceCompletedUI ()
		{
		}

        void Start () {
		}

		public void UpdateResults()
		{
			if(m_NextUpdateTime < Time.time)
			{
				PopulateGUI();
				m_NextUpdateTime = Time.time + 0.1f;	// update at most 10x per second
			}

			// In a room, only the host gets the host buttons and every other player gets the
			// client buttons; offline, the single player is treated as host.
			if(MultiplayerConnector.inRoom)
			{
				if(RaceManager.instance.isHost)
				{
					m_HostButtons.SetActive(true);
					m_ClientButtons.SetActive(false);
				}
				else
				{
					m_HostButtons.SetActive(false);
					m_ClientButtons.SetActive(true);
				}
			}
			else
			{
				m_HostButtons.SetActive(true);
				m_ClientButtons.SetActive(false);
			}
		}

		public void PopulateGUI()
		{
			__UpdateResultGUI();
		}

		void __UpdateResultGUI()
		{
            if (!m_Content) return;

            if (m_ResultPrefab){
                int _standingsIndex = 0;
                // Every pass starts from an empty list so rows never pile up; this full rebuild is
                // why UpdateResults rate-limits it.
                Util.DestroyAllChildren(m_Content);
                // Only the first currentRacers entries are read. Null rankers and racers without
                // Statistics are skipped without taking a row, so row positions stay contiguous.
                for (int i = 0; i < RankManager.instance.currentRacers; i++)
                {
                    Ranker ranker = RankManager.instance.racerRanks[i];
                    if (ranker != null)
                    {
                        Statistics _stats = ranker.racerStats;
                        if (_stats == null) continue;

                        try
                        {
                            GameObject go = GameObject.Instantiate(m_ResultPrefab);
                            if (go)
                            {
                                RaceStandingsUI _standingsCell = go.GetComponent<RaceStandingsUI>();
                                if (_standingsCell)
                                {
                                    if (_stats.finishRank != -1)
                                        _standingsCell.position.text = _stats.finishRank.ToString();
                                    else
                                        _standingsCell.position.text = _stats.rank.ToString();

                                    // The number shown is the row's 1-based place among the rows
                                    // drawn, so the third row drawn reads "3".
                                    _standingsCell.position.text = (_standingsIndex + 1).ToString();


                                    GameObject _racer = RankManager.instance.racerRanks[i].racer;
                                    if (_racer)
                                    {
                                        ModelController _modelController = _racer.GetComponent<ModelController>();
                                        RacerName _racerName = _racer.GetComponent<RacerName>();
                                        // Model may sit on a child object, hence
                                        // GetComponentInChildren; ModelController and RacerName
                                        // must be on the racer itself.
                                        Model _model = _racer.GetComponentInChildren<Model>();
                                        
                                        string playerName = ApplicationManager.instance.playerName;
                                        // Only a racer with a ModelController can supply the room
                                        // player name.
                                        if (MultiplayerConnector.inRoom && _modelController && !string.IsNullOrEmpty(_modelController.playerName))
                                            playerName = _modelController.playerName;

                                        // Racer Name
                                        if (_modelController && !_modelController.isAiPlayer) // Is Local pilot
                                            _standingsCell.racerName.text = playerName;
                                        else if (_racerName && !string.IsNullOrEmpty(_racerName.playerName))
                                            _standingsCell.racerName.text = _racerName.playerName;
                                        else if (_model && !string.IsNullOrEmpty(_model.referenceModelSetupData.modelName))
                                            _standingsCell.racerName.text = _model.referenceModelSetupData.modelName;
                                        else _standingsCell.racerName.text = _racer.name;
                                    }

                                    // best lap time
                                    _standingsCell.totalTime.text = _stats.totalRaceTime;

                                    // An empty best-lap string is shown as a dashed placeholder
                                    // rather than a blank cell.
                                    if (_stats.bestLapTime != string.Empty)
                                        _standingsCell.bestLapTime.text = _stats.bestLapTime;
                                    else
                                        _standingsCell.bestLapTime.text = "--:--:--";
                                }

                                RectTransform _rectTransform = go.GetComponent<RectTransform>();
                                if (_rectTransform)
                                {
                                    Vector2 pos = _rectTransform.anchoredPosition;
                                    Vector2 size = _rectTransform.sizeDelta;

                                    pos.x = 0;
                                    // Rows stack downward by their own height: with a sizeDelta.y
                                    // of 30, the row at index 2 sits at y = -60, flush left at x =
                                    // 0.
                                    pos.y = (_standingsIndex * -size.y);

                                    _rectTransform.anchoredPosition = pos;
                                }

                                // worldPositionStays is false, so the anchored position set above
                                // is kept relative to m_Content rather than converted from world
                                // space.
                                go.transform.SetParent(m_Content.transform, false);
                                _standingsIndex++;
                            }
                        } catch(System.Exception e) {
                            // A failure on one racer is logged and the loop continues with the
                            // next racer.
                            Debug.LogError(e.StackTrace);
                        }
                    }
                }
            }
		}
	}
}
