/*
 * Serializable race view: race_manager_view_data holds total laps (default 3), total racers
 * (default 1) and a list of race_view_data entries. Each entry has start rank, rank, lap, index,
 * completion, progress and a best lap counter.
 */
using System;
using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class race_view_data
        {
            public int id = 0;
            public int startRank = 0;
            public int rank = 0;
            public int lap = 0;
            public int currentIndex = 0;
            public float raceCompletion = 0;
            public float progress = 0;
            public float bestLapCounter = 0;
        }

        [System.Serializable]
        public class race_manager_view_data
        {
            public int totalLaps = 3;
            public int totalRacers = 1;
            public List<race_view_data> raceViewData = new List<race_view_data>();
        }
    }
}
