/*
 * Orders racers for RankManager's sort, using a fresh Ranker instance as the IComparer. Each
 * Ranker entry holds one racer's object, its Statistics and the completion score RankManager
 * computed, so the ascending sort puts the leader at index 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    [Serializable]
    public class Ranker : IComparer<Ranker>
    {
        // This script defines a class called Ranker that implements the IComparer<Ranker> interface.
        // This class is used to store information about a racer’s progress, such as the racer’s game object,
        // race completion, and race statistics.

        public GameObject m_Racer; // The racer's game object
        /// <summary>
        /// raceCompletion holds RankManager's biased score, not the raw ProgressTracker value.
        /// </summary>
        public float raceCompletion; // The racer's race completion
        public Statistics racerStats; // The racer's race statistics

        // The racer property of the Ranker class
        public GameObject racer
        {
            get { return m_Racer; }
            set { m_Racer = value; }
        }

        // This function is used to compare two Ranker objects. If either racer has finished the race, it compares the total time counter. Otherwise it compares the race completion. Whichever has a higher race completion is ranked higher.
        public int Compare(Ranker x, Ranker y)
        {
            // Compare the race statistics of the two racers
            if (x.racerStats && y.racerStats)
            {
                // The three clauses together hold exactly when at least one of the two has
                // finished; then the lower totalTimeCounter sorts first, so finishers on 95 and
                // 102 seconds come out in that order.
                if ((x.racerStats.finishedRace && y.racerStats.finishedRace) ||
                    (x.racerStats.finishedRace && !y.racerStats.finishedRace) ||
                        (!x.racerStats.finishedRace && y.racerStats.finishedRace))
                    return x.racerStats.totalTimeCounter.CompareTo(y.racerStats.totalTimeCounter);
            }

            // Compare the race completion of the two racers
            return (100.0f - x.raceCompletion).CompareTo(100.0f - y.raceCompletion);
        }
    }
}
