/*
 * Puts Photon into offline mode as soon as this component wakes.
 */
using UnityEngine;

public class OfflineMode : MonoBehaviour
{
	void Awake()
	{
	    PhotonNetwork.offlineMode = true;
	}
}
