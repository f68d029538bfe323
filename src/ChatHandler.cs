/*
 * Wraps a Photon Chat client in a single Unity component. Instance lazily creates a "Chat" object
 * carrying this handler and a ChatGUI. StartChat creates the client, Connect logs in with
 * ChatAppId and ChatUsername, and Update pumps the client so the listener callbacks below fire. On
 * connect it goes online, subscribes to channels named after the current Photon room and reloads
 * friends from PlayerPrefs. Public and private messages feed a queue capped at the ten newest, and
 * public messages from players in the current room are also forwarded to the network manager. Most
 * methods that drive the client catch exceptions and only log them.
 */
using Photon.Chat;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>Sample implementation of a chat client for Photon, using the Chat API.</summary>
public class ChatHandler : MonoBehaviour, IChatClientListener
{
    /// <summary>
    /// Instance of the ChatManager Singleton
    /// </summary>
    public static ChatHandler Instance
    {
        get
        {
            // The first access builds a "Chat" GameObject with this handler and a ChatGUI, but the
            // ChatClient is only created later by StartChat, so calling Connect before StartChat
            // ends in a logged exception.
            if (m_Instance == null)
            {

                GameObject go = new GameObject("Chat");
                m_Instance = go.AddComponent<ChatHandler>();
                go.AddComponent<ChatGUI>();
            }

            return m_Instance;
        }
    }
    private static ChatHandler m_Instance;

    public class ChatUser
    {

    }

    /// <summary>Your Chat App ID goes here.</summary>
    public string ChatAppId;

    /// <summary>Name of the local user (for the chat).</summary>
    public string ChatUsername;

    /// <summary>Chat client used for the exchange.</summary>
    private ChatClient m_ChatClient;

    /// <summary>
    /// Set true in OnConnected and read by IsConnected.
    /// </summary>
    private bool m_Connected = false;

    /// <summary>
    /// Holds at most the ten newest lines, trimmed by AddMessage.
    /// </summary>
    private System.Collections.Generic.Queue<string> m_Messages = new System.Collections.Generic.Queue<string>();

    /// <summary>
    /// GetReadableChannelName maps the room and team channel names to "Room" and "Team".
    /// </summary>
    private string m_RoomChannelName;
    private string m_TeamChannelName;
    /// <summary>
    /// Set true by JoinRoomChannels and false by LeaveRoomChannels.
    /// </summary>
    private bool m_SubscribedToRoom = false;

    /// <summary>
    /// Mirrors the semicolon-joined names stored under the PlayerPrefs key "FriendList".
    /// </summary>
    private List<ChatFriend> m_FriendList = new List<ChatFriend>();

    /// <summary>
    /// Empty until the first private message arrives.
    /// </summary>
    private string m_LastPrivateMessageSender = string.Empty;

    private ChatGUI m_ChatGui;
    public string RoomChannelName
    {
        get { return m_RoomChannelName; }
    }

    public string TeamChannelName
    {
        get { return m_TeamChannelName; }
    }

    public ChatClient Client
    {
        get { return m_ChatClient; }
    }

    private ChatGUI ChatGui
    {
        get { return Helper.GetCachedComponent<ChatGUI>(gameObject, ref m_ChatGui); }
    }

