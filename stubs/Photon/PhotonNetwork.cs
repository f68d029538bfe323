// Stand-in for Photon PUN's PhotonNetwork and NetworkingPeer (classic PUN; the game server is an in-process stand-in).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// The local client of PUN. The server it talks to lives in this process: it keeps the rooms created, listed
/// and joined, until their last player has left; a player who disconnects leaves only its own place.
/// Server answers and events go through one queue that is worked off at once while
/// isMessageQueueRunning is true, and waits while it is false, as PUN's dispatch does.
/// </summary>
public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	public static EventCallback OnEventCall;

	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

	public static bool autoJoinLobby = true;
	public static bool automaticallySyncScene;
	public static bool autoCleanUpPlayerObjects = true;
	public static float BackgroundTimeout = 60f;

	/// <summary>Prefabs by name, filled from Resources on first use (and where prefabs can be put in beforehand).</summary>
	public static bool UsePrefabCache = true;
	public static Dictionary<string, GameObject> PrefabCache = new Dictionary<string, GameObject>();

	const int MaxViewIds = 1000;

	static readonly Queue<Action> s_Incoming = new Queue<Action>();
	static readonly Dictionary<string, Room> s_ServerRooms = new Dictionary<string, Room>();
	static readonly List<GameObject> s_Instantiated = new List<GameObject>();
	static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();
	static readonly PhotonPlayer s_Player = new PhotonPlayer(true, -1, "");

	static ConnectionState s_State = ConnectionState.Disconnected;
	static bool s_OfflineMode;
	static bool s_InsideLobby;
	static TypedLobby s_Lobby = TypedLobby.Default;
	static Room s_Room;
	static bool s_QueueRunning = true;
	static bool s_Dispatching;
	static int s_SendInterval = 50;
	static int s_SendIntervalOnSerialize = 100;
	static int s_LastViewNumber;
	static GameObject s_RemoteClients;
	static PhotonHandler s_Handler;

	// State

	public static bool connected
	{
		get { return s_OfflineMode || s_State == ConnectionState.Connected; }
	}

	public static ConnectionState connectionState
	{
		get { return s_OfflineMode ? ConnectionState.Connected : s_State; }
	}

	public static bool offlineMode
	{
		get { return s_OfflineMode; }
		set
		{
			if (value == s_OfflineMode)
				return;
			if (value && connected)
			{
				Debug.LogError("Can't start OFFLINE mode while connected!");
				return;
			}
			s_OfflineMode = value;
			s_State = ConnectionState.Disconnected;
			s_InsideLobby = false;
			s_Room = null;
			s_Player.actorID = -1;
			if (value)
				Post(delegate { SendMonoMessage("OnConnectedToMaster"); });
		}
	}

	public static bool insideLobby
	{
		get { return s_InsideLobby; }
	}

	public static bool inRoom
	{
		get { return s_Room != null; }
	}

	public static Room room
	{
		get { return s_Room; }
	}

	public static PhotonPlayer player
	{
		get { return s_Player; }
	}

	public static string playerName
	{
		get { return s_Player.NickName; }
		set { s_Player.NickName = value; }
	}

	public static PhotonPlayer[] playerList
	{
		get { return s_Room == null ? new PhotonPlayer[0] : s_Room.players.ToArray(); }
	}

	public static bool isMasterClient
	{
		get { return s_OfflineMode || (s_Room != null && s_Room.masterClientId == s_Player.ID); }
	}

	/// <summary>Players on the server, seen while connected online: the local one and those in the server's rooms.</summary>
	public static int countOfPlayers
	{
		get
		{
			if (s_OfflineMode || s_State != ConnectionState.Connected)
				return 0;
			int players = s_Room != null && s_ServerRooms.ContainsValue(s_Room) ? 0 : 1;
			foreach (Room r in s_ServerRooms.Values)
				players += r.players.Count;
			return players;
		}
	}

	/// <summary>Server time in seconds (Time.time in offline mode).</summary>
	public static double time
	{
		get
		{
			if (s_OfflineMode)
				return Time.time;
			return (uint)ServerTimestamp / 1000.0;
		}
	}

	// The in-process server keeps the frame loop's clock.
	public static int ServerTimestamp
	{
		get { return (int)(Time.time * 1000f); }
	}

	public static int sendRate
	{
		get { return 1000 / s_SendInterval; }
		set
		{
			s_SendInterval = 1000 / value;
			if (value < sendRateOnSerialize)
				sendRateOnSerialize = value;
		}
	}

	public static int sendRateOnSerialize
	{
		get { return 1000 / s_SendIntervalOnSerialize; }
		set
		{
			if (value > sendRate)
			{
				Debug.LogError("Error: Can not set the OnSerialize rate higher than the overall SendRate.");
				value = sendRate;
			}
			s_SendIntervalOnSerialize = 1000 / value;
		}
	}

	public static bool isMessageQueueRunning
	{
		get { return s_QueueRunning; }
		set
		{
			s_QueueRunning = value;
			if (value)
				Dispatch();
		}
	}

	// Connection

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connectionState != ConnectionState.Disconnected)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + connectionState);
			return false;
		}
		s_State = ConnectionState.Connecting;
		StartHandler();
		Post(delegate
		{
			if (s_State != ConnectionState.Connecting)
				return;
			s_State = ConnectionState.Connected;
			SendMonoMessage("OnConnectedToPhoton");
			ArriveOnMaster();
		});
		return true;
	}

	public static void Disconnect()
	{
		if (s_OfflineMode)
		{
			s_OfflineMode = false;
			LeftRoomCleanup();
			s_Player.actorID = -1;
			Post(delegate { SendMonoMessage("OnDisconnectedFromPhoton"); });
			return;
		}
		if (s_State == ConnectionState.Disconnected)
			return;
		s_State = ConnectionState.Disconnecting;
		Post(delegate
		{
			if (s_Room != null)
				s_Room.players.Remove(s_Player);
			LeftRoomCleanup();
			s_InsideLobby = false;
			s_State = ConnectionState.Disconnected;
			SendMonoMessage("OnDisconnectedFromPhoton");
		});
	}

	public static void SendOutgoingCommands()
	{
		// Nothing is buffered: the in-process server gets every operation when it is called.
	}

	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!connected || s_Room == null)
			return false;
		if (!s_Player.IsMasterClient)
		{
			Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
			return false;
		}
		if (kickPlayer == null)
		{
			Debug.LogError("CloseConnection: No such player connected!");
			return false;
		}
		// The server sends the close request to the kicked player, who leaves the room.
		if (kickPlayer.IsLocal)
			Post(delegate
			{
				if (s_Room != null)
					LeaveRoom();
			});
		else if (s_Room.players.Remove(kickPlayer))
		{
			Room room = s_Room;
			Post(delegate
			{
				// As PUN's leave event, with the room's clean-up on: the left player's objects go.
				if (room.autoCleanUp)
					RemovePlayerObjects(room, kickPlayer);
				SendMonoMessage("OnPhotonPlayerDisconnected", kickPlayer);
			});
		}
		return true;
	}

	/// <summary>
	/// For tests, a second client: a remote player joins the named room on the server, which it creates in the
	/// joined lobby when there is none (listed there, its creator master). Players in the room get OnPhotonPlayerConnected.
	/// </summary>
	public static PhotonPlayer ConnectRemotePlayer(string nickName, string roomName, RoomOptions options)
	{
		Room r;
		if (!s_ServerRooms.TryGetValue(roomName, out r))
			r = NewServerRoom(roomName, options, s_Lobby);
		PhotonPlayer remote = new PhotonPlayer(false, r.nextActorNumber++, nickName);
		r.players.Add(remote);
		if (r.players.Count == 1)
			r.masterClientId = remote.ID;
		foreach (NetworkObject obj in r.objects)
			Deliver(obj, remote);
		if (r == s_Room)
			Post(delegate { SendMonoMessage("OnPhotonPlayerConnected", remote); });
		return remote;
	}

	/// <summary>
	/// For tests, a remote player leaves the rooms it is in; the server closes one it was the last in. In the local
	/// player's room its objects go and the leave is sent, as for a kicked player; a master leaving hands the room on.
	/// </summary>
	public static void DisconnectRemotePlayer(PhotonPlayer remote)
	{
		foreach (Room r in new List<Room>(s_ServerRooms.Values))
		{
			if (!r.players.Remove(remote))
				continue;
			if (r == s_Room)
			{
				// The master's leaving hands the room on to the player who joined first of those left.
				if (r.masterClientId == remote.ID)
					r.masterClientId = r.players[0].ID;
				Post(delegate
				{
					if (r.autoCleanUp)
						RemovePlayerObjects(r, remote);
					SendMonoMessage("OnPhotonPlayerDisconnected", remote);
				});
			}
			else if (r.players.Count == 0)
				s_ServerRooms.Remove(r.Name);
		}
	}

	/// <summary>For tests, what a remote player in the local player's room sends: its event reaches the local event callback.</summary>
	public static void RaiseEventFrom(PhotonPlayer remote, byte eventCode, object eventContent)
	{
		if (s_Room != null && s_Room.players.Contains(remote))
			Post(delegate
			{
				if (OnEventCall != null)
					OnEventCall(eventCode, eventContent, remote.ID);
			});
	}

	// Lobby

	public static bool JoinLobby()
	{
		return JoinLobby(s_Lobby);
	}

	public static bool JoinLobby(TypedLobby typedLobby)
	{
		if (s_OfflineMode || s_State != ConnectionState.Connected || s_Room != null)
			return false;
		s_Lobby = typedLobby ?? TypedLobby.Default;
		Post(delegate
		{
			if (s_State != ConnectionState.Connected || s_Room != null)
				return;
			s_InsideLobby = true;
			SendMonoMessage("OnJoinedLobby");
			SendMonoMessage("OnReceivedRoomListUpdate");
		});
		return true;
	}

	/// <summary>The rooms of the joined lobby; empty outside a lobby.</summary>
	public static RoomInfo[] GetRoomList()
	{
		if (s_OfflineMode || !s_InsideLobby)
			return new RoomInfo[0];
		List<RoomInfo> list = new List<RoomInfo>();
		foreach (Room r in s_ServerRooms.Values)
			if (r.lobbyName == s_Lobby.Name && r.IsVisible)
				list.Add(r.ToLobbyListing());
		return list.ToArray();
	}

	// Rooms

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (s_OfflineMode)
			return EnterOfflineRoom(roomName, roomOptions);
		if (!CanUseMatchmaking("CreateRoom"))
			return false;
		if (string.IsNullOrEmpty(roomName))
			roomName = Guid.NewGuid().ToString();
		TypedLobby lobby = typedLobby ?? s_Lobby;
		Post(delegate
		{
			if (s_ServerRooms.ContainsKey(roomName))
			{
				SendMonoMessage("OnPhotonCreateRoomFailed", (short)32766, "A game with the specified id already exist.");
				return;
			}
			EnterServerRoom(NewServerRoom(roomName, roomOptions, lobby), true);
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (s_OfflineMode)
			return EnterOfflineRoom(roomName, null);
		if (!CanUseMatchmaking("JoinRoom"))
			return false;
		Post(delegate
		{
			Room r;
			if (!s_ServerRooms.TryGetValue(roomName ?? "", out r))
			{
				SendMonoMessage("OnPhotonJoinRoomFailed", (short)32758, "Game does not exist");
				return;
			}
			JoinServerRoom(r);
		});
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (s_OfflineMode)
			return EnterOfflineRoom(roomName, roomOptions);
		if (!CanUseMatchmaking("JoinOrCreateRoom"))
			return false;
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinOrCreateRoom failed. A roomname is required. If you don't know one, how will you join?");
			return false;
		}
		TypedLobby lobby = typedLobby ?? s_Lobby;
		Post(delegate
		{
			Room r;
			if (s_ServerRooms.TryGetValue(roomName, out r))
				JoinServerRoom(r);
			else
				EnterServerRoom(NewServerRoom(roomName, roomOptions, lobby), true);
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (s_OfflineMode)
			return EnterOfflineRoom("offline room", null);
		if (!CanUseMatchmaking("JoinRandomRoom"))
			return false;
		string lobbyName = s_Lobby.Name;
		Post(delegate
		{
			foreach (Room r in s_ServerRooms.Values)
			{
				if (r.lobbyName == lobbyName && r.IsOpen && r.IsVisible && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers))
				{
					EnterServerRoom(r, false);
					return;
				}
			}
			SendMonoMessage("OnPhotonRandomJoinFailed", (short)32760, "No match found");
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		return LeaveRoom(true);
	}

	public static bool LeaveRoom(bool becomeInactive)
	{
		if (s_OfflineMode)
		{
			if (s_Room == null)
				return false;
			LeftRoomCleanup();
			return true;
		}
		if (s_Room == null)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionState);
			return false;
		}
		Post(delegate
		{
			if (s_Room == null)
				return;
			s_Room.players.Remove(s_Player);
			LeftRoomCleanup();
			ArriveOnMaster();
		});
		return true;
	}

	// Objects, RPCs and events

	/// <summary>Creates the prefab (from PrefabCache or Resources) here, its PhotonViews owned by the local player; the server hands it to the room's other players.</summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
	{
		return Instantiate(prefabName, position, rotation, group, null);
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!connected || s_Room == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionState: " + connectionState);
			return null;
		}
		GameObject prefab;
		if (!UsePrefabCache || !PrefabCache.TryGetValue(prefabName, out prefab) || prefab == null)
		{
			prefab = Resources.Load<GameObject>(prefabName);
			if (UsePrefabCache && prefab != null)
				PrefabCache[prefabName] = prefab;
		}
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
			return null;
		}
		PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
		if (prefabViews.Length == 0)
		{
			Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
			return null;
		}
		NetworkObject obj = new NetworkObject(s_Player, prefab, position, rotation, data, prefabViews.Length);
		s_Room.objects.Add(obj);
		foreach (PhotonPlayer p in s_Room.players.ToArray())
			Deliver(obj, p);
		return obj.copies[s_Player];
	}

	/// <summary>
	/// For tests, a second client's PhotonNetwork.Instantiate: a remote player in a room instantiates the prefab; the
	/// server delivers it to the room's other players (the local player's copy is made here, not owned by it). Returns
	/// the remote player's own copy, which stands for the object on that player's client (inactive: its scripts run
	/// there, not here): what it holds is what that side writes when the views are serialized.
	/// </summary>
	public static GameObject InstantiateFrom(PhotonPlayer remote, string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		Room r = null;
		foreach (Room serverRoom in s_ServerRooms.Values)
			if (serverRoom.players.Contains(remote))
				r = serverRoom;
		GameObject prefab;
		if (r == null || !PrefabCache.TryGetValue(prefabName, out prefab) || prefab == null)
			return null;
		NetworkObject obj = new NetworkObject(remote, prefab, position, rotation, data, prefab.GetComponentsInChildren<PhotonView>(true).Length);
		r.objects.Add(obj);
		foreach (PhotonPlayer p in r.players.ToArray())
			if (p != s_Player || r == s_Room)
				Deliver(obj, p);
		return obj.copies[remote];
	}

	/// <summary>An instantiated object as the server keeps it: its owner, what it was made from, and each client's copy.</summary>
	internal class NetworkObject
	{
		internal readonly PhotonPlayer owner;
		internal readonly GameObject prefab;
		internal readonly Vector3 position;
		internal readonly Quaternion rotation;
		internal readonly object[] data;
		internal readonly int[] ids;
		internal readonly Dictionary<PhotonPlayer, GameObject> copies = new Dictionary<PhotonPlayer, GameObject>();

		internal NetworkObject(PhotonPlayer owner, GameObject prefab, Vector3 position, Quaternion rotation, object[] data, int views)
		{
			this.owner = owner;
			this.prefab = prefab;
			this.position = position;
			this.rotation = rotation;
			this.data = data;
			ids = new int[views];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = AllocateViewID(owner.ID);
		}
	}

	/// <summary>
	/// Makes a player's copy of an instantiated object: the local player's is made live (OnPhotonInstantiate, removed
	/// when the room is left); a remote player's lies inactive under a kept holder.
	/// </summary>
	static void Deliver(NetworkObject obj, PhotonPlayer to)
	{
		if (obj.copies.ContainsKey(to) || obj.prefab == null)
			return;
		bool local = to == s_Player;
		PhotonView[] prefabViews = obj.prefab.GetComponentsInChildren<PhotonView>(true);
		// The ids are set on the prefab while it is copied, so the copy's Awake already sees its owner.
		for (int i = 0; i < prefabViews.Length && i < obj.ids.Length; i++)
		{
			prefabViews[i].viewID = obj.ids[i];
			prefabViews[i].instantiationData = obj.data;
		}
		GameObject go;
		if (local)
			go = (GameObject)Object.Instantiate(obj.prefab, obj.position, obj.rotation);
		else
		{
			if (!s_RemoteClients)
			{
				s_RemoteClients = new GameObject("PhotonRemoteClients");
				s_RemoteClients.SetActive(false);
				Object.DontDestroyOnLoad(s_RemoteClients);
			}
			go = (GameObject)Object.Instantiate(obj.prefab, s_RemoteClients.transform, false);
			go.transform.localPosition = obj.position;
			go.transform.localRotation = obj.rotation;
		}
		for (int i = 0; i < prefabViews.Length; i++)
		{
			prefabViews[i].viewID = 0;
			prefabViews[i].instantiationData = null;
		}
		PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < views.Length && i < obj.ids.Length; i++)
		{
			views[i].viewID = obj.ids[i];
			views[i].instantiationData = obj.data;
		}
		obj.copies[to] = go;
		if (!local)
			return;
		s_Instantiated.Add(go);
		PhotonMessageInfo info = new PhotonMessageInfo(obj.owner, ServerTimestamp, null);
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			Invoke(mb, "OnPhotonInstantiate", new object[] { info });
	}

	/// <summary>
	/// The views' serialization (run every 1/sendRateOnSerialize seconds) while others are in the local player's room: the
	/// owner's copy of each view writes its observed components (OnPhotonSerializeView) into one stream, which every
	/// other player's copy of that view reads back in the same order.
	/// </summary>
	internal static void RunViewUpdate()
	{
		if (s_Room == null || s_OfflineMode || !s_QueueRunning || s_Room.players.Count < 2)
			return;
		foreach (NetworkObject obj in s_Room.objects.ToArray())
		{
			GameObject own;
			if (!obj.copies.TryGetValue(obj.owner, out own) || !own)
				continue;
			PhotonView[] ownViews = own.GetComponentsInChildren<PhotonView>(true);
			for (int i = 0; i < ownViews.Length; i++)
			{
				PhotonStream sent = new PhotonStream(true, null);
				PhotonMessageInfo info = new PhotonMessageInfo(obj.owner, ServerTimestamp, ownViews[i]);
				Serialize(ownViews[i], sent, info);
				foreach (KeyValuePair<PhotonPlayer, GameObject> copy in obj.copies)
				{
					if (copy.Key == obj.owner || !copy.Value)
						continue;
					PhotonView[] views = copy.Value.GetComponentsInChildren<PhotonView>(true);
					if (i < views.Length)
						Serialize(views[i], new PhotonStream(false, sent.ToArray()), new PhotonMessageInfo(obj.owner, ServerTimestamp, views[i]));
				}
			}
		}
	}

	static void Serialize(PhotonView view, PhotonStream stream, PhotonMessageInfo info)
	{
		// The observed scripts' OnPhotonSerializeView (the game's IPunObservable), found as PUN finds it.
		foreach (Component observed in view.ObservedComponents)
		{
			MethodInfo m = observed ? observed.GetType().GetMethod("OnPhotonSerializeView", new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }) : null;
			if (m == null)
				continue;
			try
			{
				m.Invoke(observed, new object[] { stream, info });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	/// <summary>For tests, what the other players of the local player's room received from its RaiseEvent, in order.</summary>
	public static readonly List<(PhotonPlayer receiver, byte code, object content)> eventsToOthers = new List<(PhotonPlayer, byte, object)>();

	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		if (s_Room == null || eventCode >= 200)
		{
			Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
			return false;
		}
		bool toLocal;
		int receivers = options == null || options.Receivers == null ? 0 : Convert.ToInt32(options.Receivers);
		if (options != null && options.TargetActors != null)
			toLocal = Array.IndexOf(options.TargetActors, s_Player.ID) >= 0;
		else
			toLocal = receivers == 1 || (receivers == 2 && isMasterClient);
		foreach (PhotonPlayer other in s_Room.players)
		{
			bool gets = options != null && options.TargetActors != null ? Array.IndexOf(options.TargetActors, other.ID) >= 0
				: receivers != 2 || other.ID == s_Room.masterClientId;
			if (!other.IsLocal && gets)
				eventsToOthers.Add((other, eventCode, eventContent));
		}
		if (toLocal)
		{
			int sender = s_Player.ID;
			Post(delegate
			{
				if (OnEventCall != null)
					OnEventCall(eventCode, eventContent, sender);
			});
		}
		return true;
	}

	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
	{
		if (s_Room == null)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
			return;
		}
		PhotonMessageInfo info = new PhotonMessageInfo(s_Player, ServerTimestamp, view);
		switch (target)
		{
			case PhotonTargets.All:
			case PhotonTargets.AllBuffered:
				ExecuteRpc(view, methodName, parameters, info);
				break;
			case PhotonTargets.AllViaServer:
			case PhotonTargets.AllBufferedViaServer:
				Post(delegate { ExecuteRpc(view, methodName, parameters, info); });
				break;
			case PhotonTargets.MasterClient:
				if (isMasterClient)
					ExecuteRpc(view, methodName, parameters, info);
				break;
		}
		// The server hands it to the room's other players it is for: each runs it on its copy of the view.
		foreach (PhotonPlayer other in s_Room.players.ToArray())
		{
			if (other.IsLocal || (target == PhotonTargets.MasterClient && other.ID != s_Room.masterClientId))
				continue;
			PhotonView theirs = CopyOfView(view.viewID, other);
			rpcsToOthers.Add((other, theirs, methodName, parameters));
			if (theirs)
				ExecuteRpc(theirs, methodName, parameters, new PhotonMessageInfo(s_Player, ServerTimestamp, theirs));
		}
	}

	/// <summary>
	/// For tests, the RPCs the other players of the local player's room received from it, in order, each with that
	/// player's copy of the view it ran on (null for a view the server did not instantiate, whose copy is not here).
	/// </summary>
	public static readonly List<(PhotonPlayer receiver, PhotonView view, string method, object[] parameters)> rpcsToOthers = new List<(PhotonPlayer, PhotonView, string, object[])>();

	/// <summary>A player's copy of an instantiated object's view.</summary>
	static PhotonView CopyOfView(int viewId, PhotonPlayer player)
	{
		GameObject copy;
		foreach (NetworkObject obj in s_Room.objects)
			if (Array.IndexOf(obj.ids, viewId) >= 0 && obj.copies.TryGetValue(player, out copy) && copy)
				foreach (PhotonView v in copy.GetComponentsInChildren<PhotonView>(true))
					if (v.viewID == viewId)
						return v;
		return null;
	}

	/// <summary>Calls the [PunRPC] methods of that name on the view's GameObject whose parameters fit (optionally plus a PhotonMessageInfo).</summary>
	static void ExecuteRpc(PhotonView view, string methodName, object[] parameters, PhotonMessageInfo info)
	{
		if (view == null)
			return;
		if (parameters == null)
			parameters = new object[0];
		bool found = false;
		foreach (MonoBehaviour mb in view.gameObject.GetComponents<MonoBehaviour>())
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true))
						continue;
					ParameterInfo[] ps = m.GetParameters();
					object[] args = null;
					if (ps.Length == parameters.Length && Fits(ps, parameters, ps.Length))
						args = parameters;
					else if (ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) && Fits(ps, parameters, parameters.Length))
					{
						args = new object[ps.Length];
						Array.Copy(parameters, args, parameters.Length);
						args[parameters.Length] = info;
					}
					if (args == null)
						continue;
					found = true;
					try
					{
						object result = m.Invoke(mb, args);
						if (result is System.Collections.IEnumerator)
							mb.StartCoroutine((System.Collections.IEnumerator)result);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
				}
			}
		}
		if (!found)
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + parameters.Length);
	}

	static bool Fits(ParameterInfo[] ps, object[] values, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Type pt = ps[i].ParameterType;
			if (values[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(values[i]))
				return false;
		}
		return true;
	}

	// Server and dispatch

	internal static void Post(Action message)
	{
		s_Incoming.Enqueue(message);
		Dispatch();
	}

	static void Dispatch()
	{
		if (s_Dispatching)
			return;
		s_Dispatching = true;
		try
		{
			while (s_QueueRunning && s_Incoming.Count > 0)
			{
				try
				{
					s_Incoming.Dequeue()();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		finally
		{
			s_Dispatching = false;
		}
	}

	/// <summary>Calls the method of that name on every MonoBehaviour of the live GameObjects, as PUN sends its callbacks.</summary>
	internal static void SendMonoMessage(string methodName, params object[] parameters)
	{
		foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
			Invoke(mb, methodName, parameters);
	}

	/// <summary>One argument goes as it is, several as one object[] (as PUN passes them).</summary>
	static void Invoke(MonoBehaviour mb, string methodName, object[] parameters)
	{
		if (!mb)
			return;
		MethodInfo m = FindMethod(mb.GetType(), methodName);
		if (m == null)
			return;
		object[] args;
		int count = m.GetParameters().Length;
		if (count == 0)
			args = null;
		else if (count == 1 && parameters != null && parameters.Length > 0)
			args = new object[] { parameters.Length == 1 ? parameters[0] : parameters };
		else
			return;
		try
		{
			m.Invoke(mb, args);
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException);
		}
		catch (ArgumentException e)
		{
			Debug.LogException(e);
		}
	}

	static MethodInfo FindMethod(Type type, string methodName)
	{
		string key = type.FullName + "." + methodName;
		MethodInfo found;
		if (s_MethodCache.TryGetValue(key, out found))
			return found;
		for (Type t = type; t != null && found == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == methodName && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
				{
					found = m;
					break;
				}
			}
		}
		s_MethodCache[key] = found;
		return found;
	}

	static bool CanUseMatchmaking(string operation)
	{
		if (s_State != ConnectionState.Connected || s_Room != null)
		{
			Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
			return false;
		}
		return true;
	}

	/// <summary>After connecting or leaving a room: the lobby is joined again when autoJoinLobby is set.</summary>
	static void ArriveOnMaster()
	{
		if (autoJoinLobby)
		{
			s_InsideLobby = true;
			SendMonoMessage("OnJoinedLobby");
			SendMonoMessage("OnReceivedRoomListUpdate");
		}
		else
			SendMonoMessage("OnConnectedToMaster");
	}

	static Room NewServerRoom(string roomName, RoomOptions options, TypedLobby lobby)
	{
		Room r = new Room(roomName, options);
		r.lobbyName = lobby == null ? "" : lobby.Name;
		r.autoCleanUp = autoCleanUpPlayerObjects;
		s_ServerRooms[roomName] = r;
		return r;
	}

	static void JoinServerRoom(Room r)
	{
		if (!r.IsOpen || (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers))
		{
			SendMonoMessage("OnPhotonJoinRoomFailed", (short)32765, "Game full");
			return;
		}
		EnterServerRoom(r, false);
	}

	static void EnterServerRoom(Room r, bool created)
	{
		s_InsideLobby = false;
		s_Player.actorID = r.nextActorNumber++;
		r.players.Add(s_Player);
		if (r.players.Count == 1)
			r.masterClientId = s_Player.ID;
		s_Room = r;
		StartHandler();
		if (created)
			SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
		foreach (NetworkObject obj in r.objects.ToArray())
			Deliver(obj, s_Player);
	}

	/// <summary>PUN's PhotonHandler object, which runs the views' serialization from the frame loop and resumes the queue after a level load.</summary>
	static void StartHandler()
	{
		if (s_Handler)
			return;
		GameObject go = new GameObject("PhotonMono");
		Object.DontDestroyOnLoad(go);
		s_Handler = go.AddComponent<PhotonHandler>();
	}

	static bool EnterOfflineRoom(string roomName, RoomOptions options)
	{
		if (s_Room != null)
		{
			Debug.LogError("In offlineMode you can't join another room. Leave the current one first.");
			return false;
		}
		Room r = new Room(roomName, options);
		r.autoCleanUp = autoCleanUpPlayerObjects;
		s_Player.actorID = 1;
		r.players.Add(s_Player);
		r.masterClientId = 1;
		s_Room = r;
		Post(delegate
		{
			SendMonoMessage("OnCreatedRoom");
			SendMonoMessage("OnJoinedRoom");
		});
		return true;
	}

	/// <summary>Leaving a room drops it, removes what PhotonNetwork.Instantiate made (when the room cleans up) and sends OnLeftRoom.</summary>
	static void LeftRoomCleanup()
	{
		Room left = s_Room;
		s_Room = null;
		s_Player.actorID = -1;
		if (left == null)
			return;
		if (left.autoCleanUp)
		{
			foreach (GameObject go in s_Instantiated)
				if (go)
					Object.Destroy(go);
			s_Instantiated.Clear();
			RemovePlayerObjects(left, s_Player);
		}
		foreach (NetworkObject obj in left.objects)
			obj.copies.Remove(s_Player);
		// The server closes a room that its last player has left.
		if (left.players.Count == 0)
			s_ServerRooms.Remove(left.Name);
		SendMonoMessage("OnLeftRoom");
	}

	// A player's objects in the room go from the server and from every client.
	static void RemovePlayerObjects(Room r, PhotonPlayer owner)
	{
		foreach (NetworkObject obj in r.objects)
			if (obj.owner == owner)
				foreach (GameObject copy in obj.copies.Values)
					if (copy)
						Object.Destroy(copy);
		r.objects.RemoveAll(obj => obj.owner == owner);
	}

	static int AllocateViewID(int ownerId)
	{
		s_LastViewNumber = s_LastViewNumber % (MaxViewIds - 1) + 1;
		return ownerId * MaxViewIds + s_LastViewNumber;
	}
}

