/*
 * Starts every client's conveyor animators at the same phase: the master client broadcasts its
 * server time once, and each receiver skips its animators ahead by the time elapsed since then.
 */
using UnityEngine;

public class ConveyorBelt : MonoBehaviour
{
    public Animator[] m_animators;
    private NetView m_netView;

    private void Start()
    {
        this.m_netView = base.GetComponent<NetView>();
        if (NetManager.isMasterClient) {
            this.m_netView.RPC("RPC_TurnOnConveyorBelt", NetTargets.All, new object[] { NetManager.NetServerTime });
        }
    }

    [PunRPC]
    public void RPC_TurnOnConveyorBelt(float timeStep)
    {
        foreach (Animator animator in this.m_animators) {
            animator.enabled = true;
            float num = NetManager.NetServerTime - timeStep;
            // Example: time sent as 10.0, run at 10.3, with a 2-second state gives 0.15.
            float normalizedTime = num / animator.GetCurrentAnimatorStateInfo(0).length;
            animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, normalizedTime);
        }
    }
}
