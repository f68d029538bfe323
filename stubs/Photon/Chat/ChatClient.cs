// Stand-in for Photon Chat's ChatClient and its types (Photon Chat not in this repository; the chat server is in-process).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Chat
{
	public enum ChatState
	{
		Uninitialized,
		ConnectingToNameServer,
		ConnectedToNameServer,
		Authenticating,
		Authenticated,
		DisconnectingFromNameServer,
		ConnectingToFrontEnd,
		ConnectedToFrontEnd,
		DisconnectingFromFrontEnd,
		QueuedComingFromFrontEnd,
		Disconnecting,
		Disconnected
	}

	public enum ChatDisconnectCause
	{
		None,
		DisconnectByServerUserLimit,
		ExceptionOnConnect,
		DisconnectByServer,
		TimeoutDisconnect,
		Exception,
		InvalidAuthentication,
		MaxCcuReached,
		InvalidRegion,
		OperationNotAllowedInCurrentState,
		CustomAuthenticationFailed
	}

	/// <summary>
	/// Only Offline and Online exist here, while Photon Chat's ChatUserStatus also defines
	/// Invisible, Away, DND, LFG and Playing.
	/// </summary>
	public static class ChatUserStatus
	{
		public const int Offline = 0;
		public const int Online = 2;
	}

	public class AuthenticationValues
	{
		public string UserId;

		public AuthenticationValues()
		{
		}

		public AuthenticationValues(string userId)
		{
			UserId = userId;
		}
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
		void OnUserSubscribed(string channel, string user);
		void OnUserUnsubscribed(string channel, string user);
	}

	/// <summary>
	/// A chat client of the in-process chat server. What the server sends (connection, subscriptions,
	/// channel and private messages, friends' status) reaches the listener in Service().
	/// </summary>
	public class ChatClient
	{
		static readonly List<ChatClient> s_Connected = new List<ChatClient>();

		readonly IChatClientListener listener;
		readonly Queue<Action> incoming = new Queue<Action>();
		readonly List<string> channels = new List<string>();
		readonly List<string> friends = new List<string>();
		int status = ChatUserStatus.Offline;
		object statusMessage;

		/// <summary>
		/// Stored but never read here; in Photon Chat it moves outgoing sends onto a background
		/// thread.
		/// </summary>
		public bool UseBackgroundWorkerForSending;
		public string AppId;
		public string AppVersion;
		public AuthenticationValues AuthValues;

		public ChatClient(IChatClientListener listener)
		{
			this.listener = listener;
			State = ChatState.Uninitialized;
			DisconnectedCause = ChatDisconnectCause.None;
		}

		public ChatState State { get; private set; }

		public ChatDisconnectCause DisconnectedCause { get; private set; }

		public string UserId
		{
			get { return AuthValues != null ? AuthValues.UserId : null; }
		}

		public bool CanChat
		{
			get { return State == ChatState.ConnectedToFrontEnd; }
		}

		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			if (State != ChatState.Uninitialized && State != ChatState.Disconnected)
				return false;
			AppId = appId;
			AppVersion = appVersion;
			AuthValues = authValues ?? new AuthenticationValues(Guid.NewGuid().ToString());
			DisconnectedCause = ChatDisconnectCause.None;
			// The listener sees ConnectingToNameServer now and ConnectedToFrontEnd at the next
			// Service, with none of the name-server or Authenticating steps between that Photon
			// Chat goes through.
			ChangeState(ChatState.ConnectingToNameServer);
			incoming.Enqueue(delegate
			{
				if (State != ChatState.ConnectingToNameServer)
					return;
				s_Connected.Add(this);
				ChangeState(ChatState.ConnectedToFrontEnd);
				listener.OnConnected();
			});
			return true;
		}

		/// <summary>Delivers what the server has sent since the last call.</summary>
		public void Service()
		{
			int count = incoming.Count;
			for (int i = 0; i < count && incoming.Count > 0; i++)
				incoming.Dequeue()();
		}

		public void Disconnect()
		{
			if (State == ChatState.Uninitialized || State == ChatState.Disconnected)
				return;
			bool wasConnected = s_Connected.Remove(this);
			if (wasConnected)
				TellFriendsOf(ChatUserStatus.Offline, null);
			channels.Clear();
			// OnDisconnected is called right away and queued messages are dropped; in Photon Chat
			// the disconnect finishes later and is reported through Service.
			incoming.Clear();
			ChangeState(ChatState.Disconnected);
			listener.OnDisconnected();
		}

		public bool Subscribe(string[] channels)
		{
			if (!CanChat || channels == null || channels.Length == 0)
				return false;
			string[] names = (string[])channels.Clone();
			bool[] results = new bool[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				results[i] = !string.IsNullOrEmpty(names[i]);
				if (results[i] && !this.channels.Contains(names[i]))
					this.channels.Add(names[i]);
			}
			incoming.Enqueue(delegate { listener.OnSubscribed(names, results); });
			return true;
		}

		public bool Unsubscribe(string[] channels)
		{
			if (!CanChat || channels == null || channels.Length == 0)
				return false;
			string[] names = (string[])channels.Clone();
			foreach (string name in names)
				this.channels.Remove(name);
			incoming.Enqueue(delegate { listener.OnUnsubscribed(names); });
			return true;
		}

		/// <summary>Sends the message to every connected client subscribed to the channel (this one too, if subscribed).</summary>
		public bool PublishMessage(string channelName, object message)
		{
			if (!CanChat || string.IsNullOrEmpty(channelName))
				return false;
			string sender = UserId;
			foreach (ChatClient client in s_Connected)
			{
				if (!client.channels.Contains(channelName))
					continue;
				ChatClient receiver = client;
				receiver.incoming.Enqueue(delegate { receiver.listener.OnGetMessages(channelName, new string[] { sender }, new object[] { message }); });
			}
			return true;
		}

		/// <summary>Sends the message to the target user, and back to the sender, in the channel "sender:target".</summary>
		public bool SendPrivateMessage(string target, object message)
		{
			if (!CanChat || string.IsNullOrEmpty(target))
				return false;
			string sender = UserId;
			string channelName = sender + ":" + target;
			foreach (ChatClient client in s_Connected)
			{
				if (client != this && client.UserId != target)
					continue;
				ChatClient receiver = client;
				receiver.incoming.Enqueue(delegate { receiver.listener.OnPrivateMessage(sender, message, channelName); });
			}
			return true;
		}

		public bool SetOnlineStatus(int status)
		{
			return SetOnlineStatus(status, null);
		}

		/// <summary>Tells every connected client that has this user as a friend.</summary>
		public bool SetOnlineStatus(int status, object message)
		{
			if (!CanChat)
				return false;
			this.status = status;
			statusMessage = message;
			TellFriendsOf(status, message);
			return true;
		}

		/// <summary>The server answers with the status of each friend that is online.</summary>
		public bool AddFriends(string[] friends)
		{
			if (!CanChat || friends == null)
				return false;
			foreach (string friend in friends)
			{
				if (string.IsNullOrEmpty(friend) || this.friends.Contains(friend))
					continue;
				this.friends.Add(friend);
				foreach (ChatClient client in s_Connected)
				{
					if (client.UserId != friend || client.status == ChatUserStatus.Offline)
						continue;
					string user = friend;
					int st = client.status;
					object msg = client.statusMessage;
					incoming.Enqueue(delegate { listener.OnStatusUpdate(user, st, msg != null, msg); });
				}
			}
			return true;
		}

		public bool RemoveFriends(string[] friends)
		{
			if (!CanChat || friends == null)
				return false;
			foreach (string friend in friends)
				this.friends.Remove(friend);
			return true;
		}

		void TellFriendsOf(int status, object message)
		{
			string user = UserId;
			foreach (ChatClient client in s_Connected)
			{
				if (!client.friends.Contains(user))
					continue;
				ChatClient receiver = client;
				receiver.incoming.Enqueue(delegate { receiver.listener.OnStatusUpdate(user, status, message != null, message); });
			}
		}

		void ChangeState(ChatState state)
		{
			State = state;
			listener.OnChatStateChange(state);
		}
	}
}
