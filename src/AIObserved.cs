/*
 * Sends and receives an AI character's state over Photon. The writer sends a wrapping byte
 * sequence number, then a live flag, and, only while the AI is live, a snapshot of its transform,
 * behaviour state, velocity and animation fields. The reader reads the same fields in the same
 * order. Position, Rotation, Speed and Direction are stored on this object, and the animation and
 * take-down fields are written directly onto the AI.
 */
using UnityEngine;
using Pathfinding;

public abstract class AIObserved : CharacterObserved
{
	public float Speed { get; private set; }

	public AIBehaviour.eBehaviourIndicator BehaviourIndicator { get; set; }

	public AIBehaviour.StateOfMind stateOfMind { get; set; }

	public int TakeDownOwnerIDObserved { get; set; }

	/// <summary>
	/// Sequence number of the last normal send. It goes up by one per update, and the byte cast
	/// wraps it from 255 back to 0.
	/// </summary>
	private byte m_netSendPacketID;
	/// <summary>
	/// Sequence number of the last packet received. The values 0 and 255 act as restart points that
	/// accept any next ID.
	/// </summary>
	private byte m_netLastPacketID;
    private float m_MaxSyncAfterDeathTime = 5.0f;  // At the point of death, the client and server can be out of sync by this proximity,  (it appears that accuracy of positional data through sync when dying is a problem).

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
			if (NetConfig.NetForceAiPacketError)
			{
				// This is error injection. Integer Random.Range(1, 10) returns 1 to 9, so force %
				// 10 == 1 only when force is 1, and only after the counter passes 100. Example:
				// with the counter at 120 and random 5, packet 116 is sent and the counter stays
				// at 120, so the next normal send is 121.
				int force = UnityEngine.Random.Range(1, 10);
				if(m_netSendPacketID > 100 && force % 10 == 1)
				{
					byte random = (byte)UnityEngine.Random.Range(1, 50);
					byte resendPacketId = (byte)(netPacketId - random);
					if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetAiPacketOrder)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetAiPacketOrder, "AIObserved.SerializeState: {0} : TX RESEND : m_netSendPacketID={1} resendPacketId={2} Random={3}", gameObject.name, m_netSendPacketID, resendPacketId, random);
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
			AI ai = m_movingEntity as AI;
            // Once the AI is dead for longer than m_MaxSyncAfterDeathTime, only a false flag is
            // sent. The reader stops after that flag too, so both sides consume the same number of
            // fields.
            bool isCurrentlyLive = ai.GetHealthComponent().Dead() == false || ai.GetHealthComponent().TimeBeenDeadFor < m_MaxSyncAfterDeathTime;
            stream.SendNext(isCurrentlyLive);
			if(isCurrentlyLive)
			{
				//Send the data
				stream.SendNext(transform.position);
				stream.SendNext(transform.rotation);
				stream.SendNext((byte)BehaviourIndicator);
                stream.SendNext((byte)stateOfMind);
                // The magnitude is sent before the full velocity vector, and the reader stores
                // that vector in Direction.
                stream.SendNext((ai.RVOControllerComponent.velocity.magnitude));
				stream.SendNext(ai.RVOControllerComponent.velocity);
				//ANIMATION CONTROLLER PARAMS
				stream.SendNext(ai.AnimatorComponent.applyRootMotion);
				stream.SendNext(ai.m_TurnAnimationControl);
				stream.SendNext(ai.TakeDownOwnerID);
			}
		}
		else
		{
			byte netPacketId = (byte)stream.ReceiveNext();
			// A last value of 0 or 255 accepts anything, because m_netLastPacketID + 1 is computed
			// as an int and would be 256 after a wrap. Example: last 120 and received 116 fails
			// the test. Such a packet is only logged; its ID is still stored and its fields are
			// still read.
			if(!(m_netLastPacketID == 0 || m_netLastPacketID == 255 || (m_netLastPacketID > 0 && netPacketId >= (m_netLastPacketID + 1))))
			{
				if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetAiPacketOrder)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetAiPacketOrder, "AIObserved.SerializeState: {0} : RX - IGNORE - Last={1} -- RX={2}", gameObject.name, m_netLastPacketID, netPacketId);
			}
			m_netLastPacketID = netPacketId;

			bool isCurrentlyLive = (bool)stream.ReceiveNext();
			if(isCurrentlyLive)
			{
				//Receive the value
				Position = (Vector3)stream.ReceiveNext();
				Rotation = (Quaternion)stream.ReceiveNext();
				BehaviourIndicator = (AIBehaviour.eBehaviourIndicator)(byte)stream.ReceiveNext();
				stateOfMind = (AIBehaviour.StateOfMind)(byte)stream.ReceiveNext();
				Speed = (float)stream.ReceiveNext();      
				Direction = (Vector3)stream.ReceiveNext();
				//ANIMATION CONTROLLER STUFF
				AI ai = m_movingEntity as AI;            
				ai.AnimatorComponent.applyRootMotion = (bool)stream.ReceiveNext();
				ai.m_TurnAnimationControl = (bool)stream.ReceiveNext();
				ai.TakeDownOwnerID = (int)stream.ReceiveNext();
			}
		}
	}
}
