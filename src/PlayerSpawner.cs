/*
 * Spawns the local player's networked "Ship" at the origin through Photon, passing the team as an
 * int in the instantiation data.
 */
using UnityEngine;

public class PlayerSpawner : MonoBehaviour {

	void Start () {
	    if (!PhotonNetwork.connected) return;
	}

	public void CreateLocalPlayer(Team team)
    {
        object[] args = new object[1];
        args[0] = (int)team;

        GameObject newPlayer = PhotonNetwork.Instantiate("Ship", Vector3.zero, Quaternion.identity, 0, args);
    }
}
