/*
 * Sends and receives a player character's state over Photon after the base class data. The writer
 * sends a wrapping byte sequence number, the transform, rigidbody velocity, the animation and
 * interaction velocities with their use flags, the animation blend values, the sneaking state and
 * the aimed item's view ID. The reader reads them back in the same order into this object's
 * properties and PlayerControl, and makes the rigidbody kinematic on each packet.
 */
using UnityEngine;

public class PlayerObserved : CharacterObserved
{

	public float RotationSlerpSpeed = 0.75f;
	public float PositionLerpSpeed = 0.25f;
	public float AnimationLerpSpeed = 0.75f;

	public bool PositionDrawDebug = false;

    public float Speed { get; protected set; }

	public float AnimationXValue { get; set; }

	public float AnimationZValue { get; set; }

	public int AimableNetID { get; private set; }
	
	public bool UseAnimationVelocity { get; set; }

	public Vector3 AnimationVelocity { get; private set; }
    
    public bool UseInteractionVelocity { get; set; }

    public Vector3 InteractionVelocity { get; set; }
    
	/// <summary>
	/// Sender and receiver sequence counters. Byte arithmetic wraps them from 255 to 0.
	/// </summary>
	private byte m_netSendPacketID;
	private byte m_netLastPacketID;

	private PlayerControl m_PControl;
	public override void Awake()
	{
		base.Awake();
		m_PControl = GetComponent<PlayerControl>();
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if(NetRoomManager.Instance.NetworkReadyForRpcAndSerialisation())
		{
			base.OnPhotonSerializeView(stream, info);
			SerializeState(stream, info);

		}
	}

	private void SerializeState(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{ 
			byte netPacketId = (byte)(m_netSendPacketID + 1);
			if (NetConfig.NetForcePlayerPacketError)
			{
				// This is error injection. When NetForcePlayerPacketError is set and the counter
				// is above 100, a force of 1 (out of 1 to 9) sends an ID 1 to 49 below the next
				// one and leaves the counter unchanged. Example: counter 200, next 201, random 10
				// sends 191, and the following send is 201.
				int force = UnityEngine.Random.Range(1, 10);
				if(m_netSendPacketID > 100 && force % 10 == 1)
				{
					byte random = (byte)UnityEngine.Random.Range(1, 50);
					byte resendPacketId = (byte)(netPacketId - random);
					if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPlayerPacketOrder)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPlayerPacketOrder, "PlayerObserved.SerializeState: {0} : TX RESEND : m_netSendPacketID={1} resendPacketId={2} Random={3}", gameObject.name, m_netSendPacketID, resendPacketId, random);
					netPacketId = resendPacketId;
				}
				else
				{
					m_netSendPacketID = netPacketId;
				}
			}
			else
			{
				m_netSendPacketID = netPacketId;
			}
		 
			stream.SendNext(netPacketId);
			
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
			
			// Speed is sent before the full velocity, and the reader stores the velocity as
			// Direction.
			stream.SendNext(m_movingEntity.rigidBody.velocity.magnitude);
			stream.SendNext(m_movingEntity.rigidBody.velocity);
			
			stream.SendNext(UseAnimationVelocity);
			stream.SendNext(m_movingEntity.AnimatorComponent.velocity);
			
			stream.SendNext(UseInteractionVelocity);
			stream.SendNext(InteractionVelocity);
			
			stream.SendNext(AnimationXValue);
			stream.SendNext(AnimationZValue);
			
			stream.SendNext(m_PControl.SneakingEnabled);
			
			// -1 means no aimable item. The view ID is cast to short to match the reader's cast.
			short aimableNetId = -1;
			if (m_PControl.AimableInventoryItem != null)
				aimableNetId = (short)m_PControl.AimableInventoryItem.NetView.netViewID;
			
			stream.SendNext(aimableNetId);
		}
		else
		{
			// An IndexOutOfRangeException while reading is caught and dropped. Fields already read
			// stay applied, and the rest keep their previous values.
			try
			{
				byte netPacketId = (byte)stream.ReceiveNext();
				// A last value of 0 or 255 accepts anything, since the int sum would be 256 after
				// a wrap. Other out-of-order IDs are only logged, and the rest of the packet is
				// still applied.
				if(!(m_netLastPacketID == 0 || m_netLastPacketID == 255 || (m_netLastPacketID > 0 && netPacketId >= (m_netLastPacketID + 1))))
				{
					if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPlayerPacketOrder)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPlayerPacketOrder, "PlayerObserved.SerializeState: {0} : RX - IGNORE - Last={1} -- RX={2}", gameObject.name, m_netLastPacketID, netPacketId);
				}
				m_netLastPacketID = netPacketId;

				Position = (Vector3)stream.ReceiveNext();
				Rotation = (Quaternion)stream.ReceiveNext();
				Speed = (float)stream.ReceiveNext();
	      
				Direction = (Vector3)stream.ReceiveNext();
				
				UseAnimationVelocity = (bool)stream.ReceiveNext();
				AnimationVelocity = (Vector3)stream.ReceiveNext();
				
				UseInteractionVelocity = (bool)stream.ReceiveNext();
				InteractionVelocity = (Vector3)stream.ReceiveNext();
				
				AnimationXValue = (float)stream.ReceiveNext();
				AnimationZValue = (float)stream.ReceiveNext();
				
				m_PControl.SneakingEnabled = (bool)stream.ReceiveNext();
				
				short aimableNetId = (short)stream.ReceiveNext();
				// Receiving -1 keeps the previous AimableNetID rather than clearing it.
				if (aimableNetId != -1)
					AimableNetID = aimableNetId;
				
				// Each received update makes the local rigidbody kinematic, so physics no longer
				// moves this copy.
				m_PControl.rigidBody.isKinematic = true;
			}
			catch(System.IndexOutOfRangeException)
			{
			}
		}
	}
}
