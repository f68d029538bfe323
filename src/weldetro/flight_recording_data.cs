/*
 * Serializable records for flight recordings and their file listings. s_action carries a caller
 * id, an action, a tag and a dialog name, plus an s_custom payload. That payload holds a
 * directorylisting of file name and path pairs and a list of flightfileinfo entries.
 * flightfileinfo keeps title, date, duration and names as strings, recordingFPS and totalTime as
 * doubles, and the model ids as ints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class flight_recording_file
        {
            public string pilotName = string.Empty;
            public string fileName = string.Empty;
            public string description = string.Empty;
        }

        [System.Serializable]
        public class flightfileinfo
        {
            public string filename = string.Empty;
            public string title = string.Empty;
            public string date = string.Empty;
            public string duration = string.Empty;
            public string description = string.Empty;
            public string sceneryName = string.Empty;
            public string modelName = string.Empty;
            public string pilotName = string.Empty;
            public string data = string.Empty;
            public double recordingFPS = 0.0;
            public double totalTime = 0.0;
            public int modelId = 0;
            public int refModelId = 0;
        }

        [System.Serializable]
        public class file_data
        {
            public string fileName = string.Empty;
            public string filePath = string.Empty;
        }

        [System.Serializable]
        public class directorylisting
        {
            public string folderName = string.Empty;
            public List<file_data> files = new List<file_data>();
        }
        
        [System.Serializable]
        public class s_custom
        {
            /// <summary>
            /// directorylisting has no initializer, so it is null in a new s_custom, while
            /// flightfiles starts as an empty list.
            /// </summary>
            public directorylisting directorylisting;
            public List<flightfileinfo> flightfiles = new List<flightfileinfo>();
        }

        [System.Serializable]
        public class s_action
        {
            public int      caller       = 0; 
            public string   action       = string.Empty;
            public string   tag          = string.Empty;
            public string   dialogName   = string.Empty;
            public s_custom custom       = new s_custom();
        }
    } // end of namespace
} // end of namespace
