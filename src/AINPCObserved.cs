/*
 * Network-observed AI component that requires a NetView and serialises nothing beyond what the
 * AIObserved base writes or reads.
 */
using UnityEngine;

[RequireComponent(typeof(NetView))]
public class AINPCObserved : AIObserved
{
	public override void Awake()
	{
		base.Awake();
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		this.SerializeState(stream, info);
	}

	private void SerializeState(PhotonStream stream, PhotonMessageInfo info)
	{
	}
}
