/*
 * Keeps one persistent instance that bridges Photon chat and the plugin side through
 * ApplicationManager. JoinChat connects the chat UI when no usable chat client exists, using the
 * player's name or a random one, and records that name; LeaveChat hides the chat object. Incoming
 * chat messages and chat data are forwarded to the plugin as PluginEvents unless they came from
 * the local user. Outgoing text goes out on ChatHandler's room channel. Each public chat method
 * catches and logs its own exceptions.
 */
using UnityEngine;

namespace weldetro
{
	//************************************************************************
	// Name				:	WeldetroNetworkManager
	// Description		:	Serves as a singleton for our net code
	//************************************************************************

	public class WeldetroNetworkManager : MonoBehaviour
	{
        public int nameExtension = 0;
        private const string UserNamePlayerPref = "NamePickUserName";
        /// <summary>
        /// The name JoinChat last connected with. chatMessageReceived compares against it to drop
        /// the local user's own messages. It stays empty until JoinChat connects.
        /// </summary>
        public string currentUserName = string.Empty;
        private float m_NextChatJoin = 0.0f;

        // Static singleton property
        private static WeldetroNetworkManager _instance;

        // Public property
        public static WeldetroNetworkManager instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The first instance to wake becomes the singleton and survives scene loads. A later
        /// instance is neither stored nor destroyed, and instance keeps pointing at the first.
        /// </summary>
        void Awake()
        {
            // Here we save our singleton instance
            if (_instance == null)
            {
                _instance = this;
	            DontDestroyOnLoad(this);
            }
        }

        void Start()
        {
            // LoadingManager's events are static, so this subscription outlives scene changes and
            // has to be removed in OnDestroy.
            LoadingManager.modelLoadStarted += ModelLoading;
            LoadingManager.modelLoadEnded += ModelLoaded;
        }

	    void OnDestroy()
        {
            // Unsubscribing keeps the static events from holding, and calling into, a destroyed
            // component.
            LoadingManager.modelLoadStarted -= ModelLoading;
            LoadingManager.modelLoadEnded -= ModelLoaded;
        }

        public void ModelLoading()
        {
        }

        public void ModelLoaded()
        {
        }

        public void JoinChat()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;

                // If the ApplicationManager, its chat or the ChatUI component is missing, the
                // method returns without connecting and currentUserName is left unchanged.
                if (appManager)
                {
                    PhotonChatUI.Chat chat = appManager.chat;
                    if (chat)
                    {
                        // A client that exists and can chat is left alone, so calling JoinChat
                        // again does not reconnect.
                        if (chat.chatClient == null || chat.chatClient.CanChat == false)
                        {
                            // A null or empty playerName falls through to the generated name.
                            if (!string.IsNullOrEmpty(appManager.playerName))
                            {
                                PhotonChatUI.ChatUI chatUI = chat.gameObject.GetComponent<PhotonChatUI.ChatUI>();
                                if (chatUI)
                                {
                                    currentUserName = appManager.playerName;
                                    chatUI.Connect(appManager.playerName);
                                }
                            }
                            else
                            {
                                PhotonChatUI.ChatUI chatUI = chat.gameObject.GetComponent<PhotonChatUI.ChatUI>();
                                if (chatUI)
                                {
                                    // The name is set only when a connection is made. Random.value
                                    // is in 0..1, so it gives names such as User_42137.53.
                                    currentUserName = "User_" + (Random.value * 100000);
                                    chatUI.Connect(currentUserName);
                                }
                            }
                        }
                    }
                }


            }
            catch (System.Exception e)
            {
                // Errors are logged and swallowed, so the caller learns nothing of a failed
                // connect.
                Debug.LogException(e);
            }
        }

        public void LeaveChat()
        {
            try
            {
                ApplicationManager appManager = ApplicationManager.instance;

                if (appManager)
                {
                    PhotonChatUI.Chat chat = appManager.chat;
                    if (chat)
                    {
                        // Only deactivates the chat GameObject. currentUserName is not cleared.
                        chat.gameObject.SetActive(false);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Forwarded as a chatMessageReceived plugin event, with userName in arg1 and message in
        /// arg2.
        /// </summary>
        public void chatMessageReceived(string userName, string message)
        {
            try
            {
				// Messages under the name this manager last set are not forwarded to the
				// plugin.
				if (currentUserName != userName)
				{
					PluginEvent evt = new PluginEvent();
					evt.arg1 = userName;
					evt.arg2 = message;

					ApplicationManager applicationManager = ApplicationManager.instance;
					if (applicationManager)
					{
						applicationManager.SendPluginEvent("chatMessageReceived", evt);
					}
				}
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Only the message text is sent. A missing ChatHandler.Instance throws inside the try and
        /// is only logged.
        /// </summary>
        public void sendChatMessage(string userName, string message)
        {
            try
            {
                // Sent in the room's channel, which the chat handler joined with the room.
                ChatHandler chatHandler = ChatHandler.Instance;
                chatHandler.SendText(message, chatHandler.RoomChannelName, false);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        public void ChatDataReceived(json.chat_data chatData)
        {
            try
            {
                // The local Photon player ID is compared as a string. Example: local ID 3 gives
                // "3", so chat data with user_id "3" is treated as the user's own and dropped.
                if (PhotonNetwork.player.ID.ToString() != chatData.user_id)
				{
					PluginEvent evt = new PluginEvent();
                    // The whole chat_data record is serialized with JsonUtility and passed in arg1
                    // of a chatDataReceived event.
                    evt.arg1 = JsonUtility.ToJson(chatData);

					ApplicationManager applicationManager = ApplicationManager.instance;
					if (applicationManager)
					{
						applicationManager.SendPluginEvent("chatDataReceived", evt);
					}
				}
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        public void SendChatMessage(json.chat_data chatData)
        {
            try
            {
                // Sent in the room's channel, where the other players' chat handlers hand it to their plugin.
                ChatHandler chatHandler = ChatHandler.Instance;
                // Only chatData.message is sent, as plain text; the record's other fields do not
                // go with it.
                chatHandler.SendText(chatData.message, chatHandler.RoomChannelName, false);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    }
}
