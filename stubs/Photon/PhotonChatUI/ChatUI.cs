// Stand-in for the PhotonChatUI package's Chat and ChatUI components (chat UI on Photon Chat; package not in this repository).
using ExitGames.Client.Photon;
using Photon.Chat;
using UnityEngine;
using UnityEngine.UI;

namespace PhotonChatUI
{
	/// <summary>
	/// Holds the chat client, services it every frame, joins its channels on connect and hands the
	/// connection and the messages of its channels to the ChatUI.
	/// </summary>
	public class Chat : MonoBehaviour, IChatClientListener
	{
		public static Chat Instance { get; private set; }

		public string ChatAppId = "";
		public string ChatAppVersion = "1.0";
		public string[] ChannelsToJoinOnConnect = new string[0];
		public ChatClient chatClient;

		void Awake()
		{
			if (Instance == null)
				Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		void Update()
		{
			if (chatClient != null)
				chatClient.Service();
		}

		public void Connect(string userName)
		{
			if (chatClient == null)
				chatClient = new ChatClient(this);
			chatClient.Connect(ChatAppId, ChatAppVersion, new AuthenticationValues(userName));
		}

		public void Disconnect()
		{
			if (chatClient != null)
				chatClient.Disconnect();
		}

		public void SetChatConnected(bool connected)
		{
			ChatUI ui = UI();
			if (ui)
				ui.isConnected = connected;
		}

		/// <summary>Publishes the text in the first channel joined on connect.</summary>
		internal void Send(string text)
		{
			if (chatClient != null && ChannelsToJoinOnConnect.Length > 0 && !string.IsNullOrEmpty(text))
				chatClient.PublishMessage(ChannelsToJoinOnConnect[0], text);
		}

		ChatUI UI()
		{
			ChatUI ui = GetComponent<ChatUI>();
			return ui ? ui : ChatUI.Instance;
		}

		/// <summary>Drops the client, so the next Connect starts a new one.</summary>
		public void Reset()
		{
			Disconnect();
			chatClient = null;
		}

		public void DebugReturn(DebugLevel level, string message)
		{
			Debug.Log(message);
		}

		public void OnConnected()
		{
			SetChatConnected(true);
			if (ChannelsToJoinOnConnect.Length > 0)
				chatClient.Subscribe(ChannelsToJoinOnConnect);
		}

		public void OnDisconnected()
		{
			SetChatConnected(false);
		}

		public void OnChatStateChange(ChatState state)
		{
		}

		public void OnGetMessages(string channelName, string[] senders, object[] messages)
		{
			ChatUI ui = UI();
			if (ui)
				for (int i = 0; i < senders.Length; i++)
					ui.Show(senders[i] + ": " + messages[i]);
		}

		public void OnPrivateMessage(string sender, object message, string channelName)
		{
		}

		public void OnSubscribed(string[] channels, bool[] results)
		{
		}

		public void OnUnsubscribed(string[] channels)
		{
		}

		public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
		{
		}

		public void OnUserSubscribed(string channel, string user)
		{
		}

		public void OnUserUnsubscribed(string channel, string user)
		{
		}
	}

	/// <summary>
	/// The chat panel: connects the Chat of its GameObject (or the Chat instance) under a user name; the text
	/// typed in its input field is sent when the edit ends, and the messages received are listed in its text.
	/// </summary>
	public class ChatUI : MonoBehaviour
	{
		public static ChatUI Instance { get; private set; }

		public bool isConnected;
		public InputField inputField;
		public Text messagesText;

		void Awake()
		{
			if (Instance == null)
				Instance = this;
			if (inputField)
				inputField.onEndEdit.AddListener(Send);
		}

		void Send(string text)
		{
			Chat chat = GetComponent<Chat>();
			if (!chat)
				chat = Chat.Instance;
			if (chat)
				chat.Send(text);
			inputField.text = "";
		}

		internal void Show(string line)
		{
			if (messagesText)
				messagesText.text += line + "\n";
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public void Connect(string userName)
		{
			Chat chat = GetComponent<Chat>();
			if (!chat)
				chat = Chat.Instance;
			if (chat)
				chat.Connect(userName);
		}
	}
}
