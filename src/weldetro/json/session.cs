using System.Collections.Generic;

namespace weldetro
{
    namespace json
    {
        /// <summary>
        /// One multiplayer session (Photon room). The field names are the RoomProperty keys, so a
        /// session and the room's custom properties carry the same values.
        /// </summary>
        [System.Serializable]
        public class session
        {
            public string id = string.Empty;
            public string type = string.Empty;
            public string name = string.Empty;
            public string creator = string.Empty;
            public string scenery = string.Empty;
            public string modelClass = string.Empty;
            public string modelType = string.Empty;
            public string status = string.Empty;
            public int sceneryId = 0;
            public string sceneryResource = string.Empty;
            public int numCurrentPlayers = 0;
            public int numMaxPlayers = 0;
            public int latency = 0;
            public bool hasPassword = false;
            public bool isNight = false;
            public bool isRace = false;
            public bool canJoin = false;
            public session_members players = new session_members();
            public session_members spectators = new session_members();
        }

        /// <summary>
        /// Head count of the players or the spectators of a session.
        /// </summary>
        [System.Serializable]
        public class session_members
        {
            public int count = 0;
        }

        /// <summary>
        /// The session list shown by the online menu, and the plugin's request to refresh it.
        /// </summary>
        [System.Serializable]
        public class multiplayer
        {
            public bool refreshSessionList = false;
            public List<session> session = new List<session>();
        }

        /// <summary>
        /// A chat line: the sender's Photon player ID as text, the sender's name, the message, and
        /// whether the local client is the master.
        /// </summary>
        [System.Serializable]
        public class chat_data
        {
            public string user_id = string.Empty;
            public string user_name = string.Empty;
            public string message = string.Empty;
            public bool is_host = false;
        }

        /// <summary>
        /// The scenery to load: its database id, name, the Unity scene that holds it, and whether
        /// it is flown at night.
        /// </summary>
        [System.Serializable]
        public class scenery_data
        {
            public int id = 0;
            public string name = string.Empty;
            public string sceneName = string.Empty;
            public bool isNight = false;
        }
    }
}
