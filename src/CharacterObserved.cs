using UnityEngine;

/// <summary>
/// Network sync base of AIObserved and PlayerObserved: the owner streams a teleport flag ahead of
/// the subclass state; the receiver keeps the received state and when it arrived, for dead
/// reckoning.
/// </summary>
public abstract class CharacterObserved : MonoBehaviour, IPunObservable
{
	public bool TeleportEnabled = true;
	public float TeleportIfDistanceGreaterThan = 3f;

	protected MovingEntity m_movingEntity;

	private bool m_teleportedByCode;

	public Vector3 Position { get; protected set; }
	public Quaternion Rotation { get; protected set; }
	public Vector3 Direction { get; protected set; }
	public double LastNetworkDataReceivedTime { get; private set; }
	public float LastNetworkDataRxPingTime { get; private set; }

	public virtual void Awake()
	{
		m_movingEntity = MovingEntity.GetMovingEntity(gameObject, true);
		Position = transform.position;
		Rotation = transform.rotation;
	}

	/// <summary>
	/// On the owner, the next packet tells the other copies to snap instead of interpolating.
	/// </summary>
	public void SetTeleportedByCode()
	{
		m_teleportedByCode = true;
	}

	/// <summary>
	/// Whether a teleport came in since the last read; the flag is cleared unless keepFlag.
	/// </summary>
	public bool GetTeleportedByCode(bool keepFlag)
	{
		bool teleported = m_teleportedByCode;
		if (!keepFlag)
		{
			m_teleportedByCode = false;
		}
		return teleported;
	}

	public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(m_teleportedByCode);
			m_teleportedByCode = false;
		}
		else
		{
			// A teleport stays pending until it is read, even if later packets do not carry one.
			m_teleportedByCode |= (bool)stream.ReceiveNext();
			LastNetworkDataReceivedTime = info.timestamp;
			LastNetworkDataRxPingTime = (float)(NetManager.NetworkTime - info.timestamp);
		}
	}
}