/// <summary>The client's connection object, as far as the game reaches into it.</summary>
public class NetworkingPeer
{
	public bool loadingLevelAndPausedNetwork;

	/// <summary>Milliseconds to the in-process server and back.</summary>
	public int RoundTripTime
	{
		get { return 0; }
	}

	/// <summary>The master client records the loaded level in the room ("curScn") when scenes are synced.</summary>
	public void SetLevelInPropsIfSynced(object levelId, bool initiatingCall, bool asyncLoading)
	{
		Room room = PhotonNetwork.room;
		if (!PhotonNetwork.automaticallySyncScene || !PhotonNetwork.isMasterClient || room == null || levelId == null)
			return;
		if (levelId.Equals(room.CustomProperties["curScn"]))
			return;
		Hashtable props = new Hashtable();
		props["curScn"] = levelId;
		room.SetCustomProperties(props);
	}

	/// <summary>Once a new scene has loaded, a queue paused for the level load (loadingLevelAndPausedNetwork) runs again.</summary>
	internal void NewSceneLoaded()
	{
		if (!loadingLevelAndPausedNetwork)
			return;
		loadingLevelAndPausedNetwork = false;
		PhotonNetwork.isMessageQueueRunning = true;
	}
}

/// <summary>PUN's PhotonHandler: the object that runs the views' serialization from the frame loop and tells the peer of each loaded scene.</summary>
public class PhotonHandler : MonoBehaviour
{
	float m_NextSerializeTime;

	void OnEnable()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnDisable()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		PhotonNetwork.networkingPeer.NewSceneLoaded();
	}

	void LateUpdate()
	{
		if (Time.time < m_NextSerializeTime)
			return;
		m_NextSerializeTime = Time.time + 1f / PhotonNetwork.sendRateOnSerialize;
		PhotonNetwork.RunViewUpdate();
	}
}
