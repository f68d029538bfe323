// Stand-in for Photon PUN's PhotonView and Photon.MonoBehaviour (PUN not in this repository).
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
	/// <summary>A MonoBehaviour that finds the PhotonView of its GameObject.</summary>
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView pvCache;

		public PhotonView photonView
		{
			get
			{
				if (pvCache == null)
					pvCache = PhotonView.Get(this);
				return pvCache;
			}
		}
	}
}

/// <summary>Identifies a networked object: its view id tells the owning player (viewID / 1000).</summary>
public class PhotonView : Photon.MonoBehaviour
{
	[SerializeField]
	int viewIdField;

	public int ownerId;
	public object[] instantiationData;
	public List<Component> ObservedComponents = new List<Component>();

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			viewIdField = value;
			ownerId = value / 1000;
		}
	}

	/// <summary>Mine when the local player owns it, or when its owner is not in the room and the local player is the master client.</summary>
	public bool isMine
	{
		get
		{
			bool ownerActive = ownerId != 0 && PhotonPlayer.Find(ownerId) != null;
			return ownerId == PhotonNetwork.player.ID || (!ownerActive && PhotonNetwork.isMasterClient);
		}
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, parameters);
	}

	public static PhotonView Get(Component component)
	{
		return component.GetComponent<PhotonView>();
	}
}
