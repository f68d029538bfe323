/*
 * Mirrors a networked object's local position and rotation through Photon. The owner writes its
 * transform into the stream each send. Other clients read it, snap to the received position,
 * derive a velocity from the last two samples and keep moving along it in Update. The state shared
 * by both paths is the last received pose, the time of that packet and the previous rotation.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class ObjectExtrapolation : Photon.MonoBehaviour
{
	public void Awake()
	{
		// The owner's copy is the source of truth, so it never needs to extrapolate.
		if (base.photonView.isMine)
		{
			base.enabled = false;
		}
		this.latestCorrectPos = base.transform.position;
		this.latestCorrectRot = base.transform.rotation;
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			Vector3 localPosition = base.transform.localPosition;
			Quaternion localRotation = base.transform.localRotation;
			stream.Serialize(ref localPosition);
			stream.Serialize(ref localRotation);
			return;
		}
		Vector3 receivedPosition = Vector3.zero;
		Quaternion receivedRotation = Quaternion.identity;
		stream.Serialize(ref receivedPosition);
		stream.Serialize(ref receivedRotation);
		// Velocity is distance over the seconds between packets: a point 2 units away that arrives
		// 0.5 s later gives 4 units per second.
		this.lastMovement = (receivedPosition - this.latestCorrectPos) / (Time.time - this.lastTime);
		this.lastMovementRot = this.latestCorrectRot;
		this.lastTime = Time.time;
		this.latestCorrectPos = receivedPosition;
		this.latestCorrectRot = receivedRotation;
		base.transform.localPosition = this.latestCorrectPos;
	}

	public void Update()
	{
		// A squared speed of 1000 is about 31.6 units per second; faster estimates, such as after
		// a teleport, are not applied.
		if (this.lastMovement.sqrMagnitude < 1000.0)
		{
			base.transform.localPosition += this.lastMovement * Time.smoothDeltaTime;
		}
		// Rotation comes from Util.extrapolate, with the previous rotation at time 0, the latest
		// at time 1 and the seconds since the last packet.
		base.transform.localRotation = Util.extrapolate(0.0, this.lastMovementRot, 1.0, this.latestCorrectRot, Time.time - this.lastTime);
	}

	private float lastTime;

	private Vector3 latestCorrectPos = Vector3.zero;

	private Vector3 lastMovement = Vector3.zero;

	private Quaternion latestCorrectRot = Quaternion.identity;

	private Quaternion lastMovementRot = Quaternion.identity;
}