    void Awake()
    {
        try
        {
            // make sure we can run in background (we have no other means to manage when to connect/disconnect)
            Application.runInBackground = true;
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    public void StartChat()
    {
        try
        {
            // A second handler destroys its own GameObject and returns before creating a client,
            // so the existing instance keeps the connection.
            if (m_Instance != null && m_Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Passing this as listener routes all chat callbacks to the methods of this class.
            m_ChatClient = new ChatClient(this);


            m_Instance = this;
            // Only a root object is kept across scene loads; a parented handler is left to its
            // parent's lifetime.
            if (gameObject.transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    void Update()
    {
        try
        {
            // Nothing is serviced until StartChat has created the client; the listener callbacks
            // on this object are delivered from within Service.
            if (m_ChatClient != null)
            {
                m_ChatClient.Service(); // make sure to call this regularly! it limits effort internally, so calling often is ok!
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public void Connect()
    {
        try
        {
            // Uses app version "1.0" and the chat username as the authentication user id.
            m_ChatClient.Connect(ChatAppId, "1.0", new AuthenticationValues(ChatUsername));
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public void Disconnect()
    {
        try
        {
            if (m_ChatClient != null)
                m_ChatClient.Disconnect();
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    
    /// <summary>
    /// Every debug level from the client is written as a plain Debug.Log line.
    /// </summary>
    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        Debug.Log(message);
    }

    private void JoinRoomChannels()
    {
        try
        {
            m_SubscribedToRoom = true;
            // The room name's hash is appended to "room", so a room whose name hashes to -42 gets
            // channel "room-42", and all players in that room compute the same name.
            m_RoomChannelName = "room" + PhotonNetwork.room.name.GetHashCode();
            // Both channels are requested in a single Subscribe call.
            m_ChatClient.Subscribe(new string[] { m_RoomChannelName, m_TeamChannelName });
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    private void LeaveRoomChannels()
    {
        try
        {
            // m_TeamChannelName can be null before joining a PUN room
            if (m_TeamChannelName != null)
            {
                // Each channel is unsubscribed separately, and a null name is skipped.
                m_ChatClient.Unsubscribe(new string[] { m_TeamChannelName });
            }

            if (m_RoomChannelName != null)
            {
                m_ChatClient.Unsubscribe(new string[] { m_RoomChannelName });
            }

            m_SubscribedToRoom = false;
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    public void SetOnlineStatus(int status, string message)
    {
        try
        {
            m_ChatClient.SetOnlineStatus(status, message);
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public bool IsConnected()
    {
        return m_Connected;
    }    

    public void SendText(string text, string channel, bool isPrivateMessage)
    {
        try
        {
            // Only the exact empty string is dropped here.
            if (text == string.Empty)
                return;

            if (isPrivateMessage)
            {
                // For private messages, the channel argument is used as the target user name.
                m_ChatClient.SendPrivateMessage(channel, text);
            }
            else
            {
                m_ChatClient.PublishMessage(channel, text);
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Returns the live queue, so a caller that dequeues from it changes what later callers see.
    /// </summary>
    public System.Collections.Generic.Queue<string> GetMessages()
    {
        return m_Messages;
    }

   
    public string GetReadableChannelName(string channel)
    {
        // Any channel that matches neither the team nor the room name is reported as "Global".
        if (channel == TeamChannelName)
            return "Team";
        else if (channel == RoomChannelName)
            return "Room";
        {
            return "Global";
        }
    }

    public string GetLastPrivateMessageSender()
    {
        return m_LastPrivateMessageSender;
    }

    private void LoadFriendList()
    {
        try
        {
            // A stored "A;B" splits into two names; an empty stored value splits into one empty
            // string, which AddFriend ignores.
            string friendList = PlayerPrefs.GetString("FriendList", string.Empty);
            // The list is cleared first so a reconnect replaces it rather than appending to it.
            m_FriendList.Clear();
            string[] friends = friendList.Split(';');
            for (int i = 0; i < friends.Length; i++)
            {
                // Each AddFriend call also registers the name with the client and rewrites
                // PlayerPrefs, so "A;;A;B" ends as the list A, B and the stored value "A;B".
                AddFriend(friends[i]);
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public void AddFriend(string friendName)
    {
        try
        {
            // This also drops the empty segments produced by splitting.
            if (string.IsNullOrEmpty(friendName))
                return;

            // ensure we don't double-add friends, even if that's not 100% allowed
            if (m_FriendList.Find(item => item.Name == friendName) != null)
                return;

            m_ChatClient.AddFriends(new string[] { friendName });    // no need to store result for OnFriendListUpdate. this is when adding friends

            // New friends start Offline with no message until OnStatusUpdate reports on them.
            m_FriendList.Add(new ChatFriend() { Name = friendName, Status = ChatUserStatus.Offline, StatusMessage = string.Empty });

            // The whole list is re-joined and saved after every successful add.
            PlayerPrefs.SetString("FriendList", string.Join(";", GetFriendListNameArray()));
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    public void RemoveFriend(string friendName)
    {
        try
        {
            // Removes every entry with that name; an unknown name leaves the list unchanged, but
            // PlayerPrefs is still rewritten.
            m_ChatClient.RemoveFriends(new string[] { friendName });
            m_FriendList.RemoveAll(item => item.Name == friendName);
            PlayerPrefs.SetString("FriendList", string.Join(";", GetFriendListNameArray()));
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    /// <summary>
    /// Returns the live list, whose entries OnStatusUpdate changes in place.
    /// </summary>
    public List<ChatFriend> GetFriendList()
    {
        return m_FriendList;
    }
    /// <summary>
    /// Names keep list order; an empty list gives an empty array, which joins to "".
    /// </summary>
    private string[] GetFriendListNameArray()
    {
        string[] result = new string[m_FriendList.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = m_FriendList[i].Name;
        }
        return result;
    }
    #region IChatClientListener implementation

    // when quitting, the chat needs to be closed. it's nice to inform others you're now offline
    public void OnApplicationQuit()
    {
        // Does nothing if StartChat never ran.
        if (m_ChatClient == null)
            return;

        m_ChatClient.UseBackgroundWorkerForSending = false;
        m_ChatClient.Disconnect();
    }
    
    public void OnDisconnected()
    {
        Debug.Log("Disconnected: " + m_ChatClient.DisconnectedCause);
    }

    public void OnConnected()
    {
        try
        {
            Debug.Log("ChatHandler: OnConnected!");
            // Order matters: the flag and online status are set before the room channels are
            // joined and the saved friends are re-added to the client.
            m_Connected = true;
            m_ChatClient.SetOnlineStatus(ChatUserStatus.Online);       // You can set your online state without a message or additional information
            JoinRoomChannels();
            LoadFriendList();
        }
        catch(Exception e)
        {
            Debug.Log("ChatHandler OnConnected Error: " + e.Message);
        }
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        try
        {

            // Senders and messages are paired by index, and the message is queued without a sender
            // prefix.
            for (int i = 0; i < senders.Length; i++)
            {
                string sender = senders[i];
                string message = messages[i].ToString();
                AddMessage(message);

                PhotonPlayer photonPlayer = null;
                // Matches the sender against each player's ID as text; the loop does not stop, so
                // a later match overwrites an earlier one.
                foreach (PhotonPlayer pp in PhotonNetwork.playerList)
                {
                    if (pp != null)
                    {
                        if (pp.ID.ToString() == sender)
                        {
                            photonPlayer = pp;
                        }
                    }
                }

                // Senders not found among the current room's players are only queued, not
                // forwarded.
                if (photonPlayer != null)
                {
                    weldetro.json.chat_data new_chat = new weldetro.json.chat_data();

                    new_chat.user_id = senders[i];
                    // The display name is read from the player's custom properties under
                    // PlayerCustomProperty.name.
                    new_chat.user_name = (string)photonPlayer.customProperties[PlayerCustomProperty.name];
                    new_chat.message = message;
                    // This takes the local client's master-client status, not the sender's.
                    new_chat.is_host = PhotonNetwork.isMasterClient;


                    weldetro.WeldetroNetworkManager.instance.ChatDataReceived(new_chat);
                }
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        // GetLastPrivateMessageSender exposes this value.
        m_LastPrivateMessageSender = sender;
        // A message "hi" from "X" is queued as "[Private] X: hi".
        AddMessage("[Private] " + sender + ": " + message);
    }

    private void AddMessage(string message)
    {
        // With ten lines already queued, the eleventh is enqueued and the loop drops the oldest,
        // leaving ten.
        m_Messages.Enqueue(message);

        while (m_Messages.Count > 10) // The intent here is not to create a scrollable chat box with any history, but to just display the most recents messages
        {
            m_Messages.Dequeue();
        }
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
        // Nothing to do here
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        try
        {
            // Every entry with a matching name is updated, and statuses for users not in the list
            // are ignored.
            for (int i = 0; i < m_FriendList.Count; i++)
            {
                if (user == m_FriendList[i].Name)
                {
                    m_FriendList[i].Status = status;
                    // The stored message is cleared unless gotMessage is true and a non-null
                    // message came with it.
                    if (gotMessage && (message != null))
                    {
                        m_FriendList[i].StatusMessage = message.ToString();
                    }
                    else
                    {
                        m_FriendList[i].StatusMessage = string.Empty;
                    }
                }
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    private void OnLevelWasLoaded(int level)
    {

    }

    public void OnUserSubscribed(string channel, string user)
    {
        // not needed in this sample
    }

    public void OnUserUnsubscribed(string channel, string user)
    {
        // not needed in this sample
    }
    #endregion
}
