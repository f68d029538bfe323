/*
 * Ranks the active racers about ten times a second. RefreshRacerCount builds racerStats from every
 * ModelController in a room, or offline from RaceManager's AI cars plus the player, leaving out
 * knocked-out cars. Update turns each tracked ProgressTracker into a Ranker whose score is race
 * completion minus a small rank-based bias, sorts the Rankers with Ranker as the comparer, and
 * hands positions to SetCarRank. SetCarRank writes those positions into Statistics only while the
 * race is running and only where ranks are decided, meaning offline or on the room host.
 * RefreshRacerCount has to run before ranks appear, since Update iterates up to currentRacers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    public class RankManager : MonoBehaviour
    {
        // This script defines a class called RankManager. This class is used to calculate and manage the race rankings for a racer.
        // It contains variables used to store the total number of racers, the current number of racers, a list of ProgressTracker components,
        // and a list of Ranker objects.It implements the Awake and Start functions to perform initialization tasks.
        private static RankManager _instance;

        /// <summary>
        /// The 100 initial null entries only hold space; Update clears the list before every
        /// rebuild.
        /// </summary>
        public List<Ranker> racerRanks = new List<Ranker>(new Ranker[100]); // List of ranks for each racer
        public List<ProgressTracker> racerStats = new List<ProgressTracker>(); // List of statistics for each racer
        /// <summary>
        /// totalRacers counts every racer found, knocked out or not, while currentRacers counts
        /// only those still ranked.
        /// </summary>
        public int totalRacers = 0; // The total number of racers in the race
        public int currentRacers = 0; // The number of racers currently in the race

        /// <summary>
        /// Update rebuilds when Time.time passes this value and then sets it 0.1 seconds ahead.
        /// </summary>
        public float m_NextUpdateTime = 0.0f; // The time when the next update will occur

        // Get the singleton instance of the RankManager
        public static RankManager instance
        {
            get { return _instance; }
        }

        // Awake is called when the script instance is being loaded.
        void Awake()
        {
            // Set the singleton instance to this instance
            _instance = this;
        }

        // Use this for initialization
        void Start()
        {

        }

        // Refreshes the list of racers by getting the current racers in the race
        public void RefreshRacerCount()
        {
            try
            {
                // Get the current ApplicationManager
                ApplicationManager application = ApplicationManager.instance;
                // racerStats is rebuilt from scratch on every call, so a racer no longer found
                // simply drops out.
                racerStats.Clear();
                List<Statistics> statsList = new List<Statistics>();
                // In a room every ModelController in the scene is ranked, remote cars included.
                if (MultiplayerConnector.inRoom)
                {
                    // Get all the ModelControllers in the scene
                    ModelController[] racers = GameObject.FindObjectsOfType<ModelController>();

                    // Loop through the ModelControllers and add the Statistics component
                    foreach (var racer in racers)
                    {
                        var stats = racer.GetComponent<Statistics>();
                        if (stats)
                        {
                            statsList.Add(stats);
                        }
                    }

                } else
                {
                    // Get the list of active AI model controllers
                    List<GameObject> modelList = RaceManager.instance.aiModelControllers;

                    // Loop through the list and add the Statistics component
                    foreach (var model in modelList)
                    {
                        if (model)
                        {
                            var stats = model.GetComponent<Statistics>();
                            if (stats)
                            {
                                statsList.Add(stats);
                            }
                        }
                    }

                    // Add the statistics component of the player model controller
                    ModelController modelController = weldetro.ApplicationManager.instance.modelController;
                    if (modelController)
                    {
                        if (modelController)
                        {
                            var stats = modelController.GetComponent<Statistics>();
                            if (stats)
                            {
                                statsList.Add(stats);
                            }
                        }
                    }
                }

                // Convert the statsList to an array
                Statistics[] statistics = statsList.ToArray();

                // Set the totalRacers to the length of the array
                totalRacers = statistics.Length;

                // Loop through the statistics and add them to the racerStats list
                for (int i = 0; i < statistics.Length; i++)
                {
                    // Because racerStats was cleared at the start, this Remove only matters when
                    // the same racer appeared earlier in this pass.
                    if (!statistics[i].knockedOut)
                    {
                        // The car is not knocked out and therefore
                        // still in the race.
                        if (!racerStats.Contains(statistics[i].GetComponent<ProgressTracker>()))
                        {
                            racerStats.Add(statistics[i].GetComponent<ProgressTracker>());
                        }

                    } else
                    {
                        // The car is knocked out and should no longer
                        // be part of the rank list
                        racerStats.Remove(statistics[i].GetComponent<ProgressTracker>());
                    }
                }

                // Set the currentRacers to the length of the racerStats list
                currentRacers = racerStats.Count;
            }
            catch(System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Each rebuild uses the current racerStats, so ranks follow the latest
            // RefreshRacerCount.
            try
            {
                // If the next update time is less than the current time
                if (m_NextUpdateTime < Time.time)
                {
                    // Empty the racerRanks list
                    racerRanks.Clear();

                    // Loop through the currentRacers
                    for (int i = 0; i < currentRacers; i++)
                    {
                        // Create a Ranker object
                        Ranker r = new Ranker();
                        // Add the Ranker object to the racerRanks list
                        racerRanks.Add(r);

                        // If the Ranker object is not null
                        if (r != null)
                        {
                            // Get the ProgressTracker component from the racerStats list
                            ProgressTracker component = racerStats[i];

                            // If the component is not null
                            if (component != null)
                            {
                                // Set the racer and raceCompletion of the Ranker object
                                r.racer = component.gameObject;
                                // A tracked racer without Statistics makes the rank read throw,
                                // which the catch logs; that skips the sort and rank update for
                                // this tick and leaves the next update time unchanged, so the next
                                // frame retries.
                                var stats = racerStats[i].GetComponent<Statistics>();
                                r.racerStats = stats;
                                // Subtracting rank/10000 breaks ties in favour of the racer
                                // already ahead: two racers at completion 50 with ranks 1 and 2
                                // score 49.9999 and 49.9998, so they keep their order.
                                r.raceCompletion = component.raceCompletion - r.racerStats.rank / 10000.0f;

                                // If the racer is null
                                if (r.racer == null)
                                    racerRanks.Remove(r);
                            }
                        }
                    }

                    // Create a Ranker object
                    Ranker r2 = new Ranker();
                    
                    // Sort the racerRanks list
                    racerRanks.Sort(r2);

                    // Set the car rank
                    SetCarRank();

                    // Set the next update time to the current time plus 0.1 seconds
                    m_NextUpdateTime = Time.time + 0.1f;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Sets the car rank of all racers in the race.
        /// </summary>
        private void SetCarRank()
        {
            try
            {
                {
                    // Clients in a room stop here, so ranks are only computed offline or on the
                    // host.
                    if (MultiplayerConnector.inRoom && !MultiplayerConnector.isHost)
                        return;

                    // Check if the race has started and is not yet completed
                    RaceManager race = RaceManager.instance;
                    // Ranks change only between the start and the completion of the race; before
                    // and after, they stay as they are.
                    if (race.raceStarted && !race.raceCompleted)
                    {
                        // Loop through the current racers
                        for (int i = 0; i < currentRacers; i++)
                        {
                            // Get the ranker
                            Ranker r = racerRanks[i];


                            // Get the racer
                            GameObject racer = r.racer;

                            // If the racer is not null
                            if (racer && racer != null)
                            {
                                // Get the statistics
                                var stats = racer.GetComponent<Statistics>();
                                // If the statistics is not null and the racer has not finished the race
                                // and the racer is in the race.
                                if (stats && !stats.finishedRace)
                                {
                                    // Calculate the rank of the racer
                                    int rank = i + 1;

                                    // set the rank of the racer
                                    stats.SetRank(rank);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
