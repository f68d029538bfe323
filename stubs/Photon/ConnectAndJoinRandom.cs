// Stand-in for PUN's ConnectAndJoinRandom utility script (PUN not in this repository).
using UnityEngine;

/// <summary>When AutoConnect is set, connects, joins a random room of the lobby, and creates one (up to 4 players) if there is none.</summary>
public class ConnectAndJoinRandom : Photon.MonoBehaviour
{
	public bool AutoConnect = true;
	public byte Version = 1;

	bool connectInUpdate = true;

	public virtual void Start()
	{
		PhotonNetwork.autoJoinLobby = false;
	}

	public virtual void Update()
	{
		if (connectInUpdate && AutoConnect && !PhotonNetwork.connected)
		{
			connectInUpdate = false;
			PhotonNetwork.ConnectUsingSettings(Version.ToString());
		}
	}

	public virtual void OnConnectedToMaster()
	{
		PhotonNetwork.JoinRandomRoom();
	}

	public virtual void OnJoinedLobby()
	{
		PhotonNetwork.JoinRandomRoom();
	}

	public virtual void OnPhotonRandomJoinFailed()
	{
		RoomOptions options = new RoomOptions();
		options.MaxPlayers = 4;
		PhotonNetwork.CreateRoom(null, options, null);
	}

	public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		Debug.LogError("Cause: " + cause);
	}
}
