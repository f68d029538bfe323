using UnityEngine;

// Token: 0x02000156 RID: 342
[RequireComponent(typeof(PhotonView))]
public class ObjectExtrapolation : Photon.MonoBehaviour
{
	// Token: 0x060007A6 RID: 1958 RVA: 0x00002EAD File Offset: 0x000010AD
	public void Awake()
	{
		// The owner's own object is not moved by this component.
		if (base.photonView.isMine)
		{
			base.enabled = false;
		}
		this.latestCorrectPos = base.transform.position;
		this.latestCorrectRot = base.transform.rotation;
	}

	// Token: 0x060007A7 RID: 1959 RVA: 0x00041BAC File Offset: 0x0003FDAC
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
		// Speed is the change since the last update divided by the time elapsed. For example, 2
		// units over 0.1 s gives 20 units/s.
		this.lastMovement = (receivedPosition - this.latestCorrectPos) / (Time.time - this.lastTime);
		this.lastMovementRot = this.latestCorrectRot;
		this.lastTime = Time.time;
		this.latestCorrectPos = receivedPosition;
		this.latestCorrectRot = receivedRotation;
		base.transform.localPosition = this.latestCorrectPos;
	}

	// Token: 0x060007A8 RID: 1960 RVA: 0x00041C84 File Offset: 0x0003FE84
	public void Update()
	{
		// The squared speed must stay under 1000, about 31.6 units/s. Faster jumps are not
		// extrapolated.
		if ((double)this.lastMovement.sqrMagnitude < 1000.0)
		{
			base.transform.localPosition += this.lastMovement * Time.smoothDeltaTime;
		}
		// Rotation is extrapolated from the previous and latest received rotations by the seconds
		// since the last update.
		base.transform.localRotation = Util.extrapolate(0.0, this.lastMovementRot, 1.0, this.latestCorrectRot, Time.time - this.lastTime);
	}

	// Token: 0x04000AAD RID: 2733
	private float lastTime;

	// Token: 0x04000AAE RID: 2734
	private Vector3 latestCorrectPos = Vector3.zero;

	// Token: 0x04000AAF RID: 2735
	private Vector3 lastMovement = Vector3.zero;

	// Token: 0x04000AB0 RID: 2736
	private Quaternion latestCorrectRot = Quaternion.identity;

	// Token: 0x04000AB1 RID: 2737
	private Quaternion lastMovementRot = Quaternion.identity;
}
