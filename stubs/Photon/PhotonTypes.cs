// Stand-in for Photon PUN (classic) data types: players, rooms, options, enums, PunRPC (PUN not in this repository).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public enum ConnectionState
{
	Disconnected,
	Connecting,
	Connected,
	Disconnecting,
	InitializingApplication
}

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered,
	OthersBuffered,
	AllViaServer,
	AllBufferedViaServer
}

public enum DisconnectCause
{
	ExceptionOnConnect = 1023,
	Exception = 1026,
	DisconnectByServerTimeout = 1041,
	DisconnectByServerUserLimit = 1042,
	DisconnectByServerLogic = 1043,
	InvalidAuthentication = 32767
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class PhotonPlayer
{
	public readonly bool IsLocal;
	internal int actorID;
	string nickName = "";
	readonly Hashtable properties = new Hashtable();

	public PhotonPlayer(bool isLocal, int actorID, string nickName)
	{
		IsLocal = isLocal;
		this.actorID = actorID;
		this.nickName = nickName ?? "";
	}

	public int ID
	{
		get { return actorID; }
	}

	public string NickName
	{
		get { return nickName; }
		set { nickName = value ?? ""; }
	}

	public Hashtable customProperties
	{
		get { return properties; }
	}

	public bool IsMasterClient
	{
		get
		{
			Room room = PhotonNetwork.room;
			if (PhotonNetwork.offlineMode)
				return IsLocal;
			return room != null && room.masterClientId == actorID;
		}
	}

	/// <summary>The player with this actor number in the current room, or null.</summary>
	public static PhotonPlayer Find(int ID)
	{
		foreach (PhotonPlayer p in PhotonNetwork.playerList)
			if (p.ID == ID)
				return p;
		return null;
	}

	public override string ToString()
	{
		return "#" + actorID.ToString("00") + " '" + nickName + "'" + (IsMasterClient ? "(master)" : "");
	}
}

/// <summary>A room as listed in the lobby: only the properties named for the lobby are visible.</summary>
public class RoomInfo
{
	protected Hashtable customPropertiesField = new Hashtable();
	protected string nameField;
	protected int maxPlayersField;
	protected int playerCountField;
	protected bool openField = true;
	protected bool visibleField = true;

	internal RoomInfo(string roomName)
	{
		nameField = roomName;
	}

	public Hashtable CustomProperties
	{
		get { return customPropertiesField; }
	}

	public string Name
	{
		get { return nameField; }
	}

	public virtual int PlayerCount
	{
		get { return playerCountField; }
	}

	public int MaxPlayers
	{
		get { return maxPlayersField; }
	}

	public bool IsOpen
	{
		get { return openField; }
	}

	public bool IsVisible
	{
		get { return visibleField; }
	}

	internal void Fill(Room room)
	{
		foreach (string key in room.propertiesListedInLobby)
			if (room.CustomProperties.ContainsKey(key))
				customPropertiesField[key] = room.CustomProperties[key];
		maxPlayersField = room.MaxPlayers;
		playerCountField = room.PlayerCount;
		openField = room.IsOpen;
		visibleField = room.IsVisible;
	}

	public override string ToString()
	{
		return "Room: '" + nameField + "' " + PlayerCount + "/" + maxPlayersField;
	}
}

/// <summary>The room the local player is in; on the in-process server it is also the server's record of the room.</summary>
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal string[] propertiesListedInLobby = new string[0];
	internal string lobbyName = "";
	internal int masterClientId;
	internal int nextActorNumber = 1;
	internal bool autoCleanUp;
	// What the room's players instantiated, kept by the server for players who join later.
	internal readonly List<PhotonNetwork.NetworkObject> objects = new List<PhotonNetwork.NetworkObject>();

	internal Room(string roomName, RoomOptions options) : base(roomName)
	{
		if (options == null)
			return;
		maxPlayersField = options.MaxPlayers;
		if (options.CustomRoomProperties != null)
			foreach (KeyValuePair<object, object> pair in options.CustomRoomProperties)
				customPropertiesField[pair.Key] = pair.Value;
		if (options.CustomRoomPropertiesForLobby != null)
			propertiesListedInLobby = options.CustomRoomPropertiesForLobby;
	}

	public string name
	{
		get { return nameField; }
	}

	public override int PlayerCount
	{
		get { return players.Count; }
	}

	/// <summary>Merges the given properties (a null value removes the key) and tells every player in the room.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null)
			return;
		foreach (KeyValuePair<object, object> pair in propertiesToSet)
		{
			if (pair.Value == null)
				customPropertiesField.Remove(pair.Key);
			else
				customPropertiesField[pair.Key] = pair.Value;
		}
		Hashtable changed = new Hashtable();
		foreach (KeyValuePair<object, object> pair in propertiesToSet)
			changed[pair.Key] = pair.Value;
		PhotonNetwork.Post(delegate
		{
			if (PhotonNetwork.room == this)
				PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
		});
	}

	internal RoomInfo ToLobbyListing()
	{
		RoomInfo info = new RoomInfo(nameField);
		info.Fill(this);
		return info;
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
	public string Name;
	internal byte Type;

	public static readonly TypedLobby Default = new TypedLobby();

	public TypedLobby()
	{
		Name = "";
	}

	/// <summary>type is a value of PUN's LobbyType enum (declared in src, so taken here as any enum).</summary>
	public TypedLobby(string name, Enum type)
	{
		Name = name ?? "";
		Type = type == null ? (byte)0 : Convert.ToByte(type);
	}

	public override string ToString()
	{
		return "lobby '" + Name + "'[" + Type + "]";
	}
}

public class RaiseEventOptions
{
	/// <summary>A value of PUN's ReceiverGroup enum (declared in src): 0 Others (the default), 1 All, 2 MasterClient.</summary>
	public Enum Receivers;
	public int[] TargetActors;
}

public struct PhotonMessageInfo
{
	readonly int timeInt;
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
	{
		sender = player;
		timeInt = timestamp;
		photonView = view;
	}

	public double timestamp
	{
		get { return (uint)timeInt / 1000.0; }
	}

	public override string ToString()
	{
		return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
	}
}
